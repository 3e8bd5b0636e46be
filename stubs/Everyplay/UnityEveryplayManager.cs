// Stand-in for the Everyplay recording service: thumbnails are only logged.
public static class UnityEveryplayManager
{
    public static void TakeThumbnail() => UnityEngine.Debug.Log("Everyplay: TakeThumbnail");
}
