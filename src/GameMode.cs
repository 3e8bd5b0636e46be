namespace PelreLin
{
    /// <summary>
    /// 게임 모드별 씬 번호
    /// </summary>
    [System.Serializable]
    public class GameMode
    {
        public int sceneIdx;
    }
}
