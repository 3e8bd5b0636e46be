/*
 * Lists the five animation states a player can be in.
 */
namespace PelreLin
{
    public enum PlayerAniState
    {
        Idle,
        Dance,
        Stun,
        StunStopAni,
        Die
    }
}
