// Stand-in for the Unity engine's player loop, driven by the host (the example or a test): scenes
// registered by name, Awake/OnEnable/Start/Update/OnDisable/OnDestroy, InvokeRepeating on game
// time, trigger enter and exit between box colliders, destruction at the end of the frame, and a
// main-thread SynchronizationContext, so that await continues inside the frame loop. Exceptions
// from scripts are logged and the loop goes on.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Repeating> repeating = new List<Repeating>();
        internal static readonly List<GameObject> destroyQueue = new List<GameObject>();
        private static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
        private static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
        private static readonly Dictionary<BoxCollider, HashSet<BoxCollider>> _contacts = new Dictionary<BoxCollider, HashSet<BoxCollider>>();
        private static readonly MainThreadContext _context = new MainThreadContext();
        private static string _pendingScene;
        private static bool _loading;

        public static string SceneName { get; private set; }

        public static void RegisterScene(string name, Action build) => _scenes[name] = build;

        internal static void RequestScene(string name)
        {
            if (!_scenes.ContainsKey(name))
                throw new ArgumentException($"Scene '{name}' couldn't be loaded because it has not been added to the build settings");
            _pendingScene = name;
        }

        /// <summary>
        /// Runs a host action, such as a click, on the main thread.
        /// </summary>
        public static void Do(Action action)
        {
            SynchronizationContext.SetSynchronizationContext(_context);
            Try(action);
        }

        public static void Frame(float deltaTime)
        {
            SynchronizationContext.SetSynchronizationContext(_context);
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            var behaviours = SceneObjects(false).SelectMany(r => r.components).OfType<MonoBehaviour>().ToList();
            foreach (var behaviour in behaviours.Where(r => !r.started))
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
            foreach (var behaviour in behaviours.Where(r => r.gameObject.activeInHierarchy && !r.destroyed))
            {
                Call(behaviour, "Update");
            }
            foreach (var item in repeating.ToList().Where(r => Time.time >= r.Next && !r.Behaviour.destroyed))
            {
                item.Next += item.Rate;
                Call(item.Behaviour, item.Method);
            }
            Triggers();
            _context.Drain();
            foreach (var go in destroyQueue.ToList())
            {
                DestroyNow(go);
            }
            destroyQueue.Clear();
            if (_pendingScene != null)
            {
                LoadScene();
            }
            Input.EndFrame();
        }

        internal static List<GameObject> SceneObjects(bool includeInactive)
        {
            var list = new List<GameObject>();
            roots.ToList().ForEach(r => Collect(r, includeInactive, list));
            return list;
        }

        private static void Collect(GameObject go, bool includeInactive, List<GameObject> list)
        {
            if (!includeInactive && !go.active)
                return;
            list.Add(go);
            go.transform.children.ForEach(r => Collect(r.gameObject, includeInactive, list));
        }

        internal static void Activate(GameObject go, bool active)
        {
            foreach (var behaviour in go.components.OfType<MonoBehaviour>().ToList())
            {
                if (active)
                    Enable(behaviour);
                else if (!_loading)
                    Call(behaviour, "OnDisable");
            }
            go.transform.children.Where(r => r.gameObject.active).ToList().ForEach(r => Activate(r.gameObject, active));
        }

        internal static void Enable(MonoBehaviour behaviour)
        {
            if (_loading)
                return;
            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                Call(behaviour, "Awake");
            }
            Call(behaviour, "OnEnable");
        }

        internal static GameObject Clone(GameObject original)
        {
            var clone = CloneTree(original, null);
            clone.name = original.name + "(Clone)";
            if (clone.activeInHierarchy)
                Activate(clone, true);
            return clone;
        }

        private static GameObject CloneTree(GameObject source, Transform parent)
        {
            var go = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes)
            {
                tag = source.tag,
                active = source.active
            };
            go.transform.SetParent(parent);
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            source.components.Where(r => !(r is Transform)).ToList().ForEach(r => r.CloneTo(go));
            source.transform.children.ForEach(r => CloneTree(r.gameObject, go.transform));
            return go;
        }

        private static void DestroyNow(GameObject go)
        {
            if (go.destroyed)
                return;
            if (go.activeInHierarchy)
                Activate(go, false);
            MarkDestroyed(go);
            if (go.transform.parent != null)
                go.transform.parent.children.Remove(go.transform);
            else
                roots.Remove(go);
        }

        private static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (var component in go.components)
            {
                component.destroyed = true;
                // OnDestroy goes to every script on the object, including ones never awoken,
                // whereas Unity calls OnDestroy only on objects that were previously active.
                if (component is MonoBehaviour behaviour)
                    Call(behaviour, "OnDestroy");
            }
            go.transform.children.ForEach(r => MarkDestroyed(r.gameObject));
        }

        private static void LoadScene()
        {
            var name = _pendingScene;
            _pendingScene = null;
            roots.ToList().ForEach(DestroyNow);
            repeating.Clear();
            _contacts.Clear();
            SceneName = name;
            _loading = true;
            try
            {
                _scenes[name]();
            }
            finally
            {
                _loading = false;
            }
            roots.Where(r => r.active).ToList().ForEach(r => Activate(r, true));
        }

        /// <summary>
        /// OnTriggerEnter and OnTriggerExit for the scripts on a box collider, when a box collider
        /// of another root object starts or stops overlapping it.
        /// </summary>
        private static void Triggers()
        {
            var colliders = Object.FindObjectsOfType<BoxCollider>();
            foreach (var collider in colliders)
            {
                var scripts = collider.gameObject.components.OfType<MonoBehaviour>().ToList();
                if (scripts.Count == 0)
                    continue;
                // Only overlap decides contact, with no Rigidbody or isTrigger flag checked,
                // whereas Unity sends trigger messages only when one collider is a trigger and one
                // of the pair has a Rigidbody.
                var now = colliders.Where(r => Root(r) != Root(collider) && r.Overlaps(collider)).ToHashSet();
                var before = _contacts.TryGetValue(collider, out var set) ? set : new HashSet<BoxCollider>();
                _contacts[collider] = now;
                foreach (var other in now.Except(before))
                    scripts.ForEach(r => Call(r, "OnTriggerEnter", other));
                foreach (var other in before.Except(now))
                    scripts.ForEach(r => Call(r, "OnTriggerExit", other));
            }
        }

        private static Transform Root(Component component)
        {
            var transform = component.transform;
            while (transform.parent != null)
                transform = transform.parent;
            return transform;
        }

        internal static void Call(MonoBehaviour behaviour, string methodName, params object[] args)
        {
            var key = (behaviour.GetType(), methodName);
            if (!_methods.TryGetValue(key, out var method))
            {
                _methods[key] = method = behaviour.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            }
            // A Start or other message that returns IEnumerator is only invoked, so its body never
            // runs, whereas Unity would run it as a coroutine.
            if (method != null)
                Try(() => method.Invoke(behaviour, args));
        }

        private static void Try(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e is TargetInvocationException t ? t.InnerException : e);
            }
        }

        internal sealed class Repeating
        {
            public MonoBehaviour Behaviour;
            public string Method;
            public float Next, Rate;
        }

        private sealed class MainThreadContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback, object)> _queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => _queue.Enqueue((d, state));

            /// <summary>
            /// Runs what was posted before this frame's drain began.
            /// </summary>
            public void Drain()
            {
                for (var count = _queue.Count; count > 0 && _queue.TryDequeue(out var item); count--)
                {
                    Try(() => item.Item1(item.Item2));
                }
            }
        }
    }
}
