/*
 * Runs a Photon match scene. It chooses the play mode from the room's "Lobby" property, fills
 * empty team slots with AI bots on the master client, and opens or closes the room as seats fill.
 * In Mode2 it also drives a 60-second timed round through server-routed RPCs. Start splits by
 * mode: Mode1 keeps adding bots in Mode1AddAIBot, while Mode2 waits for players or bots, counts
 * down in CountStart, then broadcasts RpcGameMode2PlayStart, which stores an end time that Update
 * compares against PhotonNetwork.time. Shared state is the static instance, gameState, the
 * AIBotPlayer dictionary keyed by team slot, and the userPlayScore rows, which InitScore rebuilds
 * and ScoreSort fills and orders. Connection callbacks assign teams through the room's size
 * counters, spawn player prefabs, and refresh scores on every client.
 */
using Photon;
using System;
using System.Collections;
using System.Collections.Generic;
using PelreLin;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace PelreLin
{
    /// <summary>
    /// Most members reach shared state through GetInstance() rather than this, which is the same
    /// object as long as only one GameManager has woken.
    /// </summary>
    public class GameManager : PunBehaviour
    {
        /// <summary>
        /// Set in Awake, so GetInstance returns null until then, and the most recently woken
        /// GameManager wins.
        /// </summary>
        private static GameManager instance;

        /// <summary>
        /// Each client sets this locally, mostly from RPCs; Mode2 moves Wating, PlayCountDown,
        /// Play, GameOver, while Mode1 starts at Play or Tutorial.
        /// </summary>
        public GameState gameState;

        /// <summary>
        /// Chosen once in Start; Update, RoomOpenSetting, InitScore and RpcGameMode2PlayStart
        /// branch on it.
        /// </summary>
        public PlayGameMode gm_gameMode;

        public TeacherManager teacherMng;

        /// <summary>
        /// While its game object is active, Escape does not toggle the quit popup, and its
        /// disconnectType decides the master handoff in GameMode1_PlayerOut.
        /// </summary>
        public GameModeResultWindow gmaeMode_gameOverResult;

        public ShakeCamera shakeCamera;

        /// <summary>
        /// When true, OnDisconnectedFromPhoton loads the home scene; OnJoinedRoom sets it when the
        /// joined match is already over.
        /// </summary>
        public bool bDisconnectSceneChange = false;

        /// <summary>
        /// Only Mode2 calls ListStart on it, from InitScore.
        /// </summary>
        public ListInitScore listInitScore;

        [HideInInspector]
        public Player localPlayer;

        /// <summary>
        /// None is never assigned anywhere in this class.
        /// </summary>
        public enum GameState
        {
            Wating,
            PlayCountDown,
            Play, GameOver,
            Tutorial,
            None
        }

        [SerializeField]
        private Text TXTMode2PlayerWait;

        /// <summary>
        /// Holds the room name only for a custom Mode2 room; it is cleared in every other case.
        /// </summary>
        [SerializeField]
        public Text TXTRoomNameField;

        /// <summary>
        /// An absolute PhotonNetwork.time at which the Mode2 round ends, not a duration; starting
        /// at server time 1000.0 stores 1060.0.
        /// </summary>
        [SerializeField]
        public double play60Second;

        public UIGame uiGame;

        /// <summary>
        /// Indexed by team slot; GetTeamFill and IsGameOver loop over teams.Length, so the room's
        /// size and score arrays need at least that many entries or the indexing throws.
        /// </summary>
        public Team[] teams;

        /// <summary>
        /// Keyed by team slot 0..MaxPlayers-1; bots count toward occupied seats in RoomPlayerCount,
        /// RoomOpenSetting, CountStart and the waiting text.
        /// </summary>
        public Dictionary<int, PlayerAIBot> AIBotPlayer = new Dictionary<int, PlayerAIBot>();

        // Room option
        [SerializeField]
        private bool roomIsOpen;

        public short myScore = 1;

        /// <summary>
        /// IsGameOver ends the match once any team's room score reaches this value.
        /// </summary>
        public int maxScore = 30;

        // How many seconds the player will need to wait while dead
        public int respawnTime = 5;

        /// <summary>
        /// Each row is a string[3] of {id, nickname, score}; human rows use the Photon player ID,
        /// bot rows use slot+1.
        /// </summary>
        public List<string[]> userPlayScore = new List<string[]>();

        // Vibration
        private bool option_vibration = true;

        /// <summary>
        /// Stops Update from sending the time-over RPC every frame; FailGameOverRpc clears it one
        /// second later if the state did not become GameOver.
        /// </summary>
        private bool bRpcCallGameOver = false;

        // ----------------------------------------------------------------
        // sys
        // ----------------------------------------------------------------
        private void Awake()
        {
            // Photon sends outgoing messages 30 times a second and serializes observed views 20
            // times a second.
            PhotonNetwork.sendRate = 30;
            PhotonNetwork.sendRateOnSerialize = 20;
            // Keeps the device screen from dimming during a match.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            instance = this;

            if(BackendSignUp.instance.BackendIsDevelop())
                Debug.LogFormat("sendRate:{0}, sendRateOnSerialize  {1}", PhotonNetwork.sendRate, PhotonNetwork.sendRateOnSerialize);
        }

        public static GameManager GetInstance()
        {
            return instance;
        }

        public static bool isMaster()
        {
            return PhotonNetwork.isMasterClient;
        }

        // Use this for initialization
        private IEnumerator Start()
        {
            // Only a stored value of exactly 1 enables vibration, and a missing key reads as 0, so
            // the true default is replaced here.
            option_vibration = PlayerPrefs.GetInt("vibration") == 1;

            PlayGameMode gMode = NetworkManagerCustom.GetInstance().playGameMode;

            if (BackendSignUp.instance.BackendIsDevelop())
                Debug.Log("isCustom Room ? : " + PhotonNetwork.room.customProperties["Lobby"]);

            // 커스텀 룸 입장시
            if ((string)PhotonNetwork.room.customProperties["Lobby"] == "true")
                gMode = PlayGameMode.Mode2;

            GameMode table_GameMode = GameInfoTable.GetInstance().GetTable_GameMode()[(int)gMode];

            gm_gameMode = gMode;

            //Mode1
            if (gMode == PlayGameMode.Mode1)
            {
                // 튜토리얼
                if (NetworkManagerCustom.GetInstance().isTutorial) {
                    // Tutorial state makes GameMode1_PlayerOut return without showing results.
                    GameManager.instance.gameState = GameState.Tutorial;
                } else {
                    GameManager.instance.gameState = GameState.Play;
                }

                // Mode1 has no waiting panel, room name or round timer, so all three are hidden or
                // cleared.
                TXTMode2PlayerWait.transform.parent.gameObject.SetActive(false);

                TXTRoomNameField.text = string.Empty;

                uiGame.textPlayTime.transform.parent.gameObject.SetActive(false);

                BackendSignUp.instance.UserFreeInfoSend(false, false);

                // Starts on every client, but the loop only acts while this client is master, so
                // bots keep being added after a master handoff.
                StartCoroutine(this.Mode1AddAIBot());

            }
            else if (gMode == PlayGameMode.Mode2)
            {
                uiGame.textPlayTime.transform.parent.gameObject.SetActive(true);

                TXTMode2PlayerWait.transform.parent.gameObject.SetActive(true);

                BackendSignUp.instance.UserFreeInfoSend(false, false);

                // Runs on every client and refreshes the waiting text until the state leaves
                // Wating.
                StartCoroutine(GameMode2WatingPlayer());

                // Non-master clients stop here and follow the master only through the RPCs it
                // sends.
                if (isMaster() == false)
                    yield break;

                TXTRoomNameField.text = string.Empty;

                // 랜덤으로 들어왔다.
                if ((string)PhotonNetwork.room.customProperties["Lobby"] == "false")
                {
                    // 룸에 들어오지 못해서 AI 생성
                    yield return YieldInstructionCache.WaitForSeconds(UnityEngine.Random.Range(3, 6));
                    // Each call places at most one bot in the first free slot, so three calls fill
                    // up to three empty seats.
                    NewAddAIBotPlayer();

                    yield return YieldInstructionCache.WaitForSeconds(UnityEngine.Random.Range(1, 6));
                    NewAddAIBotPlayer();
                    yield return YieldInstructionCache.WaitForSeconds(UnityEngine.Random.Range(1, 6));
                    NewAddAIBotPlayer();

                    // Closing and hiding the room after the bots are placed stops more humans from
                    // joining before the countdown.
                    PhotonNetwork.room.IsOpen = false;
                    PhotonNetwork.room.IsVisible = false;

                    yield return StartCoroutine(CountStart());
                }
                else
                {
                    // A custom room shows its name and polls once a second until every seat holds
                    // a human; bots are not added here.
                    TXTRoomNameField.text = PhotonNetwork.room.name;

                    // 커스텀룸에 입장하였고 maxPlayer가 다 찰때까지 기다린다.
                    while (PhotonNetwork.room.PlayerCount < PhotonNetwork.room.MaxPlayers)
                    {
                        yield return new WaitForSeconds(1);
                    }

                    PhotonNetwork.room.IsOpen = false;
                    PhotonNetwork.room.IsVisible = false;

                    yield return StartCoroutine(CountStart());
                }

                // Routing through the server delivers the start after the countdown RPCs on every
                // client, master included.
                photonView.RPC("RpcGameMode2PlayStart", PhotonTargets.AllViaServer);
            }
        }

        /// <summary>
        /// Sets Wating, shows 60, and each frame formats text "2096" with humans plus bots and the
        /// seat limit; the loop ends when RpcStartCountDown sets PlayCountDown.
        /// </summary>
        private IEnumerator GameMode2WatingPlayer()
        {
            GameManager.instance.gameState = GameState.Wating;
            this.uiGame.PlayTimeLabel(60);

            while (GameManager.instance.gameState == GameState.Wating)
            {
                if (PhotonNetwork.room != null)
                {
                    this.TXTMode2PlayerWait.text = string.Format(TextTableMain.Instance.Find_IdxRegion("2096"), PhotonNetwork.room.PlayerCount + this.AIBotPlayer.Count, PhotonNetwork.room.MaxPlayers);
                }
                yield return null;
            }
        }

        /// <summary>
        /// Sends counts 5, 4, 3, 2, 1, 0, one second apart: six RPCs over about six seconds, with
        /// the live seat count attached.
        /// </summary>
        private IEnumerator CountStart()
        {
            int countdown = 5;

            while (countdown >= 0)
            {
                photonView.RPC("RpcStartCountDown", PhotonTargets.AllViaServer, (short)countdown, (short)(PhotonNetwork.room.PlayerCount + AIBotPlayer.Count));
                countdown--;
                yield return new WaitForSeconds(1);
            }
        }

        /// <summary>
        /// Called from outside this class; it does nothing while the vibration option is off.
        /// </summary>
        public void Vibrate()
        {
            if (option_vibration)
            {
                Handheld.Vibrate();
            }
        }

        /// <summary>
        /// Seats in use: humans in the room plus registered bots; for example 2 humans and 1 bot
        /// gives 3.
        /// </summary>
        private int RoomPlayerCount()
        {
            return PhotonNetwork.room.PlayerCount + AIBotPlayer.Count;
        }

        /// <summary>
        /// Loops for as long as the component runs, waiting one frame at a time while this client
        /// is not master or no bot is needed.
        /// </summary>
        private IEnumerator Mode1AddAIBot()
        {
            while (true)
            {
                if (PhotonNetwork.isMasterClient)
                {
                    // Adds bots only while a seat is free, the match is not over and the room is
                    // still listed.
                    if (RoomPlayerCount() < PhotonNetwork.room.MaxPlayers && GetInstance().gameState != GameState.GameOver && PhotonNetwork.room.IsVisible)
                    {
                        // The float Random.Range includes both ends, giving a 3.0 to 5.0 second
                        // delay before a bot joins.
                        yield return new WaitForSeconds(UnityEngine.Random.Range(3f, 5f));

                        // Mastership or seat counts can change during the wait, so both are
                        // checked again.
                        if (PhotonNetwork.isMasterClient)
                        {
                            if (RoomPlayerCount() < PhotonNetwork.room.MaxPlayers)
                            {
                                // Closing the room for one second keeps a human from taking the
                                // seat while the bot is being spawned.
                                PhotonNetwork.room.IsOpen = false;

                                yield return new WaitForSeconds(1f);

                                if (PhotonNetwork.isMasterClient && RoomPlayerCount() < PhotonNetwork.room.MaxPlayers)
                                {
                                    NewAddAIBotPlayer();
                                }
                            }

                            // Reopens the room if seats remain after the bot was added, or keeps
                            // it closed if it is full.
                            RoomOpenSetting();
                        }
                    }
                    else
                    {
                        yield return null;
                    }
                }
                else
                {
                    yield return null;
                }
            }
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (this.gmaeMode_gameOverResult.gameObject.activeSelf == false)
                {
                    // Escape toggles the quit popup, but only while the result window is hidden.
                    this.uiGame.GBJPOPGameQuit.SetActive(!this.uiGame.GBJPOPGameQuit.activeSelf);
                }
            }

            if (PhotonNetwork.isMasterClient)
            {
                // Mirrors the room's open flag into the serialized field each frame on the master.
                roomIsOpen = PhotonNetwork.room.IsOpen;
            }

            if (gm_gameMode == PlayGameMode.Mode2 && GetInstance().gameState == GameState.Play)
            {
                // Remaining time is the stored end time minus synchronized server time, clamped at
                // 0; an end of 1060.0 at time 1042.5 leaves 17.5.
                double remain60Sec = play60Second - PhotonNetwork.time;
                if (remain60Sec <= 0)
                    remain60Sec = 0;
                // Only the master ends the round, and only once; it sets GameOver locally before
                // the RPC so this block stops running at once.
                if(isMaster() && remain60Sec<=0 && bRpcCallGameOver == false)
                {
                    GameManager.instance.gameState = GameState.GameOver;
                    photonView.RPC("RpcGameMode2_PlayTimeOver", PhotonTargets.AllViaServer);
                    bRpcCallGameOver = true;
                    Invoke("FailGameOverRpc", 1);
                }
                // Runs on every client each frame of Play, so the timer follows server time even
                // though only the master ends the round.
                this.uiGame.PlayTimeLabel(remain60Sec);
            }
        }

        /// <summary>
        /// Acts only on the master in Mode1. During play the room is open only while seats are
        /// free: with 4 seats, 2 humans and 1 bot it opens, and with 3 humans and 1 bot it closes.
        /// After GameOver it is closed and hidden.
        /// </summary>
        public void RoomOpenSetting()
        {
            if (PhotonNetwork.isMasterClient && gm_gameMode == PlayGameMode.Mode1) // 모드 체크
            {
                if (GetInstance().gameState != GameState.GameOver)
                {
                    int pMaxCnt = PhotonNetwork.room.MaxPlayers;
                    int pCnt = PhotonNetwork.room.PlayerCount + AIBotPlayer.Count;
                    if (BackendSignUp.instance.BackendIsDevelop())
                    {
                        Debug.Log("playerMaxCnt : " + pMaxCnt + ", playerCnt : " + PhotonNetwork.room.PlayerCount + ", botCnt : " + GetInstance().AIBotPlayer.Count);
                    }

                    if (pMaxCnt <= pCnt)
                    {
                        if (BackendSignUp.instance.BackendIsDevelop())
                        {
                            Debug.Log("최대 인원 가득 방 입장X");
                        }
                        PhotonNetwork.room.IsOpen = false;
                    }
                    else
                    {
                        if (BackendSignUp.instance.BackendIsDevelop())
                        {
                            Debug.Log("최대 인원 부족 방 입장O");
                        }
                        PhotonNetwork.room.IsOpen = true;
                    }
                }
                else if (GetInstance().gameState == GameState.GameOver)
                {
                    GetInstance().gameState = GameState.GameOver;
                    PhotonNetwork.room.IsOpen = false;
                    PhotonNetwork.room.IsVisible = false;
                }
            }
        }

        // Gameover
        private void FailGameOverRpc()
        {
            if(gameState != GameState.GameOver)
            {
                bRpcCallGameOver = false;
            }
        }

        /// <summary>
        /// Broadcasts the removal by nickname so every client updates its own bot dictionary.
        /// </summary>
        public void AIBotRemove(int team_idx, string nick_name)
        {
            photonView.RPC("PRCAIBotRemove", PhotonTargets.AllViaServer, team_idx, nick_name);
        }

        /// <summary>
        /// Scans slots 0..MaxPlayers-1 for a bot with this nickname that is in the Die state and
        /// handles only the first match; a living bot with that name is left alone. The master
        /// destroys the networked object and lowers the size of the passed team_idx, every client
        /// drops its dictionary entry, and then each client rebuilds and re-sorts its scores.
        /// </summary>
        [PunRPC]
        protected virtual void PRCAIBotRemove(int team_idx, string nick_name)
        {
            int maxCnt = PhotonNetwork.room.MaxPlayers;

            for (int x=0; x<maxCnt; x++)
            {
                if (AIBotPlayer.ContainsKey(x))
                {
                    if (nick_name == this.AIBotPlayer[x].AI_nickName)
                    {
                        if (this.AIBotPlayer[x].playerAniState == PlayerAniState.Die)
                        {
                            if (PhotonNetwork.isMasterClient)
                            {
                                // AI BOT 삭제
                                PhotonNetwork.Destroy(AIBotPlayer[x].gameObject);
                            }

                            AIBotPlayer.Remove(x);

                            // AI BOT 제거
                            if (PhotonNetwork.isMasterClient)
                                PhotonNetwork.room.AddSize(team_idx, -1);

                            break;
                        }
                    }
                }
            }

            GetInstance().InitScore();
            GetInstance().ScoreSort();
        }

        /// <summary>
        /// Sets Wating and shows the player count given by the caller against the room's seat
        /// limit.
        /// </summary>
        [PunRPC]
        protected virtual void RpcPlayerWaiting(short playerCnt)
        {
            if (BackendSignUp.instance.BackendIsDevelop())
            {
                Debug.Log("[PunRPC] RpcPlayerWaiting");
            }
            GetInstance().gameState = GameState.Wating;
            TXTMode2PlayerWait.text = string.Format(TextTableMain.Instance.Find_IdxRegion("2096"), playerCnt, PhotonNetwork.room.MaxPlayers);
            this.uiGame.PlayTimeLabel(60);
        }

        /// <summary>
        /// A count above zero sets PlayCountDown and shows text "2097" with the count; the final 0
        /// leaves state and text for RpcGameMode2PlayStart to change.
        /// </summary>
        [PunRPC]
        protected virtual void RpcStartCountDown(short count, short playerCnt)
        {
            if (BackendSignUp.instance.BackendIsDevelop())
            {
                Debug.Log("[PunRPC] RpcStartCountDown");
            }

            if (count > 0)
            {
                GetInstance().gameState = GameState.PlayCountDown;
                this.uiGame.PlayTimeLabel(60);
                TXTMode2PlayerWait.text = string.Format(TextTableMain.Instance.Find_IdxRegion("2097"), count);
            }
        }

        /// <summary>
        /// Each client computes the end time from its own PhotonNetwork.time, which is synchronized
        /// server time, so end times agree across clients; the label briefly shows the absolute
        /// value until Update replaces it with the remaining time.
        /// </summary>
        [PunRPC]
        protected virtual void RpcGameMode2PlayStart()
        {
            if (BackendSignUp.instance.BackendIsDevelop())
            {
                Debug.Log("[PunRPC] RpcGameMode2PlayStart");
            }
            GetInstance().gameState = GameState.Play;
            TXTMode2PlayerWait.text = string.Empty;
            if (gm_gameMode == PlayGameMode.Mode2)
            {
                play60Second = PhotonNetwork.time + 60;
                this.uiGame.PlayTimeLabel(play60Second);
            }
        }

        /// <summary>
        /// Returns at once in Tutorial. Otherwise it waits one second, and when the result window's
        /// disconnectType is ReGameEndVideoPlay a master hands mastership to the next player, or
        /// closes and hides the room if it is the last player, before showing the results.
        /// </summary>
        public IEnumerator GameMode1_PlayerOut()
        {
            if (GetInstance().gameState == GameState.Tutorial)
            {
                yield break;
            }

            if (BackendSignUp.instance.BackendIsDevelop())
            {
                Debug.Log("<color=red>GameMode1_PlayerOut</color>");
            }

            yield return YieldInstructionCache.WaitForSeconds(1f);

            if(gmaeMode_gameOverResult.disconnectType == DisconnectType.ReGameEndVideoPlay)
            {
                if (PhotonNetwork.isMasterClient)
                {
                    if (PhotonNetwork.room.PlayerCount > 1)
                    {
                        PhotonNetwork.SetMasterClient(PhotonNetwork.masterClient.GetNext());
                    }
                    else if (PhotonNetwork.room.PlayerCount == 1)
                    {
                        PhotonNetwork.room.IsOpen = false;
                        PhotonNetwork.room.IsVisible = false;
                    }
                }
            }

            this.uiGame.GBJPOPGameQuit.gameObject.SetActive(false);
            this.gmaeMode_gameOverResult.gameObject.SetActive(true);
            this.gmaeMode_gameOverResult.SetData();
        }

        /// <summary>
        /// Runs on every client: sets GameOver, zeroes the timer and shows the result window one
        /// second later.
        /// </summary>
        [PunRPC]
        protected virtual void RpcGameMode2_PlayTimeOver()
        {
            if (BackendSignUp.instance.BackendIsDevelop())
            {
                Debug.Log("RPC RpcGameMode2_PlayTimeOver");
            }

            GetInstance().gameState = GameState.GameOver;
            this.uiGame.PlayTimeLabel(0);

            StartCoroutine(GameMode2_GameOverUI());

        }

        private IEnumerator GameMode2_GameOverUI()
        {
            yield return new WaitForSeconds(1);

            this.uiGame.GBJPOPGameQuit.gameObject.SetActive(false);
            this.gmaeMode_gameOverResult.gameObject.SetActive(true);
            this.gmaeMode_gameOverResult.SetData();
        }

        
        /// <summary>
        /// Polls each frame until the active scene is the mode's scene, then runs the connect
        /// handler for the local player so the master gets a team and spawns like any joiner.
        /// </summary>
        private IEnumerator WaitForSceneChange()
        {
            while (SceneManager.GetActiveScene().buildIndex != LoadSceneIdx())
            {
                yield return null;
            }
            this.OnPhotonPlayerConnected(PhotonNetwork.player);
        }

        private int LoadSceneIdx()
        {
            // Reads the network manager's mode, not gm_gameMode, to look up the scene index in the
            // game mode table.
            int mode = (int)NetworkManagerCustom.GetInstance().playGameMode;
            GameMode GMTable = GameInfoTable.GetInstance().GetTable_GameMode()[mode];
            return GMTable.sceneIdx;
        }

        /// <summary>
        /// The joining client stores its AIdx in OnJoinedRoom as its saved index plus one, so 0
        /// means the value has not arrived yet; once it has, the spawn RPC goes only to that
        /// player.
        /// </summary>
        IEnumerator NewPlayerCreate(PhotonPlayer player)
        {
            while (player.GetAIdx() == 0)
            {
                if (BackendSignUp.instance.BackendIsDevelop())
                    Debug.Log("<color=yellow> while ASD :" + player.GetAIdx() + "</color>");

                yield return null;
            }

            if (BackendSignUp.instance.BackendIsDevelop())
                Debug.Log("<color=yellow> AnimalIDX :" + player.GetAIdx() + "</color>");

            photonView.RPC("RPCAddPlayer", player, player.GetAIdx());
        }

        /// <summary>
        /// Runs on the joining client, which owns the prefab it instantiates. AIdx is 1-based, so a
        /// saved "2" becomes AIdx 3 and picks playerPrefabs[2]. The master sets the team before
        /// this RPC is sent, so the teams index is valid; a missing spawn falls back to the origin.
        /// </summary>
        [PunRPC]
        private void RPCAddPlayer(int a_idx)
        {
            if (BackendSignUp.instance.BackendIsDevelop())
                Debug.Log("[PunRPC] RPCAddPlayer : " + (a_idx - 1));

            Transform startPos = GetInstance().teams[PhotonNetwork.player.GetTeam()].spawn;

            if (startPos != null)
            {
                if (BackendSignUp.instance.BackendIsDevelop())
                    Debug.Log("startPos : " + startPos.position + ", slot : " + PhotonNetwork.player.GetTeam());

                PhotonNetwork.Instantiate(NetworkManagerCustom.GetInstance().playerPrefabs[a_idx - 1].name, startPos.position, startPos.rotation, 0);
            }
            else
            {
                if (BackendSignUp.instance.BackendIsDevelop())
                    Debug.Log("err startPos : " + Vector3.zero + ", slot : " + PhotonNetwork.player.GetTeam());

                PhotonNetwork.Instantiate(NetworkManagerCustom.GetInstance().playerPrefabs[a_idx - 1].name, Vector3.zero, Quaternion.identity, 0);
            }
        }

        // ----------------------------------------------------------------
        // Score
        // ----------------------------------------------------------------
        public void InitScore()
        {
            // Once the match is over the table is no longer rebuilt, so the final scores stay.
            if (GetInstance().gameState == GameState.GameOver)
                return;

            // Rows are rebuilt from the current players and bots with score "0"; ScoreSort fills
            // in the real scores afterward.
            userPlayScore.Clear();

            PhotonPlayer[] players = PhotonNetwork.playerList;
            for (int i = 0; i < players.Length; i++)
            {
                string[] tempScore = new string[]
                {
                    players[i].ID.ToString(),
                    players[i].NickName.ToString(),
                    "0"
                };
                userPlayScore.Add(tempScore);
            }

            // 팀원이 0명 이상일때 = 봇이 있을때
            if (AIBotPlayer.Count > 0)
            {
                // Bot rows use slot+1 as their id and the bot's nickname for later matching.
                for (int j = 0; j < NetworkManagerCustom.GetInstance().maxPlayers; j++)
                {
                    if (AIBotPlayer.ContainsKey(j))
                    {
                        string[] tempScore = new string[]
                        {
                            (j + 1).ToString(), // bot idx // team_idx
                            AIBotPlayer[j].AI_nickName,
                            "0"
                        };

                        userPlayScore.Add(tempScore);
                    }
                }
            }

            // 모드 2 일 경우.
            if (gm_gameMode == PlayGameMode.Mode2)
            {
                listInitScore.ListStart();
            }

            // Player and bot counts may have changed, so the room's open state is re-evaluated.
            RoomOpenSetting();
        }

        /// <summary>
        /// Copies live scores into rows by nickname, humans from GetScore and bots from aiScore. It
        /// then orders rows by numeric id ascending, then by score descending; scores 3, 7, 5 come
        /// out 7, 5, 3.
        /// </summary>
        public void ScoreSort()
        {
            PhotonPlayer[] players = PhotonNetwork.playerList;
            for (int i = 0; i < players.Length; i++)
            {
                string pName = players[i].NickName.ToString();

                for (int j = 0; j < userPlayScore.Count; j++)
                {
                    if (pName == userPlayScore[j][1])
                    {
                        userPlayScore[j][2] = players[i].GetScore().ToString();
                    }
                }
            }

            // 팀원이 0명 이상일때 = 봇이 있을때
            if (AIBotPlayer.Count > 0)
            {
                for (int j = 0; j < NetworkManagerCustom.GetInstance().maxPlayers; j++)
                {
                    if (AIBotPlayer.ContainsKey(j))
                    {
                        for (int k = 0; k < userPlayScore.Count; k++)
                        {
                            if (AIBotPlayer[j].AI_nickName == userPlayScore[k][1])
                            {
                                userPlayScore[k][2] = AIBotPlayer[j].aiScore.ToString();
                            }
                        }
                    }
                }
            }

            // 저장 순서 ID로 정렬
            GetInstance().userPlayScore.Sort(
                        delegate (string[] x, string[] y)
                        {
                            return int.Parse(x[0]).CompareTo(int.Parse(y[0]));
                        });

            // 순위 ScoreSORT
            userPlayScore.Sort(
                delegate (string[] x, string[] y)
                {
                    return double.Parse(y[2]).CompareTo(double.Parse(x[2]));
                });
        }

        // AI Bot Player List 넣었다빼기
        public void AddAIData(int teamIdx, PlayerAIBot bot)
        {
            // Registers a bot under its team slot; a non-null bot already in that slot is
            // network-destroyed and replaced.
            Dictionary<int, PlayerAIBot> aiBots = GetInstance().AIBotPlayer;

            if (aiBots.ContainsKey(teamIdx))
            {
                if (aiBots[teamIdx] != null)
                {
                    PhotonNetwork.Destroy(aiBots[teamIdx].gameObject);
                }
                GetInstance().AIBotPlayer[teamIdx] = bot;
            }
            else
            {
                GetInstance().AIBotPlayer.Add(teamIdx, bot);
            }
        }

        /// <summary>
        /// Master only. It starts from every slot 0..MaxPlayers-1, drops slots held by humans,
        /// drops slots held by bots, then places one bot in the lowest slot left. With 4 seats,
        /// humans in 0 and 2 and a bot in 1, slot 3 is chosen.
        /// </summary>
        public void NewAddAIBotPlayer()
        {
            if (PhotonNetwork.isMasterClient == false)
                return;

            Dictionary<int, PlayerAIBot> aiBots = GetInstance().AIBotPlayer;
            List<short> noPlayerTeam = new List<short>();

            for (int teamIdx = 0; teamIdx < PhotonNetwork.room.MaxPlayers; teamIdx++)
            {
                noPlayerTeam.Add((short)teamIdx);
            }

            for (int p=0; p < PhotonNetwork.playerList.Length; p++)
            {
                int playerTeam = PhotonNetwork.playerList[p].GetTeam();

                // Each slot appears once in the list, so at most one entry is removed per player.
                for (int i = 0; i < noPlayerTeam.Count; i++)
                {
                    if (noPlayerTeam[i] == playerTeam)
                    {
                        noPlayerTeam.RemoveAt(i);
                    }
                }
            }

            for(int i=0; i<noPlayerTeam.Count; i++)
            {
                if (BackendSignUp.instance.BackendIsDevelop())
                {
                    Debug.Log("유저 제외한 자리 [" + i + "] : " + noPlayerTeam[i]);
                }
            }

            // Each pass removes at most one bot-held slot and then breaks, and there are
            // MaxPlayers passes, enough to clear every slot that holds a bot.
            for(int i=0; i< PhotonNetwork.room.MaxPlayers; i++)
            {
                for (int j = 0; j < noPlayerTeam.Count; j++)
                {
                    int teamIdx = noPlayerTeam[j];

                    if (aiBots.ContainsKey(teamIdx))
                    {
                        if (BackendSignUp.instance.BackendIsDevelop())
                        {
                            Debug.Log("현재 " + teamIdx + " 자리에는 AI가 있다(RemoveAt)");
                        }

                        noPlayerTeam.RemoveAt(j);
                        break;
                    }
                }
            }

            // 현재 가장 사람이 적은 팀에 AI 자리 배정
            int t_index = GetInstance().GetTeamFill();

            if (BackendSignUp.instance.BackendIsDevelop())
                Debug.Log("OnPhotonPlayerConnecte d teamIndex : " + t_index);

            if (noPlayerTeam.Count > 0)
            {
                short AITeamIdx = noPlayerTeam[0];
                // The team size is raised before spawning so other seat counts include the new bot
                // at once.
                PhotonNetwork.room.AddSize(AITeamIdx, 1);
                // The integer Random.Range excludes its maximum, giving a character index from 0
                // to limit-1.
                short AICharIdx = (short)UnityEngine.Random.Range(0, GameInfoTable.GetInstance().GetTable_Character().limit);

                if (BackendSignUp.instance.BackendIsDevelop())
                    Debug.Log("<color=yellow>" + AITeamIdx + "자리에 AI <CHAR IDX [" + AICharIdx + "]> 생성한다</color>");

                SpawnAIBotPlayer(AITeamIdx, AICharIdx);
            }

            GetInstance().RoomOpenSetting();
        }

        /// <summary>
        /// InstantiateSceneObject makes the bot a room object that belongs to the room rather than
        /// to one player.
        /// </summary>
        private void SpawnAIBotPlayer(short AITeamIdx, short AICharIdx)
        {
            if (PhotonNetwork.isMasterClient == false)
                return;

            // AI BOT CREATE
            if (BackendSignUp.instance.BackendIsDevelop())
                Debug.Log("[PunRPC]RPCAddAIBotPlayer");

            // The bot spawns at its team slot's spawn point and rotation.
            Transform startPos = GetInstance().teams[AITeamIdx].spawn;

            // The random character index is mapped through the game info table to the index in the
            // bot prefab array.
            short LocalLoadCharIdx = (short)GameInfoTable.GetInstance().GetLoadCharIdx(AICharIdx.ToString());

            GameObject AIBot = PhotonNetwork.InstantiateSceneObject(NetworkManagerCustom.GetInstance().playerAIBot[LocalLoadCharIdx].name, startPos.position, startPos.rotation, 0, null);

            // 자리 정해진 이후에 MasterClient가 세팅해줌
            if (PhotonNetwork.isMasterClient)
            {
                // The bot learns its slot and character only after it has been instantiated in its
                // place.
                AIBot.GetComponent<PlayerAIBot>().AIBotCharacterStatus(AITeamIdx, AICharIdx);
            }
        }

        /// <summary>
        /// Returns the lowest index among the teams with the fewest members; sizes [1,0,0,1] give
        /// 1, and a tie keeps the earlier team.
        /// </summary>
        public int GetTeamFill()
        {
            int[] sizes = PhotonNetwork.room.GetSize();
            int slot = 0;
            int minTeamSize = sizes[0];

            for (int c = 0; c < teams.Length; c++)
            {
                if (sizes[c] < minTeamSize)
                {
                    minTeamSize = sizes[c];
                    slot = c;
                }
            }
            return slot;
        }

        /// <summary>
        /// Without a BoxCollider this returns the spawn point itself. With one, it keeps the box's
        /// y and draws up to 10 random x,z samples inside the bounds until one is contained,
        /// returning the last sample if none is.
        /// </summary>
        public Vector3 GetSpawnPosition(int teamIndex)
        {
            Vector3 result = teams[teamIndex].spawn.position;

            BoxCollider box = teams[teamIndex].spawn.GetComponent<BoxCollider>();
            if (box != null)
            {
                Vector3 boxPos = box.transform.position;
                result.y = boxPos.y;

                int safetyCount = 10;
                do
                {
                    result.x = UnityEngine.Random.Range(box.bounds.min.x, box.bounds.max.x);
                    result.z = UnityEngine.Random.Range(box.bounds.min.z, box.bounds.max.z);

                    safetyCount--;
                }
                while (box.bounds.Contains(result) == false && safetyCount > 0);
            }

            return result;
        }

        /// <summary>
        /// True once any team's room score reaches maxScore; with maxScore 30, scores [12,30] end
        /// the match.
        /// </summary>
        public bool IsGameOver()
        {
            bool result = false;
            int[] score = PhotonNetwork.room.GetScore();

            for (int c = 0; c < teams.Length; c++)
            {
                if (score[c] >= maxScore)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// localPlayer.killedBy must already be set. The death counter text is parsed as an int and
        /// raised by one, the killer's name and team colour the death text, and then the respawn
        /// countdown starts.
        /// </summary>
        public void DisplayDeath(bool skipAd = false)
        {
            Player killer = localPlayer.killedBy.GetComponent<Player>();

            uiGame.killCounter[1].text = (int.Parse(uiGame.killCounter[1].text) + 1).ToString();
            uiGame.killCounter[1].GetComponent<Animator>().Play("Animation");
            uiGame.SetDeathText(killer.GetView().GetName(), teams[killer.GetView().GetTeam()]);

            StartCoroutine(SpawnRoutine());
        }

        /// <summary>
        /// Counts down respawnTime seconds of Time.time, updating the delay label each frame, then
        /// hides the death screen and asks the local player to respawn.
        /// </summary>
        private IEnumerator SpawnRoutine()
        {
            float targetTime = Time.time + respawnTime;
            while (targetTime - Time.time > 0)
            {
                uiGame.SetSpawnDelay(targetTime - Time.time);
                yield return null;
            }

            // Canvas DeathScreen disable
            uiGame.DisableDeath();

            localPlayer.CmdRespawn();
        }

        // ----------------------------------------------------------------
        // Photon
        // ----------------------------------------------------------------
        
        private void OnDestroy()
        {
        }

        /// <summary>
        /// The master places the newcomer on the least-filled team, raises that team's size, starts
        /// the spawn handshake, refreshes each bot and re-checks the room state. Every client then
        /// rebuilds its score rows.
        /// </summary>
        public override void OnPhotonPlayerConnected(PhotonPlayer player)
        {
            if (BackendSignUp.instance.BackendIsDevelop())
                Debug.LogFormat("MaxPlayer[{0}], TotalPlayer[{1}], 새로운 플레이어가 접속하였다. {2}", PhotonNetwork.room.MaxPlayers, PhotonNetwork.playerList.Length, player.NickName);

            if (isMaster())
            {
                if (BackendSignUp.instance.BackendIsDevelop())
                    Debug.Log("<color=yellow> OnPhotonPlayerConnecte d </color>");

                if (PhotonNetwork.isMasterClient == false)
                    return;

                // The team is set before NewPlayerCreate starts, because RPCAddPlayer indexes
                // teams by the player's team.
                int teamIndex = GetInstance().GetTeamFill();
                PhotonNetwork.room.AddSize(teamIndex, 1);
                player.SetTeam(teamIndex);

                if (BackendSignUp.instance.BackendIsDevelop())
                    Debug.Log("player.GetAIdx() : " + player.GetAIdx());

                player.Clear();

                if (BackendSignUp.instance.BackendIsDevelop())
                    Debug.Log("<color=yellow> player.GetTeam() : " + player.GetTeam() +
                    ", GetSize() : " + PhotonNetwork.room.GetSize() + ", teamIndex : " + teamIndex +
                    ", player.NickName : " + player.NickName + ", AIBotCount : " + GetInstance().AIBotPlayer.Count + "</color>");

                StartCoroutine(NewPlayerCreate(player));

                // Each existing bot is told to update its status for the new player.
                for (int slot = 0; slot < PhotonNetwork.room.MaxPlayers; slot++)
                {
                    if (GetInstance().AIBotPlayer.ContainsKey(slot))
                    {
                        GetInstance().AIBotPlayer[slot].NewPlayerAIBotStatusSetting();
                    }
                }

                GetInstance().RoomOpenSetting();

                GetInstance().teacherMng.TeacherParts();
            }

            InitScore();
        }

        /// <summary>
        /// If a team score already reached maxScore, the client marks a scene change and
        /// disconnects instead of playing.
        /// </summary>
        public override void OnJoinedRoom()
        {
            if (BackendSignUp.instance.BackendIsDevelop())
                Debug.Log("<color=red> ------------------- OnJoinedRoom ------------------- </color>");

            if (GetInstance() && GetInstance().IsGameOver())
            {
                GetInstance().bDisconnectSceneChange = true;
                uiGame.Disconnect();

                return;
            }

            // The saved index is stored plus one so that 0 keeps meaning "not yet set" for
            // NewPlayerCreate.
            PhotonNetwork.player.SetAIdx(int.Parse(PlayerPrefs.GetString("TM_activeTank")) + 1);

            if (PhotonNetwork.isMasterClient == false)
                return;

            // Only the master spawns itself through WaitForSceneChange; other clients are set up
            // when the master's OnPhotonPlayerConnected runs for them.
            StartCoroutine(WaitForSceneChange());
        }

        public override void OnDisconnectedFromPhoton()
        {
            if (BackendSignUp.instance.BackendIsDevelop())
            {
                Debug.Log("<color=red> GameManager.cs OnDisconnectedFromPhoton</color>");
                Debug.Log(GetInstance().bDisconnectSceneChange);
            }

            // Only a disconnect flagged by OnJoinedRoom returns to the home scene.
            if (GetInstance().bDisconnectSceneChange)
            {
                SceneManager.LoadScene(NetworkManagerCustom.GetInstance().homeSceneIndex);
            }
        }

        /// <summary>
        /// The master gives back the leaver's team slot; every client refreshes the scores.
        /// </summary>
        public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
        {
            if (BackendSignUp.instance.BackendIsDevelop())
            {
                Debug.LogFormat("MaxPlayer[{0}], TotalPlayer[{1}], 플레이어가 떠났다. {2}", PhotonNetwork.room.MaxPlayers, PhotonNetwork.playerList.Length, otherPlayer.NickName);
                    Debug.Log("<color=red>OnPhotonPlayerDisconnected player : " + otherPlayer.NickName + ", c idx : " + otherPlayer.GetCharIdx() + "</color>");
            }

            // Only the master changes the room's team sizes; RoomOpenSetting also acts only on the
            // master.
            if (isMaster())
                PhotonNetwork.room.AddSize(otherPlayer.GetTeam(), -1);
            GetInstance().RoomOpenSetting();

            // Every client drops the leaver from its score rows.
            InitScore();
        }

        private void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.isWriting)
            {
            }
        }

        public override void OnMasterClientSwitched(PhotonPlayer newMaster)
        {
        }
    }

    /// <summary>
    /// Per-team data set in the inspector; a team's position in the teams array is the slot number
    /// used by GetTeam, AddSize and the bot dictionary.
    /// </summary>
    [Serializable]
    public class Team
    {
        public string name;

        public Material material;

        /// <summary>The initial position of the player</summary>
        public Transform spawn;

        public Transform deskSpwn;

        public ParticleSystem killEffect;

        public ParticleSystem tchSteamSdtEffect;
    }
}
