/*
 * Fills one one-day high score ranking cell with rank, nickname and score from the rank column
 * rows in GameInfoDataBase.
 */
namespace PelreLin {

    using BackEnd;
    using UnityEngine;
    using UnityEngine.UI;

    public class ListInfoRank1DayHighScoreCallaback : MonoBehaviour
    {
        private UIMain uiMain;

        [SerializeField] private int IDX;

        [SerializeField] private Image image;
        [SerializeField] private Image imageOnOff;
        [SerializeField] private Text fRank;
        [SerializeField] private Text fName;
        [SerializeField] private Text fScore;

        JSONObject json = new JSONObject();

        void Awake()
        {
            uiMain = FindObjectOfType<UIMain>();
        }

        private void ScrollCellIndex(int idx)
        {
            IDX = idx;
            json.Clear();
            // Cell index idx reads row idx + 3, so cell 0 shows row 3 and rows 0 to 2 are never
            // drawn by these cells.
            json = GameInfoDataBase.GetInstance().GetRankColumn(GameInfoTable.GetInstance().GetTable_rank().rank1DayHighScore)[idx + 3];

            // Rank is cast to int from its N number field, while score is shown as the N field's
            // string.
            int r = (int)json["rank"]["N"].n;
            string name = json["nickname"]["S"].str;
            string s = json["score"]["N"].str;

            fRank.text = r.ToString();
            fName.text = name.ToString();
            fScore.text = s.ToString();
        }
    }
}
