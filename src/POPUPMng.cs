using BackEnd;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

namespace PelreLin
{
    /// <summary>
    /// Holds references to the shared popup objects so other scripts can show them.
    /// </summary>
    public class POPUPMng : MonoBehaviour
    {
        //광고를 보시겠습니까?
        [SerializeField]public GameObject VideoPlayQuaere;

        //리워드 동영상 1배 유도 팝업
        [SerializeField]public GameObject RewardVideoDiaX1;

        //TBC로 다이아를 살건지?
        [SerializeField]public GameObject TBC2BuyQuaere;

        // 회선 불안정 팝업
        [SerializeField]public GameObject NetworError;


    }
}
