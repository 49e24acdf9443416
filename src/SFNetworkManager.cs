/*
 * Extends Unity's networking manager to keep a single instance across scenes and log host, server
 * and client lifecycle events. Each override calls the base implementation first, so the stock
 * behaviour runs unchanged and only a log line is added.
 */
using UnityEngine;
using UnityEngine.Networking;

public class SFNetworkManager: NetworkManager
{
    public static SFNetworkManager Instance = null;

    public void Awake()
    {
        // A later duplicate destroys its own GameObject and returns, so Instance stays on the
        // first manager.
        if (Instance != null)
        {
            Destroy(this.gameObject);
            return;
        }
        DontDestroyOnLoad(this.gameObject);
        Instance = this;
    }

    public override void OnStartHost()
    {
        base.OnStartHost();
        Debug.Log("on started host");
    }


    public override void OnStartServer()
    {
        base.OnStartServer();
        Debug.Log("on started server");
    }

    public override void OnServerConnect(NetworkConnection conn)
    {
        base.OnServerConnect(conn);
        Debug.Log("on server connect connection id=" + conn.connectionId + " hostid=" + conn.hostId);        
    }    

    public override void OnStartClient(NetworkClient client)
    {
        base.OnStartClient(client);
        Debug.Log("on start client.");        
    }

    public override void OnClientConnect(NetworkConnection conn)
    {
        base.OnClientConnect(conn);
        Debug.Log("on client connect");        
    }

    public override void OnServerSceneChanged(string sceneName)
    {
        base.OnServerSceneChanged(sceneName);
        Debug.Log("server scene changed. name=" + sceneName);        
    }    

    public override void OnServerReady(NetworkConnection conn)
    {
        base.OnServerReady(conn);
        Debug.Log("server ready");
    }

    public override void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
    {
        // The base call creates the player for this connection; dropping it would leave the client
        // without a player object.
        base.OnServerAddPlayer(conn, playerControllerId);
        Debug.Log("on server added player. playerid=" + playerControllerId);        
    }    
}
