// Stand-in for the Unity engine: objects, game objects, components and their messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        private string objectName;

        public virtual string name
        {
            get { return objectName ?? GetType().Name; }
            set { objectName = value; }
        }

        public static implicit operator bool(Object exists)
        {
            return exists is object && !exists.destroyed;
        }

        /// <summary>
        /// In this stub destruction happens at once, inside the call, unlike Unity, which delays it
        /// until after the current Update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!obj)
            {
                return;
            }
            if (obj is GameObject gameObject)
            {
                foreach (Transform child in gameObject.transform.children.ToArray())
                {
                    Destroy(child.gameObject);
                }
                foreach (Component component in gameObject.components.ToArray())
                {
                    Destroy(component);
                }
                gameObject.transform.SetParent(null);
                Player.gameObjects.Remove(gameObject);
            }
            else if (obj is Component component && !(component is Transform))
            {
                if (component is Behaviour behaviour && behaviour.enabled && behaviour.awake)
                {
                    Player.Invoke(component, "OnDisable");
                }
                Player.Invoke(component, "OnDestroy");
                component.gameObject.components.Remove(component);
            }
            obj.destroyed = true;
        }

        /// <summary>
        /// The body is empty, so the target is not marked in any way, unlike Unity, which keeps the
        /// object alive when a new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        /// <summary>As in Unity, the array's element type is the type asked for (so "as Renderer[]" works).</summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            Object[] found = Player.gameObjects.SelectMany(g => g.components).Where(type.IsInstanceOfType).ToArray();
            Object[] typed = (Object[])Array.CreateInstance(type, found.Length);
            Array.Copy(found, typed, found.Length);
            return typed;
        }

        public override string ToString()
        {
            return name;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
            Player.gameObjects.Add(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        // Awake and, for an enabled behaviour, OnEnable run at once, as in Unity.
        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            if (component is Behaviour behaviour)
            {
                Player.Invoke(component, "Awake");
                behaviour.awake = true;
                if (behaviour.enabled && component)
                {
                    Player.Invoke(component, "OnEnable");
                }
            }
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }

        /// <summary>
        /// A component that has no method of this name is passed over without a word here, unlike
        /// Unity, whose SendMessage by default logs an error when nothing receives the message.
        /// </summary>
        public void SendMessage(string methodName, object value)
        {
            foreach (Component component in components.ToArray())
            {
                Player.Invoke(component, methodName, value);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform { get { return gameObject.transform; } }

        /// <summary>A component has the name of its game object.</summary>
        public override string name
        {
            get { return gameObject != null ? gameObject.name : base.name; }
            set { if (gameObject != null) gameObject.name = value; else base.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return gameObject.components.FirstOrDefault(type.IsInstanceOfType);
        }

        public T[] GetComponents<T>()
        {
            return gameObject.components.OfType<T>().ToArray();
        }

        public T GetComponentInParent<T>()
        {
            return gameObject.GetComponentInParent<T>();
        }

        // This object's components and those of every object below it, in hierarchy order.
        public T[] GetComponentsInChildren<T>()
        {
            return GetComponents<T>().Concat(transform.children.SelectMany(c => c.GetComponentsInChildren<T>())).ToArray();
        }

        public void SendMessage(string methodName, object value)
        {
            gameObject.SendMessage(methodName, value);
        }
    }

    public class Behaviour : Component
    {
        internal bool awake;

        internal bool started;

        private bool isEnabled = true;

        // Turning a behaviour on or off sends OnEnable or OnDisable, once it has woken.
        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value)
                {
                    return;
                }
                isEnabled = value;
                if (awake && this)
                {
                    Player.Invoke(this, value ? "OnEnable" : "OnDisable");
                }
            }
        }
    }

    public class Coroutine
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();

        internal readonly IEnumerator routine;

        internal object waitingFor;

        internal Coroutine(IEnumerator routine)
        {
            this.routine = routine;
            stack.Push(routine);
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        // The routine runs up to its first yield at once; the player steps it on later frames.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(routine);
            coroutines.Add(coroutine);
            Player.Step(this, coroutine);
            return coroutine;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            coroutines.RemoveAll(c => c.routine == routine);
        }

        public void StopAllCoroutines()
        {
            coroutines.Clear();
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        private Transform parentTransform;

        private Vector3 localPos;

        public bool hasChanged { get; set; }

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value); }
        }

        public Transform root
        {
            get { return parentTransform == null ? this : parentTransform.root; }
        }

        /// <summary>
        /// The local position is kept, so the world position shifts with the new parent, unlike
        /// Unity, whose one-argument SetParent keeps the world position and recomputes the local
        /// one.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            hasChanged = true;
        }

        public Vector3 localPosition
        {
            get { return localPos; }
            set
            {
                localPos = value;
                hasChanged = true;
            }
        }

        // Transforms here only translate: no rotation or scale is modelled.
        public Vector3 position
        {
            get { return parentTransform == null ? localPos : parentTransform.position + localPos; }
            set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
        }

        public Vector3 TransformPoint(Vector3 position)
        {
            return this.position + position;
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
    }

    public class Texture2D : Texture
    {
        private Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color)
        {
            pixels[y * width + x] = color;
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }
    }

    public class Material : Object
    {
        public Material(Material source)
        {
            name = source.name;
            mainTexture = source.mainTexture;
        }

        public Material(string name)
        {
            this.name = name;
        }

        public Texture mainTexture { get; set; }
    }

    public class Renderer : Component
    {
        public Material sharedMaterial { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// The required type is ignored, and AddComponent adds nothing for it in this stub, unlike
        /// Unity, which adds the required component along with the one that asks for it.
        /// </summary>
        public RequireComponent(Type requiredComponent)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }
}

namespace UnityEditor
{
    // The editor is not part of the player: this namespace holds nothing the game uses.
    internal static class EditorNamespace
    {
    }
}
