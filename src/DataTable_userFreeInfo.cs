namespace PelreLin
{
    /// <summary>
    /// 다른 유저가 보는 공개 테이블 (0~5 캐릭터 파츠, 6 닉네임, 7 모드1 순위, 8 모드2 순위)
    /// </summary>
    [System.Serializable]
    public class DataTable_userFreeInfo
    {
        public string table_key;
        public string[] idx_property_key;
    }
}
