namespace PelreLin
{
    /// <summary>
    /// 모드2 랭킹 리스트: 1~3위는 위에 따로, 셀은 4위부터
    /// </summary>
    public class ListInitRankUnlimitedMode2HighScore : ListInitBase
    {
        protected override int Count()
        {
            return RankCount(GameInfoTable.GetInstance().GetTable_rank().mode2_unlimit_hScore, 3);
        }
    }
}
