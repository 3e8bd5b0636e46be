/*
 * Hides its GameObject once fCloseTime seconds have passed since it was last enabled. For example,
 * enabled at 3.0 with fCloseTime 2, it deactivates on the first frame after 5.0, and re-enabling
 * restarts the count.
 */
using UnityEngine;

namespace PelreLin
{
    public class CloseTimeObject : MonoBehaviour {

        [SerializeField] private float fCloseTime_time;
        [SerializeField] private float fCloseTime; // 오프젝트가 닫히기까지 지속시간

        private void OnEnable()
        {
            fCloseTime_time = Time.time + fCloseTime;
        }

        private void Update()
        {
            if (fCloseTime_time < Time.time)
            {
                this.gameObject.SetActive(false);
            }
        }
    }
}
