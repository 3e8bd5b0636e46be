/*
 * Sells the paid currency. GetProducts reads the product list from the backend and, when that
 * succeeds, starts Unity IAP with each product id as a consumable. Initialisation ends in
 * OnInitialized, which stores the controller that IAPProductInfo and AChargeTBC use, so those
 * depend on it having run. A purchase returns through ProcessPurchase, which sends the store
 * receipt to the backend to charge the currency and, on success, refreshes the cash view of a
 * UIMain if one exists. Results and failures are only logged, and only when BackendIsDevelop
 * returns true.
 */
using BackEnd;
using LitJson;
using UnityEngine;
using UnityEngine.Purchasing;

namespace PelreLin
{
    /// <summary>
    /// 유료 재화(TBC, 다이아): 스토어 상품 정보, 결제 후 뒤끝 TBC 충전
    /// </summary>
    public class BackendTBC : IStoreListener
    {
        /// <summary>
        /// One shared listener; the store calls back into this instance.
        /// </summary>
        public static BackendTBC instance = new BackendTBC();

        IStoreController storeController;

        // 뒤끝에 등록된 TBC 상품 목록 조회, 그 상품들로 스토어 초기화
        public BackendReturnObject GetProducts()
        {
            BackendReturnObject bro = Backend.TBC.GetProductList();
            if (BackendSignUp.instance.BackendIsDevelop())
                Debug.LogFormat("Backend.TBC.GetProductList bro {0}", bro);

            if (bro.IsSuccess())
            {
                ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
                // Each row's id is read from productId under the key S.
                foreach (JsonData row in bro.GetReturnValuetoJSON()["rows"])
                    builder.AddProduct(row["productId"]["S"].ToString(), ProductType.Consumable);
                // Initialisation reports back later, through OnInitialized or OnInitializeFailed.
                UnityPurchasing.Initialize(this, builder);
            }
            return bro;
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            storeController = controller;
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            if (BackendSignUp.instance.BackendIsDevelop())
                Debug.LogFormat("스토어 초기화 실패 {0}", error);
        }

        // 스토어에 없는 상품이면 빈 정보
        public ProductMetadata IAPProductInfo(string productId)
        {
            // Before initialisation, or for an id the store does not know, empty metadata is
            // returned instead of null.
            Product product = storeController == null ? null : storeController.products.WithID(productId);
            return product == null ? new ProductMetadata() : product.metadata;
        }

        public void AChargeTBC(string productId)
        {
            // Needs storeController, which is set in OnInitialized.
            storeController.InitiatePurchase(productId);
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            BackendReturnObject bro = Backend.TBC.ChargeTBC(e.purchasedProduct.receipt);
            if (BackendSignUp.instance.BackendIsDevelop())
                Debug.LogFormat("Backend.TBC.ChargeTBC bro {0}", bro);

            if (bro.IsSuccess())
            {
                UIMain uiMain = Object.FindObjectOfType<UIMain>();
                if (uiMain != null)
                    uiMain.TapCashView();
            }
            // Complete is returned whether or not the charge succeeded, so the store treats the
            // purchase as finished either way.
            return PurchaseProcessingResult.Complete;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
        {
            if (BackendSignUp.instance.BackendIsDevelop())
                Debug.LogFormat("구매 실패 {0} {1}", product == null ? "null" : product.definition.id, reason);
        }
    }
}
