/*
 * Builds a player with a music source, an effects source on a child, a lid, a slot, an insert
 * detector, an eject point and five buttons, plus a hand and two tapes. It then drives this scene
 * one fixed frame at a time. Each action sets up its input and runs a frame, so the player's
 * Update, coroutines and Invokes react before State reads back the lid, audio, tapes, buttons and
 * spawned objects. The constructor's own frame must come first, since behaviours receive Awake and
 * Start only inside a frame.
 */
using FistVR;
using quataVex;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Does the game's part: builds the scene it would load from the classes of src/, holds the
    /// player in a hand, runs frames and passes on what the hand and the physics engine do.
    /// </summary>
    public class WalkmanScene
    {
        public const float FrameTime = 1f / 60f;

        public readonly SonyWalkman walkman;
        public readonly FVRViveHand hand;
        public readonly SonyWalkmanButton playButton, stopButton, ffButton, rewButton, volumeButton;
        public readonly Tape[] tapes;

        public WalkmanScene()
        {
            GameObject body = new GameObject("SonyWalkman");
            walkman = body.AddComponent<SonyWalkman>();
            walkman.audioSource = body.AddComponent<AudioSource>();
            walkman.sfxSource = Child("Speaker", body.transform, Vector3.zero).AddComponent<AudioSource>();
            walkman.insertSound = Clip("insert", 0.3f);
            walkman.ejectSound = Clip("eject", 0.3f);
            walkman.buttonClickSound = Clip("click", 0.1f);
            walkman.ffSound = Clip("ff", 1f);
            walkman.rewSound = Clip("rew", 1f);
            walkman.lidOpenSound = Clip("lidOpen", 0.3f);
            walkman.lidCloseSound = Clip("lidClose", 0.3f);
            walkman.lidTransform = Child("Lid", body.transform, new Vector3(0f, 0.03f, 0f)).transform;
            walkman.tapeSlot = Child("TapeSlot", body.transform, Vector3.zero).transform;

            // The insert detector sits 0.02 above the body and carries its own collider and
            // trigger component, which points back to the player.
            GameObject insertPoint = Child("TapeInsertPoint", body.transform, new Vector3(0f, 0.02f, 0f));
            insertPoint.AddComponent<Collider>();
            insertPoint.AddComponent<TapeInsertTrigger>().walkman = walkman;
            walkman.tapeInsertPoint = insertPoint.transform;
            walkman.ejectPoint = Child("EjectPoint", body.transform, new Vector3(0f, 0.1f, 0f)).transform;

            walkman.playButton = playButton = Button(SonyWalkmanButton.ButtonType.Play, 0f);
            walkman.stopButton = stopButton = Button(SonyWalkmanButton.ButtonType.Stop, 0.02f);
            walkman.ffButton = ffButton = Button(SonyWalkmanButton.ButtonType.FF, 0.04f);
            walkman.rewButton = rewButton = Button(SonyWalkmanButton.ButtonType.REW, 0.06f);
            volumeButton = Button(SonyWalkmanButton.ButtonType.Volume, 0.08f);

            hand = new GameObject("Hand").AddComponent<FVRViveHand>();
            walkman.m_hand = hand;
            // Tape 1 holds a 3-second song and tape 2 a 5-second one.
            tapes = new[] { MakeTape(1, 3f), MakeTape(2, 5f) };
            // This first frame gives every behaviour added above its Awake and Start, so the
            // player is set up before the first command.
            RunFrames(1);
        }

        static GameObject Child(string name, Transform parent, Vector3 localPosition)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPosition;
            return go;
        }

        static AudioClip Clip(string name, float seconds)
        {
            // The sample count is seconds times 44100 at 44100 Hz, so the clip lasts the given
            // time: 1 s gives 44100 samples and a length of 1.
            return AudioClip.Create(name, (int)(seconds * 44100), 2, 44100, false);
        }

        /// <summary>
        /// Each button is a child of the body offset by x, with an up point 0.01 and a down point
        /// 0.005 above it at z 0.05. The volume button is tied to the player only through its own
        /// walkman field.
        /// </summary>
        SonyWalkmanButton Button(SonyWalkmanButton.ButtonType type, float x)
        {
            Transform body = walkman.transform;
            SonyWalkmanButton button = Child(type + "Button", body, new Vector3(x, 0f, 0f)).AddComponent<SonyWalkmanButton>();
            button.buttonType = type;
            button.walkman = walkman;
            button.buttonUpPoint = Child(type + "Up", body, new Vector3(x, 0.01f, 0.05f)).transform;
            button.buttonDownPoint = Child(type + "Down", body, new Vector3(x, 0.005f, 0.05f)).transform;
            return button;
        }

        static Tape MakeTape(int n, float seconds)
        {
            GameObject go = new GameObject("Tape" + n);
            // Tape n starts at x = 0.3n, apart from the player and from the other tape, so tape 2
            // starts at (0.60, 0.00, 0.30).
            go.transform.position = new Vector3(0.3f * n, 0f, 0.3f);
            go.AddComponent<Collider>();
            go.AddComponent<Rigidbody>().drag = 0.05f;
            Tape tape = go.AddComponent<Tape>();
            tape.tapeAudio = Clip("Song" + n, seconds);
            // The prefab objects are live in the scene, but State tracks only their "(Clone)"
            // copies. Each Wrapper object is listed for as long as it exists and is active.
            tape.prefabsOnPlay = new[] { new GameObject("PlayPrefab" + n) };
            tape.playSpawnPoints = new[] { Child("PlaySpawn" + n, go.transform, new Vector3(0f, 0.1f, 0f)).transform };
            tape.prefabsOnEnd = new[] { new GameObject("EndPrefab" + n) };
            tape.endSpawnPoints = new[] { Child("EndSpawn" + n, go.transform, new Vector3(0f, 0.2f, 0f)).transform };
            tape.prefabsToDestroyOnPlay = new[] { new GameObject("Wrapper" + n) };
            tape.collidersToDisable = new[] { Child("Shell" + n, go.transform, Vector3.zero).AddComponent<Collider>() };
            return tape;
        }

        public void RunFrames(int count)
        {
            for (int i = 0; i < count; i++) Engine.RunFrame(FrameTime);
        }

        public void Wait(float seconds)
        {
            // Seconds round to the nearest frame count: 1.5 s runs 90 frames, and 0.005 s (0.3
            // frames) runs none.
            RunFrames((int)System.Math.Round(seconds / FrameTime));
        }

        /// <summary>
        /// The hand holding the player pulls its trigger for one frame.
        /// </summary>
        public void PullTrigger()
        {
            // The flag is up for exactly one frame and then cleared, so each command counts as one
            // pull.
            hand.Input.TriggerDown = true;
            RunFrames(1);
            hand.Input.TriggerDown = false;
        }

        /// <summary>
        /// The hand brings the tape to the insert point. As the physics engine would, the trigger
        /// event reaches the insert point's object and the player's object only while the
        /// detector collider and the tape's collider are enabled.
        /// </summary>
        public void Insert(Tape tape)
        {
            tape.transform.position = walkman.tapeInsertPoint.position;
            Collider tapeCollider = tape.GetComponent<Collider>();
            // The tape is placed at the insert point even when no event is sent. The insert
            // point's object gets the event before the player's object.
            if (walkman.detectorCollider.enabled && tapeCollider.enabled)
            {
                walkman.tapeInsertPoint.gameObject.SendMessage("OnTriggerEnter", tapeCollider);
                walkman.gameObject.SendMessage("OnTriggerEnter", tapeCollider);
            }
            RunFrames(1);
        }

        public void Press(SonyWalkmanButton button)
        {
            // The button reacts through SimpleInteraction with the holding hand, and the following
            // frame lets whatever it starts advance.
            button.SimpleInteraction(hand);
            RunFrames(1);
        }

        public static bool IsDown(SonyWalkmanButton button)
        {
            // A button counts as down within 0.0001 of its down point in world space, so a button
            // partway between its up and down points is not listed.
            return Vector3.Distance(button.transform.position, button.buttonDownPoint.position) < 1e-4f;
        }

        /// <summary>
        /// One line: lid, audio, each tape, volume, looping sound, buttons down, spawned objects.
        /// </summary>
        public string State()
        {
            // Example: Tape1 at 1.5 s, inserted and not finished, prints "Tape1 1.50s inserted at
            // (x, y, z)" with the position at two decimals.
            AudioSource audio = walkman.audioSource;
            string state = (walkman.IsLidOpen() ? "lid open" : "lid closed")
                + string.Format(" | audio {0} {1:F2}/{2:F2}", audio.isPlaying ? "playing" : "stopped", audio.time, audio.clip == null ? 0f : audio.clip.length);
            foreach (Tape tape in tapes)
                state += string.Format(" | {0} {1:F2}s{2}{3} at {4}", tape.name, tape.currentTime,
                    tape.isFinished ? " finished" : "", tape.isInserted ? " inserted" : "", tape.transform.position);
            // The effects clip is named only while the effects source's loop flag is set;
            // otherwise the field shows none.
            AudioClip loop = walkman.sfxSource.loop ? walkman.sfxSource.clip : null;
            state += string.Format(" | volume {0:F2} | loop {1} | down:", audio.volume, loop == null ? "none" : loop.name);
            foreach (SonyWalkmanButton button in new[] { playButton, stopButton, ffButton, rewButton, volumeButton })
                if (IsDown(button)) state += " " + button.buttonType;
            state += " | objects:";
            // GameObject.Find matches only active objects, so an inactive or destroyed Wrapper or
            // clone drops out of the list.
            for (int n = 1; n <= tapes.Length; n++)
                foreach (string name in new[] { "Wrapper" + n, "PlayPrefab" + n + "(Clone)", "EndPrefab" + n + "(Clone)" })
                    if (GameObject.Find(name) != null) state += " " + name;
            return state;
        }
    }
}
