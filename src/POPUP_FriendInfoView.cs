/*
 * Fills a friend-profile popup with the friend's nickname, their place in two rank columns, an
 * online, in-room or offline state, and a dancing preview of their character. SetData starts the
 * LoadFriendData coroutine. That coroutine first makes sure both rank columns are cached in
 * GameInfoDataBase, fetching a missing one through BackendSignUp and reading the cache again. It
 * then matches the friend by nickname in each column and in the friend list. Preview models are
 * built on first use by CreatePreviewCharacter, and only the one picked by the friend's first
 * character key is shown.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace PelreLin
{
    public class POPUP_FriendInfoView : MonoBehaviour
    {
        [SerializeField] Transform infoViewPreview_parent;
        /// <summary>
        /// One preview per prefab in NetworkManagerCustom.playerCharStatus, with the same index as
        /// the prefab; CreatePreviewCharacter fills it when it is empty.
        /// </summary>
        [SerializeField] CharacterStatus [] characterStatus_infoView;
        [SerializeField] Text TXT_name;
        [SerializeField] Text TXT_state;
        [SerializeField] Text TXT_rank1;
        [SerializeField] Text TXT_rank2;

        UIMain uiMain;

        void Awake()
        {
            uiMain = FindObjectOfType<UIMain>();
        }

        /// <summary>
        /// Replaces the preview array with a fresh instance of every character prefab, so calling
        /// it again leaves the earlier instances in the scene but no longer referenced here.
        /// </summary>
        void CreatePreviewCharacter()
        {
            int charPrefabCount = NetworkManagerCustom.GetInstance().playerCharStatus.Length;

            characterStatus_infoView = new CharacterStatus [charPrefabCount];

            for (int i = 0; i < charPrefabCount; i++)
            {
                GameObject obj = Instantiate<GameObject>(NetworkManagerCustom.GetInstance().playerCharStatus[i], Vector3.zero, Quaternion.identity);
                CharacterStatus status = obj.GetComponent<CharacterStatus>();

                // Each object is spawned at world origin and keeps that world position when
                // reparented; resetting the local position, rotation and scale afterwards places
                // it at the preview parent's origin, scaled by 120 on every axis.
                obj.transform.parent = infoViewPreview_parent;
                characterStatus_infoView [i] = status;

                obj.transform.localPosition = Vector3.zero;
                obj.transform.localEulerAngles = Vector3.zero;
                obj.transform.localScale = Vector3.one * 120;
            }
        }

        /// <summary>
        /// Entry point for the popup; the data loading runs as a coroutine because a missing rank
        /// column has to be fetched from the backend first.
        /// </summary>
        public void SetData (JSONObject f_obj, JSONObject freeInfo_obj)
        {
            StartCoroutine(LoadFriendData(f_obj, freeInfo_obj));
        }

        IEnumerator LoadFriendData (JSONObject f_obj, JSONObject freeInfo_obj)
        {
            string fNickName = f_obj["nickname"]["S"].str;
            TXT_name.text = fNickName;

            JSONObject rank1_data = GameInfoDataBase.GetInstance().GetRankColumn(GameInfoTable.GetInstance().GetTable_rank().mode1_unlimit_hScore);
            // On a cache miss, waits for the backend fetch to finish and then reads the cache
            // again, so the later loops see the stored column.
            if (rank1_data == null)
            {
                yield return StartCoroutine(BackendSignUp.instance.Rank_GetRankColumn(GameInfoTable.GetInstance().GetTable_rank().mode1_unlimit_hScore));
                rank1_data = GameInfoDataBase.GetInstance().GetRankColumn(GameInfoTable.GetInstance().GetTable_rank().mode1_unlimit_hScore);
            }if (BackendSignUp.instance.BackendIsDevelop()) Debug.Log("rank1_data : " + rank1_data);

            JSONObject rank2_data = GameInfoDataBase.GetInstance().GetRankColumn(GameInfoTable.GetInstance().GetTable_rank().mode2_unlimit_hScore);
            if (rank2_data == null)
            {
                yield return StartCoroutine(BackendSignUp.instance.Rank_GetRankColumn(GameInfoTable.GetInstance().GetTable_rank().mode2_unlimit_hScore));
                rank2_data = GameInfoDataBase.GetInstance().GetRankColumn(GameInfoTable.GetInstance().GetTable_rank().mode2_unlimit_hScore);
            }if (BackendSignUp.instance.BackendIsDevelop()) Debug.Log("rank2_data : " + rank2_data);

            // Previews are built only on the first call; later calls reuse the same instances.
            if (characterStatus_infoView.Length == 0)
            {
                CreatePreviewCharacter();
            }

            DataTable_userFreeInfo tableInfo_userfreeInfo = GameInfoTable.GetInstance().GetTable_userFreeInfo();
            
            string mode2_rank = freeInfo_obj.HasField(tableInfo_userfreeInfo.idx_property_key[8]) == false ? "null" : freeInfo_obj[tableInfo_userfreeInfo.idx_property_key[8]]["S"].str;
            
            // Linear search by nickname, where the first matching row wins and its numeric rank
            // fills text 2073; with no match the label gets text 2074. The mode 2 column below
            // follows the same rule.
            bool rank1Found = false;
            for (int i = 0; i < rank1_data.Count; i++)
            {
                if (rank1_data[i]["nickname"]["S"].str == fNickName)
                {
                    TXT_rank1.text = string.Format(TextTableMain.Instance.Find_IdxRegion("2073"), rank1_data[i]["rank"]["N"].n);
                    rank1Found = true;
                    break;
                }
            }
            if (!rank1Found) TXT_rank1.text = TextTableMain.Instance.Find_IdxRegion("2074");

            bool rank2Found = false;
            for (int i = 0; i < rank2_data.Count; i++)
            {
                if (rank2_data[i]["nickname"]["S"].str == fNickName)
                {
                    TXT_rank2.text = string.Format(TextTableMain.Instance.Find_IdxRegion("2073"), rank2_data[i]["rank"]["N"].n);
                    rank2Found = true;
                    break;
                }
            }
            if (!rank2Found) TXT_rank2.text = TextTableMain.Instance.Find_IdxRegion("2074");

            // Every friend-list entry whose nickname matches sets the state: a null status or
            // offline gives 2072, online and in a room gives 2117, and online outside a room gives
            // 2071. If several entries match, the last one decides.
            JSONObject f_json = GameInfoDataBase.GetInstance().GetAllMyFriends();
            for (int i = 0; i < f_json.Count; i++)
            {
                if (fNickName == f_json[i]["nickname"]["S"].str)
                {
                    if (BackendSignUp.instance.BackendIsDevelop()) Debug.Log("f_json:"+f_json);
                    FriendInfo info = NetworkManagerCustom.GetInstance().FriendStatus(f_json[i]);
                    if (BackendSignUp.instance.BackendIsDevelop()) Debug.Log("fi:"+info);

                    if (info == null)
                        TXT_state.text = TextTableMain.Instance.Find_IdxRegion("2072");
                    else
                    {
                        if (info.IsOnline)
                        {
                            if (info.IsInRoom == true)
                                TXT_state.text = TextTableMain.Instance.Find_IdxRegion("2117");
                            else
                                TXT_state.text = TextTableMain.Instance.Find_IdxRegion("2071");
                        }
                        else
                            TXT_state.text = TextTableMain.Instance.Find_IdxRegion("2072");
                    }
                    
                }
            }
            // When no friend entry matched and the label is still empty, it falls back to the
            // offline text 2072.
            if (TXT_state.text.ToString() == string.Empty) TXT_state.text = TextTableMain.Instance.Find_IdxRegion("2072");

            // All previews are hidden first so that only the one chosen below is visible.
            for (int i = 0; i < characterStatus_infoView.Length; i++)
            {
                characterStatus_infoView[i].gameObject.SetActive(false);
            }

            if (freeInfo_obj != null)
            {
                Character characterTable = GameInfoTable.GetInstance().GetTable_Character();
                // Each of the six character keys is parsed from its string field, and a missing
                // field counts as 0; int.Parse throws if a present field is not numeric.
                int char0_idx = freeInfo_obj.HasField(characterTable.key [0]) == false ? 0 : int.Parse(freeInfo_obj[characterTable.key [0]]["S"].str);
                int char1_idx = freeInfo_obj.HasField(characterTable.key [1]) == false ? 0 : int.Parse(freeInfo_obj[characterTable.key [1]]["S"].str);
                int char2_idx = freeInfo_obj.HasField(characterTable.key [2]) == false ? 0 : int.Parse(freeInfo_obj[characterTable.key [2]]["S"].str);
                int char3_idx = freeInfo_obj.HasField(characterTable.key [3]) == false ? 0 : int.Parse(freeInfo_obj[characterTable.key [3]]["S"].str);
                int char4_idx = freeInfo_obj.HasField(characterTable.key [4]) == false ? 0 : int.Parse(freeInfo_obj[characterTable.key [4]]["S"].str);
                int char5_idx = freeInfo_obj.HasField(characterTable.key [5]) == false ? 0 : int.Parse(freeInfo_obj[characterTable.key [5]]["S"].str);

                short [] CharAry = new short []{(short)char0_idx, (short)char1_idx, (short)char2_idx, (short)char3_idx, (short)char4_idx, (short)char5_idx};
                // The preview model is chosen from the first key alone, while all six values go to
                // SetData as shorts.
                int loadCharIdx = GameInfoTable.GetInstance().GetLoadCharIdx(char0_idx.ToString());
                characterStatus_infoView [loadCharIdx].gameObject.SetActive(true);
                characterStatus_infoView [loadCharIdx].SetData(CharAry, true);
                // Clears any dance flag left on from an earlier call, then the fifth key picks the
                // dance; for example, char4_idx = 3 turns on bDance_3 at speed 1.
                CharacterStatusAimationStop(loadCharIdx);
                characterStatus_infoView [loadCharIdx].animator.SetBool(string.Format("bDance_{0}", char4_idx), true);
                characterStatus_infoView [loadCharIdx].animator.SetFloat("dance_spd", 1);
            }
            else
            {
                // Without public info, the first prefab is shown with null data and dance 0.
                characterStatus_infoView [0].gameObject.SetActive(true);
                characterStatus_infoView [0].SetData(null, true);
                CharacterStatusAimationStop(0);
                characterStatus_infoView [0].animator.SetBool(string.Format("bDance_{0}", 0), true);
                characterStatus_infoView [0].animator.SetFloat("dance_spd", 1);
            }

        }

        /// <summary>
        /// Turns off each bDance_i flag for i from 0 to the dance table's limit minus one on the
        /// chosen preview, so a flag set afterwards is the only one on within that range.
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
