namespace PelreLin
{
    /// <summary>
    /// 모드1 랭킹 리스트: 1~3위는 위에 따로, 셀은 4위부터
    /// </summary>
    public class ListInitRankUnlimitedMode1HighScore : ListInitBase
    {
        protected override int Count()
        {
            return RankCount(GameInfoTable.GetInstance().GetTable_rank().mode1_unlimit_hScore, 3);
        }
    }
}
