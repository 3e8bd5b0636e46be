/*
 * Fills one mode 1 unlimited high score ranking cell and, on tap, opens that player's public info.
 * InfoGetData turns the shown nickname into a gamer inDate, fetches that gamer's public row from
 * the userFreeInfo table, and hands it with this cell's rank row to rankListMng. Both backend
 * calls report through callbacks, and the coroutine polls each frame until the callback fills BRO.
 */
namespace PelreLin {

    using BackEnd;
    using System.Collections;
    using UnityEngine;
    using UnityEngine.UI;

    public class ListInfoRankMode1UnlimitedHighScoreCallback : MonoBehaviour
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
            // Row idx + 3 is read, so cell 0 shows row 3.
            json = GameInfoDataBase.GetInstance().GetRankColumn(GameInfoTable.GetInstance().GetTable_rank().mode1_unlimit_hScore)[idx + 3];

            if (BackendSignUp.instance.BackendIsDevelop())
            {
                Debug.Log(json);
            }

            int r = (int)json["rank"]["N"].n;
            string name = json["nickname"]["S"].str;
            string s = json["score"]["N"].str;

            fRank.text = r.ToString();
            fName.text = name.ToString();
            fScore.text = s.ToString();
        }

        public void BTNUserInfoView()
        {
            // The nickname comes from the displayed label, so the cell must have been filled
            // first.
            StartCoroutine(InfoGetData(fName.text.ToString()));
        }

        IEnumerator InfoGetData(string nickname)
        {
            uiMain.OnClickSoun();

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

                    // No matching user, or a failed request in either step, ends the coroutine
                    // without opening any view.
                    yield break;
                }


                // Cleared so the next wait loop waits for the second callback instead of passing
                // at once on the first result.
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
                    // json is read when the second call returns, so a refill of this cell during
                    // the wait would pass the new row.
                    uiMain.rankListMng.CALLBtn_UserFreeInfoView(json, table_getPublicContentsByInData);
                }
            }
        }
    }
}
