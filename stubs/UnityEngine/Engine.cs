// Stand-in for the engine (Unity): the loop, the scenes, Instantiate's deep copy and the messages
// found by name. The host (example/ and tests) drives it with Step and Run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class Engine
    {
        public const float StepSeconds = 0.02f;

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static int buildDepth, assetDepth;
        static string pendingScene;

        public static string activeScene { get; private set; }

        /// <summary>Clears every object, scene and clock so that a new game can start.</summary>
        public static void Reset()
        {
            foreach (var go in objects.ToList())
                DestroyNow(go);
            objects.Clear();
            pendingDestroy.Clear();
            scenes.Clear();
            pendingScene = null;
            activeScene = null;
            Time.time = 0;
            Application.quitRequested = false;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            InputSystem.Keyboard.current.Clear();
            InputSystem.Mouse.current.Clear();
        }

        /// <summary>Registers a scene builder; the build index is the order of registration.</summary>
        public static void RegisterScene(string name, Action build) => scenes.Add((name, build));

        /// <summary>Builds a prefab: objects made inside are assets, outside the scene; OnValidate runs after.</summary>
        public static T BuildAsset<T>(Func<T> build)
        {
            assetDepth++;
            try
            {
                var result = build();
                var root = (result as GameObject) ?? (result as Component)?.gameObject;
                if (root != null)
                    foreach (var c in root.GetComponentsInChildren<MonoBehaviour>(true))
                        Message(c, "OnValidate", null);
                return result;
            }
            finally
            {
                assetDepth--;
            }
        }

        public static IEnumerable<GameObject> SceneObjects() => objects.Where(o => !o.destroyed).ToList();

        /// <summary>
        /// Falls back to an inactive object of that name, whereas Unity's GameObject.Find returns
        /// only active objects.
        /// </summary>
        public static GameObject Find(string name) =>
            SceneObjects().FirstOrDefault(o => o.name == name && o.activeInHierarchy) ?? SceneObjects().FirstOrDefault(o => o.name == name);

        internal static void Register(GameObject go)
        {
            if (assetDepth > 0)
            {
                go.isAsset = true;
                return;
            }
            go.inScene = true;
            objects.Add(go);
        }

        // ---- scenes ----

        public static void RequestScene(string name)
        {
            if (scenes.All(s => s.name != name))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            pendingScene = name;
        }

        public static void RequestScene(int index)
        {
            if (index < 0 || index >= scenes.Count)
            {
                Debug.LogError($"Scene with build index {index} couldn't be loaded");
                return;
            }
            pendingScene = scenes[index].name;
        }

        /// <summary>Drops every object not kept across scenes, then builds the scene and wakes its objects.</summary>
        public static void LoadSceneNow(string name)
        {
            pendingScene = null;
            foreach (var go in objects.Where(o => !o.destroyed && o.transform.parent == null && !o.keepOnLoad).ToList())
                DestroyNow(go);
            objects.RemoveAll(o => o.destroyed);
            activeScene = name;
            Debug.Log($"[Scene] {name}");
            int first = objects.Count;
            buildDepth++;
            try
            {
                scenes.First(s => s.name == name).build();
            }
            finally
            {
                buildDepth--;
            }
            foreach (var go in objects.Skip(first).ToList())
                foreach (var c in go.components.ToList())
                    AwakeIfLive(c);
            FlushDestroys();
        }

        // ---- lifecycle ----

        internal static void AwakeIfLive(Component c)
        {
            var go = c.gameObject;
            if (buildDepth > 0 || go.isAsset || !go.inScene || c.awoken || c.destroyed || !go.activeInHierarchy)
                return;
            c.awoken = true;
            if (c is MonoBehaviour mb)
                Message(mb, "Awake", null);
        }

        internal static void AwakeTree(GameObject go)
        {
            foreach (var c in go.GetComponentsInChildren<Component>().ToList())
                AwakeIfLive(c);
        }

        static IEnumerable<MonoBehaviour> Running() => SceneObjects().Where(o => o.activeInHierarchy)
            .SelectMany(o => o.components.OfType<MonoBehaviour>()).Where(c => c.awoken && !c.destroyed && c.enabled).ToList();

        static void Each(string message)
        {
            foreach (var mb in Running())
                if (!mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy)
                    Message(mb, message, null);
        }

        /// <summary>One 0.02 s step: Start, FixedUpdate, physics, Update, animators, coroutines, tweens, network, destroys, scene loads.</summary>
        public static void Step()
        {
            // Each step runs exactly one FixedUpdate and one Update on the same fixed 0.02 s,
            // unlike Unity, where the count of fixed steps per frame varies with frame time.
            Time.time += StepSeconds;
            RunStarts();
            Each("FixedUpdate");
            Physics.Simulate(StepSeconds);
            Each("Update");
            // LateUpdate is not sent by this loop, unlike Unity, which calls it after Update;
            // animators also advance here before coroutines resume, where Unity resumes coroutines
            // first.
            Animator.StepAll(StepSeconds);
            foreach (var mb in Running())
                foreach (var co in mb.coroutines.ToList())
                    co.Tick();
            DG.Tweening.DOTween.Step(StepSeconds);
            PurrNet.NetworkManager.StepAll();
            InputSystem.Keyboard.current.EndStep();
            InputSystem.Mouse.current.EndStep();
            FlushDestroys();
            if (pendingScene != null)
                LoadSceneNow(pendingScene);
        }

        /// <summary>Runs every Start that is due, without moving the clock, as the engine does before a frame's input.</summary>
        public static void RunStarts()
        {
            foreach (var mb in Running())
            {
                if (mb.started || mb.destroyed || !mb.enabled || !mb.gameObject.activeInHierarchy)
                    continue;
                mb.started = true;
                Message(mb, "Start", null);
            }
        }

        /// <summary>Steps for the given simulated time, or until the application quits.</summary>
        public static void Run(float seconds)
        {
            int steps = (int)MathF.Round(seconds / StepSeconds);
            for (int i = 0; i < steps && !Application.quitRequested; i++)
                Step();
        }

        // ---- destroy ----

        internal static void QueueDestroy(Object obj)
        {
            if (obj && !pendingDestroy.Contains(obj))
                pendingDestroy.Add(obj);
        }

        static void FlushDestroys()
        {
            while (pendingDestroy.Count > 0)
            {
                var obj = pendingDestroy[0];
                pendingDestroy.RemoveAt(0);
                DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj)
                return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToList())
                    DestroyNow(child.gameObject);
                foreach (var c in go.components.ToList())
                    DestroyComponent(c);
                go.destroyed = true;
                go.transform.parent?.children.Remove(go.transform);
                objects.Remove(go);
            }
            else if (obj is Transform t)
                DestroyNow(t.gameObject);
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else
                obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed)
                return;
            if (c.awoken && c is MonoBehaviour mb)
            {
                mb.coroutines.Clear();
                // Only OnDestroy is sent here, with no OnDisable before it as Unity sends.
                Message(mb, "OnDestroy", null);
            }
            c.destroyed = true;
        }

        // ---- messages ----

        /// <summary>Calls a message method by name, private ones too, on the most derived type that has it.</summary>
        public static void Message(MonoBehaviour target, string name, object arg)
        {
            var type = target.GetType();
            if (!messages.TryGetValue((type, name), out var method))
            {
                for (var t = type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
                messages[(type, name)] = method;
            }
            if (method == null)
                return;
            try
            {
                // A returned value is dropped, so an IEnumerator Start or other message does not
                // run as a coroutine here, as it would in Unity.
                method.Invoke(target, method.GetParameters().Length == 1 ? new[] { arg } : null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError($"{e.InnerException?.GetType().Name} in {type.Name}.{name}: {e.InnerException?.Message}");
            }
        }

        // ---- Instantiate ----

        internal static T Clone<T>(T original, Transform parent, bool posed, Vector3 position, Quaternion rotation) where T : Object
        {
            var srcRoot = (original as GameObject) ?? (original as Component)?.gameObject
                ?? throw new ArgumentException("Instantiate takes a GameObject or a Component");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component from, Component to)>();
            var copyRoot = CopyObject(srcRoot, map, pairs);
            copyRoot.name = srcRoot.name + "(Clone)";
            foreach (var (from, to) in pairs)
                CopyFields(from, to, from.GetType(), typeof(Component), map);
            copyRoot.transform.SetParent(parent, false);
            if (posed)
            {
                copyRoot.transform.position = position;
                copyRoot.transform.rotation = rotation;
            }
            foreach (var (_, to) in pairs)
                AwakeIfLive(to);
            return (T)map[original];
        }

        static GameObject CopyObject(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var copy = new GameObject(src.name) { tag = src.tag };
            copy.SetActiveQuiet(src.activeSelf);
            map[src] = copy;
            map[src.transform] = copy.transform;
            var t = copy.transform;
            // The local pose is copied, so with no parent the copy lands at the original's local
            // pose, where Unity's Instantiate gives it the original's world position and rotation.
            t.localPosition = src.transform.localPosition;
            t.localRotation = src.transform.localRotation;
            t.localScale = src.transform.localScale;
            foreach (var c in src.components.Where(c => !(c is Transform) && !c.destroyed))
            {
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.Attach(copy);
                copy.components.Add(cc);
                map[c] = cc;
                pairs.Add((c, cc));
            }
            foreach (var child in src.transform.children)
                CopyObject(child.gameObject, map, pairs).transform.SetParent(t, false);
            return copy;
        }

        /// <summary>
        /// As the engine's serializer does, a serialized field of a plain serializable class, list or
        /// array is never null on a component: an empty one is made.
        /// </summary>
        internal static void FillSerializedNulls(Component c)
        {
            for (var t = c.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var ft = f.FieldType;
                    if (!Serialized(f) || f.GetValue(c) != null || typeof(Object).IsAssignableFrom(ft) || ft == typeof(string))
                        continue;
                    if (ft.IsArray)
                        f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsClass && !ft.IsAbstract && IsSerializable(ft) && ft.GetConstructor(Type.EmptyTypes) != null)
                        f.SetValue(c, Activator.CreateInstance(ft));
                }
        }

        static bool IsSerializable(Type t) => t.IsDefined(typeof(SerializableAttribute), false);

        static bool Serialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && !typeof(Delegate).IsAssignableFrom(f.FieldType)
            && (f.IsPublic || f.IsDefined(typeof(SerializeField)));

        static void CopyFields(object from, object to, Type type, Type stop, Dictionary<object, object> map)
        {
            for (var t = type; t != null && t != stop && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (Serialized(f) && (f.FieldType.IsValueType || IsSerializable(f.FieldType) || typeof(Object).IsAssignableFrom(f.FieldType)
                            || f.FieldType.IsArray || f.FieldType.IsInterface || f.FieldType == typeof(object)))
                        f.SetValue(to, CloneValue(f.GetValue(from), map));
        }

        static object CloneValue(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object uo:
                    return map.TryGetValue(uo, out var mapped) ? mapped : uo;
                case string _:
                    return value;
                case Array array:
                    var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                        copy.SetValue(CloneValue(array.GetValue(i), map), i);
                    return copy;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list)
                        newList.Add(CloneValue(item, map));
                    return newList;
            }
            var type = value.GetType();
            if (type.IsValueType || !IsSerializable(type))
                return value;
            // Shared and cyclic references to plain serializable objects are kept through the map,
            // whereas Unity's serializer writes each reference inline as its own copy.
            if (map.TryGetValue(value, out var done))
                return done;
            object clone = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);
            if (!type.IsValueType)
                map[value] = clone;
            CopyFields(value, clone, type, null, map);
            return clone;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>Loads happen at the end of the current step, with the builders the host registered.</summary>
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Engine.RequestScene(sceneName);
        public static void LoadScene(int sceneBuildIndex) => Engine.RequestScene(sceneBuildIndex);
        /// <summary>
        /// Loads like LoadScene, at the end of the step, and returns nothing, unlike Unity, which
        /// returns an AsyncOperation and loads over later frames.
        /// </summary>
        public static void LoadSceneAsync(string sceneName) => Engine.RequestScene(sceneName);
    }
}
