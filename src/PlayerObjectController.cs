using Mirror;

public class PlayerObjectController : NetworkBehaviour
{
    [SyncVar] public int NetworkConnectionID;
    [SyncVar] public int NetworkPlayerIDNumber;
    [SyncVar] public ulong NetworkPlayerSteamID;

    public override void OnStartClient()
    {
        // The player lives on from the Lobby into the Game scene.
        DontDestroyOnLoad(gameObject);
        ((CustomNetworkManager)NetworkManager.singleton).GamePlayers.Add(this);
    }
}
