/*
 * Puts a main-table string in the Text component on this object for the current language, and
 * redoes it whenever lngFuntion fires.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PelreLin
{
    public class SetText : MonoBehaviour
    {
        /// <summary>
        /// 0 blanks the text; other values match idx as decimal text, e.g. 12 as "12".
        /// </summary>
        public int textIdx = 0;
        private Text text;

        private void Awake()
        {
            text = GetComponent<Text>();
            TextTableCsv.lngFuntion += TextSetData;

            TextSetData();
        }

        private void OnDestroy()
        {
            // Stops the shared delegate from calling this destroyed component.
            TextTableCsv.lngFuntion -= TextSetData;
        }

        private void TextSetData()
        {
            if (textIdx == 0)
            {
                text.text = string.Empty;
                return;
            }

            string str = Singleton<TextTableMain>.Instance.Find_IdxRegion(textIdx.ToString());

            if(string.IsNullOrEmpty(str) == true)
            {
                text.text = "TEXT NULL";
            }
            else
            {
                text.text = str;
            }
        }
    }
}
