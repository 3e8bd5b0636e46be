namespace PelreLin
{
    /// <summary>
    /// 1일 랭킹 리스트: 셀은 4위부터
    /// </summary>
    public class ListInitRank1DayHighScore : ListInitBase
    {
        protected override int Count()
        {
            return RankCount(GameInfoTable.GetInstance().GetTable_rank().rank1DayHighScore, 3);
        }
    }
}
