using UnityEngine;

namespace PelreLin
{
    /// <summary>
    /// 다이아 상점 상품: 스토어 상품 아이디
    /// </summary>
    [System.Serializable]
    public class ShopTBC
    {
        public string productId;
        public Sprite item_sprite;
    }
}
