// Stand-in for the Unity engine's player loop (UnityEngine): scenes, object lifecycle messages, cloning, destroying,
// coroutines and the frame loop. The host drives it; no Unity type of this name exists.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>One loaded scene: its roots in order.</summary>
    public sealed class SceneData
    {
        internal readonly List<GameObject> m_roots = new List<GameObject>();
        public string name;
        public string path;
        public int buildIndex = -1;
        public bool isLoaded;
    }

    public static class Engine
    {
        /// <summary>Game time of one frame, unscaled.</summary>
        public static float FrameTime = 1f / 60f;

        /// <summary>Set by Application.Quit: the host stops its loop.</summary>
        public static bool QuitRequested;

        internal static readonly List<(string path, Action build)> s_buildList = new List<(string, Action)>();
        internal static readonly List<SceneData> s_scenes = new List<SceneData>();
        internal static SceneData s_activeScene;
        internal static SceneData s_dontDestroy;
        private static SceneData s_target;
        private static bool s_building;
        private static bool s_buildingAsset;

        private static readonly List<MonoBehaviour> s_pendingStart = new List<MonoBehaviour>();
        private static readonly List<(Object obj, float time)> s_pendingDestroy = new List<(Object, float)>();
        private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly List<Action> s_nextFrame = new List<Action>();
        private static readonly List<Action> s_sceneOps = new List<Action>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();
        internal static readonly MainThreadContext s_context = new MainThreadContext();

        /// <summary>Posts work to the frame loop's thread, as Unity's UnitySynchronizationContext does.</summary>
        internal sealed class MainThreadContext : SynchronizationContext
        {
            private readonly List<(SendOrPostCallback, object)> m_posted = new List<(SendOrPostCallback, object)>();

            /// <summary>
            /// Only Post is routed to the frame loop. Send is not overridden, so it runs the
            /// callback at once on the caller's thread. Unity's context makes a call from another
            /// thread wait for the main thread.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state)
            {
                lock (m_posted) m_posted.Add((d, state));
            }

            internal void Pump()
            {
                List<(SendOrPostCallback, object)> work;
                lock (m_posted)
                {
                    work = m_posted.ToList();
                    m_posted.Clear();
                }
                foreach ((SendOrPostCallback d, object state) in work) Guard(() => d(state));
            }
        }

        // ---------------------------------------------------------------- setup, used by the host

        /// <summary>Adds a scene to the build list; build makes its objects when it loads.</summary>
        public static void RegisterScene(string path, Action build) { s_buildList.Add((path, build)); }

        /// <summary>Builds an asset (a prefab) outside every scene, then runs the editor's pass on it.</summary>
        public static GameObject BuildPrefab(Func<GameObject> build)
        {
            bool wasBuilding = s_building, wasAsset = s_buildingAsset;
            SceneData wasTarget = s_target;
            s_building = true;
            s_buildingAsset = true;
            s_target = null;
            try
            {
                GameObject root = build();
                RunEditorPass(root);
                return root;
            }
            finally
            {
                s_building = wasBuilding;
                s_buildingAsset = wasAsset;
                s_target = wasTarget;
            }
        }

        /// <summary>The editor's pass before saving: OnValidate on every component of the hierarchy.</summary>
        public static void RunEditorPass(GameObject root)
        {
            foreach (Component c in root.GetComponentsInChildren<Component>(true)) Send(c, "OnValidate");
        }

        /// <summary>Clears every scene, object, queue and clock, for a fresh start (tests).</summary>
        public static void Reset()
        {
            // Every object of the old run reads as destroyed, so statics that still hold one see null.
            foreach (GameObject go in AllSceneObjects().ToList())
            {
                foreach (Component c in go.m_components) c.m_destroyed = true;
                go.m_destroyed = true;
            }
            s_scenes.Clear();
            s_buildList.Clear();
            s_pendingStart.Clear();
            s_pendingDestroy.Clear();
            s_coroutines.Clear();
            s_nextFrame.Clear();
            s_sceneOps.Clear();
            s_activeScene = null;
            s_dontDestroy = null;
            s_target = null;
            s_building = s_buildingAsset = false;
            QuitRequested = false;
            Time.ResetClock();
            Input.ResetState();
            GUILayout.PendingChoice = null;
            GUILayout.DrawnGrids.Clear();
            Application.ClearEvents();
            SynchronizationContext.SetSynchronizationContext(s_context);
        }

        /// <summary>Runs action at the start of the next frame.</summary>
        public static void NextFrame(Action action) { s_nextFrame.Add(action); }

        // ---------------------------------------------------------------- scenes

        internal static SceneData NewObjectScene()
        {
            if (s_building) return s_buildingAsset ? null : s_target;
            if (s_activeScene == null) s_activeScene = NewScene("Untitled", "", -1);
            return s_activeScene;
        }

        internal static SceneData NewScene(string name, string path, int index)
        {
            SceneData s = new SceneData { name = name, path = path, buildIndex = index, isLoaded = true };
            s_scenes.Add(s);
            return s;
        }

        internal static IEnumerable<GameObject> AllSceneObjects()
        {
            foreach (SceneData s in s_scenes.ToList())
            {
                foreach (GameObject root in s.m_roots.ToList())
                {
                    foreach (GameObject go in Walk(root)) yield return go;
                }
            }
        }

        internal static IEnumerable<GameObject> Walk(GameObject go)
        {
            yield return go;
            foreach (Transform child in go.m_transform.m_children.ToList())
            {
                foreach (GameObject g in Walk(child.gameObject)) yield return g;
            }
        }


        internal static void SetScene(GameObject go, SceneData scene)
        {
            foreach (GameObject g in Walk(go)) g.m_scene = scene;
        }

        internal static void MoveToDontDestroyOnLoad(GameObject root)
        {
            if (root.m_scene == null) return;
            if (s_dontDestroy == null) s_dontDestroy = NewScene("DontDestroyOnLoad", "", -1);
            root.m_scene.m_roots.Remove(root);
            s_dontDestroy.m_roots.Add(root);
            SetScene(root, s_dontDestroy);
        }

        /// <summary>Loads a scene from the build list now: builds it, runs the editor's pass, then Awake and OnEnable.</summary>
        internal static SceneData LoadNow(int buildIndex, bool additive)
        {
            if (!additive)
            {
                foreach (SceneData old in s_scenes.Where(s => s != s_dontDestroy).ToList()) UnloadNow(old);
            }
            (string path, Action build) = s_buildList[buildIndex];
            SceneData scene = NewScene(System.IO.Path.GetFileNameWithoutExtension(path), path, buildIndex);
            bool wasBuilding = s_building;
            SceneData wasTarget = s_target;
            s_building = true;
            s_target = scene;
            try
            {
                build();
                foreach (GameObject root in scene.m_roots.ToList()) RunEditorPass(root);
            }
            finally
            {
                s_building = wasBuilding;
                s_target = wasTarget;
            }
            if (!additive || s_activeScene == null) s_activeScene = scene;
            foreach (GameObject root in scene.m_roots.ToList()) RefreshActive(root);
            return scene;
        }

        internal static void UnloadNow(SceneData scene)
        {
            foreach (GameObject root in scene.m_roots.ToList()) DestroyNow(root);
            scene.isLoaded = false;
            s_scenes.Remove(scene);
            if (s_activeScene == scene) s_activeScene = s_scenes.FirstOrDefault(s => s != s_dontDestroy);
        }

        /// <summary>Queues a scene operation for the start of the next frame, as Unity loads scenes.</summary>
        internal static void QueueSceneOp(Action op) { s_sceneOps.Add(op); }

        // ---------------------------------------------------------------- messages and lifecycle

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (s_methods.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && !m.IsAbstract);
                if (found != null) break;
            }
            s_methods[(type, name)] = found;
            return found;
        }

        internal static bool Has(Object target, string message) { return FindMethod(target.GetType(), message) != null; }

        /// <summary>Calls a message on a script, logging an exception as Unity does.</summary>
        public static object Send(Object target, string message, params object[] args)
        {
            MethodInfo m = FindMethod(target.GetType(), message);
            if (m == null) return null;
            object result = null;
            ParameterInfo[] ps = m.GetParameters();
            object[] callArgs = ps.Length == args.Length ? args : ps.Select((p, i) => i < args.Length ? args[i] : null).ToArray();
            Guard(() => result = m.Invoke(target, callArgs));
            if (result is IEnumerator routine && target is MonoBehaviour mb && mb.gameObject.activeInHierarchy)
            {
                // A message written as a coroutine (IEnumerator Start) runs as one.
                return StartCoroutine(mb, routine);
            }
            return result;
        }

        internal static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (s_building) return;
            RefreshComponent(c);
        }

        internal static void RefreshActive(GameObject go)
        {
            if (s_building || go.m_scene == null) return;
            foreach (GameObject g in Walk(go).ToList())
            {
                foreach (Component c in g.m_components.ToList()) RefreshComponent(c);
            }
        }

        internal static void RefreshComponent(Component c)
        {
            if (s_building || c.m_destroyed || c.m_gameObject == null || c.m_gameObject.m_scene == null) return;
            if (!(c is MonoBehaviour mb))
            {
                if (c is Behaviour b) SendEnable(b);
                return;
            }
            bool active = mb.gameObject.activeInHierarchy;
            if (active && !mb.m_awoken)
            {
                mb.m_awoken = true;
                Send(mb, "Awake");
                if (mb.m_destroyed) return;
            }
            bool shouldBeEnabled = active && mb.m_enabled;
            if (shouldBeEnabled && !mb.m_onEnableCalled)
            {
                mb.m_onEnableCalled = true;
                Send(mb, "OnEnable");
                if (!mb.m_started && !s_pendingStart.Contains(mb)) s_pendingStart.Add(mb);
            }
            else if (!shouldBeEnabled && mb.m_onEnableCalled)
            {
                mb.m_onEnableCalled = false;
                Send(mb, "OnDisable");
            }
            if (!active) s_coroutines.RemoveAll(co => co.m_owner == mb);
        }

        /// <summary>Built-in behaviours (colliders, UI) get OnEnable/OnDisable too, for the stand-ins that need them.</summary>
        private static void SendEnable(Behaviour b)
        {
            if (Has(b, "OnEnable") || Has(b, "OnDisable"))
            {
                bool on = b.isActiveAndEnabled;
                Send(b, on ? "OnEnable" : "OnDisable");
            }
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (obj is GameObject || obj is Component)
            {
                s_pendingDestroy.Add((obj, Time.time + t));
            }
            else
            {
                // Objects other than game objects and components, such as materials or scriptable
                // objects, are destroyed at once and t is ignored. Unity delays every Destroy
                // until at least after the current Update loop.
                DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.m_transform.m_children.ToList()) DestroyNow(child.gameObject);
                bool wasActive = go.activeInHierarchy && go.m_scene != null;
                foreach (Component c in go.m_components.ToList()) DestroyComponent(c, wasActive);
                go.m_destroyed = true;
                if (go.m_transform.m_parent != null) go.m_transform.m_parent.m_children.Remove(go.m_transform);
                else go.m_scene?.m_roots.Remove(go);
            }
            else if (obj is Component comp)
            {
                DestroyComponent(comp, comp.m_gameObject.activeInHierarchy);
                comp.m_gameObject.m_components.Remove(comp);
            }
            else
            {
                Send(obj, "OnDestroy");
                obj.m_destroyed = true;
            }
        }

        private static void DestroyComponent(Component c, bool wasActive)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.m_onEnableCalled)
                {
                    mb.m_onEnableCalled = false;
                    Send(mb, "OnDisable");
                }
                if (mb.m_awoken) Send(mb, "OnDestroy");
                s_coroutines.RemoveAll(co => co.m_owner == mb);
                s_pendingStart.Remove(mb);
            }
            else if (wasActive && c is Behaviour b && b.m_enabled && Has(b, "OnDisable"))
            {
                Send(b, "OnDisable");
            }
            c.m_destroyed = true;
        }

        // ---------------------------------------------------------------- Instantiate

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject so)
            {
                ScriptableObject copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                CopyFields(so, copy, new Dictionary<Object, Object>());
                copy.name = so.name + "(Clone)";
                return copy;
            }
            GameObject source = original is Component c ? c.gameObject : (GameObject)original;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            bool wasBuilding = s_building;
            s_building = true;
            GameObject clone;
            try
            {
                clone = CloneTree(source, map);
            }
            finally
            {
                s_building = wasBuilding;
            }
            foreach (KeyValuePair<Object, Object> pair in map.ToList())
            {
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, map);
            }
            clone.name = source.name + "(Clone)";
            SceneData scene = s_building ? (s_buildingAsset ? null : s_target) : (parent != null ? parent.gameObject.m_scene : NewObjectScene());
            SetScene(clone, scene);
            Transform t = clone.m_transform;
            if (parent != null)
            {
                t.m_parent = parent;
                parent.m_children.Add(t);
                if (position.HasValue)
                {
                    t.position = position.Value;
                    t.rotation = rotation.Value;
                }
                else if (worldPositionStays)
                {
                    t.position = source.m_transform.position;
                    t.rotation = source.m_transform.rotation;
                }
            }
            else
            {
                scene?.m_roots.Add(clone);
                if (position.HasValue)
                {
                    t.m_localPosition = position.Value;
                    t.m_localRotation = rotation.Value;
                }
            }
            RefreshActive(clone);
            return original is Component oc ? map[oc] : clone;
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject go = source.m_transform is RectTransform ? new GameObject(source.name, typeof(RectTransform)) : new GameObject(source.name);
            go.m_scene?.m_roots.Remove(go);
            go.m_scene = null;
            map[source] = go;
            go.m_activeSelf = source.m_activeSelf;
            go.tag = source.tag;
            go.layer = source.layer;
            go.hideFlags = source.hideFlags;
            Transform st = source.m_transform, t = go.m_transform;
            map[st] = t;
            CopyFields(st, t, map);
            t.m_parent = null;
            foreach (Component c in source.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_gameObject = go;
                go.m_components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in st.m_children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy.m_transform.m_parent = t;
                t.m_children.Add(childCopy.m_transform);
            }
            return go;
        }

        private static readonly HashSet<string> s_bookkeeping = new HashSet<string>
        {
            "m_gameObject", "m_parent", "m_children", "m_awoken", "m_started", "m_onEnableCalled", "m_destroyed", "m_id",
        };

        /// <summary>Copies what Unity serializes (public or [SerializeField] fields of the game's scripts; every field of the
        /// stand-ins' own components), pointing references into the copied hierarchy at their counterparts.</summary>
        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            bool engineType = from.GetType().Assembly == typeof(Engine).Assembly;
            for (Type type = from.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || s_bookkeeping.Contains(f.Name)) continue;
                    bool own = type.Assembly == typeof(Engine).Assembly;
                    if (!own && !engineType && !IsSerialized(f)) continue;
                    if (!own && engineType && !IsSerialized(f)) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
                }
            }
        }

        private static bool IsSerialized(FieldInfo f)
        {
            if (f.IsNotSerialized) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null || depth > 8) return value;
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            Type t = value.GetType();
            // Structs are returned as they are, so lists, arrays and hierarchy references held
            // inside a struct field are shared with the original. Unity's serializer copies and
            // remaps these for a serializable struct.
            if (t.IsPrimitive || t.IsEnum || value is string || t.IsValueType) return value;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value) list.Add(CopyValue(item, map, depth + 1));
                return list;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false) && !(value is Delegate) && t.GetConstructor(Type.EmptyTypes) != null)
            {
                object copy = Activator.CreateInstance(t);
                CopyFields(value, copy, map);
                return copy;
            }
            // Any other reference value, such as a dictionary or a class not marked
            // [Serializable], is shared by the original and the clone. Unity does not serialize
            // such a field, so it never carries it over to the clone.
            return value;
        }

        // ---------------------------------------------------------------- coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine { m_owner = owner, m_root = routine };
            co.m_stack.Push(routine);
            s_coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine co in s_coroutines.Where(c => c.m_owner == owner && which(c)).ToList())
            {
                co.m_done = true;
                s_coroutines.Remove(co);
            }
        }

        /// <summary>Steps a coroutine until it waits on something or ends.</summary>
        private static void Advance(Coroutine co)
        {
            while (!co.m_done)
            {
                IEnumerator top = co.m_stack.Peek();
                bool more = false;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(co);
                    return;
                }
                if (co.m_done) return;
                if (!more)
                {
                    co.m_stack.Pop();
                    if (co.m_stack.Count == 0)
                    {
                        Finish(co);
                        return;
                    }
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested && !(yielded is CustomYieldInstruction))
                {
                    co.m_stack.Push(nested);
                    continue;
                }
                co.m_wait = yielded;
                co.m_frame = Time.frameCount;
                if (yielded is WaitForSeconds wfs) co.m_until = Time.time + wfs.m_Seconds;
                return;
            }
        }

        private static void Finish(Coroutine co)
        {
            co.m_done = true;
            s_coroutines.Remove(co);
        }

        private static void RunCoroutines(Func<Coroutine, bool> ready)
        {
            foreach (Coroutine co in s_coroutines.ToList())
            {
                if (co.m_done || !co.m_owner || !co.m_owner.gameObject.activeInHierarchy) continue;
                if (ready(co)) Advance(co);
            }
        }

        private static bool ReadyAfterUpdate(Coroutine co)
        {
            object w = co.m_wait;
            if (co.m_frame == Time.frameCount && !(w is Coroutine || w is CustomYieldInstruction || w is AsyncOperation)) return false;
            switch (w)
            {
                case null: return true;
                case WaitForSeconds _: return Time.time >= co.m_until;
                case Coroutine inner: return inner.m_done;
                case CustomYieldInstruction custom: return !custom.keepWaiting;
                case AsyncOperation op: return op.isDone;
                // Any other yielded value ends its wait after Update on a later frame. A wait that
                // Unity ends after the fixed step or at the end of the frame therefore resumes
                // after Update here.
                default: return true;
            }
        }

        // ---------------------------------------------------------------- the frame

        private static List<MonoBehaviour> Live(string message)
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in AllSceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.m_components)
                {
                    if (c is MonoBehaviour mb && mb.m_enabled && !mb.m_destroyed && Has(mb, message)) list.Add(mb);
                }
            }
            return list;
        }

        private static void Call(string message)
        {
            foreach (MonoBehaviour mb in Live(message))
            {
                if (mb.m_destroyed || !mb.isActiveAndEnabled || !mb.m_started) continue;
                Send(mb, message);
            }
        }

        private static void RunStarts()
        {
            while (s_pendingStart.Count > 0)
            {
                MonoBehaviour mb = s_pendingStart[0];
                s_pendingStart.RemoveAt(0);
                if (mb.m_destroyed || mb.m_started) continue;
                if (!mb.isActiveAndEnabled) continue;
                mb.m_started = true;
                Send(mb, "Start");
            }
        }

        /// <summary>Runs one frame, in Unity's order.</summary>
        public static void Step()
        {
            Time.BeginFrame(FrameTime);
            foreach (Action op in s_sceneOps.ToList())
            {
                s_sceneOps.Remove(op);
                Guard(op);
            }
            s_context.Pump();
            List<Action> next = s_nextFrame.ToList();
            s_nextFrame.Clear();
            foreach (Action a in next) Guard(a);
            RunStarts();

            while (Time.NextFixedStep())
            {
                RunStarts();
                Call("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
            }
            Time.EndFixed();

            RunStarts();
            Call("Update");
            RunCoroutines(ReadyAfterUpdate);
            Animator.UpdateAll(Time.deltaTime);
            Call("LateUpdate");
            GUILayout.DrawnGrids.Clear();
            // OnGUI runs once per frame here. Unity calls it once per GUI event, such as layout,
            // repaint and input, which is usually several times a frame.
            Call("OnGUI");
            foreach ((Object obj, float time) in s_pendingDestroy.ToList())
            {
                if (Time.time < time) continue;
                s_pendingDestroy.Remove((obj, time));
                if (obj) DestroyNow(obj);
            }
            Input.EndFrame();
        }

        /// <summary>Runs frames for the given game time (unscaled).</summary>
        public static void Run(float seconds)
        {
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / FrameTime));
            for (int i = 0; i < frames && !QuitRequested; i++) Step();
        }
    }
}
