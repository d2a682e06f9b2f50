// Stand-in for UnityEngine.Object, the base of every engine object: the engine is not served here.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }
        internal bool destroyed;

        // A destroyed object compares equal to null, as in the engine.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed;
            bool bNull = (object)b == null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Takes effect at once: a GameObject leaves the scene with its children and components,
        /// a component leaves its GameObject.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                foreach (Transform child in new List<Transform>(go.transform.children))
                    Destroy(child.gameObject);
                go.transform.SetParent(null);
                foreach (Component c in go.components) c.destroyed = true;
                GameObject.scene.Remove(go);
            }
            Component component = obj as Component;
            if (component != null)
            {
                if (component is Transform) return;
                component.gameObject.components.Remove(component);
            }
            obj.destroyed = true;
        }

        /// <summary>
        /// Copies a GameObject (its name with "(Clone)", layer and active state, not its
        /// components) at the given pose.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject source = original as GameObject;
            GameObject copy = new GameObject(source.name + "(Clone)");
            copy.layer = source.layer;
            copy.SetActive(source.activeSelf);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy as T;
        }
    }
}
