// Stand-in for the Unity player loop. The host-facing calls let the example and the tests do what Unity does:
// run the [RuntimeInitializeOnLoadMethod] methods, register resources, run frames, send focus changes, set key
// and pointer input, and click.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        private static readonly List<(Object target, float time)> pendingDestroys = new List<(Object, float)>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static int building;

        public static bool QuitRequested { get; internal set; }

        // Clears the scene and the engine's state; persistentDataPath is a writable folder.
        public static void Reset(string persistentDataPath)
        {
            roots.Clear();
            pendingDestroys.Clear();
            coroutines.Clear();
            Resources.Clear();
            Input.SetKeys(new KeyCode[0], KeyCode.None);
            Time.time = 0;
            QuitRequested = false;
            Screen.fullScreen = false;
            EventSystem.current.currentSelectedGameObject = null;
            Directory.CreateDirectory(persistentDataPath);
            Application.persistentDataPath = persistentDataPath;
        }

        public static void RunInitializeOnLoadMethods(Assembly assembly)
        {
            foreach (MethodInfo method in assembly.GetTypes().SelectMany(type => type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
            {
                if (method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() != null)
                {
                    method.Invoke(null, null);
                }
            }
        }

        // A prefab is a builder: it is never in the scene, and Instantiate builds a fresh copy.
        public static GameObject Prefab(Func<GameObject> builder)
        {
            GameObject prefab = Build(builder);
            prefab.builder = builder;
            return prefab;
        }

        public static void RegisterResource(string path, Func<GameObject> builder)
        {
            Resources.builders[path] = builder;
        }

        public static void Frame()
        {
            Time.time += Time.deltaTime;
            List<Coroutine> running = coroutines.ToList();
            List<MonoBehaviour> behaviours = ActiveObjects().SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (!behaviour.started && Runs(behaviour))
                {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
            }
            // Only Start and Update run each frame; Unity also calls FixedUpdate, LateUpdate,
            // OnEnable and OnDisable, which never run here.
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour.started && Runs(behaviour))
                {
                    Call(behaviour, "Update");
                }
            }
            foreach (Coroutine coroutine in running)
            {
                Step(coroutine);
            }
            coroutines.RemoveAll(coroutine => coroutine.done);
            List<(Object target, float time)> due;
            while ((due = pendingDestroys.Where(entry => entry.time <= Time.time).ToList()).Count > 0)
            {
                pendingDestroys.RemoveAll(entry => due.Contains(entry));
                foreach ((Object target, float time) entry in due)
                {
                    DestroyNow(entry.target);
                }
            }
            Input.SetKeys(new KeyCode[0], KeyCode.None);
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Frame();
            }
        }

        public static void Focus(bool hasFocus)
        {
            foreach (MonoBehaviour behaviour in ActiveObjects().SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList())
            {
                Call(behaviour, "OnApplicationFocus", hasFocus);
            }
        }

        // Holds the keys for the next frame; pressed is also down in that frame.
        public static void SetKeys(KeyCode[] held, KeyCode pressed)
        {
            Input.SetKeys(held, pressed);
        }

        // A click selects the object, then a button fires onClick and a toggle switches.
        public static void Click(GameObject target)
        {
            EventSystem.current.currentSelectedGameObject = target;
            Button button = target.GetComponent<Button>();
            Toggle toggle = target.GetComponent<Toggle>();
            // The target need not be active here, while Unity's event system reaches only active
            // objects.
            if (button != null && button.interactable)
            {
                button.onClick.Invoke();
            }
            else if (toggle != null && toggle.interactable)
            {
                toggle.Click();
            }
        }

        public static void Press(GameObject target)
        {
            EventSystem.current.currentSelectedGameObject = target;
            foreach (IPointerDownHandler handler in target.components.OfType<IPointerDownHandler>().ToList())
            {
                handler.OnPointerDown(new PointerEventData());
            }
        }

        public static void Release(GameObject target)
        {
            foreach (IPointerUpHandler handler in target.components.OfType<IPointerUpHandler>().ToList())
            {
                handler.OnPointerUp(new PointerEventData());
            }
        }

        // The active objects of the scene, parents before their children.
        public static List<GameObject> ActiveObjects()
        {
            List<GameObject> result = new List<GameObject>();
            foreach (GameObject root in roots.ToList())
            {
                Collect(root, result);
            }
            return result;
        }

        private static void Collect(GameObject go, List<GameObject> result)
        {
            if (go.activeSelf && !go.destroyed)
            {
                result.Add(go);
                foreach (Transform child in go.transform.children.ToList())
                {
                    Collect(child.gameObject, result);
                }
            }
        }

        private static bool Runs(MonoBehaviour behaviour)
        {
            return Object.Alive(behaviour) && behaviour.gameObject.activeInHierarchy;
        }

        private static bool InScene(GameObject go)
        {
            Transform top = go.transform;
            while (top.parent != null)
            {
                top = top.parent;
            }
            return roots.Contains(top.gameObject);
        }

        internal static void Created(GameObject go)
        {
            if (building == 0)
            {
                roots.Add(go);
            }
        }

        private static GameObject Build(Func<GameObject> builder)
        {
            building++;
            try
            {
                return builder();
            }
            finally
            {
                building--;
            }
        }

        internal static GameObject Instantiate(GameObject original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            // Copies come from the builder, not from the original's current state, so changes made
            // to the original after it was built are not carried over, and an object not made
            // through Prefab has no builder and cannot be copied; Unity clones any object as it
            // is.
            GameObject copy = Build(original.builder);
            copy.builder = original.builder;
            copy.name = original.name + "(Clone)";
            copy.transform.position = position ?? copy.transform.position;
            copy.transform.rotation = rotation ?? copy.transform.rotation;
            copy.transform.SetParent(parent);
            Awaken(copy);
            return copy;
        }

        // Awake runs once, when an object in the scene first becomes active.
        internal static void Awaken(GameObject go)
        {
            if (!go.activeInHierarchy || !InScene(go))
            {
                return;
            }
            foreach (MonoBehaviour behaviour in go.components.OfType<MonoBehaviour>().ToList())
            {
                if (!behaviour.awoken)
                {
                    behaviour.awoken = true;
                    Call(behaviour, "Awake");
                }
            }
            foreach (Transform child in go.transform.children.ToList())
            {
                Awaken(child.gameObject);
            }
        }

        internal static void ScheduleDestroy(Object target, float delay)
        {
            pendingDestroys.Add((target, Time.time + delay));
        }

        private static void DestroyNow(Object target)
        {
            if (!Object.Alive(target))
            {
                return;
            }
            if (target is GameObject go)
            {
                if (go.transform.parent != null)
                {
                    go.transform.parent.children.Remove(go.transform);
                }
                roots.Remove(go);
                DestroyTree(go);
            }
            else if (target is Component component)
            {
                component.gameObject.components.Remove(component);
                DestroyComponent(component);
            }
        }

        private static void DestroyTree(GameObject go)
        {
            go.destroyed = true;
            foreach (Component component in go.components.ToList())
            {
                DestroyComponent(component);
            }
            foreach (Transform child in go.transform.children.ToList())
            {
                DestroyTree(child.gameObject);
            }
        }

        private static void DestroyComponent(Component component)
        {
            if (component is MonoBehaviour behaviour && behaviour.awoken)
            {
                Call(behaviour, "OnDestroy");
            }
            component.destroyed = true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(owner, routine);
            coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        // Runs a coroutine to its next yield: null waits a frame, an AsyncOperation waits until it is done,
        // and an IEnumerator runs nested. It stops when its object is destroyed.
        private static void Step(Coroutine coroutine)
        {
            while (!coroutine.done)
            {
                // A coroutine stops only when its owner is destroyed; Unity also stops it when the
                // owner's object is deactivated.
                if (!coroutine.owner || coroutine.stack.Count == 0)
                {
                    coroutine.done = true;
                    return;
                }
                if (coroutine.waiting != null && !coroutine.waiting.isDone)
                {
                    return;
                }
                coroutine.waiting = null;
                IEnumerator top = coroutine.stack.Peek();
                try
                {
                    if (!top.MoveNext())
                    {
                        coroutine.stack.Pop();
                        continue;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    coroutine.done = true;
                    return;
                }
                if (top.Current is IEnumerator nested)
                {
                    coroutine.stack.Push(nested);
                    continue;
                }
                // Any other yielded value, such as WaitForSeconds or another Coroutine, resumes on
                // the next frame here, while Unity waits for the time to pass or for that
                // coroutine to finish.
                coroutine.waiting = top.Current as AsyncOperation;
                return;
            }
        }

        // Calls a magic method, which may be private, inherited or overridden; an exception is logged, as in
        // Unity.
        private static void Call(MonoBehaviour behaviour, string method, params object[] args)
        {
            Type[] types = args.Select(arg => arg.GetType()).ToArray();
            for (Type type = behaviour.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo info = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, types, null);
                if (info != null)
                {
                    try
                    {
                        info.Invoke(behaviour, args);
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogError(e.InnerException);
                    }
                    return;
                }
            }
        }
    }
}
