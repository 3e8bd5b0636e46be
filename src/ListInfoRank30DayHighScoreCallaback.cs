/*
 * Fills one 30-day high score ranking cell with the rank, nickname and score of a row from the
 * rank column in GameInfoDataBase.
 */
namespace PelreLin {

    using BackEnd;
    using UnityEngine;
    using UnityEngine.UI;

    public class ListInfoRank30DayHighScoreCallaback : MonoBehaviour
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
            // Row idx + 1 is read, so cell 0 shows row 1 and row 0 is never drawn by these cells.
            json = GameInfoDataBase.GetInstance().GetRankColumn(GameInfoTable.GetInstance().GetTable_rank().rank30DayHighScore)[idx + 1];

            // The rank is cast to int from its N number, and the score is shown as the N field's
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
