// Stand-in for UnityEngine.GameObject: the engine is not served here. Live objects form one scene.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;

        public int layer;
        public Transform transform { get; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            scene.Add(this);
        }

        /// <summary>
        /// Awake and Start run in the next frame, as for objects of a scene just loaded.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T found) return found;
            return default(T);
        }

        public void SetActive(bool value)
        {
            active = value;
        }

        /// <summary>
        /// Calls methodName, at any access level, on each behaviour of this object that has it,
        /// with value when the method takes one.
        /// </summary>
        public void SendMessage(string methodName, object value)
        {
            foreach (Component c in components.ToArray())
            {
                if (!(c is MonoBehaviour)) continue;
                MethodInfo method = Engine.FindMessage(c.GetType(), methodName);
                if (method != null)
                    method.Invoke(c, method.GetParameters().Length == 1 ? new[] { value } : null);
            }
        }

        public static GameObject Find(string name)
        {
            return scene.Find(go => go.name == name && go.activeInHierarchy);
        }
    }
}
