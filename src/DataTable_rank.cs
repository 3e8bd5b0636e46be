/*
 * Holds the rank table name and its ranking column names; the result window sends each score to
 * one mode column and four other columns.
 */
namespace PelreLin
{
    /// <summary>
    /// rank 테이블과 랭킹 컬럼 이름
    /// </summary>
    [System.Serializable]
    public class DataTable_rank
    {
        public string table_key;
        public string rank1DayHighScore;
        public string rank7DayHighScore;
        public string rank30DayHighScore;
        public string rankUnlimitedtHighScore;
        public string mode1_unlimit_hScore;
        public string mode2_unlimit_hScore;
    }
}
