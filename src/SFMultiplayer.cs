using UnityEngine.Events;

/// <summary>
/// The online connection that SFLobby.Multiplayer holds: a match with one opponent and the
/// messages exchanged with it.
/// </summary>
public interface SFMultiplayer
{
    void InitGame(UnityAction<bool> allPlayersConnectedCallback, bool isServer);
    void SendMessageToOponnent(SFMessage msg);
    bool IsPlayerOne();
    void SetOnOponnentLeftAction(UnityAction oponnentLeftAction);
    void SetReceiveHandler(UnityAction<SFMessage> handler);
    void StopGame();
    string GetOpponentName();
}
