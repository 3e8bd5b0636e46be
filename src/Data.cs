namespace PelreLin
{
    /// <summary>
    /// data 테이블의 한 칸: 서버 키와 처음 값
    /// </summary>
    [System.Serializable]
    public class Data
    {
        public string key;
        public string value;
    }
}
