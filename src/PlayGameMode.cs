/*
 * Two modes. The int values index the mode table and are stored as the room's "mode" property.
 */
namespace PelreLin
{
    public enum PlayGameMode
    {
        Mode1,
        Mode2
    }
}
