using System.Collections;
using UnityEngine;

namespace PelreLin
{
    /// <summary>
    /// Result of the round for the local player (rank, score, dance play time, coin). The coin
    /// and play count are saved and the score is sent to the ranks.
    /// </summary>
    public class GameModeResultWindow : MonoBehaviour
    {
        // ReGameEndVideoPlay : 모드1에서 이미 한 번 이어하기를 했다
        public DisconnectType disconnectType = DisconnectType.None;

        [SerializeField] private ResultMode1 resultMode1;
        [SerializeField] private GameObject BTNContinue;

        // 이미 코인으로 바꾼 점수 (이어하기 뒤 결과에서 다시 주지 않도록)
        private int paidScore = 0;
        private bool bPlayCounted = false;

        public void SetData()
        {
            GameManager gm = GameManager.GetInstance();
            gm.ScoreSort();

            string myName = PhotonNetwork.player.NickName;
            int rank = gm.userPlayScore.FindIndex(row => row[1] == myName) + 1;
            int score = PhotonNetwork.player.GetScore();
            int playTime = (gm.localPlayer != null) ? (int)gm.localPlayer.GetView().GetPlayDanceTime() : 0;

            // 점수 1점당 코인 1개
            int coin = Mathf.Max(0, score - paidScore);
            paidScore += coin;

            resultMode1.SetData(rank, score, playTime, coin);

            if (BTNContinue != null)
                BTNContinue.SetActive(gm.gm_gameMode == PlayGameMode.Mode1 && disconnectType == DisconnectType.None);

            if (BackendSignUp.instance.BackendIsDevelop())
                Debug.LogFormat("Result rank {0}, score {1}, playTime {2}, coin {3}", rank, score, playTime, coin);

            // 창이 닫혀도 저장은 끝까지
            BackendSignUp.instance.StartCoroutine(SendResult(gm.gm_gameMode, score, coin, !bPlayCounted));
            bPlayCounted = true;
        }

        private IEnumerator SendResult(PlayGameMode mode, int score, int coin, bool playCount)
        {
            yield return BackendSignUp.instance.StartCoroutine(BackendSignUp.instance.AUpdate_data_gold(coin, true, playCount));
            BackendSignUp.instance.GetTable_data();

            DataTable_rank rankTable = GameInfoTable.GetInstance().GetTable_rank();
            string[] columns = new string[]
            {
                (mode == PlayGameMode.Mode1) ? rankTable.mode1_unlimit_hScore : rankTable.mode2_unlimit_hScore,
                rankTable.rankUnlimitedtHighScore,
                rankTable.rank1DayHighScore,
                rankTable.rank7DayHighScore,
                rankTable.rank30DayHighScore
            };

            for (int i = 0; i < columns.Length; i++)
            {
                yield return BackendSignUp.instance.StartCoroutine(BackendSignUp.instance.Rank_SendRank(columns[i], score));
            }

            BackendSignUp.instance.UserFreeInfoSend(mode == PlayGameMode.Mode1, mode == PlayGameMode.Mode2);
        }

        /// <summary>
        /// Mode 1, once per round: back to the seat with the score kept.
        /// </summary>
        public void BTNContinueGame()
        {
            disconnectType = DisconnectType.ReGameEndVideoPlay;
            GameManager.GetInstance().localPlayer.GameMode1_Continue();
        }
    }
}
