/*
 * Tells the result window whether the round's one mode 1 continue is used.
 */
namespace PelreLin
{
    public enum DisconnectType
    {
        None,
        ReGameEndVideoPlay
    }
}
