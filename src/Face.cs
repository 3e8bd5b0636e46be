using UnityEngine;

namespace PelreLin
{
    /// <summary>
    /// face 테이블: 가진 아이템 하나당 한 줄, 인벤토리 아이콘
    /// </summary>
    [System.Serializable]
    public class Face
    {
        public string table_key;
        public string idx_property_key;
        public int limit;
        public Sprite[] item_sprite;
        public Sprite[] item_gray_sprite;
    }
}
