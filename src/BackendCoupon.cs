/*
 * Wraps backend coupon calls as coroutines that must be run with StartCoroutine. Each one starts
 * the asynchronous request and registers a callback. The callback logs the response, records
 * whether it succeeded and sets a finish flag. The coroutine checks that flag once per frame and
 * ends when it is set. The success flag only triggers an early exit with nothing after it, so no
 * result reaches the caller.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BackEnd;
using LitJson;
using UnityEngine.UI;
using System.Security.Cryptography;
using System.Security.Permissions;

namespace PelreLin
{
    public class BackendCoupon
    {
        public static IEnumerator GetCouponList()
        {
            #region 쿠팡생성
            bool bFinish = false;
            bool bIsSuccess = false;
            Backend.Coupon.CouponList(delegate (BackendReturnObject callback)
            {
                Debug.LogFormat("CouponList callback : {0}", callback);
                if (callback.IsSuccess())
                {
                    // 쿠폰 목록 수신 성공
                }
                else
                {
                    // 쿠폰 목록 수신 실패
                }

                bIsSuccess = callback.IsSuccess();
                bFinish = true;
            });
            // The flags are locals captured by the callback, so this loop sees them change once
            // the response arrives.
            while (!bFinish)
                yield return YieldInstructionCache.WaitForEndOfFrame;

            if (bFinish && !bIsSuccess)
                yield break;

            #endregion
        }

        public static IEnumerator CouponEnter(string cpn)
        {
            bool bFinish = false;
            bool bIsSuccess = false;
            // The coupon code is passed through exactly as given.
            Backend.Coupon.UseCoupon(cpn, delegate (BackendReturnObject callback)
            {
                Debug.LogFormat("UseCoupon callback : {0}", callback);
                if (callback.IsSuccess())
                {
                    // 쿠폰 사용 성공
                    Debug.Log(callback.GetReturnValuetoJSON());
                }
                else
                {
                    // 쿠폰 사용 실패
                    Debug.LogFormat("GetStatusCode {0}", callback.GetStatusCode());
                }
                bIsSuccess = callback.IsSuccess();
                bFinish = true;
            });
            while (!bFinish)
                yield return YieldInstructionCache.WaitForEndOfFrame;

            if (bFinish && !bIsSuccess)
                yield break;
        }
    }
}
