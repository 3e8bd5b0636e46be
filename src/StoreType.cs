/*
 * Names the two store targets the code can choose between.
 */
namespace PelreLin
{
    public enum StoreType
    {
        GOOGLE,
        ONE_STORE
    }
}
