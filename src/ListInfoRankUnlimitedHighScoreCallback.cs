/*
 * Fills one unlimited high score ranking cell and, on tap, opens the listed player's public info.
 * InfoGetData resolves the displayed nickname to a gamer inDate, loads that gamer's public row
 * from the userFreeInfo table, and passes it with this cell's rank row to rankListMng. Each
 * backend call reports through a callback, and the coroutine yields a frame at a time until BRO is
 * set.
 */
namespace PelreLin {

    using BackEnd;
    using System.Collections;
    using UnityEngine;
    using UnityEngine.UI;

    public class ListInfoRankUnlimitedHighScoreCallback : MonoBehaviour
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
            // This list reads row idx + 1, so cell 0 shows row 1 and row 0 is never drawn by these
            // cells.
            json = GameInfoDataBase.GetInstance().GetRankColumn(GameInfoTable.GetInstance().GetTable_rank().rankUnlimitedtHighScore)[idx + 1];
            int r = (int)json["rank"]["N"].n;
            string name = json["nickname"]["S"].str;
            string s = json["score"]["N"].str;

            fRank.text = r.ToString();
            fName.text = name.ToString();
            fScore.text = s.ToString();
        }

        public void BTNUserInfoView()
        {
            // The nickname is taken from the label, so the cell must have been filled before a
            // tap.
            StartCoroutine(InfoGetData(fName.text.ToString()));
        }

        IEnumerator InfoGetData(string nickname)
        {
            // Unlike the mode 1 and mode 2 cells, no click sound is played here.
            DataTable_userFreeInfo infoTable = GameInfoTable.GetInstance().GetTable_userFreeInfo();

            BackEnd.BackendReturnObject BRO = null;
            BackEnd.Backend.Social.GetGamerIndateByNickname(nickname, (callback) =>
            {
                BRO = callback;
            });

            while (BRO == null)
            {
                yield return null;
            }

            if (BRO.IsSuccess())
            {
                var dJson = JSONObject.Create(BRO.GetReturnValue());
                var rows = dJson["rows"];

                if (rows.Count == 0)
                {
                    if (BackendSignUp.instance.BackendIsDevelop())
                    {
                        Debug.Log("유저 확인안됨");
                    }

                    // No user for that nickname ends the coroutine; a failed request in either
                    // step also ends it silently.
                    yield break;
                }

                // Without this reset the second wait loop would pass at once on the first result.
                BRO = null;

                BackEnd.Backend.GameInfo.GetPublicContentsByGamerIndate(infoTable.table_key, rows[0]["inDate"]["S"].str, (callback) =>
                {
                    BRO = callback;
                });

                while (BRO == null)
                {
                    yield return null;
                }

                if (BRO.IsSuccess())
                {
                    JSONObject table_getPublicContentsByInData = JSONObject.Create(BRO.GetReturnValuetoJSON()["rows"].ToJson())[0];
                    uiMain.rankListMng.CALLBtn_UserFreeInfoView(json, table_getPublicContentsByInData);
                }
            }
        }
    }
}
