/*
 * Drives the inventory screen: the dance and face scroll lists, one equipped highlight per part,
 * saving an owned item onto the character in use, and a 3D preview of that character. Enabling the
 * object refills both lists, sized by GameInfoDataBase's owned-first lists, and shows the current
 * look. Cells ask NowPartsIdx for the equipped index and then call SelectBg, which relies on the
 * part key NowPartsIdx just stored. Picking an item either saves it through BackendSignUp and
 * refreshes the preview, or tries it on and opens the purchase popup.
 */
using System;
using System.Collections.Generic;
using BackEnd;
using UnityEngine;
using UnityEngine.UI;

namespace PelreLin
{
    /// <summary>
    /// 인벤토리: 댄스/표정 목록(테이블 limit 까지, 가진 것은 컬러), 장착 저장, 미리보기 캐릭터
    /// </summary>
    public class InventoryMng : MonoBehaviour
    {
        [SerializeField] LoopVerticalScrollRect danceList;
        [SerializeField] LoopVerticalScrollRect faceList;
        [SerializeField] POP_InventoryItemBuy pop_InventoryItemBuy;
        [SerializeField] Transform myCharParent;

        /// <summary>
        /// One preview per prefab in NetworkManagerCustom's playerCharStatus, created on the first
        /// preview and reused after; the index matches GetLoadCharIdx's prefab number.
        /// </summary>
        List<CharacterStatus> myCharacter = new List<CharacterStatus>();

        // 파츠(목록)마다 장착 표시는 하나: 셀은 NowPartsIdx 다음에 SelectBg 를 부른다
        Dictionary<string, Image> selectBg = new Dictionary<string, Image>();
        /// <summary>
        /// Set by NowPartsIdx and read by SelectBg, so the two must be called in that order for the
        /// same part.
        /// </summary>
        string nowPartsKey = string.Empty;

        void OnEnable()
        {
            SetInventoryInit();
        }

        public void SetInventoryInit()
        {
            // Old highlights are forgotten before the cells are rebuilt, so each rebuilt cell
            // registers afresh.
            selectBg.Clear();
            // The count equals the dance table limit, because the sorted list holds one entry per
            // index.
            danceList.totalCount = GameInfoDataBase.GetInstance().GetSortHave_Dance().Count;
            danceList.RefillCells();
            faceList.totalCount = GameInfoDataBase.GetInstance().GetSortHave_Face().Count;
            faceList.RefillCells();
            // Shows the character in use, standing still.
            SelectCharacterView(null, false, false);
        }

        /// <summary>
        /// 사용중인 캐릭터의 key 파츠 번호 (없으면 "null")
        /// </summary>
        public string NowPartsIdx(string key)
        {
            // Stored even when the result is "null", so the next SelectBg still files under this
            // part.
            nowPartsKey = key;
            JSONObject character = GameInfoDataBase.GetInstance().GetData_UseCharacter();
            if (character == null || !character.HasField(key))
                return "null";
            return character[key]["S"].str;
        }

        public void SelectBg(Image useItemImage)
        {
            Image before;
            // Only the previous highlight of the same part is hidden by setting alpha 0; passing
            // the image already stored leaves it alone.
            if (selectBg.TryGetValue(nowPartsKey, out before) && before != null && before != useItemImage)
                before.color = new Color(1f, 1f, 1f, 0f);
            selectBg[nowPartsKey] = useItemImage;
        }

