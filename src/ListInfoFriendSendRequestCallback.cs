/*
 * Fills one cell of the sent friend request list and cancels that request on tap: a coroutine
 * shows the loading window, waits for the backend revoke on the row's inDate, hides the window and
 * reloads the sent list.
 */
using System.Collections;
using BackEnd;
using LitJson;

namespace PelreLin {
    using UnityEngine;
    using UnityEngine.UI;

    public class ListInfoFriendSendRequestCallback : MonoBehaviour
    {
        private UIMain uiMain;

        [SerializeField] private int IDX;

        [SerializeField] private Image image;
        [SerializeField] private Image imageOnOff;
        [SerializeField] private Text fName;

        JSONObject json = new JSONObject();

        void Awake()
        {
            uiMain = FindObjectOfType<UIMain>();
        }

        private void ScrollCellIndex(int idx)
        {
            IDX = idx;
            json.Clear();
            // json is replaced by the fetched row; a null row returns before the name is set.
            json = GameInfoDataBase.GetInstance().GetSendRequestList()[idx];
            if (json == null)
            {
                return;
            }
     
            fName.text = json["nickname"]["S"].str;
            gameObject.name = string.Format("Cell{0}", idx.ToString());
        }

        public void SendRequestCancel()
        {
            StartCoroutine(ccoSendRequestCancel());
        }

        IEnumerator ccoSendRequestCancel()
        {
            uiMain.OnClickSoun();

            Debug.LogFormat("친구요청을 취소하시겠습니까? ({0})", json["nickname"]["S"].str);
            uiMain.loadingWindow.SetActive(true);
            // The reload below runs only after this call finishes.
            yield return StartCoroutine(BackendSignUp.instance.Social_RevokeSentRequest(json["inDate"]["S"].str));
            uiMain.loadingWindow.SetActive(false);

            uiMain.friendListMng.ListSendFriendRequest();
        }
    }
}
