// Stand-in for Google Play Games (a sign-in service and a game's server): sign-in for the local
// user that PONG_PLAYER names, achievements and leaderboards kept in memory, saved games as files
// in the folder that PONG_SAVES names, and real-time rooms that pair two running games over
// loopback on the port that PONG_PORT names.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Multiplayer;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        public static bool DebugLogEnabled;
        public static string UserName = Environment.GetEnvironmentVariable("PONG_PLAYER") ?? "Player";
        public static int Port = int.Parse(Environment.GetEnvironmentVariable("PONG_PORT") ?? "47800");
        public static string SavesFolder = Environment.GetEnvironmentVariable("PONG_SAVES") ?? "pong-saves";
        public static PlayGamesPlatform Instance { get; private set; }

        readonly PlayGamesUser _user = new PlayGamesUser();
        readonly Dictionary<string, double> _achievements = new Dictionary<string, double>();
        readonly Dictionary<string, Dictionary<string, long>> _boards = new Dictionary<string, Dictionary<string, long>>();

        public IRealTimeMultiplayerClient RealTime { get; private set; }
        public ISavedGameClient SavedGame { get; private set; }
        public ILocalUser localUser { get { return _user; } }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            Instance = new PlayGamesPlatform();
            Instance.RealTime = new RealTimeClient();
            Instance.SavedGame = new SavedGameClient();
        }

        public static PlayGamesPlatform Activate()
        {
            if (Instance == null) InitializeInstance(null);
            Social.Active = Instance;
            return Instance;
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            _achievements[achievementID] = Math.Max(progress, Progress(achievementID));
            // Stored only in memory, and reported as success for any id, even one the game never
            // defined; Play Games sends it to its servers and calls back later.
            callback(true);
        }

        public void IncrementAchievement(string achievementID, int steps, Action<bool> callback)
        {
            _achievements[achievementID] = Progress(achievementID) + steps;
            callback(true);
        }

        public double Progress(string achievementID)
        {
            double p;
            return _achievements.TryGetValue(achievementID, out p) ? p : 0;
        }

        public void ShowAchievementsUI()
        {
            Debug.Log("[play games] achievements");
            foreach (var a in _achievements) Debug.Log("[play games]   " + a.Key + ": " + a.Value);
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            if (!_boards.ContainsKey(board)) _boards[board] = new Dictionary<string, long>();
            long old;
            // Keeps one best score per user per board, lost when the process ends, unlike the
            // server-side Play Games leaderboards.
            if (!_boards[board].TryGetValue(_user.id, out old) || score > old) _boards[board][_user.id] = score;
            callback(true);
        }

        public void LoadScores(string leaderboardID, Action<IScore[]> callback)
        {
            Dictionary<string, long> board;
            if (!_boards.TryGetValue(leaderboardID, out board)) board = new Dictionary<string, long>();
            callback(board.OrderByDescending(s => s.Value)
                .Select((s, i) => (IScore)new UnityEngine.SocialPlatforms.Impl.Score { userID = s.Key, value = s.Value, rank = i + 1 }).ToArray());
        }

        public void ShowLeaderboardUI()
        {
            Debug.Log("[play games] leaderboards");
            foreach (var board in _boards)
                LoadScores(board.Key, scores =>
                {
                    foreach (IScore s in scores) Debug.Log("[play games]   " + board.Key + " #" + s.rank + " " + s.userID + ": " + s.value);
                });
        }
    }

    class PlayGamesUser : UnityEngine.SocialPlatforms.Impl.LocalUser
    {
        public override void Authenticate(Action<bool> callback)
        {
            // Signs in without any UI, succeeding whenever the player name is not empty; Play
            // Games signs in through its own account flow.
            authenticated = !string.IsNullOrEmpty(PlayGamesPlatform.UserName);
            userName = PlayGamesPlatform.UserName;
            id = "player:" + userName;
            Debug.Log("[play games] signed in: " + authenticated + " as " + userName);
            callback(authenticated);
        }
    }

    /// <summary>
    /// The first game waits on the port, the second connects; each frame is a length and bytes.
    /// Listener calls are queued and made on the main thread by a pump object's Update.
    /// </summary>
    class RealTimeClient : IRealTimeMultiplayerClient
    {
        readonly ConcurrentQueue<Action> _calls = new ConcurrentQueue<Action>();
        RealTimeMultiplayerListener _listener;
        TcpListener _server;
        TcpClient _peer;
        Participant _self, _other;
        Pump _pump;
        int _room;

        class Pump : MonoBehaviour
        {
            public RealTimeClient Client;
            void Update()
            {
                Action call;
                while (Client._calls.TryDequeue(out call)) call();
            }
        }

        /// <summary>
        /// minOpponents, maxOpponents and variant are ignored, and a room always pairs exactly two
        /// games, whereas Play Games matches players by these values.
        /// </summary>
        public void CreateQuickGame(uint minOpponents, uint maxOpponents, uint variant, RealTimeMultiplayerListener listener)
        {
            LeaveRoom();
            if (_pump == null)
            {
                GameObject go = new GameObject("PlayGamesPump");
                UnityEngine.Object.DontDestroyOnLoad(go);
                _pump = go.AddComponent<Pump>();
                _pump.Client = this;
            }
            _listener = listener;
            int room = _room;
            try
            {
                // Whichever game binds the port first waits as p_1; a SocketException, for example
                // the port already in use, makes this game connect as p_2.
                _server = new TcpListener(IPAddress.Loopback, PlayGamesPlatform.Port);
                _server.Start();
                TcpListener server = _server;
                new Thread(() =>
                {
                    try { Join(server.AcceptTcpClient(), true, room); }
                    catch (Exception) { }
                    finally { server.Stop(); }
                }) { IsBackground = true }.Start();
            }
            catch (SocketException)
            {
                _server = null;
                TcpClient client = new TcpClient();
                new Thread(() =>
                {
                    try { client.Connect(IPAddress.Loopback, PlayGamesPlatform.Port); Join(client, false, room); }
                    catch (Exception) { _calls.Enqueue(() => { if (room == _room) listener.OnRoomConnected(false); }); }
                }) { IsBackground = true }.Start();
            }
        }

        void Join(TcpClient peer, bool waited, int room)
        {
            NetworkStream stream = peer.GetStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(PlayGamesPlatform.UserName);
            writer.Flush();
            BinaryReader reader = new BinaryReader(stream);
            string otherName = reader.ReadString();
            Participant self = new Participant(waited ? "p_1" : "p_2", PlayGamesPlatform.UserName);
            Participant other = new Participant(waited ? "p_2" : "p_1", otherName);
            RealTimeMultiplayerListener listener = _listener;
            _calls.Enqueue(() =>
            {
                // LeaveRoom bumps _room, so a connection that finishes after it is closed instead
                // of being joined.
                if (room != _room) { peer.Close(); return; }
                _peer = peer;
                _self = self;
                _other = other;
                listener.OnRoomConnected(true);
            });
            try
            {
                while (true)
                {
                    byte[] data = reader.ReadBytes(reader.ReadInt32());
                    _calls.Enqueue(() => { if (room == _room) listener.OnRealTimeMessageReceived(true, other.ParticipantId, data); });
                }
            }
            catch (Exception) { }
            _calls.Enqueue(() => { if (room == _room) listener.OnPeersDisconnected(new[] { other.ParticipantId }); });
        }

        /// <summary>
        /// reliable and participantId are ignored: every message goes over the one TCP stream to
        /// the single peer, whereas Play Games can send unreliably and to a chosen participant.
        /// </summary>
        public void SendMessage(bool reliable, string participantId, byte[] data)
        {
            if (_peer == null) return;
            try
            {
                BinaryWriter writer = new BinaryWriter(_peer.GetStream());
                writer.Write(data.Length);
                writer.Write(data);
                writer.Flush();
            }
            catch (Exception) { }
        }

        public List<Participant> GetConnectedParticipants()
        {
            List<Participant> all = new List<Participant>();
            if (_self != null) all.AddRange(new[] { _self, _other }.OrderBy(p => p.ParticipantId));
            return all;
        }

        public Participant GetSelf() { return _self; }

        public void LeaveRoom()
        {
            _room++;
            if (_server != null) _server.Stop();
            if (_peer != null) _peer.Close();
            bool wasInRoom = _self != null;
            _server = null;
            _peer = null;
            _self = _other = null;
            if (wasInRoom && _listener != null) _listener.OnLeftRoom();
        }
    }

    /// <summary>
    /// Each save is a file; this game's last read or written copy is its cache, and a file that
    /// another game changed since then is a conflict for the open's resolver.
    /// </summary>
    class SavedGameClient : ISavedGameClient, IConflictResolver
    {
        readonly Dictionary<string, byte[]> _cache = new Dictionary<string, byte[]>();
        SavedGameMetadata _chosen;

        class SavedGameMetadata : ISavedGameMetadata
        {
            public string Filename { get; set; }
            public byte[] Data;
        }

        string PathOf(string name) { return Path.Combine(PlayGamesPlatform.SavesFolder, name + ".sav"); }

        void Write(string name, byte[] data)
        {
            Directory.CreateDirectory(PlayGamesPlatform.SavesFolder);
            File.WriteAllBytes(PathOf(name), data);
            _cache[name] = data;
        }

        /// <summary>
        /// source and prefetchDataOnConflict are ignored, and the conflict callback runs
        /// synchronously inside this call, with the file on disk as the original and this process's
        /// last copy as the unmerged one.
        /// </summary>
        public void OpenWithManualConflictResolution(string filename, DataSource source, bool prefetchDataOnConflict,
            ConflictCallback conflictCallback, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback)
        {
            byte[] cloud = File.Exists(PathOf(filename)) ? File.ReadAllBytes(PathOf(filename)) : null;
            byte[] cached;
            SavedGameMetadata meta = new SavedGameMetadata { Filename = filename, Data = cloud };
            if (cloud != null && _cache.TryGetValue(filename, out cached) && !cloud.SequenceEqual(cached))
            {
                _chosen = null;
                conflictCallback(this, meta, cloud, new SavedGameMetadata { Filename = filename, Data = cached }, cached);
                if (_chosen == null)
                {
                    completedCallback(SavedGameRequestStatus.InternalError, null);
                    return;
                }
                Write(filename, _chosen.Data);
                meta = _chosen;
            }
            completedCallback(SavedGameRequestStatus.Success, meta);
        }

        public void ChooseMetadata(ISavedGameMetadata chosenMetadata) { _chosen = (SavedGameMetadata)chosenMetadata; }

        /// <summary>
        /// The metadata update is ignored and only the bytes are written, whereas Play Games also
        /// stores the description and play time.
        /// </summary>
        public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            Write(metadata.Filename, updatedBinaryData);
            callback(SavedGameRequestStatus.Success, metadata);
        }

        public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
        {
            string path = PathOf(metadata.Filename);
            byte[] data = File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
            _cache[metadata.Filename] = data;
            completedCallback(SavedGameRequestStatus.Success, data);
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    public enum DataSource { ReadNetworkOnly }

    public class PlayGamesClientConfiguration
    {
        public class Builder
        {
            public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration(); }
        }
    }
}

