/*
 * Fills the Text component on this object from the tip table, subscribing to lngFuntion in Awake
 * and unsubscribing in OnDestroy so it refreshes on each language change.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PelreLin
{
    public class SetTextTip : MonoBehaviour
    {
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
            TextTableCsv.lngFuntion -= TextSetData;
        }

        /// <summary>
        /// Unlike SetText, index 0 is looked up like any other key.
        /// </summary>
        private void TextSetData()
        {
            string str = Singleton<TextTableTip>.Instance.Find_IdxRegion(textIdx.ToString());
            if (string.IsNullOrEmpty(str) == true)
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
