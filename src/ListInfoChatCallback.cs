/*
 * Fills one chat list cell with the message at its index and picks a row height from how wide the
 * text would lay out.
 */
namespace PelreLin {
    using UnityEngine;
    using UnityEngine.UI;

    public class ListInfoChatCallback : MonoBehaviour
    {
        [SerializeField] int rm_idx;

        [SerializeField] private Text textMessage;

        [SerializeField] private int chatLength;
        [SerializeField] private LayoutElement layoutElement;
        [SerializeField] private RectTransform rectTransform;

        private void ScrollCellIndex(int idx)
        {
            rm_idx = idx;
            var data = GameManager.GetInstance().uiGame.listInitChat.messages[idx];
            textMessage.text = data;
            chatLength = data.Length;
            // preferredWidth is measured after the text is set; for example, a width of 300 falls
            // in the second band and gives height 32.
            if (textMessage.preferredWidth < 250)
            {
                layoutElement.preferredHeight = 20;
            }
            else if (textMessage.preferredWidth < 500)
            {
                layoutElement.preferredHeight = 32;
            }
            else
            {
                layoutElement.preferredHeight = 48;
            }

            // The object name is the bare index, such as "4".
            gameObject.name = idx.ToString();
        }
    }
}
