/*
 * Fills one gold shop cell from the shopGold table entry at its index and starts the gold purchase
 * when tapped; once filled, each later enable redraws the same entry.
 */
namespace PelreLin {
    using UnityEngine;
    using UnityEngine.UI;

    public class ListInfoCallbackShopGold : MonoBehaviour
    {
        private UIMain uiMain;

        public int IDX;

        public Text text_productName;
        public Text text_productDescription;
        public Text text_productEtcDescription;
        public Text text_Pric;
        public Image img_icon;

        /// <summary>
        /// Set only by ScrollCellIndex, so an enable before the first fill draws nothing.
        /// </summary>
        private bool bOnEnable;

        void Awake()
        {
            uiMain = FindObjectOfType<UIMain>();
        }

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
            var t = GameInfoTable.GetInstance().shopGold[idx];
            var templete = TextTableMain.Instance.Find_IdxRegion("2015");
            text_productName.text = string.Format("{0} x{1}", templete, t.rewardValue);
            text_Pric.text = string.Format("x{0}", t.produtPriceTBC.ToString());
            img_icon.sprite = t.item_sprite;
            img_icon.SetNativeSize();
        }

        public void TBCUseBuyGold()
        {
            // The coroutine runs on this component, so it stops if this cell's GameObject is
            // deactivated.
            StartCoroutine(uiMain.TBCConsumBuyGold(GameInfoTable.GetInstance().shopGold[IDX]));
        }
    }
}
