namespace PelreLin
{
    /// <summary>
    /// 기간 없는 랭킹 리스트: 셀은 2위부터
    /// </summary>
    public class ListInitRankUnlimitedHighScore : ListInitBase
    {
        protected override int Count()
        {
            return RankCount(GameInfoTable.GetInstance().GetTable_rank().rankUnlimitedtHighScore, 1);
        }
    }
}
