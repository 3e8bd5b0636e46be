using BackEnd;
using UnityEngine;
using UnityEngine.Purchasing;

namespace PelreLin
{
    /// <summary>
    /// 유료 재화(TBC, 다이아): 스토어 상품 정보, 결제 후 뒤끝 TBC 충전
    /// </summary>
    public class BackendTBC
    {
        public static BackendTBC instance = new BackendTBC();

        // 뒤끝에 등록된 TBC 상품 목록 조회
        public BackendReturnObject GetProducts()
        {
            BackendReturnObject bro = Backend.TBC.GetProductList();
            if (BackendSignUp.instance.BackendIsDevelop())
                Debug.LogFormat("Backend.TBC.GetProductList bro {0}", bro);
            return bro;
        }

        // 스토어에 없는 상품이면 빈 정보
        public ProductMetadata IAPProductInfo(string productId)
        {
            Product product = IAPStore.WithID(productId);
            return product == null ? new ProductMetadata() : product.metadata;
        }

        public void AChargeTBC(string productId)
        {
            IAPStore.InitiatePurchase(productId, OnPurchased, OnPurchaseFailed);
        }

        void OnPurchased(Product product)
        {
            BackendReturnObject bro = Backend.TBC.ChargeTBC(product.receipt);
            if (BackendSignUp.instance.BackendIsDevelop())
                Debug.LogFormat("Backend.TBC.ChargeTBC bro {0}", bro);

            if (bro.IsSuccess())
            {
                UIMain uiMain = Object.FindObjectOfType<UIMain>();
                if (uiMain != null)
                    uiMain.TapCashView();
            }
        }

        void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
        {
            if (BackendSignUp.instance.BackendIsDevelop())
                Debug.LogFormat("구매 실패 {0} {1}", product == null ? "null" : product.definition.id, reason);
        }
    }
}
