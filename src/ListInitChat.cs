using System.Collections.Generic;

namespace PelreLin
{
    /// <summary>
    /// Chat lines of the round; each cell (ListInfoChatCallback) reads messages[idx].
    /// </summary>
    public class ListInitChat : ListInitBase
    {
        public List<string> messages = new List<string>();

        protected override int Count()
        {
            return messages.Count;
        }

        public void AddMessage(string message)
        {
            messages.Add(message);
            ListStart();
        }
    }
}
