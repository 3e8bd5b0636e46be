/*
 * Keeps one Photon manager alive across scenes that connects to the cloud, joins the lobby, asks
 * Photon which friends are online and gets the player into a room. Connection runs in a chain:
 * PhotonSetting, then OnConnectedToMaster joins the lobby, then OnJoinedLobby sends the friend
 * query. StartRandomGame, CreateCustomRoom and JoinCustomRoom each set playGameMode and call
 * SetPlayerInfo before the join request, so the nickname and "TM_activeTank" are saved before any
 * room exists. OnJoinedRoom takes the mode from the room, loads that mode's scene and hands the
 * join to its GameManager. Room failures only hide UIMain's loading window.
 */
using System;
using System.Collections;
using Photon;
using UnityEngine;
using UnityEngine.SceneManagement;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace PelreLin
{
    /// <summary>
    /// Photon connection, lobby, friends and the start of a round. One instance lives through every
    /// scene load; a copy placed in a scene that is loaded again destroys itself.
    /// </summary>
    public class NetworkManagerCustom : PunBehaviour
    {
        /// <summary>
        /// Set by the first Awake and never cleared, so GetInstance returns null until that Awake
        /// has run.
        /// </summary>
        private static NetworkManagerCustom instance;

        /// <summary>
        /// Overwritten by every room call and again in OnJoinedRoom from the room's "mode"
        /// property. Its int value indexes GetTable_GameMode in LoadGameScene.
        /// </summary>
        public PlayGameMode playGameMode = PlayGameMode.Mode1;

        public bool isTutorial = false;

        /// <summary>
        /// Cast to byte for the room size, so only values up to 255 keep their meaning. It is also
        /// the length of the room's size and score arrays.
        /// </summary>
        public int maxPlayers = 4;

        // PhotonNetwork.Instantiate 에 이름으로 넘기는 프리팹 (GetLoadCharIdx 순서)
        public GameObject[] playerPrefabs;

        public GameObject[] playerAIBot;

        // 홈 화면 미리보기용 캐릭터
        public GameObject[] playerCharStatus;

        public int homeSceneIndex = 1;

        public static NetworkManagerCustom GetInstance()
        {
            return instance;
        }

        private void Awake()
        {
            // A copy in a reloaded scene destroys its whole GameObject and returns before touching
            // instance, so the first manager and its state stay.
            if (instance != null && instance != this)
            {
                Destroy(gameObject);
                return;
            }

            instance = this;
            // The object must survive scene loads, because LoadGameScene runs as a coroutine on it
            // across SceneManager.LoadScene.
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// Connects to the region in PhotonServerSettings (none or BestRegion = the best region);
        /// the lobby is joined once the master server answers.
        /// </summary>
        public void PhotonSetting()
        {
            // 친구 찾기도 이 닉네임으로 한다
            PhotonNetwork.playerName = PlayerPrefs.GetString("TM_playerName");
            // The lobby is joined explicitly in OnConnectedToMaster instead.
            PhotonNetwork.autoJoinLobby = false;

            ServerSettings settings = PhotonNetwork.PhotonServerSettings;

            if (BackendSignUp.instance.BackendIsDevelop())
                Debug.LogFormat("PhotonSetting HostType : {0}, Region : {1}", settings.HostType, settings.PreferredRegion);

            // Application.version is passed as the Photon game version, so only clients with the
            // same app version see each other's rooms.
            if (settings.HostType == ServerSettings.HostingOption.BestRegion || settings.PreferredRegion == CloudRegionCode.none)
                PhotonNetwork.ConnectToBestCloudServer(Application.version);
            else
                PhotonNetwork.ConnectToRegion(settings.PreferredRegion, Application.version);
        }

        public override void OnConnectedToMaster()
        {
            if (BackendSignUp.instance.BackendIsDevelop())
                Debug.Log("OnConnectedToMaster : " + PhotonNetwork.CloudRegion);

            // Joining the lobby triggers OnJoinedLobby, which sends the friend query.
            PhotonNetwork.JoinLobby();
        }

        public override void OnJoinedLobby()
        {
            // The query is sent again every time the lobby is joined.
            SendFriendsListPhoton();
        }

        // ----------------------------------------------------------------
        // Friends
        // ----------------------------------------------------------------
        public void SendFriendsListPhoton()
        {
            JSONObject friends = GameInfoDataBase.GetInstance().GetAllMyFriends();
            // With no friend rows no query is sent, so PhotonNetwork.Friends keeps its previous
            // answer or stays null.
            if (friends == null || friends.Count == 0)
                return;

            string[] names = new string[friends.Count];
            for (int i = 0; i < friends.Count; i++)
            {
                // Every friend row must have nickname.S, because the query matches by the nickname
                // set as playerName.
                names[i] = friends[i]["nickname"]["S"].str;
            }

            // A false result means the request was not sent. The answer arrives later in
            // PhotonNetwork.Friends, which FriendStatus reads.
            bool sent = PhotonNetwork.FindFriends(names);

            if (BackendSignUp.instance.BackendIsDevelop())
                Debug.LogFormat("FindFriends {0} : {1}", string.Join(",", names), sent);
        }

        /// <summary>
        /// The last FindFriends answer for the friend row's nickname, or null when none came.
        /// </summary>
        public FriendInfo FriendStatus(JSONObject friendRow)
        {
            if (friendRow == null || PhotonNetwork.Friends == null)
                return null;

            string nickName = friendRow["nickname"]["S"].str;
            foreach (FriendInfo info in PhotonNetwork.Friends)
            {
                // Matches on the nickname string, because nicknames are what SendFriendsListPhoton
                // queried.
                if (info.UserId == nickName)
                    return info;
            }
            return null;
        }

        // ----------------------------------------------------------------
        // Rooms
        // ----------------------------------------------------------------
        public void StartRandomGame(PlayGameMode mode)
        {
            // Stored before the join, so NewRoomOptions uses this mode if OnPhotonRandomJoinFailed
            // ends up creating the room.
            playGameMode = mode;
            SetPlayerInfo();

            // Both keys are listed in CustomRoomPropertiesForLobby, which lets matchmaking filter
            // on them. "Lobby"="false" keeps named custom rooms, which store "true", out of random
            // matches.
            Hashtable expected = new Hashtable { { "Lobby", "false" }, { "mode", (int)mode } };
            // A false result is only a failure to send. A failed match arrives in
            // OnPhotonRandomJoinFailed.
            if (PhotonNetwork.JoinRandomRoom(expected, (byte)maxPlayers) == false)
                RoomFailed("JoinRandomRoom");
        }

        public override void OnPhotonRandomJoinFailed(object[] codeAndMsg)
        {
            if (BackendSignUp.instance.BackendIsDevelop())
                Debug.Log("OnPhotonRandomJoinFailed → CreateRoom");

            // 들어갈 방이 없으면 새로 만든다
            PhotonNetwork.CreateRoom(null, NewRoomOptions("false"), null);
        }

        public void CreateCustomRoom(string roomName)
        {
            // Named rooms are always created as Mode2.
            playGameMode = PlayGameMode.Mode2;
            SetPlayerInfo();

            if (PhotonNetwork.CreateRoom(roomName, NewRoomOptions("true"), null) == false)
                RoomFailed("CreateRoom");
        }

        public bool JoinCustomRoom(string roomName)
        {
            playGameMode = PlayGameMode.Mode2;
            SetPlayerInfo();

            // Returns whether the request was sent. A failed join arrives in
            // OnPhotonJoinRoomFailed, and the room's own "mode" replaces Mode2 in OnJoinedRoom.
            return PhotonNetwork.JoinRoom(roomName);
        }

        public override void OnPhotonCreateRoomFailed(object[] codeAndMsg)
        {
            RoomFailed("OnPhotonCreateRoomFailed");
        }

        public override void OnPhotonJoinRoomFailed(object[] codeAndMsg)
        {
            RoomFailed("OnPhotonJoinRoomFailed");
        }

        public override void OnJoinedRoom()
        {
            Hashtable props = PhotonNetwork.room.customProperties;
            // If the room has no "mode" property, the mode set locally before the join stays.
            // Convert.ToInt32 accepts whatever numeric type arrived.
            if (props.ContainsKey("mode"))
                playGameMode = (PlayGameMode)Convert.ToInt32(props["mode"]);

            if (BackendSignUp.instance.BackendIsDevelop())
                Debug.LogFormat("NetworkManagerCustom OnJoinedRoom {0}, mode {1}", PhotonNetwork.room.Name, playGameMode);

            StartCoroutine(LoadGameScene());
        }

        /// <summary>
        /// Loads the mode's scene, then hands the join to its GameManager (team, spawn).
        /// </summary>
        private IEnumerator LoadGameScene()
        {
            // PlayGameMode's int value is the row index, for example Mode2 reads row 1.
            int sceneIdx = GameInfoTable.GetInstance().GetTable_GameMode()[(int)playGameMode].sceneIdx;
            SceneManager.LoadScene(sceneIdx);

            GameManager gm = null;
            // The build-index check keeps a GameManager still present from the previous scene from
            // being taken before the new scene is active.
            while (gm == null || SceneManager.GetActiveScene().buildIndex != sceneIdx)
            {
                yield return null;
                gm = FindObjectOfType<GameManager>();
            }

            // GameManager.Start 가 먼저 돌도록 한 프레임 더
            yield return null;

            gm.OnJoinedRoom();
        }

        private RoomOptions NewRoomOptions(string lobby)
        {
            RoomOptions options = new RoomOptions();
            options.MaxPlayers = (byte)maxPlayers;
            options.IsOpen = true;
            options.IsVisible = true;
            options.CustomRoomProperties = new Hashtable
            {
                { "Lobby", lobby },
                { "mode", (int)playGameMode },
                { RoomExtensions.size, new int[maxPlayers] },
                { RoomExtensions.score, new int[maxPlayers] }
            };
            // Without these lobby-visible keys, the expected properties in StartRandomGame could
            // not match any room.
            options.CustomRoomPropertiesForLobby = new string[] { "Lobby", "mode" };
            return options;
        }

        /// <summary>
        /// Nickname for the room, and the prefab index of the saved character that
        /// GameManager.OnJoinedRoom reads from "TM_activeTank".
        /// </summary>
        private void SetPlayerInfo()
        {
            // Set again in case the saved nickname changed after PhotonSetting.
            PhotonNetwork.playerName = PlayerPrefs.GetString("TM_playerName");

            JSONObject useCharacter = GameInfoDataBase.GetInstance().GetData_UseCharacter();
            // With no used-character row, character "0" is used. GetLoadCharIdx then turns the
            // character id into the prefab index saved as a string.
            string charIdx = (useCharacter == null) ? "0" : useCharacter["_IdxCharacter"]["S"].str;
            PlayerPrefs.SetString("TM_activeTank", GameInfoTable.GetInstance().GetLoadCharIdx(charIdx).ToString());
        }

        private void RoomFailed(string what)
        {
            if (BackendSignUp.instance.BackendIsDevelop())
                Debug.Log("<color=red>" + what + " failed</color>");

            // Only the loading window is reset. playGameMode and the saved prefab index keep the
            // values set for the failed attempt.
            UIMain uiMain = FindObjectOfType<UIMain>();
            if (uiMain != null)
                uiMain.loadingWindow.SetActive(false);
        }
    }
}
