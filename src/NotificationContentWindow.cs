using UnityEngine;
using UnityEngine.UI;

namespace PelreLin
{
    /// <summary>
    /// 알림 팝업: 에러 테이블(TextTableError)의 문구를 보여준다. 이 오브젝트는 켜둔 채 window만 켜고 끈다.
    /// </summary>
    public class NotificationContentWindow : MonoBehaviour
    {
        [SerializeField] GameObject window;
        [SerializeField] Text TXT_content;

        public void WindowText(int idx)
        {
            TXT_content.text = TextTableError.Instance.Find_IdxRegion(idx.ToString());
            window.SetActive(true);
        }

        public void BTNClose()
        {
            window.SetActive(false);
        }
    }
}
