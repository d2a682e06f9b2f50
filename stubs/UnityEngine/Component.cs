// Stand-in for UnityEngine's Component, MonoBehaviour and Transform: the engine is not served here.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        /// <summary>
        /// This object's first, then its children's, depth first.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            List<T> found = GetComponentsInChildren<T>();
            return found.Count > 0 ? found[0] : default(T);
        }

        /// <summary>
        /// Returns a List where Unity returns an array, and includes components on inactive
        /// objects, which Unity's one-argument overload skips.
        /// </summary>
        public List<T> GetComponentsInChildren<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in gameObject.components)
                if (c is T match) found.Add(match);
            foreach (Transform child in transform.children)
                found.AddRange(child.GetComponentsInChildren<T>());
            return found;
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken;
        internal bool started;

        /// <summary>
        /// Runs the routine to its first yield at once; the frame driver resumes it.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(this, routine);
            Engine.Step(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine)
        {
            if (coroutine != null) coroutine.done = true;
        }

        public void Invoke(string methodName, float time)
        {
            Engine.invokes.Add(new Engine.Pending(this, methodName, Engine.time + time));
        }

        public void CancelInvoke(string methodName)
        {
            Engine.invokes.RemoveAll(p => p.owner == this && p.method == methodName);
        }
    }

    /// <summary>
    /// Position and rotation only (no scale); the world pose goes through the parent chain.
    /// </summary>
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        /// <summary>
        /// Here the parent can be changed only through SetParent, while Unity's parent property
        /// also has a public setter.
        /// </summary>
        public Transform parent { get; private set; }
        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;

        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.position + parent.rotation * localPosition; }
            set { localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position); }
        }

        public Quaternion rotation
        {
            get { return parent == null ? localRotation : parent.rotation * localRotation; }
            set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
        }

        public Vector3 forward => rotation * new Vector3(0f, 0f, 1f);
        public Vector3 up => rotation * new Vector3(0f, 1f, 0f);

        public void SetParent(Transform newParent)
        {
            SetParent(newParent, true);
        }

        /// <summary>
        /// With worldPositionStays the world pose is kept, otherwise the local pose.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            if (parent != null) parent.children.Remove(this);
            parent = newParent;
            if (parent != null) parent.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
            }
        }
    }
}
