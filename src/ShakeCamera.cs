/*
 * ShakeShake starts a coroutine that moves the transform's local position by a random offset of up
 * to shakeAmount on x and y every frame for shakeTime seconds, then puts it back. bShaking blocks
 * a second shake, so originPos is never captured in the middle of a shake.
 */
using System.Collections;
using UnityEngine;

namespace PelreLin
{
    /// <summary>
    /// Shakes its transform around its resting local position for shakeTime seconds.
    /// </summary>
    public class ShakeCamera : MonoBehaviour
    {
        public float shakeTime = 0.3f;
        public float shakeAmount = 0.2f;

        private bool bShaking = false;
        private Vector3 originPos;

        public void ShakeShake()
        {
            if (bShaking)
                return;

            StartCoroutine(Shake());
        }

        private IEnumerator Shake()
        {
            bShaking = true;
            originPos = transform.localPosition;

            float endTime = Time.time + shakeTime;
            while (Time.time < endTime)
            {
                transform.localPosition = originPos + new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0f) * shakeAmount;
                yield return null;
            }

            transform.localPosition = originPos;
            bShaking = false;
        }

        /// <summary>
        /// Deactivating the GameObject stops its coroutines, so without this the transform would
        /// stay offset and bShaking would stay true.
        /// </summary>
        private void OnDisable()
        {
            if (bShaking)
            {
                transform.localPosition = originPos;
                bShaking = false;
            }
        }
    }
}
