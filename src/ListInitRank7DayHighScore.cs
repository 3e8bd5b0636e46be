namespace PelreLin
{
    /// <summary>
    /// 7일 랭킹 리스트: 셀은 4위부터
    /// </summary>
    public class ListInitRank7DayHighScore : ListInitBase
    {
        protected override int Count()
        {
            return RankCount(GameInfoTable.GetInstance().GetTable_rank().rank7DayHighScore, 3);
        }
    }
}
