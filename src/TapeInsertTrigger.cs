/*
 * Inserts a Tape into the linked walkman when the tape enters this trigger while the lid is open,
 * no tape is in, and the tape's origin lies within maxInsertDistance of the trigger's origin.
 */
using UnityEngine;

namespace quataVex
{
    public class TapeInsertTrigger : MonoBehaviour
    {
        public SonyWalkman walkman;

        public float maxInsertDistance = 0.05f;

        void OnTriggerEnter(Collider other)
        {
            if (walkman == null) 
                return;

            Tape tape = other.GetComponent<Tape>();
            if (tape == null) return;

            if (!walkman.IsLidOpen()) return;
            if (walkman.HasInsertedTape()) return;

            if (Vector3.Distance(other.transform.position, transform.position) > maxInsertDistance)
                return;

            walkman.InsertTape(tape);
        }
    }
}
