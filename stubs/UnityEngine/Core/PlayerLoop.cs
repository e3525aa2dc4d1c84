// Stand-in for Unity's engine (not Unity's code): the player loop that the host and tests drive frame by frame,
// calling the behaviours' messages found by reflection in Unity's order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Play runs the static methods marked RuntimeInitializeOnLoadMethod, then wakes the behaviours
    /// that already exist. Each Frame runs queued next-frame actions, Start, fixed steps, Update,
    /// coroutines, LateUpdate, OnGUI and due destroys, in that order. Behaviours stay in one list
    /// sorted by execution order. GameObject, Transform and scene code report creation, activation
    /// and destruction through the internal hooks, which send Awake, OnEnable, OnDisable and
    /// OnDestroy. Reset clears all of this static state.
    /// </summary>
    public static class PlayerLoop
    {
        private static readonly List<GameObject> gameObjects = new List<GameObject>();
        /// <summary>Every behaviour, kept sorted by DefaultExecutionOrder, then creation order.</summary>
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly Dictionary<Type, int> orders = new Dictionary<Type, int>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<(Object target, float time)> pendingDestroys = new List<(Object, float)>();
        private static readonly List<Action> nextFrame = new List<Action>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static int suspended;
        private static bool quitRequested;

        public static bool IsPlaying { get; private set; }

        /// <summary>Raised once per fixed step, after the behaviours' FixedUpdate.</summary>
        public static event Action FixedStep;
        /// <summary>Raised once per frame, after Update and coroutines, before LateUpdate.</summary>
        public static event Action FrameUpdate;
        /// <summary>Raised by Reset so that other stand-ins clear their state.</summary>
        public static event Action Resetting;

        /// <summary>Starts play: [RuntimeInitializeOnLoadMethod] methods, then Awake and OnEnable of every active behaviour.</summary>
        public static void Play()
        {
            IsPlaying = true;
            quitRequested = false;
            // All such methods run together at Play, whatever load type the attribute names, and
            // only from assemblies that reference Stubs; Unity runs each at the point its load
            // type chooses.
            foreach (var method in AppDomain.CurrentDomain.GetAssemblies()
                         .Where(a => a.GetReferencedAssemblies().Any(n => n.Name == "Stubs"))
                         .SelectMany(a => a.GetTypes())
                         .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                         .Where(m => m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false)))
            {
                method.Invoke(null, null);
            }
            AwakeAll(behaviours.ToList());
        }

        /// <summary>Plays one frame of the given length in unscaled seconds.</summary>
        public static void Frame(float deltaTime)
        {
            if (!IsPlaying) return;
            var due = nextFrame.ToList();
            nextFrame.Clear();
            due.ForEach(x => x());

            Time.BeginFrame(deltaTime);
            RunStarts();
            Time.fixedAccumulator += Time.deltaTime;
            while (Time.fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
            {
                Time.fixedAccumulator -= Time.fixedDeltaTime;
                Time.inFixedStep = true;
                Time.fixedTime += Time.fixedDeltaTime;
                Call("FixedUpdate");
                FixedStep?.Invoke();
                Time.inFixedStep = false;
            }
            RunStarts();
            Call("Update");
            StepCoroutines();
            FrameUpdate?.Invoke();
            Call("LateUpdate");
            // OnGUI is called once per frame, unlike Unity, which calls it for each GUI event.
            Call("OnGUI");

            foreach (var pending in pendingDestroys.Where(x => x.time <= Time.time).ToList())
            {
                pendingDestroys.Remove(pending);
                Object.DestroyImmediate(pending.target);
            }
            Input.EndFrame();
            if (quitRequested) IsPlaying = false;
        }

        /// <summary>Drops every object (they then compare equal to null) and scene and resets the engine's state, for a fresh start.</summary>
        public static void Reset()
        {
            foreach (var go in gameObjects)
            {
                go.destroyed = true;
                go.components.ForEach(x => x.destroyed = true);
            }
            gameObjects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            pendingDestroys.Clear();
            nextFrame.Clear();
            suspended = 0;
            IsPlaying = false;
            quitRequested = false;
            SceneManager.ResetScenes();
            Time.Reset();
            Input.Reset();
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            Application.ResetQuitting();
            Resetting?.Invoke();
        }

        /// <summary>Calls a message on every MonoBehaviour of an active GameObject, disabled ones too, as Unity does for physics messages.</summary>
        public static void SendMessage(GameObject go, string method, object arg)
        {
            if (go == null || !go.activeInHierarchy) return;
            foreach (var mb in go.GetComponents<MonoBehaviour>())
            {
                if (mb.awoken) Invoke(mb, method, arg);
            }
        }

        internal static void RequestQuit() => quitRequested = true;

        internal static void NextFrame(Action action) => nextFrame.Add(action);

        internal static void QueueDestroy(Object target, float delay) => pendingDestroys.Add((target, Time.time + delay));

        internal static void Register(GameObject go) => gameObjects.Add(go);

        internal static void Unregister(GameObject go) => gameObjects.Remove(go);

        internal static IEnumerable<GameObject> AllGameObjects(bool includeInactive) =>
            gameObjects.Where(x => !x.destroyed && (includeInactive || x.activeInHierarchy)).ToList();

        /// <summary>Objects built while a scene loads wake only when the whole scene is built.</summary>
        internal static void Suspend(bool value) => suspended += value ? 1 : -1;

        internal static void AwakeScene(SceneRecord record)
        {
            if (IsPlaying) AwakeAll(behaviours.Where(x => x.transform.root.gameObject.sceneRecord == record).ToList());
        }

        private static bool Live => IsPlaying && suspended == 0;

        private static void AwakeAll(List<MonoBehaviour> list)
        {
            foreach (var mb in list)
            {
                if (!mb.destroyed && mb.gameObject.activeInHierarchy) Activate(mb);
            }
        }

        private static int Order(Type type)
        {
            if (!orders.TryGetValue(type, out int order))
            {
                order = orders[type] = type.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
            }
            return order;
        }

        private static void Activate(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Invoke(mb, "Awake");
            }
            if (mb.enabled && !mb.onEnableCalled && !mb.destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.onEnableCalled = true;
                Invoke(mb, "OnEnable");
            }
        }

        private static void Deactivate(MonoBehaviour mb)
        {
            coroutines.RemoveAll(x => x.owner == mb);
            if (mb.onEnableCalled)
            {
                mb.onEnableCalled = false;
                Invoke(mb, "OnDisable");
            }
        }

        internal static void OnComponentAdded(Component component)
        {
            if (!(component is MonoBehaviour mb)) return;
            int order = Order(mb.GetType());
            behaviours.Insert(behaviours.FindLastIndex(x => Order(x.GetType()) <= order) + 1, mb);
            if (Live && mb.gameObject.activeInHierarchy) Activate(mb);
        }

        internal static void OnComponentDestroyed(Component component)
        {
            if (!(component is MonoBehaviour mb)) return;
            if (IsPlaying)
            {
                Deactivate(mb);
                if (mb.awoken) Invoke(mb, "OnDestroy");
            }
            behaviours.Remove(mb);
            coroutines.RemoveAll(x => x.owner == mb);
        }

        internal static HashSet<MonoBehaviour> ActiveBehaviours(GameObject root) =>
            new HashSet<MonoBehaviour>(root.GetComponentsInChildren<MonoBehaviour>(false));

        internal static void OnActivationChanged(GameObject root, HashSet<MonoBehaviour> before)
        {
            if (!Live) return;
            var after = ActiveBehaviours(root);
            foreach (var mb in before.Where(x => !after.Contains(x))) Deactivate(mb);
            foreach (var mb in behaviours.Where(x => after.Contains(x) && !before.Contains(x)).ToList()) Activate(mb);
        }

        internal static void OnEnabledChanged(Behaviour behaviour)
        {
            if (!(behaviour is MonoBehaviour mb) || !Live || !mb.awoken || !mb.gameObject.activeInHierarchy) return;
            if (mb.enabled) Activate(mb);
            else Deactivate(mb);
        }

        private static void RunStarts()
        {
            foreach (var mb in behaviours.Where(x => !x.started && x.awoken && x.isActiveAndEnabled).ToList())
            {
                if (mb.started || mb.destroyed || !mb.isActiveAndEnabled) continue;
                mb.started = true;
                Invoke(mb, "Start");
            }
        }

        private static void Call(string message)
        {
            foreach (var mb in behaviours.Where(x => x.started && Find(x.GetType(), message) != null).ToList())
            {
                if (!mb.destroyed && mb.isActiveAndEnabled) Invoke(mb, message);
            }
        }

        private static MethodInfo Find(Type type, string name)
        {
            if (messages.TryGetValue((type, name), out var found)) return found;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1 && !m.ContainsGenericParameters);
            }
            return messages[(type, name)] = found;
        }

        private static void Invoke(MonoBehaviour mb, string name, object arg = null)
        {
            var method = Find(mb.GetType(), name);
            if (method == null) return;
            try
            {
                // Any message that returns an IEnumerator, Awake and Update included, is run as a
                // coroutine; Unity does this only for Start and some event messages.
                var result = method.Invoke(mb, method.GetParameters().Length == 1 ? new[] { arg } : null);
                if (result is IEnumerator routine) StartCoroutine(mb, routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            coroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        internal static void StopCoroutine(Coroutine coroutine)
        {
            if (coroutine == null) return;
            coroutine.done = true;
            coroutines.Remove(coroutine);
        }

        private static void StepCoroutines()
        {
            foreach (var c in coroutines.ToList())
            {
                if (!c.done && c.lastFrame != Time.frameCount && c.owner.gameObject.activeInHierarchy && c.IsReady()) Advance(c);
            }
        }

        private static void Advance(Coroutine c)
        {
            c.lastFrame = Time.frameCount;
            try
            {
                if (!c.routine.MoveNext())
                {
                    StopCoroutine(c);
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                StopCoroutine(c);
                return;
            }
            var current = c.routine.Current;
            if (current is IEnumerator nested) current = StartCoroutine(c.owner, nested);
            c.waitingOn = current;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal object waitingOn;
        internal int lastFrame = -1;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal bool IsReady()
        {
            switch (waitingOn)
            {
                case WaitUntil until: return until.predicate();
                case Coroutine nested: return nested.done;
                case AsyncOperation operation: return operation.isDone;
                // Any other yielded value counts as ready, so the coroutine resumes in the next
                // frame's step after Update, unlike Unity, where waits such as WaitForFixedUpdate
                // or WaitForEndOfFrame resume at their own point in the frame.
                default: return true;
            }
        }
    }

    public sealed class WaitUntil
    {
        internal readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
    }

    public class AsyncOperation : YieldInstruction
    {
        private bool finished;

        public bool isDone
        {
            get => finished;
            internal set
            {
                finished = value;
                if (value) completed?.Invoke(this);
            }
        }

        /// <summary>
        /// A handler added after the operation has finished is never called here, whereas Unity
        /// calls it at once.
        /// </summary>
        public event Action<AsyncOperation> completed;
    }
}
