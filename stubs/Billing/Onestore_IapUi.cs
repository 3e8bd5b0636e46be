// Stand-in for the ONE store billing client: connecting is only logged, nothing is sold through it.
public class Onestore_IapUi
{
    public static Onestore_IapUi instance = new Onestore_IapUi();

    public void connectService() => UnityEngine.Debug.Log("Onestore_IapUi: connectService");
}