        /// <summary>
        /// 가진 아이템(item != null)이면 사용중인 캐릭터에 장착해서 서버에 저장,
        /// 없는 아이템이면 입혀 보고 구매 팝업을 연다.
        /// </summary>
        public void SelectItemSaveParam(string key, string value, JSONObject item)
        {
            Character table = GameInfoTable.GetInstance().GetTable_Character();
            // Key 4 of the character table is the dance column, and a dance pick makes the preview
            // dance.
            bool bDance = key == table.key[4];
            JSONObject character = GameInfoDataBase.GetInstance().GetData_UseCharacter();
            // Without a character row nothing is saved or shown.
            if (character == null)
                return;

            if (item == null)
            {
                short[] look = Look(character);
                // Try-on copies the current look and swaps in the picked part: for "_IdxFace"
                // (index 5) and value "2", look[5] becomes 2; an unknown key leaves the look
                // unchanged.
                int partIdx = Array.IndexOf(table.key, key);
                if (partIdx >= 0)
                    look[partIdx] = short.Parse(value);
                SelectCharacterView(look, true, bDance);

                pop_InventoryItemBuy.gameObject.SetActive(true);
                pop_InventoryItemBuy.SetData(key, value);
                return;
            }

            Param param = new Param();
            param.Add(key, value);
            // Writes only the picked column to the character row found by its inDate.
            BackendReturnObject bro = BackendSignUp.instance.UpdateTableData(table.table_key, param, character["inDate"]["S"].str);
            if (BackendSignUp.instance.BackendIsDevelop()) Debug.LogFormat("SelectItemSaveParam {0} {1} bro {2}", key, value, bro);

            if (bro.IsSuccess())
            {
                // On success the character data is reloaded, and the public look is sent only when
                // the public row exists.
                BackendSignUp.instance.GetTable_character();
                // 다른 유저가 보는 모습도 갱신
                if (GameInfoDataBase.GetInstance().GetTableJSON_userFreedomInfo() != null)
                    BackendSignUp.instance.UserFreeInfoSend();
            }
            // The preview then shows the stored look, whether the save worked or not.
            SelectCharacterView(null, false, bDance);
        }

        /// <summary>
        /// 미리보기 캐릭터. bTryOn 이면 look(캐릭터, 머리, 몸, 무기, 댄스, 표정)을, 아니면 사용중인 모습을 보여준다.
        /// bDance 면 그 댄스를 추고, 아니면 서 있는다(표정이 보이게).
        /// </summary>
        public void SelectCharacterView(short[] look, bool bTryOn, bool bDance)
        {
            // Without try-on the current character is used, and with no character row the preview
            // is left as it was.
            if (!bTryOn || look == null)
            {
                JSONObject character = GameInfoDataBase.GetInstance().GetData_UseCharacter();
                if (character == null)
                    return;
                look = Look(character);
            }

            if (myCharacter.Count == 0)
            {
                for (int i = 0; i < NetworkManagerCustom.GetInstance().playerCharStatus.Length; i++)
                {
                    GameObject instantChar = Instantiate(NetworkManagerCustom.GetInstance().playerCharStatus[i], Vector3.zero, Quaternion.identity);
                    myCharacter.Add(instantChar.GetComponent<CharacterStatus>());
                    instantChar.transform.parent = myCharParent;
                    instantChar.transform.localPosition = Vector3.zero;
                    instantChar.transform.localEulerAngles = Vector3.zero;
                    // Scale is set after parenting, so it is relative to myCharParent.
                    instantChar.transform.localScale = Vector3.one * 120f;
                }
            }

            // look[0] is the character number; only the prefab it maps to stays active.
            int show = GameInfoTable.GetInstance().GetLoadCharIdx(look[0].ToString());
            for (int i = 0; i < myCharacter.Count; i++)
            {
                myCharacter[i].gameObject.SetActive(i == show);
            }

            CharacterStatus status = myCharacter[show];
            status.SetData(look, true);
            // Every dance flag below the dance limit is cleared first, so at most one dance is on;
            // with bDance false the preview stands.
            for (int i = 0; i < GameInfoTable.GetInstance().GetTable_Dance().limit; i++)
            {
                status.animator.SetBool(string.Format("bDance_{0}", i), false);
            }
            if (bDance)
            {
                // look[4] is the dance index, so 2 sets bDance_2.
                status.animator.SetBool(string.Format("bDance_{0}", look[4]), true);
                status.animator.SetFloat("dance_spd", 1f);
            }
        }

        short[] Look(JSONObject character)
        {
            string[] key = GameInfoTable.GetInstance().GetTable_Character().key;
            // One entry per character key, in key order; a missing column reads as 0, and present
            // values must parse as short.
            short[] look = new short[key.Length];
            for (int i = 0; i < key.Length; i++)
            {
                look[i] = character.HasField(key[i]) ? short.Parse(character[key[i]]["S"].str) : (short)0;
            }
            return look;
        }
    }
}
