using UnityEngine;

namespace PelreLin
{
    /// <summary>
    /// Camera rig that keeps to its target. HideMask hides the objects the rig shows only while
    /// following its own player (e.g. while watching the killer).
    /// </summary>
    public class FollowTarget : MonoBehaviour
    {
        public Transform target;
        public Vector3 offset;
        public GameObject[] maskObjects;

        private void Update()
        {
            if (target == null)
                return;

            transform.position = target.position + offset;
        }

        public void HideMask(bool bHide)
        {
            for (int i = 0; i < maskObjects.Length; i++)
            {
                if (maskObjects[i] != null)
                    maskObjects[i].SetActive(!bHide);
            }
        }
    }
}
