/*
 * Runs a computer student whose decisions are made only on the master client and copied to every
 * client by RPC. AIBotCharacterStatus sets up the look and name, and NewPlayerAIBotStatusSetting
 * sends the full state, which RpcAIBotStatus applies and registers with GameManager. Until then
 * team is null and Update does nothing. Each frame every client rebuilds aiScore from the banked
 * seconds plus the running stretch, measured from the shared PhotonNetwork.time start. On the
 * master, AIPlay sends dance-start and dance-end RPCs. StunHit catches a bot still dancing, and
 * cStun then removes it in Mode1 or makes it idle again after 3 seconds in Mode2.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace PelreLin
{
    /// <summary>
    /// A computer student, a room object run by the master. It dances while the teacher writes,
    /// stops when the teacher turns round (sometimes too late, and is stunned), and scores the
    /// seconds danced like a player (at most 5 per stretch). The master sends each change by RPC;
    /// every client counts the running stretch from the same network start time.
    /// </summary>
    public class PlayerAIBot : Photon.PunBehaviour
    {
        public string AI_nickName = "";
        public PlayerAniState playerAniState = PlayerAniState.Idle;
        /// <summary>
        /// Rounded seconds danced: the banked total plus the running stretch while dancing.
        /// </summary>
        public int aiScore = 0;
        /// <summary>
        /// -1 until the status RPC arrives. It is the index into gm.teams and the key in
        /// gm.AIBotPlayer.
        /// </summary>
        public short teamIdx = -1;
        /// <summary>
        /// Prefab index from GetLoadCharIdx. It selects the student's sounds in AudioManager.
        /// </summary>
        public int AIdx = 0;

        public CharacterStatus characterStatus;
        public Animator aniController;
        public Text label;
        public Transform trnsMy;

        // 돌아볼 때 늦게 멈출 확률
        public float lateChance = 0.2f;
        /// <summary>
        /// Seconds, drawn with Random.Range(float, float): how long a dance lasts before the bot
        /// stops on its own, and how long it rests before dancing again.
        /// </summary>
        public float danceMin = 1.5f;
        public float danceMax = 5f;
        public float restMin = 0.5f;
        public float restMax = 2.5f;

        /// <summary>
        /// Null until RpcAIBotStatus. Update and StunHit do nothing while it is null.
        /// </summary>
        private Team team;
        /// <summary>
        /// Order is character, head, body, right weapon, dance, face, as passed to
        /// CharacterStatus.SetData.
        /// </summary>
        private short[] charData;
        /// <summary>
        /// Network time the running stretch began. 0 means no stretch is running.
        /// </summary>
        private double danceStartTime = 0;
        /// <summary>
        /// Seconds banked from finished stretches, each stretch capped at 5.
        /// </summary>
        private double danceTotalTime = 0;

        // master only
        private double nextActTime = 0;
        /// <summary>
        /// Drawn once each time the teacher enters TurnWaiting. When true, the bot keeps dancing
        /// through the turn.
        /// </summary>
        private bool bLate = false;
        /// <summary>
        /// Lets AIPlay notice the frame the teacher switches into TurnWaiting.
        /// </summary>
        private TeacherState lastTeacherState = TeacherState.Write;

        private void Awake()
        {
            trnsMy = this.transform;
            // Fills in components not set in the inspector from the same GameObject.
            if (characterStatus == null)
                characterStatus = GetComponent<CharacterStatus>();
            if (aniController == null)
                aniController = GetComponent<Animator>();
        }

        /// <summary>
        /// Master, right after the bot is made: dresses it at random, names it from
        /// TextTableAiNickName and sends it to everyone.
        /// </summary>
        public void AIBotCharacterStatus(short AITeamIdx, short AICharIdx)
        {
            GameInfoTable table = GameInfoTable.GetInstance();

            teamIdx = AITeamIdx;
            // Random.Range(int, int) excludes the upper bound, so each accessory index falls
            // between 0 and limit-1.
            charData = new short[]
            {
                AICharIdx,
                (short)Random.Range(0, table.GetTable_AccessorieHead().limit),
                (short)Random.Range(0, table.GetTable_AccessorieBody().limit),
                (short)Random.Range(0, table.GetTable_AccessorieWeaponR().limit),
                (short)Random.Range(0, table.GetTable_Dance().limit),
                (short)Random.Range(0, table.GetTable_Face().limit)
            };

            var rows = TextTableAiNickName.Instance.GetRowList();
            // The nickname table must have at least one row, or the index range is empty.
            AI_nickName = rows[Random.Range(0, rows.Count)].nickname;

            // The first dance cannot start before one rest period has passed.
            nextActTime = PhotonNetwork.time + Random.Range(restMin, restMax);

            NewPlayerAIBotStatusSetting();
        }

        /// <summary>
        /// Master: sends the bot's whole status (seat, look, name, state, score) to everyone, so a
        /// player who just joined sees it as the others do.
        /// </summary>
        public void NewPlayerAIBotStatusSetting()
        {
            // Clients that are not the master, and a bot not yet set up, send nothing.
            if (PhotonNetwork.isMasterClient == false || charData == null)
                return;

            // danceStartTime is sent as well, so a player who just joined counts the running
            // stretch from the same moment as everyone else.
            photonView.RPC("RpcAIBotStatus", PhotonTargets.All, teamIdx, charData, AI_nickName, (short)playerAniState, danceTotalTime, danceStartTime);
        }

        [PunRPC]
        protected virtual void RpcAIBotStatus(short team_idx, short[] data, string nick_name, short aniState, double totalTime, double startTime)
        {
            if (BackendSignUp.instance.BackendIsDevelop())
                Debug.LogFormat("[PunRPC] RpcAIBotStatus team {0}, nick {1}, state {2}", team_idx, nick_name, (PlayerAniState)aniState);

            GameManager gm = GameManager.GetInstance();

            teamIdx = team_idx;
            charData = data;
            AI_nickName = nick_name;
            danceTotalTime = totalTime;
            danceStartTime = startTime;
            // Only the banked seconds go in here. Update adds the running stretch while the bot
            // dances.
            aiScore = (int)System.Math.Round(danceTotalTime);
            AIdx = GameInfoTable.GetInstance().GetLoadCharIdx(data[0].ToString());
            // teamIdx must be a valid index into gm.teams.
            team = gm.teams[teamIdx];

            characterStatus.SetData(data, false);
            if (label != null)
                label.text = AI_nickName;

            PlayerAniState state = (PlayerAniState)aniState;
            // A StunStopAni state is not applied, so a status received during the first half
            // second of a stun leaves this client's state and pose unchanged.
            if (state != PlayerAniState.StunStopAni)
            {
                playerAniState = state;
                if (state == PlayerAniState.Dance)
                    ShowDance();
                else
                    ShowSeat(state == PlayerAniState.Stun || state == PlayerAniState.Die);
            }

            // 같은 봇을 다시 받으면 그대로 둔다 (AddAIData는 자리에 있던 봇을 지운다)
            if (gm.AIBotPlayer.ContainsKey(teamIdx) == false || gm.AIBotPlayer[teamIdx] != this)
                gm.AddAIData(teamIdx, this);

            // Scores and ranking are rebuilt, since this bot's score may have changed.
            gm.InitScore();
            gm.ScoreSort();
        }

        private void Update()
        {
            if (team == null)
                return;

            if (playerAniState == PlayerAniState.Dance)
                aiScore = (int)System.Math.Round(danceTotalTime + DanceStretch());

            if (PhotonNetwork.isMasterClient)
                AIPlay();
        }

        private double DanceStretch()
        {
            // 0 is the marker for no running stretch.
            if (danceStartTime <= 0)
                return 0;

            double t = PhotonNetwork.time - danceStartTime;
            // Local network time can be behind the sender's start time. The stretch then counts as
            // 0 rather than negative.
            if (t < 0)
                return 0;

            // For example, a start at 100.0 read at 107.0 gives 7, which is capped to 5.
            return t > 5.0 ? 5.0 : t;
        }

        // master: 춤추기, 멈추기 판단
        private void AIPlay()
        {
            GameManager gm = GameManager.GetInstance();
            TeacherManager tm = gm.teacherMng;
            double now = PhotonNetwork.time;

            if (playerAniState == PlayerAniState.Dance)
            {
                if (gm.gameState != GameManager.GameState.Play)
                {
                    // The bot stops as soon as the round leaves Play.
                    DanceStop();
                }
                else if (tm.teacherState == TeacherState.TurnWaiting)
                {
                    // Drawn only on the frame the teacher enters TurnWaiting, so each turn gets a
                    // single roll.
                    if (lastTeacherState != TeacherState.TurnWaiting)
                        bLate = Random.Range(0f, 1f) < lateChance;

                    if (bLate == false)
                        DanceStop();
                }
                else if (now >= nextActTime)
                {
                    DanceStop();
                }
            }
            else if (playerAniState == PlayerAniState.Idle)
            {
                // A dance starts only while the teacher writes with no warning and the rest period
                // is over.
                if (gm.gameState == GameManager.GameState.Play && tm.teacherState == TeacherState.Write
                    && tm.teacherWarningState == TeacherWarningState.None && now >= nextActTime)
                {
                    DanceStart();
                }
            }

            lastTeacherState = tm.teacherState;
        }

        private void DanceStart()
        {
            double now = PhotonNetwork.time;
            // Each new dance clears the previous late roll.
            bLate = false;
            nextActTime = now + Random.Range(danceMin, danceMax);
            // The RPC goes to all clients, so the master's own state also changes through
            // RpcAIBotDanceStart.
            photonView.RPC("RpcAIBotDanceStart", PhotonTargets.All, now);
        }

        private void DanceStop()
        {
            nextActTime = PhotonNetwork.time + Random.Range(restMin, restMax);
            // The master's total, including the current stretch, is sent. Every client then banks
            // the same number instead of one based on its own clock.
            photonView.RPC("RpcAIBotDanceEnd", PhotonTargets.All, danceTotalTime + DanceStretch());
        }

        [PunRPC]
        protected virtual void RpcAIBotDanceStart(double startTime)
        {
            danceStartTime = startTime;
            playerAniState = PlayerAniState.Dance;
            ShowDance();
        }

        [PunRPC]
        protected virtual void RpcAIBotDanceEnd(double totalTime)
        {
            BankDance(totalTime);
            playerAniState = PlayerAniState.Idle;
            ShowSeat(false);
        }

        private void BankDance(double totalTime)
        {
            danceTotalTime = totalTime;
            // Ends the stretch, so DanceStretch returns 0 until the next start.
            danceStartTime = 0;
            aiScore = (int)System.Math.Round(danceTotalTime);
        }

        /// <summary>
        /// Master: a bot still dancing while the teacher looks is caught.
        /// </summary>
        public void StunHit()
        {
            if (PhotonNetwork.isMasterClient == false || team == null)
                return;

            if (GameManager.GetInstance().gameState != GameManager.GameState.Play)
                return;

            if (GameManager.GetInstance().teacherMng.teacherState == TeacherState.TurnPerfect && playerAniState == PlayerAniState.Dance)
            {
                // Set before the RPC, so AIPlay no longer treats the bot as dancing and a second
                // StunHit is ignored.
                playerAniState = PlayerAniState.StunStopAni;
                // The stretch up to the catch is banked like a normal stop.
                photonView.RPC("RpcAIBotStun", PhotonTargets.All, danceTotalTime + DanceStretch());
            }
        }

        [PunRPC]
        protected virtual void RpcAIBotStun(double totalTime)
        {
            if (BackendSignUp.instance.BackendIsDevelop())
                Debug.Log("<color=magenta>PlayerAIBot.cs RpcAIBotStun " + AI_nickName + "</color>");

            BankDance(totalTime);
            // Each client plays the teacher's hit animation.
            GameManager.GetInstance().teacherMng.StudentHitAnimation();

            StartCoroutine(cStun());
        }

        private IEnumerator cStun()
        {
            GameManager gm = GameManager.GetInstance();

            playerAniState = PlayerAniState.StunStopAni;
            // Freezes the dance pose for the half second before the bot is seated.
            aniController.SetFloat("dance_spd", 0f);
            AudioManager.GetInstance().EffectStudent(this.AIdx, "damage");

            yield return new WaitForSeconds(0.5f);

            // 모드1 탈락, 모드2 기절 후 부활
            if (gm.gm_gameMode == PlayGameMode.Mode1)
                playerAniState = PlayerAniState.Die;
            else
                playerAniState = PlayerAniState.Stun;

            ShowSeat(true);
            AudioManager.GetInstance().EffectStudent(this.AIdx, "dead");

            // Only the master removes or revives the bot. Other clients wait for its RPCs.
            if (PhotonNetwork.isMasterClient == false)
                yield break;

            if (gm.gm_gameMode == PlayGameMode.Mode1)
            {
                yield return new WaitForSeconds(1f);
                // Removed one second after being seated in the stunned pose.
                gm.AIBotRemove(teamIdx, AI_nickName);
            }
            else
            {
                double reviveTime = PhotonNetwork.time + 3.0;
                // Polls every frame until 3 seconds of network time have passed.
                while (reviveTime > PhotonNetwork.time)
                    yield return null;

                nextActTime = PhotonNetwork.time + Random.Range(restMin, restMax);
                // Sent through the server, so every client, the master included, receives it.
                photonView.RPC("RpcAIBotIdle", PhotonTargets.AllViaServer);
            }
        }

        [PunRPC]
        protected virtual void RpcAIBotIdle()
        {
            playerAniState = PlayerAniState.Idle;
            ShowSeat(false);
        }

        private void ShowDance()
        {
            trnsMy.position = team.deskSpwn.position;
            // Faces the bot 180 degrees round at the desk spawn point.
            trnsMy.rotation = Quaternion.Euler(0.0f, 180.0f, 0.0f);
            aniController.SetBool("bStun_" + 0, false);
            // The dance parameter is chosen by characterStatus.dance.
            aniController.SetBool("bDance_" + characterStatus.dance, true);
            aniController.SetFloat("dance_spd", characterStatus.Vdance_spd);
        }

        private void ShowSeat(bool bStun)
        {
            trnsMy.position = team.spawn.position;
            trnsMy.rotation = Quaternion.identity;
            // Clears bDance_0 through bDance_20. Only bStun_0 is ever used for the stun pose.
            for (int i = 0; i < 21; ++i)
                aniController.SetBool("bDance_" + i, false);
            aniController.SetBool("bStun_" + 0, bStun);
        }
    }
}
