namespace PelreLin
{
    /// <summary>
    /// 받은 친구 요청 리스트 (ListInfoFriendReceivesRequestCallback 셀)
    /// </summary>
    public class ListInitFriendReceivesRequest : ListInitBase
    {
        protected override int Count()
        {
            return GameInfoDataBase.GetInstance().GetReceivesRequestList().Count;
        }
    }
}
