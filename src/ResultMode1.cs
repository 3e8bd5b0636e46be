using UnityEngine.UI;
using UnityEngine;

namespace PelreLin
{
    /// <summary>
    /// Result panel for mode 1: rank, score, dance play time and coin.
    /// </summary>
    public class ResultMode1 : MonoBehaviour
    {
        public Text TXTRank;
        public Text TXTDancePlayTime;
        public Text TXTScore;
        public Text TXTCoin;

        public void SetData (int _rank, int _score, int _dancePlayTime, int coin)
        {
            TXTRank.text = $"{_rank}";
            // Play time is shown in whole seconds, e.g. 95 gives "95sec".
            TXTDancePlayTime.text = $"{_dancePlayTime}sec";
            TXTScore.text = $"{_score}";
            TXTCoin.text = $"{coin}";
        }
    }
}
