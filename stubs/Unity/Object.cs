// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject and components), written from
// the scripts' calls. The player loop that drives it is in EngineHost.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private string objectName;
        internal bool destroyed;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        internal static bool Alive(Object obj)
        {
            return !ReferenceEquals(obj, null) && !obj.destroyed;
        }

        // A destroyed object compares equal to null and is false in a condition, as in Unity.
        public static implicit operator bool(Object obj)
        {
            return Alive(obj);
        }

        public static bool operator ==(Object a, Object b)
        {
            if (!Alive(a) && !Alive(b))
            {
                return true;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object obj && this == obj;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static GameObject Instantiate(GameObject original)
        {
            return EngineHost.Instantiate(original, null, null, null);
        }

        public static GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays)
        {
            // worldPositionStays is ignored here; in Unity, false keeps the copy's local position
            // under the new parent instead of its world position.
            return EngineHost.Instantiate(original, parent, null, null);
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            return EngineHost.Instantiate(original, null, position, rotation);
        }

        // Takes effect at the end of the frame, or t seconds later.
        public static void Destroy(Object obj, float t = 0f)
        {
            EngineHost.ScheduleDestroy(obj, t);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Func<GameObject> builder;
        private bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            // Every transform is a RectTransform here, so UI code finds one on any object.
            transform = new RectTransform();
            transform.gameObject = this;
            components.Add(transform);
            EngineHost.Created(this);
        }

        public Transform transform { get; }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            active = value;
            if (value)
            {
                EngineHost.Awaken(this);
            }
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            EngineHost.Awaken(this);
            return component;
        }

        // Finds active objects only, by name or by a path such as "Root/Child".
        public static GameObject Find(string name)
        {
            string[] parts = name.Split('/', 2);
            foreach (GameObject candidate in EngineHost.ActiveObjects())
            {
                if (candidate.name != parts[0])
                {
                    continue;
                }
                Transform found = parts.Length == 1 ? candidate.transform : candidate.transform.Find(parts[1]);
                if (found != null && found.gameObject.activeInHierarchy)
                {
                    return found.gameObject;
                }
            }
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        /// <summary>
        /// position and rotation are plain values with no link to the parent, so moving a parent
        /// leaves its children where they are; in Unity they are world values derived from the
        /// parents.
        /// </summary>
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get; private set; }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value.x, value.y, value.z); }
        }

        public void SetParent(Transform newParent)
        {
            if (parent != null)
            {
                parent.children.Remove(this);
            }
            else
            {
                EngineHost.roots.Remove(gameObject);
            }
            parent = newParent;
            if (newParent != null)
            {
                newParent.children.Add(this);
            }
            else
            {
                EngineHost.roots.Add(gameObject);
            }
        }

        // Finds children by name or path, inactive ones too.
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current.children.FirstOrDefault(child => child.name == part);
                if (current == null)
                {
                    return null;
                }
            }
            return current;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin;
        public Vector2 anchorMax;
        public Vector3 anchoredPosition3D;
        public Vector2 sizeDelta;

        public Rect rect
        {
            // The rect is built from sizeDelta alone at the origin; Unity derives it from the
            // anchors, the parent's size and the pivot, so it equals sizeDelta only when the
            // anchors meet.
            get { return new Rect(0, 0, sizeDelta.x, sizeDelta.y); }
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken;
        internal bool started;

        // Runs the coroutine up to its first yield; the frames run the rest.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return EngineHost.StartCoroutine(this, routine);
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal AsyncOperation waiting;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }
    }

    public class AsyncOperation
    {
        private volatile bool finished;

        public bool isDone
        {
            get { return finished; }
            internal set { finished = value; }
        }
    }
}
