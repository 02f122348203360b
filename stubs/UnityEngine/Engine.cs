// Stand-in for the Unity engine: the frame loop, time, mouse input, the camera, 2D point
// queries, random numbers, resources and application facts. Engine is for the host: it runs
// frames and puts clicks on the screen.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Engine
    {
        internal class Call
        {
            internal MonoBehaviour owner;
            internal string method;
            internal float time;
            internal bool cancelled;
        }

        internal static List<Call> invokes = new List<Call>();
        internal static List<Coroutine> routines = new List<Coroutine>();
        internal static List<GameObject> doomed = new List<GameObject>();
        internal static int frame;
        static int clickFrame = -2;

        /// <summary>
        /// Mouse button down at that screen point next frame, up the frame after.
        /// </summary>
        public static void Click(Vector3 screenPoint)
        {
            Input.mousePosition = screenPoint;
            clickFrame = frame + 1;
        }

        /// <summary>
        /// One frame: Start, Update, due Invokes, coroutine steps, then the destroys.
        /// </summary>
        public static void Step(float seconds)
        {
            frame++;
            Time.deltaTime = seconds;
            Time.time += seconds;
            Input.down = frame == clickFrame;
            Input.up = frame == clickFrame + 1;

            // Behaviours made by this frame's Starts are not started yet: one list serves both loops.
            List<MonoBehaviour> behaviours = GameObject.all.SelectMany(g => g.components).OfType<MonoBehaviour>().ToList();
            foreach (MonoBehaviour b in behaviours) {
                if (!b.started && b.isActiveAndEnabled) {
                    b.started = true;
                    b.Send("Start");
                }
            }
            foreach (MonoBehaviour b in behaviours) {
                if (b.started && b.isActiveAndEnabled) {
                    b.Send("Update");
                }
            }
            foreach (Call c in invokes.Where(c => c.time <= Time.time).OrderBy(c => c.time).ToList()) {
                invokes.Remove(c);
                if (!c.cancelled && c.owner.Alive) {
                    c.owner.Send(c.method);
                }
            }
            foreach (Coroutine r in routines.ToArray()) {
                if (r.frame < frame && routines.Contains(r)) {
                    r.frame = frame;
                    if (!r.body.MoveNext()) {
                        routines.Remove(r);
                    }
                }
            }
            while (doomed.Count > 0) {
                GameObject g = doomed[0];
                doomed.RemoveAt(0);
                if (!g.destroyed) {
                    g.SetActive(false);
                    Kill(g);
                    g.transform.SetParent(null);
                }
            }
        }

        /// <summary>
        /// Destroys every object at once, for a fresh scene.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject g in GameObject.all) {
                g.destroyed = true;
            }
            GameObject.all.Clear();
            invokes.Clear();
            routines.Clear();
            doomed.Clear();
        }

        static void Kill(GameObject g)
        {
            g.destroyed = true;
            GameObject.all.Remove(g);
            foreach (Transform child in g.transform.children) {
                Kill(child.gameObject);
            }
        }
    }

    public static class Time
    {
        public static float deltaTime;
        public static float time;
    }

    public static class Input
    {
        internal static bool down, up;

        public static Vector3 mousePosition;

        public static bool GetMouseButtonDown(int button) { return button == 0 && down; }

        public static bool GetMouseButtonUp(int button) { return button == 0 && up; }
    }

    public static class Random
    {
        static System.Random random = new System.Random();

        public static void InitState(int seed)
        {
            random = new System.Random(seed);
        }

        /// <summary>
        /// min inclusive, max exclusive.
        /// </summary>
        public static int Range(int min, int max)
        {
            return min < max ? random.Next(min, max) : min;
        }

        /// <summary>
        /// Both ends inclusive.
        /// </summary>
        public static float Range(float min, float max)
        {
            return min + (max - min) * random.Next(0, 1000001) / 1000000f;
        }
    }

    public static class Application
    {
        public static string version { get { return typeof(Application).Assembly.GetName().Version.ToString(3); } }

        /// <summary>
        /// A folder of this user's; settable.
        /// </summary>
        public static string persistentDataPath =
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "HitUp")).FullName;
    }

    public static class Resources
    {
        const float PixelsPerUnit = 100;
        static Dictionary<string, Object[]> loaded = new Dictionary<string, Object[]>();

        /// <summary>
        /// Cuts Resources/path.png beside the program into square frames, left to right: frame i
        /// is sprite i. Every call gives the same sprites.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            if (loaded.TryGetValue(path, out Object[] cached)) {
                return cached.Cast<T>().ToArray();
            }
            byte[] png = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Resources", path + ".png"));
            int width = BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16));
            int height = BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20));
            T[] frames = new T[width / height];
            for (int i = 0; i < frames.Length; i++) {
                frames[i] = new Sprite(path + "_" + i, height / PixelsPerUnit, height / PixelsPerUnit) as T;
            }
            loaded[path] = frames;
            return frames;
        }
    }

    /// <summary>
    /// Orthographic; Camera.main is the first one active.
    /// </summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public int pixelWidth = 720, pixelHeight = 1280;

        public static Camera main
        {
            get { return GameObject.all.Where(g => g.live).Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null); }
        }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            float h = orthographicSize, w = h * pixelWidth / pixelHeight;
            return new Vector3(c.x + (p.x / pixelWidth * 2 - 1) * w, c.y + (p.y / pixelHeight * 2 - 1) * h, c.z + p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            float h = orthographicSize, w = h * pixelWidth / pixelHeight;
            return new Vector3(((p.x - c.x) / w + 1) / 2 * pixelWidth, ((p.y - c.y) / h + 1) / 2 * pixelHeight, p.z - c.z);
        }
    }

    public class Collider2D : Behaviour
    {
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
    }

    public static class Physics2D
    {
        /// <summary>
        /// The first active box collider that holds the point.
        /// </summary>
        public static Collider2D OverlapPoint(Vector2 point)
        {
            foreach (GameObject g in GameObject.all) {
                BoxCollider2D box = g.GetComponent<BoxCollider2D>();
                if (box != null && box.isActiveAndEnabled) {
                    Vector3 at = g.transform.position, scale = g.transform.lossyScale;
                    if (Math.Abs(point.x - at.x) <= box.size.x * scale.x / 2 && Math.Abs(point.y - at.y) <= box.size.y * scale.y / 2) {
                        return box;
                    }
                }
            }
            return null;
        }
    }
}
