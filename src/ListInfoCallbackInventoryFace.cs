/*
 * Fills one cell of the face item inventory list and handles picking that face. ScrollCellIndex
 * reads the sorted owned-face row for the cell, picks the color or gray sprite, writes a one-based
 * number label and shows the marker when inventoryMng reports this index as equipped. BTNSelect
 * saves the choice through inventoryMng and redraws the same cell using cellIdx.
 */
using BackEnd;
using LitJson;

namespace PelreLin {

    using UnityEngine;
    using UnityEngine.UI;

    public class ListInfoCallbackInventoryFace : MonoBehaviour
    {
        [SerializeField] private UIMain uiMain;
        [SerializeField] private int cellIdx;
        [SerializeField] private int valueIdx;
        [SerializeField] private string[] value;
        public Image image;
        public Image useItemImage;
        public Text text;


        /// <summary>
        /// Awake turns these into fully transparent and fully opaque white, used to hide or show
        /// the marker.
        /// </summary>
        Color alpho_0 = Color.white;
        Color alpho_1 = Color.white;

        void Awake()
        {
            if (uiMain == null)
            {
                uiMain = FindObjectOfType<UIMain>();
            }

            alpho_0.a = 0f;
            alpho_1.a = 1f;
        }

        private void ScrollCellIndex(int idx)
        {
            var values = GameInfoDataBase.GetInstance().GetSortHave_Face()[idx];
            value = values;
            cellIdx = idx;
            // A row {"0","true"} gives valueIdx 0, the color sprite and the label "no.1".
            valueIdx = int.Parse(values[0]);

            var table = GameInfoTable.GetInstance().GetTable_Face();
            image.sprite = values[1] == "true" ? table.item_sprite[valueIdx] : table.item_gray_sprite[valueIdx];
            text.text = string.Format("no.{0}", (valueIdx + 1).ToString());

            var equippedIdx = uiMain.inventoryMng.NowPartsIdx(table.idx_property_key);
            if (equippedIdx == valueIdx.ToString())
            {
                uiMain.inventoryMng.SelectBg(useItemImage);
                useItemImage.color = alpho_1;
            }
            else
            {
                useItemImage.color = alpho_0;
            }
        }

        public void BTNSelect()
        {
            if (uiMain == null)
            {
                uiMain = FindObjectOfType<UIMain>();
            }

            uiMain.OnClickSoun();

            var jsonObj = GameInfoDataBase.GetInstance().GetData_Face(valueIdx);
            var table = GameInfoTable.GetInstance().GetTable_Face();

            if (jsonObj == null)
            {
                if (BackendSignUp.instance.BackendIsDevelop())
                {
                    Debug.Log("미소지 아이템");
                }
            }

            // Even when jsonObj is null the save call still runs; develop builds just log it
            // first.
            uiMain.inventoryMng.SelectItemSaveParam(table.idx_property_key, valueIdx.ToString(), jsonObj);
            ScrollCellIndex(cellIdx);
        }
    }
}
