/*
 * Confirmation popup for buying one shop item with in-game currency. SetData stores the item's
 * table key, index and price and fills the question text. BTNBuyItem checks the combined balance,
 * shows the loading window and starts the coroutine that matches the key. Each buy coroutine first
 * inserts a row into that item's game-info table, then reloads the table. On success it spends the
 * price through BuyPriceMinus, and BuySuccess resets the popup and rebuilds the inventory; a
 * failed insert runs BuyFail instead. The six keys compared here are read in Awake from the
 * character table.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

using BackEnd;
using LitJson;
// 상점 아이템 구입 팝업창
namespace PelreLin
{

    /// <summary>
    /// The pending purchase lives in BUYItemKey, BUYItemIdx and BUYPrice between SetData and
    /// BTNBuyItem; the text "null" and -1 mean nothing is pending.
    /// </summary>
    public class POP_InventoryItemBuy : MonoBehaviour
    {
        [SerializeField]
        UIMain uiMain;
        //테이블 정보
        [SerializeField]
        string keyIDXCharacter;
        [SerializeField]
        string keyIDXAccessorieHead;
        [SerializeField]
        string keyIDXAccessorieBody;
        [SerializeField]
        string keyIDXAccessorieWeaponR;
        [SerializeField]
        string keyIDXDance;
        [SerializeField]
        string keyIDXFace;

        //구매에 대한 정보 데이터

        [SerializeField]
        Text TXT_noti;
        [SerializeField]
        Text TXT_dia;
        [SerializeField]
        public string BUYItemKey = "null";
        [SerializeField]
        public int BUYItemIdx = -1;
        [SerializeField]
        int BUYPrice = -1;


        /// <summary>
        /// The six comparison keys are taken from the character table's key entries 0 to 5, in this
        /// order, so SetData and BTNBuyItem recognise an item only if the table lists its key at
        /// the matching position.
        /// </summary>
        private void Awake()
        {
            Character table = GameInfoTable.GetInstance().GetTable_Character();
            keyIDXCharacter = table.key[0];
            keyIDXAccessorieHead = table.key[1];
            keyIDXAccessorieBody = table.key[2];
            keyIDXAccessorieWeaponR = table.key[3];
            keyIDXDance = table.key[4];
            keyIDXFace = table.key[5];
        }
        /// <summary>
        /// Compares with the literal "_IdxDance" rather than keyIDXDance to tell the inventory view
        /// whether a dance was being previewed, then clears the pending purchase.
        /// </summary>
        public void BTNCloseData()
        {
            bool bDance = false;
            if (BUYItemKey == "_IdxDance")
            {
                bDance = true;
            }
            BUYItemKey = "null";
            BUYItemIdx = -1;
            BUYPrice = -1;
            uiMain.inventoryMng.SelectCharacterView(null,false, bDance);
        }
        /// <summary>
        /// idx_value must be an integer string or int.Parse throws. Characters, dances and faces
        /// display the index plus one (idx 0 gives "no.1"); the three accessory types display it
        /// unchanged (idx 0 gives "no.0"). An unknown key leaves "ITEM" and "?".
        /// </summary>
        public void SetData(string table_key, string idx_value)
        {
            BUYItemKey = table_key;
            BUYItemIdx = int.Parse(idx_value);

            string name = "ITEM";            
            string itemNo = "?";
            if (table_key == keyIDXCharacter)
            {
                name = Singleton<TextTableMain>.Instance.Find_IdxRegion("2062");//"캐릭터";          
                itemNo = string.Format("no.{0}", (BUYItemIdx + 1));
            }
            else if (table_key == keyIDXAccessorieHead)
            {
                name = Singleton<TextTableMain>.Instance.Find_IdxRegion("2063");//"악세사리(HEAD)";
                itemNo = string.Format("no.{0}", BUYItemIdx);
            }
            else if (table_key == keyIDXAccessorieBody)
            {
                name = Singleton<TextTableMain>.Instance.Find_IdxRegion("2064");//"악세사리(BODY)";
                itemNo = string.Format("no.{0}", BUYItemIdx);
            }
            else if (table_key == keyIDXAccessorieWeaponR)
            {
                name = Singleton<TextTableMain>.Instance.Find_IdxRegion("2065");//"악세사리(WEAPONR)";
                itemNo = string.Format("no.{0}", BUYItemIdx);
            }
            else if (table_key == keyIDXDance)
            {
                name = Singleton<TextTableMain>.Instance.Find_IdxRegion("2067");//"댄스";
                itemNo = string.Format("no.{0}", (BUYItemIdx + 1));
            }
            else if (table_key == keyIDXFace)
            {
                name = Singleton<TextTableMain>.Instance.Find_IdxRegion("2066");//"표정";
                itemNo = string.Format("no.{0}", (BUYItemIdx + 1));
            }
            string buyQuestionFormat = Singleton<TextTableMain>.Instance.Find_IdxRegion("2102");//"{0}의 {1}을 구매 하시겠습니까?";
            TXT_noti.text = string.Format(buyQuestionFormat, name, itemNo);

            // The price is looked up by table key and "dia" only, so every item of one table
            // shares a price.
            BUYPrice = GameInfoDataBase.GetInstance().GetChart_ItemBuyPric(BUYItemKey, "dia");
            TXT_dia.text = string.Format("x{0}",BUYPrice);
        }

        public void BTNBuyItem()
        {
            // Does nothing until SetData has filled all three pending values.
            if (BUYItemKey == "null" || BUYItemIdx == -1 || BUYPrice == -1)
            {
                return;
            }
            Data[] table = GameInfoTable.GetInstance().GetTable_Data();
            JSONObject data = GameInfoDataBase.GetInstance().GetData_data();
            // The balance is the server TBC amount plus the stored value under the data table's
            // second key. For example, 30 + 20 = 50 against a price of 60 closes the popup and
            // shows notice 1004.
            int total_tbc = (int)BackEnd.Backend.TBC.GetTBC().GetReturnValuetoJSON()["amountTBC"] + int.Parse(data[table[1].key]["S"].str);
            if (total_tbc < BUYPrice)
            {
                gameObject.SetActive(false);
                uiMain.notificationContentWindow.WindowText(1004);
                return;
            }

            // The loading window stays up until BuySuccess or BuyFail hides it.
            uiMain.loadingWindow.SetActive(true);
            if (BUYItemKey == keyIDXCharacter)
            {
                StartCoroutine(CharacterBuy(BUYItemIdx, BUYPrice));
            }
            else if (BUYItemKey == keyIDXAccessorieHead)
            {
                StartCoroutine(HeadBuy(BUYItemIdx, BUYPrice));
            }
            else if (BUYItemKey == keyIDXAccessorieBody)
            {
                StartCoroutine(BodyBuy(BUYItemIdx, BUYPrice));
            }
            else if (BUYItemKey == keyIDXAccessorieWeaponR)
            {
                StartCoroutine(WeaponRBuy(BUYItemIdx, BUYPrice));
            }
            else if (BUYItemKey == keyIDXDance)
            {
                StartCoroutine(DanceBuy(BUYItemIdx, BUYPrice));
            }
            else if (BUYItemKey == keyIDXFace)
            {
                StartCoroutine(FaceBuy(BUYItemIdx, BUYPrice));
            }

        }

        /// <summary>
        /// Reads tbc2 and the row's inDate from the stored data and hands them with the price to
        /// uiMain.TBCCunsume. BuySuccess runs as soon as that coroutine ends; its outcome is not
        /// checked here.
        /// </summary>
        IEnumerator BuyPriceMinus(int tbc_price)
        {
            JSONObject data = GameInfoDataBase.GetInstance().GetData_data();
            int tbc2 = int.Parse(data["tbc2"]["S"].str);
            int tbc = (int)BackEnd.Backend.TBC.GetTBC().GetReturnValuetoJSON()["amountTBC"];
            yield return StartCoroutine(uiMain.TBCCunsume(tbc2, tbc_price, data["inDate"]["S"].str));
            BuySuccess();
        }

        /// <summary>
        /// The item row is inserted before any currency is spent, so a failed insert charges
        /// nothing. The character insert takes its fields from NewCharacterInsertInfo instead of a
        /// single index field.
        /// </summary>
        IEnumerator CharacterBuy(int item_idx, int tbc_price)
        {
            BackendReturnObject BRO = null;
            Character tableInfo = GameInfoTable.GetInstance().GetTable_Character();


            Param param = GameInfoDataBase.GetInstance().NewCharacterInsertInfo(item_idx);
            Backend.GameInfo.Insert(tableInfo.table_key, param, (callback) =>
            {
                BRO = callback;
            });
            // Waits frame by frame for the insert callback to assign BRO; there is no time limit
            // on this wait.
            while (BRO == null) { yield return null; }
            if (BRO.IsSuccess())
            {
                // BRO is reused for the reloaded table, which is only logged here before the
                // charge starts.
                BRO.Clear();
                BRO = BackendSignUp.instance.GetTable_character();
                if (BackendSignUp.instance.BackendIsDevelop()) Debug.Log(BRO);

                StartCoroutine(BuyPriceMinus(tbc_price));
            }
            else
            {
                BuyFail();
            }
        }

        /// <summary>
        /// Same insert, reload and charge order as CharacterBuy; the row has one field,
        /// idx_property_key, holding the index as text (3 becomes "3").
        /// </summary>
        IEnumerator HeadBuy(int item_idx, int tbc_price)
        {
            BackendReturnObject BRO = null;
            AccessorieHead tableInfo = GameInfoTable.GetInstance().GetTable_AccessorieHead();
            Param param = new Param();
            param.Add(tableInfo.idx_property_key, (item_idx).ToString());
            Backend.GameInfo.Insert(tableInfo.table_key, param, (callback) =>
            {
                BRO = callback;
            });
            while (BRO == null) { yield return null; }
            if (BRO.IsSuccess())
            {
                BRO.Clear();
                BRO = BackendSignUp.instance.GetTableData(tableInfo.table_key);
                if (BackendSignUp.instance.BackendIsDevelop()) Debug.Log(BRO);


                StartCoroutine(BuyPriceMinus(tbc_price));
            }
            else
            {
                BuyFail();
            }
        }

        /// <summary>
        /// Same flow as HeadBuy against the body accessory table.
        /// </summary>
        IEnumerator BodyBuy(int item_idx, int tbc_price)
        {
            BackendReturnObject BRO = null;
            AccessorieBody tableInfo = GameInfoTable.GetInstance().GetTable_AccessorieBody();
            Param param = new Param();
            param.Add(tableInfo.idx_property_key, (item_idx).ToString());
            Backend.GameInfo.Insert(tableInfo.table_key, param, (callback) =>
            {
                BRO = callback;
            });
            while (BRO == null) { yield return null; }
            if (BRO.IsSuccess())
            {
                BRO.Clear();
                BRO = BackendSignUp.instance.GetTableData(tableInfo.table_key);
                if (BackendSignUp.instance.BackendIsDevelop()) Debug.Log(BRO);

                StartCoroutine(BuyPriceMinus(tbc_price));
            }
            else
            {
                BuyFail();
            }
        }

        /// <summary>
        /// Same flow as HeadBuy against the right-weapon accessory table.
        /// </summary>
        IEnumerator WeaponRBuy(int item_idx, int tbc_price)
        {
            BackendReturnObject BRO = null;
            AccessorieWeaponR tableInfo = GameInfoTable.GetInstance().GetTable_AccessorieWeaponR();
            Param param = new Param();
            param.Add(tableInfo.idx_property_key, (item_idx).ToString());
            Backend.GameInfo.Insert(tableInfo.table_key, param, (callback) =>
            {
                BRO = callback;
            });
            while (BRO == null) { yield return null; }
            if (BRO.IsSuccess())
            {
                BRO.Clear();
                BRO = BackendSignUp.instance.GetTableData(tableInfo.table_key);
                if (BackendSignUp.instance.BackendIsDevelop()) Debug.Log(BRO);


                StartCoroutine(BuyPriceMinus(tbc_price));
            }
            else
            {
                BuyFail();
            }
        }

        /// <summary>
        /// Same flow as HeadBuy against the face table.
        /// </summary>
        IEnumerator FaceBuy(int item_idx, int tbc_price)
        {
            BackendReturnObject BRO = null;
            Face tableInfo = GameInfoTable.GetInstance().GetTable_Face();
            Param param = new Param();
            param.Add(tableInfo.idx_property_key, (item_idx).ToString());
            Backend.GameInfo.Insert(tableInfo.table_key, param, (callback) =>
            {
                BRO = callback;
            });
            while (BRO == null) { yield return null; }
            if (BRO.IsSuccess())
            {
                BRO.Clear();
                BRO = BackendSignUp.instance.GetTableData(tableInfo.table_key);
                if (BackendSignUp.instance.BackendIsDevelop()) Debug.Log(BRO);


                StartCoroutine(BuyPriceMinus(tbc_price));
            }
            else
            {
                BuyFail();
            }
        }

        /// <summary>
        /// Same flow as HeadBuy against the dance table.
        /// </summary>
        IEnumerator DanceBuy(int item_idx, int tbc_price)
        {
            BackendReturnObject BRO = null;
            Dance tableInfo = GameInfoTable.GetInstance().GetTable_Dance();
            Param param = new Param();


            param.Add(tableInfo.idx_property_key, (item_idx).ToString());
            Backend.GameInfo.Insert(tableInfo.table_key, param, (callback) =>
            {
                BRO = callback;
            });
            while (BRO == null) { yield return null; }
            if (BRO.IsSuccess())
            {
                BRO.Clear();
                BRO = BackendSignUp.instance.GetTableData(tableInfo.table_key);
                if (BackendSignUp.instance.BackendIsDevelop()) Debug.Log(BRO);


                StartCoroutine(BuyPriceMinus(tbc_price));
            }
            else
            {
                BuyFail();
            }
        }

        /// <summary>
        /// BTNCloseData runs first so the preview selection is reset before SetInventoryInit
        /// rebuilds the inventory.
        /// </summary>
        void BuySuccess()
        {
            BTNCloseData();
            gameObject.SetActive(false);
            uiMain.inventoryMng.SetInventoryInit();
            uiMain.loadingWindow.SetActive(false);
        }

        /// <summary>
        /// Leaves the pending key, index and price set, hides the popup and loading window, and
        /// shows notice 1001.
        /// </summary>
        void BuyFail()
        {
            gameObject.SetActive(false);
            uiMain.loadingWindow.SetActive(false);
            uiMain.notificationContentWindow.WindowText(1001);
        }
    }
}
