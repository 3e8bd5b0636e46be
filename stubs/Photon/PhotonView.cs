// Stand-in for Photon PUN classic: PhotonView (view ids, ownership, RPCs) and the Photon.MonoBehaviour / PunBehaviour bases.
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class PhotonView : UnityEngine.MonoBehaviour
{
    public int ownerId;
    public int viewIdField;
    public object[] instantiationData;

    public int viewID { get => viewIdField; set => viewIdField = value; }
    public PhotonPlayer owner => PhotonPlayer.Find(ownerId);
    public bool isMine => ownerId == PhotonNetwork.player.ID || (ownerId == 0 && PhotonNetwork.isMasterClient);

    /// <summary>
    /// Nothing goes over the network in this stub: only the local client's copy of the method runs,
    /// so targets that leave out the local client, such as Others, call nothing, unlike PUN, which
    /// sends the call to the other players.
    /// </summary>
    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        if (!CanSend(methodName)) return;
        bool local = target == PhotonTargets.All || target == PhotonTargets.AllBuffered || target == PhotonTargets.AllViaServer
            || target == PhotonTargets.AllBufferedViaServer || (target == PhotonTargets.MasterClient && PhotonNetwork.isMasterClient);
        if (local) ExecuteRpc(methodName, parameters);
    }

    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
    {
        if (!CanSend(methodName)) return;
        if (targetPlayer != null && targetPlayer.IsLocal) ExecuteRpc(methodName, parameters);
    }

    private bool CanSend(string methodName)
    {
        if (PhotonNetwork.inRoom) return true;
        UnityEngine.Debug.LogError("Cannot send RPCs in Lobby! RPC dropped: " + methodName);
        return false;
    }

    // Calls the [PunRPC] method of that name on each component of this GameObject; a null array is no arguments.
    private void ExecuteRpc(string methodName, object[] args)
    {
        args = args ?? new object[0];
        bool found = false;
        foreach (var mb in GetComponents<UnityEngine.MonoBehaviour>())
        {
            if (mb == null) continue;
            var m = PhotonNetwork.FindMethod(mb.GetType(), methodName, args.Length, true);
            if (m == null) continue;
            found = true;
            var ps = m.GetParameters();
            var call = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                var t = ps[i].ParameterType;
                if (i < args.Length) call[i] = args[i];
                else if (t == typeof(PhotonMessageInfo)) call[i] = new PhotonMessageInfo(PhotonNetwork.player, this);
            }
            PhotonNetwork.Call(m, mb, call);
        }
        if (!found)
            UnityEngine.Debug.LogError(string.Format("PhotonView with ID {0} has no method \"{1}\" marked with the [PunRPC] attribute that takes {2} argument(s).", viewID, methodName, args.Length));
    }

    public override string ToString() => string.Format("View ({0}){1} on {2}", viewID, isMine ? " mine" : "", gameObject.name);
}

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView => GetComponent<PhotonView>();
    }

    public class PunBehaviour : MonoBehaviour
    {
        public virtual void OnConnectedToMaster() { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnReceivedRoomListUpdate() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnPhotonCreateRoomFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonJoinRoomFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonRandomJoinFailed(object[] codeAndMsg) { }
        public virtual void OnDisconnectedFromPhoton() { }
        public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer) { }
        public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { }
        public virtual void OnMasterClientSwitched(PhotonPlayer newMasterClient) { }
        public virtual void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps) { }
        public virtual void OnUpdatedFriendList() { }
    }
}
