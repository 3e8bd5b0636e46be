/*
 * Fills one cell of the received friend request list and accepts or rejects that request. Each
 * button starts a coroutine that plays the click sound, shows the loading window, waits for the
 * backend call on the row's inDate, hides the window and reloads the received list through
 * friendListMng.
 */
using System.Collections;
using BackEnd;
using LitJson;

namespace PelreLin {
    using UnityEngine;
    using UnityEngine.UI;

    public class ListInfoFriendReceivesRequestCallback : MonoBehaviour
    {
        private UIMain uiMain;

        [SerializeField] private int IDX;

        [SerializeField] private Image image;
        [SerializeField] private Image imageOnOff;
        [SerializeField] private Text fName;

        /// <summary>
        /// Replaced by each fill; the coroutines read nickname and inDate from whichever row was
        /// filled last.
        /// </summary>
        JSONObject json = new JSONObject();

        void Awake()
        {
            uiMain = FindObjectOfType<UIMain>();
        }

        private void ScrollCellIndex(int idx)
        {
            IDX = idx;
            json.Clear();
            json = GameInfoDataBase.GetInstance().GetReceivesRequestList()[idx];
            // A null row returns early and leaves the name label unchanged.
            if (json == null)
            {
                return;
            }
     
            fName.text = json["nickname"]["S"].str;
            gameObject.name = string.Format("Cell{0}", idx.ToString());
        }

        public void AcceptRequest()
        {
            StartCoroutine(ccoAcceptRequest());
        }

        IEnumerator ccoAcceptRequest()
        {
            uiMain.OnClickSoun();

            Debug.LogFormat("친구요청을 수락하시겠습니까? ({0})", json["nickname"]["S"].str);

            uiMain.loadingWindow.SetActive(true);

            // The loading window stays up until the backend coroutine finishes, and the reload
            // runs only after that.
            yield return StartCoroutine(BackendSignUp.instance.Social_AcceptRequest(json["inDate"]["S"].str));

            uiMain.loadingWindow.SetActive(false);
            uiMain.friendListMng.ListReceiveFriendRequest();
        }

        public void RefusedRequest()
        {
            StartCoroutine(ccoRefusedRequest());
        }

        IEnumerator ccoRefusedRequest()
        {
            uiMain.OnClickSoun();

            Debug.LogFormat("친구요청을 거절하시겠습니까? ({0})", json["nickname"]["S"].str);


            uiMain.loadingWindow.SetActive(true);

            yield return StartCoroutine(BackendSignUp.instance.Social_RejectFriend(json["inDate"]["S"].str));

            uiMain.loadingWindow.SetActive(false);

            uiMain.friendListMng.ListReceiveFriendRequest();
        }

        public void MyFriendDelete()
        {
            
        }
    }
}
