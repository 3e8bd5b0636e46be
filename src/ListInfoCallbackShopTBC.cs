/*
 * Fills one paid product cell: the icon and product id come from the shopTBC table, while the name
 * and price text come from BackendTBC's store product info for that id. BuyConsumable charges the
 * stored id.
 */
namespace PelreLin {
    using UnityEngine;
    using UnityEngine.UI;

    public class ListInfoCallbackShopTBC : MonoBehaviour
    {
        public int IDX;
        public string str_roductId;
        public Text text_productName;
        public Text text_productDescription;
        public Text text_productEtcDescription;
        public string text_productId;
        public Text text_Pric;
        public Image img_icon;
        /// <summary>
        /// Set by the first fill; after that, each OnEnable redraws the cell at IDX.
        /// </summary>
        private bool bOnEnable;

        void OnEnable()
        {
            if(bOnEnable)
            {
                ScrollCellIndex(IDX);
            }
        }

        private void ScrollCellIndex(int idx)
        {
            bOnEnable = true;
            IDX = idx;
            var t = GameInfoTable.GetInstance().shopTBC[idx];
            var templete = TextTableMain.Instance.Find_IdxRegion("2016");
            var productTBC = BackendTBC.instance.IAPProductInfo(t.productId);
            // The name label shows the product's localized description, not a text table entry.
            text_productName.text = productTBC.localizedDescription;
            text_Pric.text = productTBC.localizedPriceString;
            str_roductId = t.productId;
            text_productId = t.productId;
            img_icon.sprite = t.item_sprite;
            img_icon.SetNativeSize();
        }

        public void BuyConsumable()
        {
            BackendTBC.instance.AChargeTBC(str_roductId);
        }
    }
}
