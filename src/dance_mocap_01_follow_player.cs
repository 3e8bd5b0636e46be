/*
 * Each frame, moves this object to the player's position shifted by cameraDistance on x, with y
 * fixed at cameraHeight. For example, a player at (2,0,7) with the defaults gives (7,10,7).
 */
using UnityEngine;

public class dance_mocap_01_follow_player : MonoBehaviour {

    public GameObject Player;   //카메라가 비추어지는 캐릭터
    public float cameraHeight = 10f;  //카메라의 높이
    public float cameraDistance = 5f; //카메라의 거리    

    void Update()
    {
        Vector3 vNew = Player.transform.position;
        Debug.Log(vNew.x);
        vNew.y = cameraHeight;
        vNew.x = cameraDistance + vNew.x;
        this.transform.position = vNew;
    }
}
