/*
 * Fills one friend list cell from the friend rows in GameInfoDataBase and keeps its online marker
 * in step with Photon. ScrollCellIndex stores the row in json, which InfoFriend and BreakFriend
 * later read, so the buttons act on the last row drawn. OnUpdatedFriendList, a PUN callback,
 * reruns the status check when Photon delivers an updated friend list.
 */
using Photon;

namespace PelreLin {
    using UnityEngine;
    using UnityEngine.UI;

    public class ListInfoFriendCallback : PunBehaviour
    {
        private UIMain uiMain;

        [SerializeField] private int IDX;

        [SerializeField] private Image image;
        [SerializeField] private Image imageOnOff;
        [SerializeField] private Text fName;

        JSONObject json = new JSONObject();
        [SerializeField] private string strJson = string.Empty;

        void Awake()
        {
            uiMain = FindObjectOfType<UIMain>();
        }

        private void ScrollCellIndex(int idx)
        {
            IDX = idx;
            json.Clear();
            json = GameInfoDataBase.GetInstance().GetAllMyFriends()[idx];
            // A null row returns early, leaving json null and the cell's previous name in place.
            if(json == null)
            {
                return;
            }
            strJson = json.ToString();


            GetFriendStatus();

            fName.text = json["nickname"]["S"].str;
            gameObject.name = string.Format("Cell{0}",idx.ToString());
        }

        private FriendInfo GetFriendStatus()
        {
            var st = NetworkManagerCustom.GetInstance().FriendStatus(json);
            if (st != null)
            {
                if (BackendSignUp.instance.BackendIsDevelop())
                {
                    Debug.LogFormat("GetFriendStatus fi : {0}", st);
                }

                // Offline shows the marker gray and online white; a null status leaves the color
                // as it was.
                imageOnOff.color = st.IsOnline == false ? Color.gray : Color.white;
                return st;
            }

            return st;
        }

        public void InfoFriend()
        {
            uiMain.OnClickSoun();
            if (BackendSignUp.instance.BackendIsDevelop())
            {
                Debug.Log("BTN InfoFriend");
            }
            NetworkManagerCustom.GetInstance().SendFriendsListPhoton();
            uiMain.friendListMng.FriendInfoView(json);
        }

        public override void OnUpdatedFriendList()
        {
            var status = GetFriendStatus();

            if (status != null && BackendSignUp.instance.BackendIsDevelop())
            {
                Debug.LogFormat("ListInfoFriendCallback FriendInfo:{0}, IsOnline:{1}, IsInRoom:{2}, Room:{3}", status, status.IsOnline, status.IsInRoom, status.Room, status.Room);

            }
        }

        public void BreakFriend()
        {
            uiMain.OnClickSoun();
            // The popup gets the friend's inDate and nickname, both read from their S string
            // fields.
            uiMain.friendListMng.FriendDeletePopUp(json["inDate"]["S"].str, json["nickname"]["S"].str);
        }
    }
}
