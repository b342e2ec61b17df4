// Stand-in for the Unity engine: input set by the host, time, the log, quitting and asset bundles.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly ConcurrentDictionary<string, float> _axes = new ConcurrentDictionary<string, float>();
        private static readonly bool[] _held = new bool[3], _down = new bool[3];

        public static Vector3 mousePosition { get; set; }

        public static float GetAxis(string axisName) => _axes.TryGetValue(axisName, out var value) ? value : 0;
        public static float GetAxisRaw(string axisName) => GetAxis(axisName);
        public static bool GetMouseButton(int button) => _held[button];
        public static bool GetMouseButtonDown(int button) => _down[button];

        /// <summary>
        /// Stand-in only: the host sets an axis.
        /// </summary>
        public static void SetAxis(string axisName, float value) => _axes[axisName] = value;

        /// <summary>
        /// Stand-in only: the host presses or releases a button; a press counts as "down" for
        /// the next frame.
        /// </summary>
        public static void SetMouseButton(int button, bool pressed)
        {
            _down[button] = pressed && !_held[button];
            _held[button] = pressed;
        }

        internal static void EndFrame() => Array.Clear(_down);
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public static class Debug
    {
        private static readonly ConcurrentQueue<string> _log = new ConcurrentQueue<string>();

        public static void Log(object message) => _log.Enqueue(message?.ToString());
        public static void LogException(Exception exception) => _log.Enqueue(exception.GetType().Name + ": " + exception.Message);

        /// <summary>
        /// Stand-in only: the lines logged since the last call.
        /// </summary>
        public static List<string> TakeLog()
        {
            var lines = new List<string>();
            while (_log.TryDequeue(out var line))
                lines.Add(line);
            return lines;
        }
    }

    public static class Application
    {
        /// <summary>
        /// Stand-in only: set by Quit, for the host to end its loop.
        /// </summary>
        public static bool QuitRequested { get; private set; }

        public static void Quit() => QuitRequested = true;
    }

    /// <summary>
    /// Stand-in asset bundle: a text file whose line "prefab NAME" names the prefab and whose other
    /// lines each give a child: its name, local position and box collider size. No art.
    /// </summary>
    public class AssetBundle : Object
    {
        private GameObject _prefab;

        /// <summary>
        /// Null when the file is missing or is not a bundle.
        /// </summary>
        public static AssetBundle LoadFromFile(string path)
        {
            try
            {
                var lines = File.ReadAllLines(path).Where(r => r.Length > 0 && !r.StartsWith("#")).Select(r => r.Split(' ')).ToList();
                if (lines[0][0] != "prefab")
                    throw new InvalidDataException(path);
                var prefab = new GameObject(lines[0][1]);
                prefab.MarkAsAsset();
                foreach (var line in lines.Skip(1))
                {
                    var v = line.Skip(1).Select(r => float.Parse(r, CultureInfo.InvariantCulture)).ToArray();
                    var child = new GameObject(line[0]);
                    child.transform.SetParent(prefab.transform);
                    child.transform.localPosition = new Vector3(v[0], v[1], v[2]);
                    child.AddComponent<BoxCollider>().size = new Vector3(v[3], v[4], v[5]);
                }
                return new AssetBundle { name = Path.GetFileName(path), _prefab = prefab };
            }
            catch (Exception e)
            {
                Debug.Log($"Unable to read AssetBundle {path}: {e.Message}");
                return null;
            }
        }

        public T LoadAsset<T>(string name) where T : Object => name == _prefab.name ? _prefab as T : null;

        public void Unload(bool unloadAllLoadedObjects)
        {
        }
    }
}