namespace GooglePlayGames.BasicApi.SavedGame
{
    public enum SavedGameRequestStatus { Success, InternalError }

    public interface ISavedGameMetadata
    {
        string Filename { get; }
    }

    public interface IConflictResolver
    {
        void ChooseMetadata(ISavedGameMetadata chosenMetadata);
    }

    public delegate void ConflictCallback(IConflictResolver resolver, ISavedGameMetadata original, byte[] originalData,
        ISavedGameMetadata unmerged, byte[] unmergedData);

    public class SavedGameMetadataUpdate
    {
        public class Builder
        {
            public SavedGameMetadataUpdate Build() { return new SavedGameMetadataUpdate(); }
        }
    }

    public interface ISavedGameClient
    {
        void OpenWithManualConflictResolution(string filename, DataSource source, bool prefetchDataOnConflict,
            ConflictCallback conflictCallback, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback);
        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
    }
}

namespace GooglePlayGames.BasicApi.Multiplayer
{
    public class Participant
    {
        public Participant(string participantId, string displayName) { ParticipantId = participantId; DisplayName = displayName; }
        public string ParticipantId { get; private set; }
        public string DisplayName { get; private set; }
    }

    public interface RealTimeMultiplayerListener
    {
        void OnRoomSetupProgress(float percent);
        void OnRoomConnected(bool success);
        void OnLeftRoom();
        void OnParticipantLeft(Participant participant);
        void OnPeersConnected(string[] participantIds);
        void OnPeersDisconnected(string[] participantIds);
        void OnRealTimeMessageReceived(bool isReliable, string senderId, byte[] data);
    }

    public interface IRealTimeMultiplayerClient
    {
        void CreateQuickGame(uint minOpponents, uint maxOpponents, uint variant, RealTimeMultiplayerListener listener);
        void SendMessage(bool reliable, string participantId, byte[] data);
        List<Participant> GetConnectedParticipants();
        Participant GetSelf();
        void LeaveRoom();
    }
}
