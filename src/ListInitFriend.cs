namespace PelreLin
{
    /// <summary>
    /// 친구 리스트 (ListInfoFriendCallback 셀)
    /// </summary>
    public class ListInitFriend : ListInitBase
    {
        protected override int Count()
        {
            return GameInfoDataBase.GetInstance().GetAllMyFriends().Count;
        }
    }
}
