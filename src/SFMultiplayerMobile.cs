/*
 * Provides two-player real-time messaging over Google Play Games. InitGame requests a quick match
 * against one opponent, and the library then calls back into the listener methods here.
 * OnRoomConnected records the opponent and which side is player one, then reports success or
 * failure to the stored callback. Outgoing messages are serialized and sent reliably to the
 * recorded opponent, while incoming bytes are parsed and passed to the registered receive handler.
 * Awake keeps one instance across scenes and registers it in SFLobby.Multiplayer.
 */
using GooglePlayGames;
using GooglePlayGames.BasicApi.Multiplayer;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SocialPlatforms;

public class SFMultiplayerMobile : MonoBehaviour, SFMultiplayer, RealTimeMultiplayerListener
{
    private bool _isPlayerOne;
    private string _opponentId;
    private string _opponentName;

    /// <summary>
    /// Callbacks are stored by InitGame and the setters. Each is null-checked before use, so an
    /// unset one means that event is silently ignored.
    /// </summary>
    private UnityAction<bool> _allConnectedAction;
    private UnityAction _oponnentLeftAction;
    private UnityAction<SFMessage> _onReceivedHandler;
    private int _msgOrder;

    private void Awake()
    {
        // A second copy destroys itself, so SFLobby.Multiplayer keeps pointing at the first
        // instance.
        if (SFLobby.Multiplayer != null)
        {
            Destroy(gameObject);
            return;
        }
        SFLobby.Multiplayer = this;
        DontDestroyOnLoad(gameObject);
    }

    // Use this for initialization
    private void Start()
    {
        
    }

    public void OnRoomSetupProgress(float percent)
    {
        
    }

    public void OnRoomConnected(bool success)
    {
        Debug.Log("room connected, success=" + success);
        // Failure goes through the same callback with false, so callers must handle both outcomes.
        if (!success)
        {
            if (_allConnectedAction != null)
                _allConnectedAction(false);
            return;
        }

        List<Participant> participants = PlayGamesPlatform.Instance.RealTime.GetConnectedParticipants();
        // Anything other than exactly two connected participants (self plus one opponent) is
        // treated as a failed setup.
        if (participants.Count != 2)
        {
            if (_allConnectedAction != null)
                _allConnectedAction(false);
            return;
        }

        Debug.Log("participants count=" + participants.Count);

        // get opponent
        foreach (Participant participant in participants)
        {
            Debug.Log("participant=" + participant.ParticipantId);
            if (participant.ParticipantId != PlayGamesPlatform.Instance.RealTime.GetSelf().ParticipantId)
            {
                _opponentId = participant.ParticipantId;
                _opponentName = participant.DisplayName;
            }
        }

        // Player one is whoever comes first in the list returned by the library, so the role
        // depends on that ordering.
        _isPlayerOne = participants[0].ParticipantId == PlayGamesPlatform.Instance.RealTime.GetSelf().ParticipantId;

        if (_allConnectedAction != null)
            _allConnectedAction(true);
    }

    public void OnLeftRoom()
    {
        
    }

    public void OnParticipantLeft(Participant participant)
    {
        
    }

    public void OnPeersConnected(string[] participantIds)
    {
        
    }

    public void OnPeersDisconnected(string[] participantIds)
    {
        Debug.LogError("on peers disconnected " + participantIds.Length);
        // Only the recorded opponent's id triggers the left action, and the break makes it fire at
        // most once per call even if ids repeat.
        foreach (string id in participantIds)
        {
            if (id == _opponentId)
            {
                if (_oponnentLeftAction != null)
                    _oponnentLeftAction();
                break;
            }
        }
    }

    public void OnRealTimeMessageReceived(bool isReliable, string senderId, byte[] data)
    {
        // The sender id and reliability flag are ignored; FromBytes decides the message type from
        // the payload alone.
        SFMessage message = SFMessage.FromBytes(data);
        Debug.LogError("received message.type=" + message.MsgType);
        if (_onReceivedHandler != null)
            _onReceivedHandler(message);
    }

    //==========SFMultiplayer implementation==========================================
    public void InitGame(UnityAction<bool> allPlayersConnectedCallback, bool isServer)
    {
        // Requests an automatch with exactly one opponent (minimum and maximum both 1) and variant
        // 1, using this object as the listener.
        PlayGamesPlatform.Instance.RealTime.CreateQuickGame(1, 1, 1, this);
        _allConnectedAction = allPlayersConnectedCallback;
    }

    public void SendMessageToOponnent(SFMessage msg)
    {
        Debug.LogError("sending message " + msg.MsgType);
        byte[] data = msg.ToBytes();
        // Always uses the reliable channel and targets the opponent id recorded in
        // OnRoomConnected.
        PlayGamesPlatform.Instance.RealTime.SendMessage(true, _opponentId, data);
    }

    public bool IsPlayerOne()
    {
        return _isPlayerOne;
    }

    public void SetOnOponnentLeftAction(UnityAction oponnentLeftAction)
    {
        _oponnentLeftAction = oponnentLeftAction;
    }

    public void SetReceiveHandler(UnityAction<SFMessage> handler)
    {
        _onReceivedHandler = handler;
    }

    public void StopGame()
    {
        // Leaves the room but clears none of the stored opponent data or callbacks.
        PlayGamesPlatform.Instance.RealTime.LeaveRoom();
    }

    public string GetOpponentName()
    {
        return _opponentName;
    }
}
