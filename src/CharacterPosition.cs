/*
 * Declares CharacterPosition, a MonoBehaviour with no members of its own.
 */
using UnityEngine;

namespace PelreLin
{
    public class CharacterPosition : MonoBehaviour
    {
    }
}
