using System.Collections.Generic;
using Photon;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace PelreLin
{
    /// <summary>
    /// The round screen: play time, quit popup, kill counters, death screen, sticks, chat and the
    /// times until each friend may be invited again.
    /// </summary>
    public class UIGame : PunBehaviour
    {
        public Text textPlayTime;

        // 게임 종료 팝업
        public GameObject GBJPOPGameQuit;

        // [0] 내가 쓰러뜨린 수, [1] 내가 쓰러진 수
        public Text[] killCounter;

        public UIJoystick[] controls;

        public ListInitChat listInitChat;

        // 친구 닉네임 → 다시 초대할 수 있는 시간
        public Dictionary<string, float> inviteList = new Dictionary<string, float>();

        [SerializeField] private GameObject deathScreen;
        [SerializeField] private Text TXTKilledBy;
        [SerializeField] private Text TXTSpawnDelay;
        [SerializeField] private InputField chatInput;

        private void Start()
        {
            for (int i = 0; i < killCounter.Length; i++)
            {
                killCounter[i].text = "0";
            }
        }

        /// <summary>
        /// Whole seconds, rounded up (59.2 shows 60).
        /// </summary>
        public void PlayTimeLabel(double time)
        {
            textPlayTime.text = Mathf.CeilToInt((float)time).ToString();
        }

        public void SetDeathText(string playerName, Team team)
        {
            deathScreen.SetActive(true);
            TXTKilledBy.text = playerName;
            TXTKilledBy.color = team.material.color;
        }

        public void SetSpawnDelay(float time)
        {
            TXTSpawnDelay.text = Mathf.CeilToInt(time).ToString();
        }

        public void DisableDeath()
        {
            deathScreen.SetActive(false);
            TXTSpawnDelay.text = string.Empty;
        }

        /// <summary>
        /// Leaves the round: play stops (GameState.None), GameManager.OnDisconnectedFromPhoton loads
        /// the home scene, and UIMain connects again there.
        /// </summary>
        public void Disconnect()
        {
            GameManager.GetInstance().bDisconnectSceneChange = true;
            GameManager.GetInstance().gameState = GameManager.GameState.None;

            if (PhotonNetwork.connected)
                PhotonNetwork.Disconnect();
            else
                SceneManager.LoadScene(NetworkManagerCustom.GetInstance().homeSceneIndex);
        }

        public void BTNSendChat()
        {
            string text = chatInput.text.Trim();
            if (text == string.Empty)
                return;

            chatInput.text = string.Empty;
            photonView.RPC("RpcChat", PhotonTargets.All, string.Format("{0} : {1}", PhotonNetwork.player.NickName, text));
        }

        [PunRPC]
        protected virtual void RpcChat(string message)
        {
            listInitChat.AddMessage(message);
        }
    }
}
