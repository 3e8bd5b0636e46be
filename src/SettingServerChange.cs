/*
 * Region picker that highlights the current Photon cloud region and reconnects to a chosen one. On
 * enable it logs each measured region ping and lights the image whose index equals the current
 * CloudRegion enum value. BTNChangeCloudRegion shows the loading window and disconnects, then
 * waits. It sets the preferred region in PhotonServerSettings and calls
 * NetworkManagerCustom.PhotonSetting to connect again. When the connection settles it refreshes
 * this panel and the main Setting panel.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

using BackEnd;
namespace PelreLin
{
    public class SettingServerChange : MonoBehaviour
    {
        UIMain uiMain;
        [SerializeField]
        Setting setting;
        [SerializeField]
        int nowServerCode;
        [SerializeField]
        Text TXT_cloudRegion;
        [SerializeField]
        Image[] IMG_regionCode;
        [SerializeField]
        Color CLR_alpha0;
        [SerializeField]
        Color CLR_alpha1;
        private void Awake()
        {
            uiMain = FindObjectOfType<UIMain>();
        }
        private void OnEnable()
        {
            SettingSetData();
        }

        void SettingSetData()
        {
            for (int i = 0; i < PhotonPingManager.regionPing.Count; i++)
            {
                Debug.LogFormat("Code {0}, Ping {1}", i, PhotonPingManager.regionPing[i]);
            }
            
            // The enum value is used as an image index, so IMG_regionCode must follow
            // CloudRegionCode order; null slots are skipped.
            nowServerCode = (int)PhotonNetwork.CloudRegion;
         
            for (int i = 0; i < IMG_regionCode.Length; i++)
            {
                if(IMG_regionCode[i] != null)
                {
                    IMG_regionCode[i].color = (i != nowServerCode) ? CLR_alpha0 : CLR_alpha1;
                }
            }
        }

        public void BTNChangeCloudRegion(int region)
        {
            StartCoroutine(cBTNChangeCloudRegion(region));
        }

        IEnumerator cBTNChangeCloudRegion(int region)
        {
            uiMain.loadingWindow.SetActive(true);
            PhotonNetwork.Disconnect();
            // Waits until the disconnect has finished, then another second, before changing the
            // region.
            while (PhotonNetwork.connectionStateDetailed == ClientState.Disconnecting)
            {
                Debug.Log(PhotonNetwork.connected);          
                yield return null;
            }
            yield return YieldInstructionCache.WaitForSeconds(1f);

            CloudRegionCode crCode = CloudRegionCode.none;
            // Button numbers map to region codes. 4 maps to none, the automatic best-region
            // choice, and any unlisted number also leaves none.
            switch (region)
            {
                case 0: crCode = CloudRegionCode.eu; break;//"유럽"
                case 1: crCode = CloudRegionCode.us; break;//"미국"
                case 2: crCode = CloudRegionCode.asia; break;//"아시아"
                case 3: crCode = CloudRegionCode.jp; break;//"일본"
                case 4: crCode = CloudRegionCode.none; break;//"Best"
                case 5: crCode = CloudRegionCode.au; break;//"호주"
                case 6: crCode = CloudRegionCode.usw; break;//"미국(서부)"
                case 7: crCode = CloudRegionCode.sa; break;//"남미"
                case 8: crCode = CloudRegionCode.cae; break;//"캐나다"
                case 9: crCode = CloudRegionCode.kr; break;//"한국"
                case 10: crCode = CloudRegionCode.@in; break;//"인도"
                case 11: crCode = CloudRegionCode.ru; break;//"러시아"
                case 12: crCode = CloudRegionCode.rue; break;//"러시아(유럽)"
            }
            PhotonNetwork.PhotonServerSettings.HostType = ServerSettings.HostingOption.PhotonCloud;
            PhotonNetwork.PhotonServerSettings.PreferredRegion = crCode;
            NetworkManagerCustom.GetInstance().PhotonSetting();
            // Waits until the lobby is joined, or the client is in PeerCreated or Disconnected, so
            // a failed connection also ends the wait and hides the loading window.
            while (PhotonNetwork.connectionStateDetailed != ClientState.JoinedLobby
                && PhotonNetwork.connectionStateDetailed != ClientState.PeerCreated && PhotonNetwork.connectionStateDetailed != ClientState.Disconnected)
            {
                yield return null;
            }
            uiMain.loadingWindow.SetActive(false);
            SettingSetData();
            setting.SettingSetData();
        }
    }
}
