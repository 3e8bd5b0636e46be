namespace PelreLin {
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// One row of the open room list. Its join button passes the row index to UIMain.
    /// </summary>
    public class ListInfoRoomCallaback : MonoBehaviour
    {
        private UIMain uiMain;

        public int IDX;

        public Image image_Bg;
        public Text text_RoomIdx;
        public Text text_RoomName;
        public Text text_RoomPlayerCount;
        public Text text_RoomEnterText;
        public Image IMG_RoomEnterBg;
        public Sprite Spr_RoomEnterWhiteBg;
        public Sprite Spr_RoomEnterGrayBg;

        void Awake()
        {
            uiMain = FindObjectOfType<UIMain>();
        }

        private void ScrollCellIndex(int idx)
        {
            IDX = idx;

            // idx must be inside the list.
            var roomInfo = uiMain.alRoom[idx];

            // Numbering starts at 1 for display, so room 0 shows as 1.
            text_RoomIdx.text = (idx + 1).ToString();
            text_RoomName.text = string.Format("{0}", roomInfo.Name.ToString());
            text_RoomPlayerCount.text = string.Format("{0}/{1}", roomInfo.PlayerCount, roomInfo.MaxPlayers);

            if (BackendSignUp.instance.BackendIsDevelop())
            {
                Debug.Log(roomInfo);
            }

            // The enter label depends only on IsOpen; a full room that is still open keeps the
            // first label.
            if (roomInfo.IsOpen)
            {
                text_RoomEnterText.text = TextTableMain.Instance.Find_IdxRegion("2083");
            }
            else
            {
                text_RoomEnterText.text = TextTableMain.Instance.Find_IdxRegion("2084");
            }

            gameObject.name = idx.ToString();
        }

        public void CustomJoinRoom()
        {
            uiMain.OnClickSoun();


            // Joins by index, so the room list must not have changed order since this cell was
            // filled.
            // A failed join redraws this cell so it shows the current count and state.
            if (!uiMain.CustomJoinRoom(IDX))
            {
                ScrollCellIndex(IDX);

                if (BackendSignUp.instance.BackendIsDevelop())
                {
                    Debug.Log("인원이가득참");
                }
            }
        }
    }
}
