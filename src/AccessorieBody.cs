namespace PelreLin
{
    /// <summary>
    /// accessorieBody 테이블: 가진 아이템 하나당 한 줄
    /// </summary>
    [System.Serializable]
    public class AccessorieBody
    {
        public string table_key;
        public string idx_property_key;
        public int limit;
    }
}
