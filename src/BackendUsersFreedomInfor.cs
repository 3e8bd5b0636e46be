/*
 * Looks up a player by nickname through the backend in two steps and stores the first public
 * "userFreedomInfo" row in a shared static JSON object. The coroutine first turns the nickname
 * into the player's inDate, then requests that table's public contents for that inDate. It waits
 * for each callback by polling once per frame. Callers should read obj_userFreedomInfo only after
 * the coroutine ends, and an unknown nickname or a failed call leaves it empty.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BackEnd;

namespace PelreLin
{
    public class BackendUsersFreedomInfor
    {
        /// <summary>
        /// Shared result of the latest lookup; a successful lookup replaces it with the first
        /// returned row.
        /// </summary>
        public static JSONObject obj_userFreedomInfo = new JSONObject();

        public static IEnumerator AGetPublicContentsByGamerIndate(string nickname)
        {
            // Clearing first means a failed or unknown lookup leaves no data from an earlier
            // player behind.
            obj_userFreedomInfo.Clear();

            string gamerIndate = "null";
            BackendReturnObject BRO = null;

            Backend.Social.GetGamerIndateByNickname(nickname, callback =>
            {
                BRO = callback;
            });

            // The callback sets BRO, so this loop yields one frame at a time until the response
            // arrives, and waits forever if it never does.
            while (BRO == null)
            {
                yield return YieldInstructionCache.WaitForEndOfFrame;
            }

            if (BackendSignUp.instance.BackendIsDevelop())
            {
                Debug.LogFormat("GetGamerIndateByNickname BRO {0}", BRO);
            }

            if (BRO.IsSuccess())
            {
                JSONObject obj_gamerIndate = JSONObject.Create(BRO.GetReturnValue())["rows"];

                // No rows means no player has this nickname, so the coroutine ends with the result
                // still empty.
                if (obj_gamerIndate.Count == 0)
                {
                    if (BackendSignUp.instance.BackendIsDevelop())
                    {
                        Debug.Log("유저 확인안됨");
                    }
                    yield break;
                }

                if (BackendSignUp.instance.BackendIsDevelop())
                {
                    Debug.Log($"gamerIndate:{gamerIndate}");
                }

                // Resetting BRO makes the next wait loop wait for the second response instead of
                // ending at once on the first.
                BRO = null;

                // The inDate is the string under the "S" key of the first row's "inDate" entry.
                Backend.GameInfo.GetPublicContentsByGamerIndate("userFreedomInfo", obj_gamerIndate[0]["inDate"]["S"].str, callback =>
                {
                    BRO = callback;
                    return;
                });

                while (BRO == null)
                {
                    yield return YieldInstructionCache.WaitForEndOfFrame;
                }

                if (BackendSignUp.instance.BackendIsDevelop())
                {
                    Debug.LogFormat("GetPublicContentsByGamerIndate userFreedomInfo bro {0}", BRO);
                }

                if (BRO.IsSuccess())
                {
                    JSONObject rows = JSONObject.Create(BRO.GetReturnValuetoJSON()["rows"].ToJson());

                    if (rows.Count > 0)
                    {
                        // Only the first row is kept.
                        obj_userFreedomInfo = rows[0];
                    }
                }
            }
        }
    }
}
