using UnityEngine;

namespace PelreLin
{
    /// <summary>
    /// 골드 상점 상품: 다이아로 골드 구매
    /// </summary>
    [System.Serializable]
    public class ShopGold
    {
        public int rewardValue;
        public int produtPriceTBC;
        public Sprite item_sprite;
    }
}
