using System.Collections.Generic;
using UnityEngine;

namespace PelreLin
{
    /// <summary>
    /// The teacher: writes on the board (Idle), steams as a warning, turns round (TurnWaiting) and
    /// looks at the class (TurnPerfect). The master times each turn on PhotonNetwork.time and sends
    /// it to everyone; each client's Animator plays it. The next change time travels with the
    /// state, so a new master carries on the same schedule.
    /// </summary>
    public class TeacherManager : Photon.PunBehaviour
    {
        public TeacherState teacherState = TeacherState.Write;

        public TeacherWarningState teacherWarningState = TeacherWarningState.None;

        [SerializeField]
        private Animator animator;

        [SerializeField]
        private ParticleSystem steamEffect;

        // 초 단위
        public float writeMin = 3f;
        public float writeMax = 7f;
        public float steamMin = 1f;
        public float steamMax = 2f;
        public float turnWaitingTime = 0.6f;
        public float lookMin = 2f;
        public float lookMax = 4f;

        // 다음 상태로 넘어가는 네트워크 시간 (0 = 아직 시작 안 함)
        private double nextStateTime = 0;

        private string playingState = string.Empty;

        private void Awake()
        {
            if (animator == null)
                animator = GetComponent<Animator>();
        }

        private void Start()
        {
            // 칠판에 쓰는 중으로 시작
            playingState = GetStateName(teacherState);
            animator.Play(playingState);
        }

        private void Update()
        {
            if (PhotonNetwork.isMasterClient == false)
                return;

            GameManager gm = GameManager.GetInstance();
            if (gm == null || gm.gameState != GameManager.GameState.Play)
                return;

            double now = PhotonNetwork.time;

            if (nextStateTime <= 0)
            {
                SendState(TeacherState.Write, TeacherWarningState.None, now + Random.Range(writeMin, writeMax));
                return;
            }

            if (now < nextStateTime)
                return;

            if (teacherState == TeacherState.Write && teacherWarningState == TeacherWarningState.None)
            {
                // 돌아보기 전에 증기 경고
                SendState(TeacherState.Write, TeacherWarningState.Steam, now + Random.Range(steamMin, steamMax));
            }
            else if (teacherState == TeacherState.Write)
            {
                SendState(TeacherState.TurnWaiting, TeacherWarningState.None, now + turnWaitingTime);
            }
            else if (teacherState == TeacherState.TurnWaiting)
            {
                SendState(TeacherState.TurnPerfect, TeacherWarningState.None, now + Random.Range(lookMin, lookMax));
            }
            else
            {
                SendState(TeacherState.Write, TeacherWarningState.None, now + Random.Range(writeMin, writeMax));
            }
        }

        private void SendState(TeacherState state, TeacherWarningState warning, double nextTime)
        {
            teacherState = state;
            teacherWarningState = warning;
            nextStateTime = nextTime;
            photonView.RPC("RpcTeacherState", PhotonTargets.All, (short)state, (short)warning, nextTime);
        }

        [PunRPC]
        protected virtual void RpcTeacherState(short state, short warning, double nextTime)
        {
            if (BackendSignUp.instance.BackendIsDevelop())
                Debug.LogFormat("[PunRPC] RpcTeacherState {0} {1}", (TeacherState)state, (TeacherWarningState)warning);

            teacherState = (TeacherState)state;
            teacherWarningState = (TeacherWarningState)warning;
            nextStateTime = nextTime;

            string stateName = GetStateName(teacherState);
            if (playingState != stateName)
            {
                playingState = stateName;
                animator.Play(stateName);
            }

            bool bSteam = teacherWarningState == TeacherWarningState.Steam;
            animator.SetBool("bSteam", bSteam);

            if (steamEffect != null)
            {
                if (bSteam)
                {
                    steamEffect.gameObject.SetActive(true);
                    steamEffect.Play();
                }
                else
                {
                    steamEffect.Stop();
                    steamEffect.gameObject.SetActive(false);
                }
            }
        }

        private static string GetStateName(TeacherState state)
        {
            switch (state)
            {
                case TeacherState.TurnWaiting:
                    return "TurnWaiting";
                case TeacherState.TurnPerfect:
                    return "TurnPerfect";
                default:
                    return "Idle";
            }
        }

        /// <summary>
        /// Master only, when a player joins: the current turn is sent again so the newcomer's
        /// teacher matches everyone else's.
        /// </summary>
        public void TeacherParts()
        {
            if (PhotonNetwork.isMasterClient == false || nextStateTime <= 0)
                return;

            SendState(teacherState, teacherWarningState, nextStateTime);
        }

        /// <summary>
        /// Every client when a student is caught: the teacher points at the student.
        /// </summary>
        public void StudentHitAnimation()
        {
            animator.SetTrigger("StudentHit");
        }

        /// <summary>
        /// Heard from the teacher's Animator (StateMachineTeacher) while a state plays. While the
        /// teacher looks, the local player and (on the master) the bots still dancing are stunned.
        /// </summary>
        public void StudentDanceCheck(AnimatorStateInfo stateInfo)
        {
            if (stateInfo.IsName("TurnPerfect") == false || teacherState != TeacherState.TurnPerfect)
                return;

            GameManager gm = GameManager.GetInstance();
            if (gm == null)
                return;

            if (gm.localPlayer != null)
                gm.localPlayer.StunHit();

            if (PhotonNetwork.isMasterClient && gm.AIBotPlayer.Count > 0)
            {
                List<PlayerAIBot> bots = new List<PlayerAIBot>(gm.AIBotPlayer.Values);
                for (int i = 0; i < bots.Count; i++)
                {
                    if (bots[i] != null)
                        bots[i].StunHit();
                }
            }
        }
    }
}
