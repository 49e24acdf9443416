// Stand-in for the Unity engine's modules that the game calls: input, screen and camera, 2D
// physics, rendering and UI components (nothing is drawn), audio, PlayerPrefs, Social and UNET.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public enum KeyCode { None, Escape }

    /// <summary>The host sets the pointer and the keys; a key is down for one frame.</summary>
    public static class Input
    {
        public static Vector3 mousePosition;
        public static bool MouseHeld;
        public static KeyCode KeyPressed;
        public static bool GetKeyDown(KeyCode key) { return KeyPressed == key; }
        /// <summary>
        /// Only button 0 is ever reported, from the MouseHeld flag that the host sets; Unity also
        /// reports the right and middle buttons.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && MouseHeld; }
        internal static void EndFrame() { KeyPressed = KeyCode.None; }
    }

    public static class Screen
    {
        public static int width = 720, height = 1280;
        public static int sleepTimeout;
    }

    /// <summary>An orthographic camera looking along its own +z.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        /// <summary>
        /// The projection here is always orthographic and p.z is ignored, while Unity's camera also
        /// has a perspective mode.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 p)
        {
            float u = (p.x / Screen.width - 0.5f) * 2 * orthographicSize * aspect;
            float v = (p.y / Screen.height - 0.5f) * 2 * orthographicSize;
            return new Ray(transform.position + transform.rotation * new Vector3(u, v, 0), transform.rotation * new Vector3(0, 0, 1));
        }
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
    }

    /// <summary>A unit box, moved by offset, scaled and turned by its transform.</summary>
    public class BoxCollider2D : Behaviour
    {
        /// <summary>
        /// Unlike Unity's BoxCollider2D, there is no size field, so the box is always one unit wide
        /// before its transform's scale is applied.
        /// </summary>
        public Vector2 offset;
    }

    /// <summary>
    /// Bodies here feel no gravity, travel as points, meet only enabled boxes and never each other,
    /// and every hit reflects the whole velocity; in Unity, gravity applies by default and bounce
    /// follows the physics material.
    /// </summary>
    public static class Physics2D
    {
        /// <summary>
        /// Moves each body by its velocity; a body whose path enters a box is stopped at the box's
        /// face, and its velocity is reflected about that face's normal.
        /// </summary>
        internal static void Simulate(float dt)
        {
            if (dt <= 0) return;
            List<BoxCollider2D> boxes = Runtime.ActiveObjects().OfType<BoxCollider2D>().Where(b => b.enabled).ToList();
            foreach (Rigidbody2D body in Runtime.ActiveObjects().OfType<Rigidbody2D>().ToList())
            {
                Transform t = body.transform;
                Vector3 step = (Vector3)body.velocity * dt;
                float hitAt = 1;
                Vector3 normal = Vector3.zero;
                foreach (BoxCollider2D box in boxes)
                {
                    if (box.gameObject == body.gameObject) continue;
                    Transform bt = box.transform;
                    Quaternion inv = Quaternion.Inverse(bt.rotation);
                    Vector3 a = inv * (t.position - bt.position), d = inv * step;
                    float[] from = { a.x / bt.localScale.x - box.offset.x, a.y / bt.localScale.y - box.offset.y };
                    float[] dir = { d.x / bt.localScale.x, d.y / bt.localScale.y };
                    float enter = float.MinValue, exit = float.MaxValue;
                    int axis = -1;
                    for (int i = 0; i < 2 && enter <= exit; i++)
                    {
                        if (Math.Abs(dir[i]) < 1e-9f)
                        {
                            if (Math.Abs(from[i]) > 0.5f) exit = float.MinValue;
                            continue;
                        }
                        float t0 = (-0.5f - from[i]) / dir[i], t1 = (0.5f - from[i]) / dir[i];
                        if (Math.Min(t0, t1) > enter) { enter = Math.Min(t0, t1); axis = i; }
                        exit = Math.Min(exit, Math.Max(t0, t1));
                    }
                    if (axis < 0 || enter >= exit || enter < 0 || enter >= hitAt) continue;
                    hitAt = enter;
                    Vector3 local = axis == 0 ? new Vector3(-Math.Sign(dir[0]), 0, 0) : new Vector3(0, -Math.Sign(dir[1]), 0);
                    normal = bt.rotation * local;
                }
                t.position = t.position + step * hitAt;
                if (hitAt < 1) body.velocity = Vector3.Reflect(body.velocity, normal);
            }
        }
    }

    public class SpriteRenderer : Component
    {
        public Color color = Color.white;
    }

    public class ParticleSystem : Component
    {
        public Color startColor = Color.white;
        public bool enableEmission = true;
    }

    /// <summary>Keeps the parameters that are set; there is no animation.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();
        public void SetTrigger(string name) { _parameters[name] = true; }
        public void SetFloat(string name, float value) { _parameters[name] = value; }
        public void SetBool(string name, bool value) { _parameters[name] = value; }
    }

    public class RectTransform : Component
    {
        public Vector2 anchorMin, anchorMax;
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1;
    }

    public enum FFTWindow { Rectangular }

    /// <summary>Mono samples; a placeholder clip is silent.</summary>
    public class AudioClip : Object
    {
        internal float[] data;
        internal bool silent = true;
        public int frequency { get; private set; }

        /// <summary>
        /// The channels and stream arguments are ignored, so data holds lengthSamples values, while
        /// Unity's clip holds lengthSamples frames of channels samples each.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, data = new float[lengthSamples], frequency = frequency };
        }

        public bool SetData(float[] samples, int offsetSamples)
        {
            Array.Copy(samples, 0, data, offsetSamples, Math.Min(samples.Length, data.Length - offsetSamples));
            silent = data.All(s => s == 0);
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool mute;
        public float volume = 1;
        float _startedAt = -1;

        public void Play()
        {
            _startedAt = Time.realtimeSinceStartup;
            if (!mute && clip != null) Debug.Log("[audio] " + name + " plays " + clip.name);
        }

        /// <summary>
        /// volumeScale is ignored, and as in Play, only a log line is written; no sound is made.
        /// </summary>
        public void PlayOneShot(AudioClip oneShot, float volumeScale = 1)
        {
            if (!mute && oneShot != null) Debug.Log("[audio] " + name + " plays " + oneShot.name + " once");
        }

        /// <summary>Magnitudes of the playing clip's spectrum, from the samples at the play position.</summary>
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            // channel and window are ignored, so the spectrum always uses a rectangular window
            // over the clip's own samples, while Unity applies the chosen window.
            Array.Clear(samples, 0, samples.Length);
            if (clip == null || _startedAt < 0 || clip.silent) return;
            int n = samples.Length * 2;
            int start = (int)((Time.realtimeSinceStartup - _startedAt) * clip.frequency) % clip.data.Length;
            for (int k = 0; k < samples.Length; k++)
            {
                double re = 0, im = 0;
                for (int i = 0; i < n; i++)
                {
                    double s = clip.data[(start + i) % clip.data.Length] * volume, angle = 2 * Math.PI * k * i / n;
                    re += s * Math.Cos(angle);
                    im -= s * Math.Sin(angle);
                }
                samples[k] = (float)(Math.Sqrt(re * re + im * im) / n);
            }
        }
    }

    /// <summary>Kept in the file that PONG_PREFS names (pong-prefs.txt by default), one key a line.</summary>
    public static class PlayerPrefs
    {
        public static string FilePath = Environment.GetEnvironmentVariable("PONG_PREFS") ?? "pong-prefs.txt";
        static Dictionary<string, string> _values;
        static string _loadedFrom;

        static Dictionary<string, string> Values()
        {
            if (_values == null || _loadedFrom != FilePath)
            {
                _loadedFrom = FilePath;
                _values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0) _values[line.Substring(0, tab)] = line.Substring(tab + 1);
                    }
            }
            return _values;
        }

        /// <summary>
        /// Each Set rewrites the whole file at once, while Unity keeps changes in memory until Save
        /// or quit.
        /// </summary>
        static void Set(string key, string value)
        {
            Values()[key] = value;
            File.WriteAllLines(FilePath, _values.Select(kv => kv.Key + "\t" + kv.Value));
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            string v;
            return Values().TryGetValue(key, out v) ? int.Parse(v) : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            string v;
            return Values().TryGetValue(key, out v) ? v : defaultValue;
        }

        public static void SetInt(string key, int value) { Set(key, value.ToString()); }
        public static void SetString(string key, string value) { Set(key, value); }
    }

    /// <summary>Hands each call to the active platform, which a platform's Activate sets.</summary>
    public static class Social
    {
        public static ISocialPlatform Active;
        static readonly ILocalUser _noUser = new SocialPlatforms.Impl.LocalUser();

        public static ILocalUser localUser { get { return Active == null ? _noUser : Active.localUser; } }
        public static void ShowAchievementsUI() { if (Active != null) Active.ShowAchievementsUI(); }
        public static void ShowLeaderboardUI() { if (Active != null) Active.ShowLeaderboardUI(); }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (Active != null) Active.ReportProgress(achievementID, progress, callback); else callback(false);
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            if (Active != null) Active.ReportScore(score, board, callback); else callback(false);
        }

        public static void LoadScores(string leaderboardID, Action<IScore[]> callback)
        {
            if (Active != null) Active.LoadScores(leaderboardID, callback); else callback(new IScore[0]);
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        string userName { get; }
        string id { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface IScore
    {
        string userID { get; }
        long value { get; }
        int rank { get; }
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ShowAchievementsUI();
        void ShowLeaderboardUI();
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ReportScore(long score, string board, Action<bool> callback);
        void LoadScores(string leaderboardID, Action<IScore[]> callback);
    }
}

namespace UnityEngine.SocialPlatforms.Impl
{
    /// <summary>The user when no platform is active: never signed in.</summary>
    public class LocalUser : ILocalUser
    {
        public bool authenticated { get; protected set; }
        public string userName { get; protected set; }
        public string id { get; protected set; }
        public virtual void Authenticate(Action<bool> callback) { callback(false); }
    }

    public class Score : IScore
    {
        public string userID { get; set; }
        public long value { get; set; }
        public int rank { get; set; }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public float fillAmount = 1;
    }

    public class RawImage : Graphic { }

    public class Button : Behaviour
    {
        public bool interactable = true;
    }

    public class Toggle : Behaviour
    {
        public bool isOn;
    }
}

namespace UnityEngine.Networking
{
    public class NetworkConnection
    {
        public int connectionId, hostId;
    }

    public class NetworkClient
    {
        public NetworkConnection connection = new NetworkConnection();
    }

    /// <summary>A local host: StartHost calls the hooks in the order such a host meets them.</summary>
    public class NetworkManager : MonoBehaviour
    {
        /// <summary>
        /// The base hooks here do nothing and nothing goes over a network, whereas UNET's base
        /// versions do work such as readying the client and spawning the player prefab.
        /// </summary>
        public NetworkClient StartHost()
        {
            NetworkClient client = new NetworkClient();
            NetworkConnection toClient = new NetworkConnection { connectionId = 0, hostId = -1 };
            OnStartServer();
            OnStartHost();
            OnStartClient(client);
            OnServerConnect(toClient);
            OnClientConnect(client.connection);
            OnServerReady(toClient);
            OnServerAddPlayer(toClient, 0);
            return client;
        }

        public virtual void OnStartHost() { }
        public virtual void OnStartServer() { }
        public virtual void OnServerConnect(NetworkConnection conn) { }
        public virtual void OnStartClient(NetworkClient client) { }
        public virtual void OnClientConnect(NetworkConnection conn) { }
        public virtual void OnServerSceneChanged(string sceneName) { }
        public virtual void OnServerReady(NetworkConnection conn) { }
        public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId) { }
    }
}
