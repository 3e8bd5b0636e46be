/*
 * Polls once a second for a room invite while the player has at least one friend, shows it in a
 * popup for ten seconds, and lets the popup join the invited room. While the popup is closed,
 * Start's loop asks GameInfoDataBase for a stored invite. If one exists, the loop keeps it in
 * j_inviteMessage, deletes it on the server by its inDate and opens the popup; if none exists, it
 * requests the received-message list so a later pass can find one. Update closes the popup once
 * closeTime passes, and InviteJoinRoom reads whichever invite was last stored.
 */
using UnityEngine;
using System.Collections;
using LitJson;
namespace PelreLin
{
    public class GetUpdateInviteMessage : MonoBehaviour
    {
        [SerializeField]
        GameObject go_invitPopUp;
        float closeTime;
        JSONObject j_inviteMessage = new JSONObject();
        /// <summary>
        /// 방초대 기능
        /// </summary>
        public void InviteJoinRoom()
        {
            Debug.LogFormat("j_inviteMessage\n{0}", j_inviteMessage);
            UIMain uiMain = FindObjectOfType<UIMain>();
            //초대 메시지의 키값을 제거후 보내기
            string roomName = j_inviteMessage["content"]["S"].str.Replace("$invite$", string.Empty);
            uiMain.FriendInvitJoinRoom(roomName);
        }

        IEnumerator Start()
        {
            while (true)
            {
                if (GameInfoDataBase.GetInstance().GetAllMyFriends().Count > 0)
                {
                    // Skipping while the popup is open keeps a shown invite from being replaced
                    // before the player can act on it.
                    if (!go_invitPopUp.activeSelf)
                    {
                        j_inviteMessage = GameInfoDataBase.GetInstance().GetInvitMessage();
                        if (j_inviteMessage != null)
                        {
                            yield return StartCoroutine(BackendSignUp.instance.Social_InviteDeleteReceivedMessage(j_inviteMessage["inDate"]["S"].str));                            
                            Debug.LogFormat("초대 메시지\n{0}",j_inviteMessage);
                            go_invitPopUp.SetActive(true);
                            // Update hides the popup once this deadline passes; a popup opened at
                            // Time.time 40 closes on the first frame after 50.
                            closeTime = Time.time + 10f;
                        }
                        else
                        {
                            yield return StartCoroutine(BackendSignUp.instance.Social_GetReceivedMessageList());
                        }
                    }
                }
                yield return YieldInstructionCache.WaitForSeconds(1f);
            }
        }

        private void Update()
        {
            if (go_invitPopUp.activeSelf)
            {
                if (closeTime < Time.time)
                {
                    go_invitPopUp.gameObject.SetActive(false);
                }
            }
        }
    }
}
