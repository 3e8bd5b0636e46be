/*
 * Fills one friend-list cell and sends that friend an invite to the current Photon room.
 * ScrollCellIndex binds the cell to the friend entry at a list index, then shows the nickname and
 * an online dot. GetFriendStatus asks NetworkManagerCustom for the friend's live status and
 * recolours the dot on every call. InviteMessage runs a chain of checks: status, online, not
 * already in a room, a per-nickname ten-second cooldown kept in uiGame.inviteList, a known inDate
 * and free room space. Only then does it send the "$invite$<room>" text that
 * GetUpdateInviteMessage strips on the receiving side.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using LitJson;
namespace PelreLin
{

    public class ListInfoFriendInviteCallback : MonoBehaviour
    {
        [SerializeField]
        int IDX;
        [SerializeField]
        Image image;
        [SerializeField]
        Image imageOnOff;
        [SerializeField]
        Text fName;

        JSONObject json = new JSONObject();
      

        private void ScrollCellIndex(int idx)
        {
            IDX = idx;
            json.Clear();
            json = GameInfoDataBase.GetInstance().GetAllMyFriends()[idx];
            // A null entry returns early and leaves the cell's dot, nickname text and object name
            // as they were.
            if(json == null)
            {                             
                return;
            }
            GetFriendStatus();

            fName.text = json["nickname"]["S"].str;
            // Cell 3 is renamed "Cell3".
            this.name = string.Format("Cell{0}", idx.ToString());
        }


        /// <summary>
        /// Returns null when no status is known; the dot keeps its previous colour in that case.
        /// </summary>
        FriendInfo GetFriendStatus()
        {
            FriendInfo result = NetworkManagerCustom.GetInstance().FriendStatus(json);

            if (result != null)
            {
                imageOnOff.color = (result.IsOnline) ? Color.green : Color.gray;
                return result;
            }
            return null;
        }

        public void InfoFriend()
        {
            StartCoroutine(cInfoFriend());
        }
        IEnumerator cInfoFriend()
        {
            FriendInfo fi;
            fi = GetFriendStatus();
            if (fi != null && BackendSignUp.instance.BackendIsDevelop()) Debug.LogFormat("FriendInfo:{0}, IsOnline:{1}, IsInRoom:{2}, Room:{3}", fi, fi.IsOnline, fi.IsInRoom, fi.Room, fi.Room);

            yield break;
        }

        public void InviteMessage()
        {
            StartCoroutine(cInviteMessage());
        }

        /// <summary>
        /// Each failed check stops the coroutine and, in development builds only, logs the reason;
        /// nothing is shown to the player except for the cooldown notice.
        /// </summary>
        IEnumerator cInviteMessage()
        {
            // PhotonNetwork.room is read directly, so this expects the player to be in a room when
            // the button is pressed.
            string roomName = PhotonNetwork.room.Name;
            FriendInfo fi = GetFriendStatus();
            if (fi == null)
            {
                if (BackendSignUp.instance.BackendIsDevelop()) Debug.Log("<color=red>error:초대할 친구의 접속 정보가 없다.</color>");
                yield break;
            }

            if (!fi.IsOnline)
            {
                if (BackendSignUp.instance.BackendIsDevelop()) Debug.LogFormat("<color=red>error:{0}님은 현재 오프라인 상태(초대불가)</color>", fi);
                yield break;
            }

            if (fi.IsInRoom)
            {
                if (roomName == fi.Room)
                {
                    if (BackendSignUp.instance.BackendIsDevelop()) Debug.Log("<color=red>error:초대할 친구가 현재 같은방에 있다.</color>");
                }
                else
                {
                    if (BackendSignUp.instance.BackendIsDevelop()) Debug.LogFormat("<color=red>error:{0}님은 현재 다른 방에서 플레이 상태(초대불가)</color>", fi);
                }
                yield break;
            }

            string nickname = json["nickname"]["S"].str;

            string friendInDate = GameInfoDataBase.GetInstance().GetGamerInDate(json["nickname"]["S"].str);
            bool bSuccess = false;
            // Cooldown per nickname: an invite at Time.time 50 stores 60; a retry at 55 finds 60
            // not below 55, shows notice 1003 and stops; a retry at 61 stores 71 and goes on. The
            // cooldown is written before the inDate and capacity checks, so a send stopped by
            // those checks still starts it.
            if (GameManager.GetInstance().uiGame.inviteList.ContainsKey(nickname))
            {
                float nextInviteTime = GameManager.GetInstance().uiGame.inviteList[nickname];
                if (nextInviteTime < Time.time)
                {
                    GameManager.GetInstance().uiGame.inviteList[nickname] = Time.time + 10f;
                    bSuccess = true;
                }
                else
                {
                    FindObjectOfType<NotificationContentWindow>().WindowText(1003);
                    yield break;
                }
            }
            else
            {
                GameManager.GetInstance().uiGame.inviteList.Add(nickname, Time.time + 10f);
                bSuccess = true;
            }

            // The lookup result is compared with the literal text "null", not with a null
            // reference.
            if (friendInDate == "null")
            {
                if (BackendSignUp.instance.BackendIsDevelop()) Debug.Log("<color=red>error:초대할 친구의 inDate정보가 없다.</color>");
                yield break;
            }

            // A full room stops the invite, e.g. PlayerCount 4 with MaxPlayers 4.
            if (PhotonNetwork.room.PlayerCount >= PhotonNetwork.room.MaxPlayers)
            {
                if (BackendSignUp.instance.BackendIsDevelop()) Debug.Log("<color=red>error:최대인원 초과로 인한 초대 불가.</color>");
                yield break;
            }

            // The invite text is the marker followed by the room name; the receiver removes the
            // marker to get the room to join.
            yield return BackendSignUp.instance.Social_SendMessage(
                friendInDate,
                string.Format("$invite${0}", roomName)
                );

            // Notice 1002 appears after the send coroutine has finished.
            if (bSuccess)
            {
                FindObjectOfType<NotificationContentWindow>().WindowText(1002);
            }
        }
    }
}
