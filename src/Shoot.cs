/*
 * ShootBeam, run as a coroutine, enables the beam LineRenderer for beamTime seconds; Awake falls
 * back to a LineRenderer on the same object.
 */
using System.Collections;
using UnityEngine;

namespace PelreLin
{
    /// <summary>
    /// Shows the shot's beam for a moment.
    /// </summary>
    public class Shoot : MonoBehaviour
    {
        public LineRenderer beam;
        public float beamTime = 0.05f;

        private void Awake()
        {
            if (beam == null)
                beam = GetComponent<LineRenderer>();
        }

        public IEnumerator ShootBeam()
        {
            beam.enabled = true;
            yield return new WaitForSeconds(beamTime);
            beam.enabled = false;
        }
    }
}
