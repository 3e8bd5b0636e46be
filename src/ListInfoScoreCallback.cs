/*
 * Fills one score-list cell: ScrollCellIndex takes a row index into GameManager.userPlayScore and
 * shows that row's rank, nickname and score.
 */
namespace PelreLin {
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// One row of the round's score list (GameManager.userPlayScore: id, nickname, score).
    /// </summary>
    public class ListInfoScoreCallback : MonoBehaviour
    {
        [SerializeField] int rm_idx;

        [SerializeField] private Text fRank;
        [SerializeField] private Text fName;
        [SerializeField] private Text fScore;

        private void ScrollCellIndex(int idx)
        {
            rm_idx = idx;
            string[] row = GameManager.GetInstance().userPlayScore[idx];
            // Rank comes from position alone, so row 0 shows 1 and row 4 shows 5.
            fRank.text = (idx + 1).ToString();
            fName.text = row[1];
            fScore.text = row[2];
        }
    }
}
