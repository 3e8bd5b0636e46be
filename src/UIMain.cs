/*
 * Drives the home screen. Start sets the sound volumes from PlayerPrefs, refreshes the data row
 * and the gold and diamond labels, reconnects Photon if idle, then runs the daily attendance
 * check. The diamonds shown are paid TBC from Backend plus the free tbc2 column of the data row,
 * and buying gold spends the free diamonds first through TBCCunsume. The game-start and room
 * buttons show loadingWindow and hand off to NetworkManagerCustom, while alRoom is rebuilt from
 * Photon's lobby list whenever that list changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using BackEnd;
using Photon;
using UnityEngine;
using UnityEngine.UI;

namespace PelreLin
{
    /// <summary>
    /// 홈 화면: 재화 표시, 출석 체크, 게임 시작 버튼, 커스텀 방 목록, 홈 사운드
    /// </summary>
    public class UIMain : PunBehaviour
    {
        public GameObject loadingWindow;
        public FriendListMng friendListMng;
        public RankListMng rankListMng;
        public InventoryMng inventoryMng;
        public NotificationContentWindow notificationContentWindow;

        // 로비의 커스텀 방 목록 (ListInfoRoomCallaback 셀이 번호로 읽는다)
        public List<RoomInfo> alRoom = new List<RoomInfo>();

        [SerializeField] Text TXT_gold;
        [SerializeField] Text TXT_dia;
        [SerializeField] LoopVerticalScrollRect roomList;
        [SerializeField] AttendRewardMng attendRewardMng;
        [SerializeField] AudioSource homeMusic;
        [SerializeField] AudioSource clickSound;

        void Start()
        {
            HomeMusicAudioVolume();
            HomeEffectAudioVolume();
            if (homeMusic != null) homeMusic.Play();

            BackendSignUp.instance.GetTable_data();
            TapCashView();

            // Only a client that has never connected or has disconnected, as after
            // UIGame.Disconnect, calls PhotonSetting; a connection kept from an earlier scene is
            // reused.
            if (PhotonNetwork.connectionStateDetailed == ClientState.PeerCreated || PhotonNetwork.connectionStateDetailed == ClientState.Disconnected)
                NetworkManagerCustom.GetInstance().PhotonSetting();

            CheckAttend();
        }

        #region 사운드
        public void OnClickSoun()
        {
            if (clickSound != null) clickSound.Play();
        }

        public void HomeMusicAudioVolume()
        {
            // GetFloat returns 0 for a key that was never saved, so the music is silent until a
            // volume setting has been written.
            if (homeMusic != null) homeMusic.volume = PlayerPrefs.GetFloat("musicSound");
        }

        public void HomeEffectAudioVolume()
        {
            if (clickSound != null) clickSound.volume = PlayerPrefs.GetFloat("effectSound");
        }
        #endregion

        #region 재화 (골드, 다이아 = 유료 TBC + 무료 tbc2)
        int PaidTBC()
        {
            BackendReturnObject bro = Backend.TBC.GetTBC();
            // A failed TBC call counts as 0 paid diamonds, so the label and the price check then
            // see only the free amount.
            return bro.IsSuccess() ? (int)bro.GetReturnValuetoJSON()["amountTBC"] : 0;
        }

        public void TapCashView()
        {
            Data[] table = GameInfoTable.GetInstance().GetTable_Data();
            JSONObject data = GameInfoDataBase.GetInstance().GetData_data();
            if (data == null)
                return;

            // table[0] and table[1] give the column keys for gold and for free diamonds, and each
            // value is read as a string from its "S" field.
            TXT_gold.text = data[table[0].key]["S"].str;
            // For example, paid 30 and a free cell of "20" show 50; int.Parse throws if the free
            // cell is not an integer string.
            TXT_dia.text = (PaidTBC() + int.Parse(data[table[1].key]["S"].str)).ToString();
        }

        /// <summary>
        /// 다이아로 골드 구매
        /// </summary>
        public IEnumerator TBCConsumBuyGold(ShopGold item)
        {
            OnClickSoun();
            Data[] table = GameInfoTable.GetInstance().GetTable_Data();
            JSONObject data = GameInfoDataBase.GetInstance().GetData_data();
            int tbc2 = int.Parse(data[table[1].key]["S"].str);

            // Both pools count toward the price; for example, paid 5 plus free 3 is 8, which is
            // below a price of 10, so notice 1004 is shown and nothing is spent or opened.
            if (PaidTBC() + tbc2 < item.produtPriceTBC)
            {
                notificationContentWindow.WindowText(1004);
                yield break;
            }

            loadingWindow.SetActive(true);
            // Spending finishes before the gold grant starts, and the loading window stays open
            // across both steps.
            yield return StartCoroutine(TBCCunsume(tbc2, item.produtPriceTBC, data["inDate"]["S"].str));
            yield return StartCoroutine(BackendSignUp.instance.AUpdate_data_gold(item.rewardValue, true, false));
            BackendSignUp.instance.GetTable_data();
            TapCashView();
            loadingWindow.SetActive(false);
        }

        /// <summary>
        /// price 만큼 다이아 사용: 무료 tbc2 먼저, 모자라면 유료 TBC. 끝나면 data 를 다시 받아 재화 표시 갱신.
        /// </summary>
        public IEnumerator TBCCunsume(int tbc2, int price, string inDate)
        {
            // Free diamonds go first, up to the price. With tbc2 7 and price 10 this gives useFree
            // 7 and usePaid 3; with tbc2 15 it gives 10 and 0. A negative tbc2 or price gives
            // useFree 0.
            int useFree = Mathf.Clamp(tbc2, 0, Mathf.Max(0, price));
            int usePaid = price - useFree;
            BackendReturnObject bro = null;

            if (useFree > 0)
            {
                Param param = new Param();
                // Stores the free amount that is left, for example 7 - 7 = 0, in the free-diamond
                // column of the row with this inDate.
                param.Add(GameInfoTable.GetInstance().GetTable_Data()[1].key, (tbc2 - useFree).ToString());
                Backend.GameInfo.Update("data", inDate, param, (callback) => { bro = callback; });
                // Yields one frame at a time until the callback sets bro.
                while (bro == null) { yield return null; }
                if (BackendSignUp.instance.BackendIsDevelop()) Debug.LogFormat("TBCCunsume tbc2 -{0} bro {1}", useFree, bro);
            }

            if (usePaid > 0)
            {
                // bro is reset so that this wait waits for the UseTBC reply and not for the
                // earlier update's reply.
                bro = null;
                Backend.TBC.UseTBC(usePaid, "dia", (callback) => { bro = callback; });
                while (bro == null) { yield return null; }
                if (BackendSignUp.instance.BackendIsDevelop()) Debug.LogFormat("TBCCunsume TBC -{0} bro {1}", usePaid, bro);
            }

            // TBCConsumBuyGold repeats this refresh after the gold grant, so the labels are
            // updated twice on a purchase.
            BackendSignUp.instance.GetTable_data();
            TapCashView();
        }
        #endregion

        #region 출석
        /// <summary>
        /// 서버 날짜로 오늘 처음이면 attendCnt 번째 보상을 주고 하루 올려 저장, 출석창을 연다.
        /// (다 받았으면 처음부터)
        /// </summary>
        void CheckAttend()
        {
            JSONObject data = GameInfoDataBase.GetInstance().GetData_data();
            if (data == null)
                return;

            // The server time has its quotes removed, is parsed with the invariant culture and is
            // reduced to a yyyy-MM-dd string. A second visit on the same server day returns here
            // before anything is written.
            string today = DateTime.Parse(GameInfoDataBase.GetServerTime().Replace("\"", string.Empty), CultureInfo.InvariantCulture).ToString("yyyy-MM-dd");
            if (data.HasField("attendDate") && data["attendDate"]["S"].str == today)
                return;

            AttendanceReward[] attendance = GameInfoTable.GetInstance().Get_AttendanceReward();
            // attendCnt counts the days already claimed and indexes the reward array. Any value
            // out of range restarts at 0; for example, with 7 rewards a stored 7 goes back to
            // reward 0.
            int day = data.HasField("attendCnt") ? int.Parse(data["attendCnt"]["S"].str) : 0;
            if (day < 0 || day >= attendance.Length)
                day = 0;
            AttendanceReward reward = attendance[day];

            Param param = new Param();
            // day + 1 is saved even after a restart, so claiming index 6 of 7 stores 7, which the
            // next visit turns back into 0.
            param.Add("attendCnt", (day + 1).ToString());
            param.Add("attendDate", today);
            // The reward column is increased only if the row already has it; attendCnt and
            // attendDate are saved either way.
            if (data.HasField(reward.rKey))
                param.Add(reward.rKey, (int.Parse(data[reward.rKey]["S"].str) + reward.rVal).ToString());

            BackendReturnObject bro = BackendSignUp.instance.UpdateGameInfo_data(data["inDate"]["S"].str, param);
            if (BackendSignUp.instance.BackendIsDevelop()) Debug.LogFormat("출석 {0}일째 {1} +{2} bro {3}", day + 1, reward.rKey, reward.rVal, bro);
            // On a failed update nothing is refreshed and the window stays closed; attendDate was
            // not stored, so the next Start tries again.
            if (!bro.IsSuccess())
                return;

            BackendSignUp.instance.GetTable_data();
            TapCashView();

            if (attendRewardMng != null)
            {
                attendRewardMng.gameObject.SetActive(true);
                // Receives the zero-based index of the reward that was just granted.
                attendRewardMng.SetCheckAttend(day);
            }
        }
        #endregion

        #region 게임 시작, 방
        public void BTNStartMode1()
        {
            StartRandom(PlayGameMode.Mode1, false);
        }

        public void BTNStartMode2()
        {
            StartRandom(PlayGameMode.Mode2, false);
        }

        public void BTNTutorial()
        {
            StartRandom(PlayGameMode.Mode1, true);
        }

        /// <summary>
        /// Every start path sets isTutorial, so a tutorial flag from an earlier start does not
        /// carry over.
        /// </summary>
        void StartRandom(PlayGameMode mode, bool tutorial)
        {
            OnClickSoun();
            loadingWindow.SetActive(true);
            NetworkManagerCustom.GetInstance().isTutorial = tutorial;
            NetworkManagerCustom.GetInstance().StartRandomGame(mode);
        }

        /// <summary>
        /// 커스텀 방 만들기 (모드2). 이름의 공백은 지우고, 비었으면 닉네임으로.
        /// </summary>
        public void BTNCreateCustomRoom(InputField roomName)
        {
            OnClickSoun();
            // Removes only space characters, so "my room" becomes "myroom"; a name made only of
            // spaces falls back to the saved TM_playerName.
            string name = roomName.text.Replace(" ", string.Empty);
            if (string.IsNullOrEmpty(name))
                name = PlayerPrefs.GetString("TM_playerName");

            loadingWindow.SetActive(true);
            NetworkManagerCustom.GetInstance().isTutorial = false;
            NetworkManagerCustom.GetInstance().CreateCustomRoom(name);
        }

        public void BTNRoomList()
        {
            OnClickSoun();
            roomList.gameObject.SetActive(true);
            SelectGameMode();
        }

        /// <summary>
        /// 게임 모드 화면 갱신: 로비의 커스텀 방 목록을 다시 읽고, 방 목록이 열려 있으면 셀(입장 글자 포함)을 현재 언어로 다시 그린다.
        /// </summary>
        public void SelectGameMode()
        {
            alRoom.Clear();
            foreach (RoomInfo room in PhotonNetwork.GetRoomList())
            {
                // A room is listed only if its "Lobby" custom property is the string "true"; a
                // missing or non-string value gives null and the room is skipped.
                if ((room.customProperties["Lobby"] as string) == "true")
                    alRoom.Add(room);
            }

            // Cells are redrawn only while the list is visible, so BTNRoomList activates the list
            // before calling this to get the first fill.
            if (roomList != null && roomList.gameObject.activeSelf)
            {
                roomList.totalCount = alRoom.Count;
                roomList.RefillCells();
            }
        }

        /// <summary>
        /// Photon calls this when the lobby's room list changes, which keeps alRoom current.
        /// </summary>
        public override void OnReceivedRoomListUpdate()
        {
            SelectGameMode();
        }

        /// <summary>
        /// 방 목록 idx 번 방에 한 명 더 들어갈 수 있으면 입장. 안 되면 alRoom[idx] 를 지금 상태로 바꾸고 false.
        /// </summary>
        public bool CustomJoinRoom(int idx)
        {
            if (idx < 0 || idx >= alRoom.Count)
                return false;

            // The room is looked up again by name in the latest list because the cached RoomInfo
            // may be out of date; a room that no longer exists gives false.
            RoomInfo room = Array.Find(PhotonNetwork.GetRoomList(), r => r.Name == alRoom[idx].Name);
            if (room == null)
                return false;
            alRoom[idx] = room;

            // MaxPlayers 0 means no limit, so only a positive cap is checked; for example, a room
            // at 4 of 4 players is refused.
            if (!room.IsOpen || (room.MaxPlayers > 0 && room.PlayerCount >= room.MaxPlayers))
                return false;

            loadingWindow.SetActive(true);
            NetworkManagerCustom.GetInstance().isTutorial = false;
            // If JoinCustomRoom reports failure the loading window is closed again; on success it
            // stays open.
            if (NetworkManagerCustom.GetInstance().JoinCustomRoom(room.Name))
                return true;

            loadingWindow.SetActive(false);
            return false;
        }

        /// <summary>
        /// 친구 초대로 그 방에 입장
        /// </summary>
        public void FriendInvitJoinRoom(string roomName)
        {
            OnClickSoun();
            loadingWindow.SetActive(true);
            NetworkManagerCustom.GetInstance().isTutorial = false;
            if (!NetworkManagerCustom.GetInstance().JoinCustomRoom(roomName))
                loadingWindow.SetActive(false);
        }
        #endregion
    }
}
