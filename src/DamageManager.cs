/*
 * Base damage handler with virtual hooks; as written, ApplayDamage reports 0 damage and
 * AddParticle does nothing.
 */
using UnityEngine;
namespace PelreLin
{
    public class DamageManager : MonoBehaviour 
    {
        public virtual int ApplayDamage(int damage, Vector3 damageDir, GameObject attacker)
        {
            int returndamage = 0;

            return returndamage;
        }

        public virtual void AddParticle(Vector3 pos)
        {

        }
    }
}
