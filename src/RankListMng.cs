/*
 * Drives the ranking screen. On request it loads the rank list, then updates the tab buttons and
 * title for whichever of the two unlimited-mode lists is active, makes sure that mode's rank
 * column is cached, fills the top-three slots and starts the list. Start builds the preview models
 * up front: a grid with three rows, one per podium slot, and one model per character prefab in
 * each row, plus one extra row for a detail popup. For each of the top three, Rank123St turns the
 * nickname into a gamer inDate and then into public user info through the backend's callback API,
 * waiting a frame at a time for each reply. TopRank123InfoView then shows only the matching
 * character with its dance. CALLBtn_UserFreeInfoView fills the detail popup from a rank row and
 * optional public info.
 */
using BackEnd;
using LitJson;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PelreLin
{
    /// <summary>
    /// 랭킹을 담당하는 클래스
    /// </summary>
    public class RankListMng : MonoBehaviour
    {
        UIMain uiMain;

        /// <summary>
        /// Of these list controllers, the code here uses only the two unlimited-mode ones; whether
        /// the mode 2 list is active decides the branch taken in cGetRankList.
        /// </summary>
        public ListInitRankUnlimitedMode1HighScore listInitRankUnlimitedMode1HighScore;
        public ListInitRankUnlimitedMode2HighScore listInitRankUnlimitedMode2HighScore;
        public ListInitRankUnlimitedHighScore listInitRankUnlimitedHighScore;
        public ListInitRank1DayHighScore listInitRank1DayHighScore;
        public ListInitRank7DayHighScore listInitRank7DayHighScore;
        public ListInitRank30DayHighScore listInitRank30DayHighSchre;

        [SerializeField] Text TXT_tltle;
        [SerializeField] Image IMG_mode1_btn;
        [SerializeField] Image IMG_mode2_btn;
        [SerializeField] Sprite IMG_btn_gray;
        [SerializeField] Sprite IMG_btn_white;
        /// <summary>
        /// One parent per podium slot; Start reads indices 0 to 2, so at least three entries are
        /// needed.
        /// </summary>
        [SerializeField] Transform [] characterPreview_parent;
        /// <summary>
        /// Indexed as [podium slot, prefab index]; built in Start, so it is unset until Start has
        /// run.
        /// </summary>
        [SerializeField] CharacterStatus [, ] characterStatus_tapRank123;

        [SerializeField] GameObject infoViewGameObject;
        [SerializeField] Transform infoViewPreview_parent;
        /// <summary>
        /// Detail-popup previews, one per prefab, with the same index as playerCharStatus.
        /// </summary>
        [SerializeField] CharacterStatus [] characterStatus_infoView;
        [SerializeField] Text TXT_infoViewScore;
        [SerializeField] Text TXT_infoViewName;

        /// <summary>
        /// Rank, name and score labels for the three podium slots, indexed 0 to 2.
        /// </summary>
        [SerializeField] Text[] fRank;
        [SerializeField] Text[] fName;
        [SerializeField] Text[] fScore;

        /// <summary>
        /// Once set, the matching rank column is not fetched again while this object lives.
        /// </summary>
        bool mode2ColumnFetched;
        /// <summary>
        /// Same rule for the mode 1 column; each flag is set as soon as its fetch coroutine
        /// returns, whatever the outcome.
        /// </summary>
        bool mode1ColumnFetched;


        void Awake()
        {
            // uiMain supplies the loading window shown while cGetRankList runs.
            uiMain = FindObjectOfType<UIMain>();
        }
        // Start is called before the first frame update
        void Start()
        {
            // Creates four times the prefab count in instances; with 4 prefabs that gives 12
            // podium models plus 4 popup models, 16 in all.
            int charPrefabCount = NetworkManagerCustom.GetInstance().playerCharStatus.Length;

            characterStatus_tapRank123 = new CharacterStatus [3, charPrefabCount];

            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < charPrefabCount; j++)
                {
                    GameObject obj = Instantiate<GameObject>(NetworkManagerCustom.GetInstance().playerCharStatus[j], Vector3.zero, Quaternion.identity);
                    CharacterStatus status = obj.GetComponent<CharacterStatus>();

                    // Reparenting keeps the world origin the object was spawned at, so the local
                    // values are reset afterwards to place it at the slot parent's origin, scaled
                    // by 120 on every axis.
                    obj.transform.parent = characterPreview_parent [i];
                    characterStatus_tapRank123 [i, j] = status;

                    obj.transform.localPosition = Vector3.zero;
                    obj.transform.localEulerAngles = Vector3.zero;
                    obj.transform.localScale = Vector3.one * 120;
                }
            }

            
            characterStatus_infoView = new CharacterStatus [charPrefabCount];

            for (int i = 0; i < charPrefabCount; i++)
            {
                GameObject obj = Instantiate<GameObject>(NetworkManagerCustom.GetInstance().playerCharStatus[i], Vector3.zero, Quaternion.identity);
                CharacterStatus status = obj.GetComponent<CharacterStatus>();

                obj.transform.parent = infoViewPreview_parent;
                characterStatus_infoView [i] = status;

                obj.transform.localPosition = Vector3.zero;
                obj.transform.localEulerAngles = Vector3.zero;
                obj.transform.localScale = Vector3.one * 120;
            }
            // The mode 1 list is switched on by default, so the first cGetRankList takes the mode
            // 1 branch unless the mode 2 list was made active elsewhere.
            listInitRankUnlimitedMode1HighScore.transform.gameObject.SetActive(true);
        }

        /// <summary>
        /// Public entry point; a coroutine is needed because every step waits on the backend.
        /// </summary>
        public void SetRankInfoStart()
        {
            StartCoroutine(cGetRankList());
        }


        /// <summary>
        /// The loading window stays up from the start until both the list fetch and the podium fill
        /// have finished.
        /// </summary>
        IEnumerator cGetRankList()
        {
            uiMain.loadingWindow.SetActive(true);
            //리스트 값을 받아옴.
            yield return StartCoroutine(BackendSignUp.instance.ARank_RankList());

            //단위기간 없는 모드2
            if (listInitRankUnlimitedMode2HighScore.transform.gameObject.activeSelf == true)
            {
                // For mode 2, its button gets the white sprite, the mode 1 button gets the gray
                // one, and the title uses text 2055; the mode 1 branch mirrors this with text
                // 2054.
                IMG_mode1_btn.sprite = IMG_btn_gray;
                IMG_mode2_btn.sprite = IMG_btn_white;
                TXT_tltle.text = TextTableMain.Instance.Find_IdxRegion("2055");

                //조건처리
                if (mode2ColumnFetched == false) yield return StartCoroutine(BackendSignUp.instance.Rank_GetRankColumn(GameInfoTable.GetInstance().GetTable_rank().mode2_unlimit_hScore));
                mode2ColumnFetched = true;

                // The column is read back from the GameInfoDataBase cache and may be null, a case
                // Rank123St handles by clearing all three slots.
                yield return StartCoroutine(Rank123St(GameInfoDataBase.GetInstance().GetRankColumn(GameInfoTable.GetInstance().GetTable_rank().mode2_unlimit_hScore)));

                listInitRankUnlimitedMode2HighScore.ListStart();
            }
            else
            {
                IMG_mode1_btn.sprite = IMG_btn_white;
                IMG_mode2_btn.sprite = IMG_btn_gray;
                TXT_tltle.text = TextTableMain.Instance.Find_IdxRegion("2054");

                //조건처리
                if (mode1ColumnFetched == false) yield return StartCoroutine(BackendSignUp.instance.Rank_GetRankColumn(GameInfoTable.GetInstance().GetTable_rank().mode1_unlimit_hScore));
                mode1ColumnFetched = true;

                yield return StartCoroutine(Rank123St(GameInfoDataBase.GetInstance(). GetRankColumn(GameInfoTable.GetInstance().GetTable_rank().mode1_unlimit_hScore)));

                listInitRankUnlimitedMode1HighScore.ListStart();
            }
            uiMain.loadingWindow.SetActive(false);
        }

        /// <summary>
        /// Fills podium slots 0 to 2 from the first three rows of a rank column, one slot at a
        /// time.
        /// </summary>
        IEnumerator Rank123St(JSONObject obj)
        {
            DataTable_userFreeInfo infoTable = GameInfoTable.GetInstance().GetTable_userFreeInfo();

            for (int i = 0; i < 3; i++)
            {
                bool bDataNull = true;

                if (obj != null)
                {
                    // The rank label is "{slot+1}n", so slot 0 shows "1n"; it is written only when
                    // the column is not null.
                    fRank [i].text = string.Format("{0}n", (i + 1).ToString());
                    // A slot is filled only when the column has a row at that index and that row
                    // also holds more than i fields.
                    if (obj.Count > 0 && i < obj.Count && i < obj[i].Count)
                    {
                        string nickname = obj [i]["nickname"]["S"].str.ToString();
                        fName [i].text = nickname;
                        fScore [i].text = obj [i]["score"]["N"].str.ToString();

                        BackendReturnObject BRO = null;
                        // The backend reports through a callback, so BRO stays null until the
                        // reply arrives and the loop below re-checks it once per frame.
                        Backend.Social.GetGamerIndateByNickname (nickname, (callback) =>
                        {
                            BRO = callback;
                        });
                        while (BRO == null)
                        {
                            yield return null;
                        }

                        if (BRO.IsSuccess())
                        {
                            JSONObject byInDate = JSONObject.Create(BRO.GetReturnValue())["rows"];

                            // An empty result means the nickname matched no gamer; the preview is
                            // hidden, but the name and score already written stay.
                            if (byInDate.Count == 0)
                            {
                                Debug.Log("유저 확인안됨");
                                //유저 확인안됨
                                TopRank123InfoView(i, null);

                                bDataNull = false;
                            }
                            else
                            {
                                // BRO must be reset before the second request, or the wait loop
                                // would end at once on the earlier reply.
                                BRO = null;
                                Backend.GameInfo.GetPublicContentsByGamerIndate (infoTable.table_key, byInDate [0]["inDate"]["S"].str, (callback2) =>
                                {
                                    BRO = callback2;
                                });
                                while (BRO == null)
                                {
                                    yield return null;
                                }
                                if (BRO.IsSuccess())
                                {
                                    JsonData jsonData = BRO.GetReturnValuetoJSON()["rows"];
                                    // Only the first row of the public info is used for the
                                    // preview.
                                    JSONObject array_obj = JSONObject.Create(jsonData.ToJson())[0];
                                    TopRank123InfoView(i, array_obj);

                                    bDataNull = false;
                                }
                            }
                        }
                        //뒤끝 호출제한>
                        yield return YieldInstructionCache.WaitForEndOfFrame;
                        //<뒤끝 호출제한
                    }
                }


                // Still true when the column is null, the row is missing, or a backend call
                // failed; name and score are cleared and the preview is hidden, while the rank
                // label is left as it is.
                if (bDataNull)
                {
                    fName [i].text = string.Empty;
                    fScore [i].text = string.Empty;
                    TopRank123InfoView(i, null);
                }
            }
        }

        /// <summary>
        /// Shows, for one podium slot, only the model chosen by the first character key, with its
        /// dance picked by the fifth key; null info hides every model in that slot.
        /// </summary>
        private void TopRank123InfoView(int rank_idx, JSONObject userFreeInfo_obj)
        {
            int charPrefabCount = NetworkManagerCustom.GetInstance().playerCharStatus.Length;


            if (userFreeInfo_obj != null)
            {
                Character characterTable = GameInfoTable.GetInstance().GetTable_Character();
                // Missing keys count as 0, and present keys are parsed from their string value.
                int char0_idx = userFreeInfo_obj.HasField(characterTable.key [0]) == false ? 0 : int.Parse(userFreeInfo_obj[characterTable.key [0]]["S"].str);
                int char1_idx = userFreeInfo_obj.HasField(characterTable.key [1]) == false ? 0 : int.Parse(userFreeInfo_obj[characterTable.key [1]]["S"].str);
                int char2_idx = userFreeInfo_obj.HasField(characterTable.key [2]) == false ? 0 : int.Parse(userFreeInfo_obj[characterTable.key [2]]["S"].str);
                int char3_idx = userFreeInfo_obj.HasField(characterTable.key [3]) == false ? 0 : int.Parse(userFreeInfo_obj[characterTable.key [3]]["S"].str);
                int char4_idx = userFreeInfo_obj.HasField(characterTable.key [4]) == false ? 0 : int.Parse(userFreeInfo_obj[characterTable.key [4]]["S"].str);
                int char5_idx = userFreeInfo_obj.HasField(characterTable.key [5]) == false ? 0 : int.Parse(userFreeInfo_obj[characterTable.key [5]]["S"].str);

                short [] CharAry = new short []{(short)char0_idx, (short)char1_idx, (short)char2_idx, (short)char3_idx, (short)char4_idx, (short)char5_idx};
                int loadCharIdx = GameInfoTable.GetInstance().GetLoadCharIdx(char0_idx.ToString());
                // Every other model in this slot's row is hidden, so switching characters between
                // calls leaves only the new one visible.
                for (int i = 0; i < charPrefabCount; i++)
                {
                    if (loadCharIdx != i)
                        characterStatus_tapRank123 [rank_idx, i].gameObject.SetActive(false);;
                }

                characterStatus_tapRank123 [rank_idx, loadCharIdx].gameObject.SetActive(true);
                characterStatus_tapRank123 [rank_idx, loadCharIdx].SetData(CharAry, true);

                Dance dance_data = GameInfoTable.GetInstance().GetTable_Dance();

                // Same flag clearing as CharacterStatusAimationStop, applied to the podium grid;
                // for example, char4_idx = 2 then leaves bDance_2 on at speed 1.
                for (int i = 0; i < dance_data.limit; i++) 
                {
                    if (characterStatus_tapRank123 [rank_idx, loadCharIdx].animator.GetBool(string.Format("bDance_{0}", i)) == true )
                    {
                        characterStatus_tapRank123 [rank_idx, loadCharIdx].animator.SetBool(string.Format("bDance_{0}", i), false);
                    }
                }
                characterStatus_tapRank123 [rank_idx, loadCharIdx].animator.SetBool(string.Format("bDance_{0}", char4_idx), true);
                characterStatus_tapRank123 [rank_idx, loadCharIdx].animator.SetFloat("dance_spd", 1);
            }
            else
            {
                // With no public info, the whole row for this slot is hidden.
                for (int i = 0; i < charPrefabCount; i++)
                {
                    characterStatus_tapRank123 [rank_idx, i].gameObject.SetActive(false);;
                }
            }
        }

        /// <summary>
        /// Opens the detail popup; the name and score are copied as the raw strings from the rank
        /// row's "S" and "N" fields.
        /// </summary>
        public void CALLBtn_UserFreeInfoView (JSONObject rank_obj, JSONObject freeInfo_obj)
        {
            infoViewGameObject.SetActive(true);

            int myRank = (int)rank_obj["rank"]["N"].n;
            TXT_infoViewName.text = rank_obj["nickname"]["S"].str.ToString();
            TXT_infoViewScore.text = rank_obj["score"]["N"].str.ToString();

            // Hides every popup preview before the chosen one is shown.
            for (int i = 0; i < characterStatus_infoView.Length; i++)
            {
                characterStatus_infoView[i].gameObject.SetActive(false);
            }

            if (freeInfo_obj != null)
            {
                Character characterTable = GameInfoTable.GetInstance().GetTable_Character();
                int char0_idx = freeInfo_obj.HasField(characterTable.key [0]) == false ? 0 : int.Parse(freeInfo_obj[characterTable.key [0]]["S"].str);
                int char1_idx = freeInfo_obj.HasField(characterTable.key [1]) == false ? 0 : int.Parse(freeInfo_obj[characterTable.key [1]]["S"].str);
                int char2_idx = freeInfo_obj.HasField(characterTable.key [2]) == false ? 0 : int.Parse(freeInfo_obj[characterTable.key [2]]["S"].str);
                int char3_idx = freeInfo_obj.HasField(characterTable.key [3]) == false ? 0 : int.Parse(freeInfo_obj[characterTable.key [3]]["S"].str);
                int char4_idx = freeInfo_obj.HasField(characterTable.key [4]) == false ? 0 : int.Parse(freeInfo_obj[characterTable.key [4]]["S"].str);
                int char5_idx = freeInfo_obj.HasField(characterTable.key [5]) == false ? 0 : int.Parse(freeInfo_obj[characterTable.key [5]]["S"].str);

                short [] CharAry = new short []{(short)char0_idx, (short)char1_idx, (short)char2_idx, (short)char3_idx, (short)char4_idx, (short)char5_idx};

                // As in the podium, the first key picks the model and the fifth key picks the
                // dance; without info, the first prefab with null data and dance 0 is shown.
                int loadCharIdx = GameInfoTable.GetInstance().GetLoadCharIdx(char0_idx.ToString());
                characterStatus_infoView [loadCharIdx].gameObject.SetActive(true);
                characterStatus_infoView [loadCharIdx].SetData(CharAry, true);

                CharacterStatusAimationStop(loadCharIdx);
                characterStatus_infoView [loadCharIdx].animator.SetBool(string.Format("bDance_{0}", char4_idx), true);
                characterStatus_infoView [loadCharIdx].animator.SetFloat("dance_spd", 1);
            }
            else
            {
                characterStatus_infoView [0].gameObject.SetActive(true);
                characterStatus_infoView [0].SetData(null, true);
                CharacterStatusAimationStop(0);
                characterStatus_infoView [0].animator.SetBool(string.Format("bDance_{0}", 0), true);
                characterStatus_infoView [0].animator.SetFloat("dance_spd", 1);
            }

        }


        /// <summary>
        /// Works only on the popup previews, not on the podium grid, turning off every bDance_i
        /// flag from 0 to the dance table's limit minus one.
        /// </summary>
        private void CharacterStatusAimationStop(int animalIdx) 
        {
            Dance dance_data = GameInfoTable.GetInstance().GetTable_Dance();

            for (int i = 0; i < dance_data.limit; i++) 
            {
                if (characterStatus_infoView [animalIdx].animator.GetBool(string.Format("bDance_{0}", i)) == true)
                {
                    characterStatus_infoView [animalIdx].animator.SetBool(string.Format("bDance_{0}", i), false);
                }
            }
        }
    }
}
