using UnityEngine;

namespace PelreLin
{
    /// <summary>
    /// 출석 보상: data 테이블 키와 수량
    /// </summary>
    [System.Serializable]
    public class AttendanceReward
    {
        public string rKey;
        public int rVal;
        public Sprite sprite;
    }
}
