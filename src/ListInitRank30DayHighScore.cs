namespace PelreLin
{
    /// <summary>
    /// 30일 랭킹 리스트: 셀은 2위부터
    /// </summary>
    public class ListInitRank30DayHighScore : ListInitBase
    {
        protected override int Count()
        {
            return RankCount(GameInfoTable.GetInstance().GetTable_rank().rank30DayHighScore, 1);
        }
    }
}
