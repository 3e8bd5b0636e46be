namespace PelreLin
{
    /// <summary>
    /// character 테이블: 캐릭터 한 개당 한 줄, 입은 파츠 번호 6칸
    /// </summary>
    [System.Serializable]
    public class Character
    {
        public string table_key;
        public string[] key;
        public int limit;
    }
}
