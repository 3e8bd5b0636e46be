/*
 * Lazily created singleton whose GetUnixTimeSpan subtracts an epoch nine hours later than the Unix
 * epoch from the server's UTC time. The result is Unix seconds minus 32400; a server time of 10:00
 * UTC on the epoch day returns 3600.
 */
using BackEnd;
using System;
using UnityEngine;
using LitJson;
using UnityEngine.UI;

#region Game Gata Struct
public class BackendGameData//백엔드 관련 함수들 처리 매니저
{
    private static BackendGameData m_Instance = null;

    public static BackendGameData GetInst()
    {
        if (m_Instance == null)
        {
            m_Instance = new BackendGameData();
        }
        return m_Instance;
    }

    public int GetUnixTimeSpan()
    {
        var bro = Backend.Utils.GetServerTime();
        var serverUtcTime = DateTime.Parse(bro.GetReturnValuetoJSON()["utcTime"].ToString());
        var epochKst = DateTime.Parse("1970-01-01 09:00:00");

        var span = serverUtcTime - epochKst;
        var unixTimeSeconds = (int)span.TotalSeconds;

        return unixTimeSeconds;

    }
}
#endregion
