/*
 * Awake fills four text tables, each held in its Singleton instance, from TextAssets under
 * Resources, and on a develop backend logs how many rows each table has.
 */
using UnityEngine;

namespace PelreLin
{
    /// <summary>
    /// 로그인 씬에서 텍스트 테이블 4개를 Resources 에서 읽어 온다.
    /// </summary>
    public class TextTableCsv : MonoBehaviour
    {
        /// <summary>
        /// lngFuntion starts as an empty delegate, so invoking it with no subscribers does not
        /// throw.
        /// </summary>
        public delegate void languageFuntion();
        // 언어 변경시 SetText, SetTextTip 이 다시 글자를 채운다
        public static languageFuntion lngFuntion = delegate { };

        private void Awake()
        {
            Singleton<TextTableMain>.Instance.Load(Resources.Load<TextAsset>("TextTableMain"));
            Singleton<TextTableError>.Instance.Load(Resources.Load<TextAsset>("TextTableError"));
            Singleton<TextTableTip>.Instance.Load(Resources.Load<TextAsset>("TextTableTip"));
            Singleton<TextTableAiNickName>.Instance.Load(Resources.Load<TextAsset>("TextTableAINickName"));

            // BackendSignUp.instance is checked for null here because this can run before that
            // object exists.
            if (BackendSignUp.instance != null && BackendSignUp.instance.BackendIsDevelop())
                Debug.LogFormat("TextTableCsv main {0}, error {1}, tip {2}, ai {3}", TextTableMain.Instance.NumRows(), TextTableError.Instance.NumRows(), TextTableTip.Instance.NumRows(), TextTableAiNickName.Instance.NumRows());
        }
    }
}
