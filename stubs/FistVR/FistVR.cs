// Stand-in for the VR game's API (namespace FistVR), written from its callers: the game is not served
// here. Its host, the example, hands the holding hand to m_hand and pulls the hand's trigger.
using UnityEngine;

namespace FistVR
{
    public class HandInput
    {
        /// <summary>
        /// True in the frame that the trigger is pulled.
        /// </summary>
        public bool TriggerDown;
    }

    public class FVRViveHand : MonoBehaviour
    {
        public HandInput Input = new HandInput();
    }

    public class FVRInteractiveObject : MonoBehaviour
    {
        /// <summary>
        /// The hand holding this object, null while it is not held.
        /// </summary>
        public FVRViveHand m_hand;

        public virtual void Awake()
        {
        }

        public virtual void SimpleInteraction(FVRViveHand hand)
        {
        }
    }

    public class FVRPhysicalObject : FVRInteractiveObject
    {
        private bool hasStoredRigidbody;
        private float storedDrag;
        private bool storedIsKinematic;
        private RigidbodyInterpolation storedInterpolation;
        private CollisionDetectionMode storedCollisionDetectionMode;

        /// <summary>
        /// Keeps the rigidbody's settings and removes it.
        /// </summary>
        public void StoreAndDestroyRigidbody()
        {
            Rigidbody rb = GetComponent<Rigidbody>();
            if (rb == null) return;
            hasStoredRigidbody = true;
            storedDrag = rb.drag;
            storedIsKinematic = rb.isKinematic;
            storedInterpolation = rb.interpolation;
            storedCollisionDetectionMode = rb.collisionDetectionMode;
            Destroy(rb);
        }

        /// <summary>
        /// Adds the stored rigidbody back with its settings.
        /// </summary>
        public void RecoverRigidbody()
        {
            if (!hasStoredRigidbody || GetComponent<Rigidbody>() != null) return;
            hasStoredRigidbody = false;
            Rigidbody rb = gameObject.AddComponent<Rigidbody>();
            rb.drag = storedDrag;
            rb.isKinematic = storedIsKinematic;
            rb.interpolation = storedInterpolation;
            rb.collisionDetectionMode = storedCollisionDetectionMode;
        }

        /// <summary>
        /// The parent becomes t; the world pose stays.
        /// </summary>
        public void SetParentage(Transform t)
        {
            transform.SetParent(t, true);
        }

        /// <summary>
        /// Puts the GameObject of every Collider under this object on that layer. The stand-in's
        /// colliders have no trigger flag, so triggersToo changes nothing.
        /// </summary>
        public void SetAllCollidersToLayer(bool triggersToo, string layerName)
        {
            int layer = LayerMask.NameToLayer(layerName);
            foreach (Collider col in GetComponentsInChildren<Collider>())
                col.gameObject.layer = layer;
        }
    }
}
