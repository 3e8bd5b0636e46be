namespace PelreLin
{
    /// <summary>
    /// 보낸 친구 요청 리스트 (ListInfoFriendSendRequestCallback 셀)
    /// </summary>
    public class ListInitFriendSendRequest : ListInitBase
    {
        protected override int Count()
        {
            return GameInfoDataBase.GetInstance().GetSendRequestList().Count;
        }
    }
}
