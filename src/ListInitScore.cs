namespace PelreLin
{
    /// <summary>
    /// 게임 중 점수 리스트 (GameManager.userPlayScore)
    /// </summary>
    public class ListInitScore : ListInitBase
    {
        protected override int Count()
        {
            return GameManager.GetInstance().userPlayScore.Count;
        }
    }
}
