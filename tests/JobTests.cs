/*
 * Runs the player example through each of its jobs as xUnit tests, by pulling the trigger,
 * inserting tapes, pressing buttons and letting scene time pass, then checking the player, its two
 * audio sources and the tape. SceneTest gives every test a newly built scene and unloads the
 * engine when the test ends, so objects from one test do not carry into the next. Some steps skip
 * the scene helpers and call methods or set fields on the player, the tape or a button directly,
 * to reach cases the helpers do not.
 */
using System;
using Example;
using quataVex;
using UnityEngine;
using Xunit;

// The stand-in engine holds one scene, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Each test builds the example's scene and unloads it afterwards, leaving no object behind.
    /// </summary>
    public abstract class SceneTest : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance of the test class for each test, so this initializer builds a
        /// separate scene for every test.
        /// </summary>
        protected readonly WalkmanScene scene = new WalkmanScene();
        protected SonyWalkman walkman => scene.walkman;
        protected AudioSource audio => scene.walkman.audioSource;
        /// <summary>
        /// The first entry of the scene's tape list; tests use its clip, spawn points and colliders
        /// as the scene set them up.
        /// </summary>
        protected Tape tape1 => scene.tapes[0];

        /// <summary>
        /// xUnit calls this after each test; unloading here also runs when an assertion has failed.
        /// </summary>
        public void Dispose()
        {
            Engine.Unload();
        }

        /// <summary>
        /// For unit quaternions the absolute dot product is cos(θ/2), where θ is the angle between
        /// the two rotations, and the absolute value treats q and -q as the same rotation. Equal
        /// rotations give 1 and a half-turn gives 0, while the 0.9999 threshold used below allows
        /// about 1.6 degrees.
        /// </summary>
        protected static float Closeness(Quaternion a, Quaternion b)
        {
            return Math.Abs(a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w);
        }

        /// <summary>
        /// The small tolerance absorbs float rounding from parenting and world-space transforms.
        /// </summary>
        protected static bool Near(Vector3 a, Vector3 b)
        {
            return Vector3.Distance(a, b) < 1e-4f;
        }

        /// <summary>
        /// Opens the lid and inserts the first tape.
        /// </summary>
        protected void InsertFirstTape()
        {
            // The lid has to be open first, because insertion is refused while it is closed.
            scene.PullTrigger();
            scene.Insert(tape1);
            // Failing here makes a later failure clearly not an insertion problem.
            Assert.True(tape1.isInserted);
        }
    }

    /// <summary>
    /// One short test for each job of the player, as the example runs it.
    /// </summary>
    public class JobTests : SceneTest
    {
        [Fact]
        public void TriggerOfTheHoldingHandTogglesAndTurnsTheLid()
        {
            // The starting closeness to the open rotation is the baseline for checking that the
            // lid turns gradually rather than jumping.
            Quaternion open = Quaternion.Euler(walkman.lidOpenEuler);
            float closed = Closeness(walkman.lidTransform.localRotation, open);
            scene.PullTrigger();
            Assert.True(walkman.IsLidOpen());
            // After one frame the lid is closer to open but is not yet there.
            scene.RunFrames(1);
            Assert.True(Closeness(walkman.lidTransform.localRotation, open) > closed);
            scene.Wait(2f);
            Assert.True(Closeness(walkman.lidTransform.localRotation, open) > 0.9999f);

            // IsLidOpen turns false at once, even though the lid is still turning back.
            scene.PullTrigger();
            Assert.False(walkman.IsLidOpen());
            scene.Wait(2f);
            Assert.True(Closeness(walkman.lidTransform.localRotation, Quaternion.Euler(walkman.lidClosedEuler)) > 0.9999f);
        }

        [Fact]
        public void TapeBroughtToTheOpenPlayerGoesIn()
        {
            // Setting a stored time before insertion shows that insertion seeks the audio to the
            // tape's own position, 1.5 here.
            tape1.currentTime = 1.5f;
            InsertFirstTape();
            Assert.Same(walkman.tapeSlot, tape1.transform.parent);
            Assert.Null(tape1.GetComponent<Rigidbody>());
            Assert.False(tape1.collidersToDisable[0].gameObject.activeSelf);
            Assert.Equal(LayerMask.NameToLayer("NoCol"), tape1.gameObject.layer);
            Assert.Same(tape1.tapeAudio, audio.clip);
            Assert.Equal(1.5, audio.time, 3);
            Assert.False(audio.isPlaying);
            // The detector stays off for as long as a tape is inserted, which the two-second wait
            // confirms.
            Assert.False(walkman.detectorCollider.enabled);
            scene.Wait(2f);
            Assert.False(walkman.detectorCollider.enabled);

            // The tape is moved away by hand; within one frame the player puts it back at the
            // insert point.
            tape1.transform.position = new Vector3(1f, 1f, 1f);
            scene.RunFrames(1);
            Assert.True(Near(walkman.tapeInsertPoint.position, tape1.transform.position));
        }

        [Fact]
        public void PlayStartsTheTapeAndSpawnsItsPrefabsOnce()
        {
            // Play with no tape inserted does nothing.
            scene.Press(scene.playButton);
            Assert.False(audio.isPlaying);

            InsertFirstTape();
            tape1.currentTime = 1f;
            scene.Press(scene.playButton);
            Assert.True(audio.isPlaying);
            // The expected time is 1 plus one frame, which means a frame of playback has run since
            // play was pressed.
            Assert.Equal(1f + WalkmanScene.FrameTime, audio.time, 3);
            Assert.Null(GameObject.Find("Wrapper1"));
            GameObject spawned = GameObject.Find("PlayPrefab1(Clone)");
            Assert.True(Near(tape1.playSpawnPoints[0].position, spawned.transform.position));
            // Play stays held down, and stop is shown up.
            Assert.True(WalkmanScene.IsDown(scene.playButton));
            Assert.False(WalkmanScene.IsDown(scene.stopButton));
        }

        [Fact]
        public void StopPausesAndKeepsThePositionInTheTape()
        {
            InsertFirstTape();
            // Closing the lid here makes stop pause the tape; the eject test below presses stop
            // with the lid still open.
            scene.PullTrigger();
            scene.Press(scene.playButton);
            scene.Wait(0.5f);
            scene.Press(scene.stopButton);
            Assert.False(audio.isPlaying);
            Assert.True(tape1.isInserted);
            Assert.Equal(audio.time, tape1.currentTime);
            // More than the 0.5 s wait has played, because the button presses also advance frames.
            Assert.True(tape1.currentTime > 0.5f);
        }

        [Fact]
        public void FastForwardAndRewindSeekWhileTheirLoopSoundPlays()
        {
            // The lid is left open, which does not prevent seeking.
            InsertFirstTape();
            scene.Press(scene.playButton);
            scene.Press(scene.ffButton);
            Assert.False(audio.isPlaying);
            Assert.Same(walkman.ffSound, walkman.sfxSource.clip);
            Assert.True(walkman.sfxSource.loop);
            float before = tape1.currentTime;
            scene.Wait(0.5f);
            // Fast-forward moves the tape by ffSpeed seconds per second of scene time, checked to
            // 2 decimal places.
            Assert.Equal(before + 0.5f * walkman.ffSpeed, tape1.currentTime, 2);

            // A second press ends the seek, releases the button, clears the loop sound and resumes
            // the music that was playing before.
            scene.Press(scene.ffButton);
            Assert.True(audio.isPlaying);
            Assert.False(WalkmanScene.IsDown(scene.ffButton));
            Assert.Null(walkman.sfxSource.clip);

            scene.Press(scene.rewButton);
            Assert.Same(walkman.rewSound, walkman.sfxSource.clip);
            before = tape1.currentTime;
            scene.Wait(0.5f);
            // Rewind moves back by rewSpeed per second in the same way.
            Assert.Equal(before - 0.5f * walkman.rewSpeed, tape1.currentTime, 2);
        }

        [Fact]
        public void PlaybackReachingTheEndFinishesTheTape()
        {
            InsertFirstTape();
            scene.PullTrigger();
            scene.Press(scene.playButton);
            // The clip is 3 seconds long, as the last test shows, so 3.2 s of playback runs past
            // its end.
            scene.Wait(3.2f);
            Assert.False(audio.isPlaying);
            Assert.True(tape1.isFinished);
            // The end pins the time to exactly the clip length.
            Assert.Equal(tape1.tapeAudio.length, tape1.currentTime);
            GameObject spawned = GameObject.Find("EndPrefab1(Clone)");
            Assert.True(Near(tape1.endSpawnPoints[0].position, spawned.transform.position));
            Assert.Null(walkman.sfxSource.clip);
            // With a finished tape, opening the lid does not eject it.
            scene.PullTrigger();
            Assert.True(tape1.isInserted);
        }

        [Fact]
        public void StopWithTheLidOpenEjectsAndTheTapeResumesWhenInsertedAgain()
        {
            // An unusual layer shows that eject brings back the tape's own layer rather than a
            // default.
            tape1.gameObject.layer = 5;
            InsertFirstTape();
            scene.Press(scene.playButton);
            scene.Wait(1f);
            // InsertFirstTape left the lid open, so stop ejects the tape instead of pausing it.
            scene.Press(scene.stopButton);
            float saved = tape1.currentTime;
            Assert.False(tape1.isInserted);
            Assert.Null(audio.clip);
            Assert.Null(tape1.transform.parent);
            Assert.True(tape1.collidersToDisable[0].gameObject.activeSelf);
            Assert.Equal(5, tape1.gameObject.layer);
            Assert.True(Near(walkman.ejectPoint.position, tape1.transform.position));
            Rigidbody rb = tape1.GetComponent<Rigidbody>();
            // The re-added Rigidbody is launched along the eject point's forward direction at
            // ejectVelocity, with the temporary drag set.
            Assert.True(Near(walkman.ejectPoint.forward * walkman.ejectVelocity, rb.velocity));
            Assert.Equal(walkman.temporaryPostEjectDrag, rb.drag);
            Assert.False(walkman.detectorCollider.enabled);

            // After a second the drag has returned to 0.05 and the detector is back on, so the
            // tape can be inserted again.
            scene.Wait(1f);
            Assert.Equal(0.05f, rb.drag);
            Assert.True(walkman.detectorCollider.enabled);
            scene.Insert(tape1);
            // Reinsertion resumes from the time that was saved at eject.
            Assert.Equal(saved, audio.time);

            // Without an eject point, the tape is placed 0.05 in front of the insert point.
            walkman.ejectPoint = null;
            walkman.EjectTape();
            Vector3 forward = walkman.tapeInsertPoint.forward;
            Assert.True(Near(walkman.tapeInsertPoint.position + forward * 0.05f, tape1.transform.position));
        }

        [Fact]
        public void VolumeButtonFadesBetweenItsLevels()
        {
            SonyWalkmanButton volume = scene.volumeButton;
            Assert.Equal(volume.highVolume, audio.volume);
            scene.Press(volume);
            // Partway through the fade the volume lies strictly between the two levels.
            Assert.InRange(audio.volume, volume.lowVolume + 0.01f, volume.highVolume - 0.01f);
            scene.Wait(volume.transitionDuration);
            Assert.Equal(volume.lowVolume, audio.volume);

            // This press starts a fade back toward high, but SetVolumeHigh(false) overrides it,
            // and one frame later the volume is exactly low.
            scene.Press(volume);
            volume.SetVolumeHigh(false);
            scene.RunFrames(1);
            Assert.Equal(volume.lowVolume, audio.volume);

            // A button added at runtime with no audio source set; its fields are filled in before
            // the first frame runs.
            SonyWalkmanButton quiet = new GameObject("Quiet").AddComponent<SonyWalkmanButton>();
            quiet.walkman = walkman;
            quiet.startHigh = false;
            quiet.lowVolume = 0.3f;
            scene.RunFrames(1);
            // After one frame the button has taken the player's audio source and applied its low
            // starting level of 0.3.
            Assert.Same(audio, quiet.targetAudioSource);
            Assert.Equal(0.3f, audio.volume);
        }

        [Fact]
        public void InspectorDebugControlsActOnceAndReset()
        {
            InsertFirstTape();
            // Each debug flag acts on the next frame.
            walkman.DebugPressPlay = true;
            scene.RunFrames(1);
            Assert.True(audio.isPlaying);
            walkman.DebugPressFF = true;
            scene.RunFrames(1);
            Assert.Same(walkman.ffSound, walkman.sfxSource.clip);
            walkman.DebugPressREW = true;
            scene.RunFrames(1);
            Assert.Same(walkman.rewSound, walkman.sfxSource.clip);
            walkman.DebugLidToggle = true;
            scene.RunFrames(1);
            Assert.False(walkman.IsLidOpen());
            walkman.DebugPressStop = true;
            scene.RunFrames(2);
            // After acting, every debug flag has been reset to false.
            Assert.False(walkman.DebugPressPlay || walkman.DebugPressFF || walkman.DebugPressREW || walkman.DebugLidToggle || walkman.DebugPressStop);
            Assert.Null(walkman.sfxSource.clip);
            // DebugLidToggle closed the lid, so the debug stop paused the tape and did not eject
            // it.
            Assert.True(tape1.isInserted);

            tape1.currentTime = 2f;
            // Setting debugResetTime rewinds the tape to zero on the next frame.
            tape1.debugResetTime = true;
            scene.RunFrames(1);
            Assert.Equal(0f, tape1.currentTime);

            // OnValidate, which the editor sends when inspector values change, applies the lid
            // toggle at once with no scene and no frames run.
            Engine.Unload();
            SonyWalkman inEditor = new GameObject("Edited").AddComponent<SonyWalkman>();
            inEditor.DebugLidToggle = true;
            inEditor.gameObject.SendMessage("OnValidate", null);
            Assert.True(inEditor.IsLidOpen());
        }

        [Fact]
        public void TapeCallsMoveItsTimeAndSlot()
        {
            // Fast-forwarding by 5 from 0 is clamped to the 3-second length, which finishes the
            // tape, spawns its end prefab and sets progress to 1.
            tape1.FastForward(5f);
            Assert.Equal(3f, tape1.currentTime);
            Assert.True(tape1.isFinished);
            Assert.NotNull(GameObject.Find("EndPrefab1(Clone)"));
            Assert.Equal(1f, tape1.GetProgress());
            // Rewinding by 4 from 3 is clamped to 0 and clears the finished state; 1.5 of 3
            // seconds then gives progress 0.5.
            tape1.Rewind(4f);
            Assert.Equal(0f, tape1.currentTime);
            Assert.False(tape1.isFinished);
            tape1.FastForward(1.5f);
            Assert.Equal(0.5f, tape1.GetProgress());

            // Moving the player away from the origin shows that attaching uses the slot's world
            // position, and that detaching keeps the tape where it is.
            walkman.transform.position = new Vector3(1f, 0f, 0f);
            tape1.AttachToSlot(walkman.tapeSlot);
            Assert.True(tape1.isInserted);
            Assert.True(Near(walkman.tapeSlot.position, tape1.transform.position));
            tape1.DetachFromSlot();
            Assert.False(tape1.isInserted);
            Assert.Null(tape1.transform.parent);
            Assert.True(Near(walkman.tapeSlot.position, tape1.transform.position));
        }
    }
}
