/*
 * Runs the friend window, which has three tabs (friends, sent requests and received requests) and
 * handles adding and deleting friends. Each tab button starts a coroutine that highlights its tab
 * button, shows the loading window, fetches data through BackendSignUp, sets the title from the
 * text table, shows that tab's list and calls its ListStart, then hides the loading window. After
 * a change, NowLisTapRefresh reloads whichever tab is showing. Deleting takes two calls:
 * FriendDeletePopUp stores the target inDate and opens a confirm box, and FriendDelete acts on
 * that stored value.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;

namespace PelreLin
{
    public class FriendListMng : MonoBehaviour {

        private UIMain uiMain;

        [SerializeField] private Text TXT_tltle;    // 타이틀
        [SerializeField] private ListInitFriend scr_listFriend; // <친구> 리스트 스크립트
        [SerializeField] private ListInitFriendSendRequest scr_listSendRequest; // <발송> 리스트 스크립트
        [SerializeField] private ListInitFriendReceivesRequest scr_listGetRequest; // <수신> 리스트 스크립트
        
        [SerializeField] private Image[] BTNBg = null; // 메뉴 버튼 배경  
        [SerializeField] private Sprite[] BTNNameWhite = null; // 하얀색 배경
        [SerializeField] private Sprite[] BTNNameGray = null; // 회색 배경

        [SerializeField] private POPUP_FriendInfoView popup_FriendInfoView; // 친구 정보 보기

        [SerializeField] private GameObject OJTFriendDelete; // 친구 삭제하기 게임 오브젝트
        [SerializeField] private Text TXTFriendDelete; // 친구 삭제하기 텍스트
        /// <summary>
        /// Target of a pending deletion, where empty means none; FriendDeletePopUp sets it and
        /// FriendDelete clears it.
        /// </summary>
        private string delete_f_inDate = string.Empty;

        void Awake()
        {
            // May find no UIMain, in which case Loading skips the loading window.
            uiMain = FindObjectOfType<UIMain>();
        }



        void Start()
        {
            // The friend list is the tab shown first.
            ListGetFriends();
        }

        void Loading(bool active)
        {
            if(uiMain)
            {
                uiMain.loadingWindow.SetActive(active);
            }
        }
        /// <summary>
        /// 친구창 리스트 메뉴 버튼 배경
        /// </summary>
        void BtnBg(int chIdx)
        {
            // Index 0 is friends, 1 is sent and 2 is received. Both sprite arrays must be at least
            // as long as BTNBg, and chIdx must be below that length.
            for (int i = 0; i < BTNBg.Length; i++)
            {
                BTNBg[i].sprite = BTNNameGray[i];
            }
            BTNBg[chIdx].sprite = BTNNameWhite[chIdx];
        }

        /// <summary>
        /// 리스트들에 추가 및 삭제 같은 변경사항이 생긴 후 갱신
        /// </summary>
        public void NowLisTapRefresh()
        {
            // A tab counts as showing when its list's parent is active; the tabs are checked in
            // this order, so the first active parent wins.
            if(scr_listFriend.transform.parent.gameObject.activeSelf)
            {
                ListGetFriends();
            }
            else if(scr_listSendRequest.transform.parent.gameObject.activeSelf)
            {
                ListSendFriendRequest();
            }
            else if(scr_listGetRequest.transform.parent.gameObject.activeSelf)
            {
                ListReceiveFriendRequest();
            }
        }

        /// <summary>
        /// 친구 신청
        /// </summary>
        public void FriendAdd(Text nickname)
        {
            StartCoroutine(cFriendAdd(nickname.text.ToString()));
        }
        IEnumerator cFriendAdd(string nick)
        {
            // Removes every plain space, so 'a b' becomes 'ab'; tabs and other whitespace stay.
            string nickname = Regex.Replace(nick, @" ", string.Empty);

            // 닉네임 입력안했으면
            if (string.IsNullOrEmpty(nickname))
            {
                // Checks run in order (empty, own name, existing friend), each showing its own
                // notification id and ending the coroutine before any network call.
                uiMain.notificationContentWindow.WindowText(1012);
                yield break; // 중지
            }

            //  자신 닉네임과 같으면
            if (nickname == PlayerPrefs.GetString("TM_playerName"))
            {
                // Compares with the name stored under the PlayerPrefs key, so the player cannot
                // add themself.
                uiMain.notificationContentWindow.WindowText(1016);
                yield break; // 중지
            }

            // 친구 리스트에 있는 닉네임이면
            JSONObject obj = GameInfoDataBase.GetInstance().GetAllMyFriends();
            for (int i = 0; i < obj.Count; i++)
            {
                // Compares against each entry's nickname in the list from GameInfoDataBase; this
                // check makes no server call.
                if (obj[i]["nickname"]["S"].str.ToString() == nickname)
                {
                    uiMain.notificationContentWindow.WindowText(1005);
                    yield break; // 중지
                }
            }

            Loading(true);
            // The nickname search runs to completion before the request is sent;
            // Social_SendFriendRequest is the same coroutine that loads the sent tab.
            yield return StartCoroutine(BackendSignUp.instance.Social_RegisterFindFriends(nickname));
            yield return StartCoroutine(BackendSignUp.instance.Social_SendFriendRequest());

            // Reloads the visible tab, so a new sent request appears if that tab is open.
            NowLisTapRefresh();
            Loading(false);
        }

        /// <summary>
        /// <친구 리스트> 버튼
        /// </summary>
        public void ListGetFriends()
        {
            StartCoroutine(cListGetFriends());
        }
        IEnumerator cListGetFriends()
        {
            BtnBg(0);
            Loading(true);

            // Neither call is waited on; the coroutine yields until the end of the frame before
            // filling the list.
            NetworkManagerCustom.GetInstance().SendFriendsListPhoton();

            BackendSignUp.instance.Social_GetFriends();
            
            yield return YieldInstructionCache.WaitForEndOfFrame;

            // Title comes from text id 2029; the sent and received tabs use 2030 and 2031.
            TXT_tltle.text = TextTableMain.Instance.Find_IdxRegion("2029");
            // The parent must be active before ListStart, and NowLisTapRefresh reads this active
            // state to decide which tab to reload.
            scr_listFriend.transform.parent.gameObject.SetActive(true);
            scr_listFriend.ListStart();
            Loading(false);
        }

        /// <summary>
        /// <발송> 버튼
        /// </summary>
        public void ListSendFriendRequest()
        {
            StartCoroutine(cListSendFriendRequest());
        }
        IEnumerator cListSendFriendRequest()
        {
            BtnBg(1);
            Loading(true);

            // Waits for the sent-request fetch to finish before filling the list.
            yield return StartCoroutine(BackendSignUp.instance.Social_SendFriendRequest());

            TXT_tltle.text = TextTableMain.Instance.Find_IdxRegion("2030");
            scr_listSendRequest.transform.parent.gameObject.SetActive(true);
            scr_listSendRequest.ListStart();
            Loading(false);

        }

        /// <summary>
        /// <수신> 버튼
        /// </summary>
        public void ListReceiveFriendRequest()
        {
            StartCoroutine(cListReceiveFriendRequest());
        }
        IEnumerator cListReceiveFriendRequest()
        {
            BtnBg(2);
            Loading(true);

            // Waits for the received-request fetch to finish before filling the list.
            yield return StartCoroutine(BackendSignUp.instance.Social_GetFriendsRequest());

            TXT_tltle.text = TextTableMain.Instance.Find_IdxRegion("2031");
            scr_listGetRequest.transform.parent.gameObject.SetActive(true);
            scr_listGetRequest.ListStart();
            Loading(false);
        }

        /// <summary>
        /// 친구정보보기
        /// </summary>
        public void FriendInfoView(JSONObject obj)
        {
            if (BackendSignUp.instance.BackendIsDevelop())
            {
                Debug.Log("친구정보보기 obj : " + obj);
            }

            // 닉네임
            string nickname = obj["nickname"]["S"].str;

            // The friend's nickname from obj is the lookup key; a null result shows message 1016
            // and leaves the popup closed.
            JSONObject freeInfo = BackendSignUp.instance.GetPublicContentsByGamerIndate(nickname);

            if (freeInfo == null)
            {
                if (BackendSignUp.instance.BackendIsDevelop())
                {
                    Debug.Log("유저데이터가 존재하지 않습니다.");
                }
                uiMain.notificationContentWindow.WindowText(1016);

                return;
            }

            // The popup is shown first, then filled with both the list entry and the looked-up
            // public data.
            popup_FriendInfoView.gameObject.SetActive(true);
            popup_FriendInfoView.SetData(obj, freeInfo);
        }

        /// <summary>
        /// 친구 삭제하기
        /// </summary>
        /// <param name="inDate">인데이트</param>
        /// <param name="gName">플레이어 이름</param>
        public void FriendDeletePopUp(string inDate, string gName)
        {
            delete_f_inDate = inDate;
            // Text id 2076 is a format string whose {0} receives gName.
            TXTFriendDelete.text = string.Format(TextTableMain.Instance.Find_IdxRegion("2076"), gName);
            OJTFriendDelete.SetActive(true);
        }
        /// <summary>
        /// 친구 삭제하기 완료
        /// </summary>
        public void FriendDelete()
        {
            // With nothing stored the call does nothing, so a second tap after a delete is
            // ignored.
            if(delete_f_inDate != string.Empty)
            {
                BackendSignUp.instance.Social_BreakFriend(delete_f_inDate);
                // Reloads the friend list through the UIMain reference, then clears the stored
                // target.
                uiMain.friendListMng.ListGetFriends(); // 친구 > 친구 리스트 갱신
                delete_f_inDate = string.Empty;
            }
        }
    }
}
