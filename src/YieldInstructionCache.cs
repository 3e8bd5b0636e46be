/*
 * Hands out shared yield objects: one WaitForEndOfFrame, and one WaitForSeconds for each distinct
 * duration, created on first request and kept from then on.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PelreLin
{
    /// <summary>
    /// 코루틴 대기 객체를 매번 만들지 않도록 재사용
    /// </summary>
    public static class YieldInstructionCache
    {
        public static readonly WaitForEndOfFrame WaitForEndOfFrame = new WaitForEndOfFrame();

        /// <summary>
        /// Keys are exact floats, so durations that differ slightly get separate entries, and
        /// entries are never removed.
        /// </summary>
        private static readonly Dictionary<float, WaitForSeconds> timeInterval = new Dictionary<float, WaitForSeconds>();

        public static WaitForSeconds WaitForSeconds(float seconds)
        {
            WaitForSeconds wfs;
            if (!timeInterval.TryGetValue(seconds, out wfs))
            {
                wfs = new WaitForSeconds(seconds);
                timeInterval.Add(seconds, wfs);
            }
            return wfs;
        }
    }
}
