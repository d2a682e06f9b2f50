/*
 * Checks the rules the player's jobs depend on: when insertion is refused, how seeking stays
 * inside the clip, that prefabs spawn only once, the three ways tape colliders are switched off
 * and restored, and a volume change with no fade. It uses the per-test scene and teardown from
 * SceneTest, and it often calls tape and button methods directly to reach edge cases.
 */
using Example;
using quataVex;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The rules and error paths that the jobs rest on.
    /// </summary>
    public class RuleTests : SceneTest
    {
        /// <summary>
        /// Brings the tape to the insert point and sends the trigger event to one receiver, the
        /// insert point's object or the player's, whatever the detector's state.
        /// </summary>
        void Touch(Tape tape, float offset, GameObject receiver)
        {
            // The offset is along x; 0 is exactly at the insert point, and 0.06 is already too far
            // away to insert.
            tape.transform.position = walkman.tapeInsertPoint.position + new Vector3(offset, 0f, 0f);
            // SendMessage delivers the trigger event without any physics, so each case can be sent
            // to both receivers.
            receiver.SendMessage("OnTriggerEnter", tape.GetComponent<Collider>());
        }

        [Fact]
        public void InsertionIsRefusedWithTheLidClosedSlotFullTapeTooFarOrDetectorOff()
        {
            GameObject trigger = walkman.tapeInsertPoint.gameObject, player = walkman.gameObject;
            Tape tape2 = scene.tapes[1];
            // With the lid closed, neither receiver accepts the tape.
            Touch(tape1, 0f, trigger);
            Touch(tape1, 0f, player);
            Assert.False(tape1.isInserted);

            scene.PullTrigger();
            Touch(tape1, 0.06f, trigger);
            Touch(tape1, 0.06f, player);
            Assert.False(tape1.isInserted);

            // With the detector off, the player's object refuses the tape and loads no clip.
            walkman.detectorCollider.enabled = false;
            Touch(tape1, 0f, player);
            Assert.False(tape1.isInserted);
            Assert.Null(audio.clip);

            walkman.detectorCollider.enabled = true;
            Touch(tape1, 0f, player);
            // The slot is already full, so tape2 is refused by both receivers.
            Touch(tape2, 0f, trigger);
            Touch(tape2, 0f, player);
            Assert.True(tape1.isInserted);
            Assert.False(tape2.isInserted);
            Assert.Same(tape1.tapeAudio, audio.clip);

            walkman.EjectTape();
            // The detector is off right after an eject, yet the insert point's object still
            // accepts tape2, so that path does not check the detector.
            Touch(tape2, 0f, trigger);
            Assert.True(tape2.isInserted);
        }

        [Fact]
        public void SeekingStaysWithinTheClipAndResumesOnlyWhatPlayed()
        {
            InsertFirstTape();
            scene.PullTrigger();
            // Rewinding from 0 stays at 0.
            scene.Press(scene.rewButton);
            scene.Wait(0.5f);
            Assert.Equal(0f, tape1.currentTime);
            // Ending the rewind does not start the music, because nothing was playing when the
            // rewind began.
            scene.Press(scene.rewButton);
            Assert.False(audio.isPlaying);

            scene.Press(scene.playButton);
            scene.Press(scene.rewButton);
            // Pressing fast-forward during a rewind switches the seek directly and releases the
            // rewind button.
            scene.Press(scene.ffButton);
            Assert.Same(walkman.ffSound, walkman.sfxSource.clip);
            Assert.False(WalkmanScene.IsDown(scene.rewButton));
            scene.PullTrigger();
            // The two-second fast-forward runs past the clip's end: time stops at the clip length,
            // the tape finishes, the end prefab spawns and the music stays off.
            scene.Wait(2f);
            Assert.True(tape1.isInserted);
            Assert.Equal(tape1.tapeAudio.length, tape1.currentTime);
            Assert.False(audio.isPlaying);
            Assert.True(tape1.isFinished);
            Assert.NotNull(GameObject.Find("EndPrefab1(Clone)"));
            Assert.Null(walkman.sfxSource.clip);
        }

        [Fact]
        public void PrefabsSpawnOnceUntilResetAndPlayPrefabsNotForAFinishedTape()
        {
            tape1.OnPlayStart();
            // After its clone is destroyed, a second OnPlayStart spawns nothing, because the
            // prefabs have already spawned once.
            Object.Destroy(GameObject.Find("PlayPrefab1(Clone)"));
            tape1.OnPlayStart();
            Assert.Null(GameObject.Find("PlayPrefab1(Clone)"));
            // ResetTape allows spawning again, and it also removes the clone it spawned.
            tape1.ResetTape();
            tape1.OnPlayStart();
            Assert.NotNull(GameObject.Find("PlayPrefab1(Clone)"));
            tape1.ResetTape();
            Assert.Null(GameObject.Find("PlayPrefab1(Clone)"));

            // A finished tape spawns no play prefabs.
            tape1.isFinished = true;
            tape1.OnPlayStart();
            Assert.Null(GameObject.Find("PlayPrefab1(Clone)"));

            // End prefabs also spawn only once.
            tape1.HandleEndPrefabs();
            Object.Destroy(GameObject.Find("EndPrefab1(Clone)"));
            tape1.HandleEndPrefabs();
            Assert.Null(GameObject.Find("EndPrefab1(Clone)"));
        }

        [Fact]
        public void AssignedCollidersAreDisabledAndRestoredInEachWaySkippingNull()
        {
            Collider shell = tape1.collidersToDisable[0];
            // The null entry is skipped without error.
            tape1.collidersToDisable = new[] { null, shell };
            tape1.DisableAssignedColliders();
            Assert.False(shell.gameObject.activeSelf);
            tape1.RestoreAssignedColliders();
            Assert.True(shell.gameObject.activeSelf);

            // When the object is not deactivated, the colliders are moved to the NoCol layer and
            // stay enabled; restoring puts them back on layer 0.
            tape1.preferDisableGameObject = false;
            tape1.DisableAssignedColliders();
            Assert.Equal(LayerMask.NameToLayer("NoCol"), shell.gameObject.layer);
            Assert.True(shell.enabled);
            tape1.RestoreAssignedColliders();
            Assert.Equal(0, shell.gameObject.layer);

            // When neither option is set, the collider component itself is disabled and the layer
            // is left unchanged.
            tape1.preferLayerNoCol = false;
            tape1.DisableAssignedColliders();
            Assert.False(shell.enabled);
            Assert.Equal(0, shell.gameObject.layer);
            tape1.RestoreAssignedColliders();
            Assert.True(shell.enabled);
        }

        [Fact]
        public void ZeroTransitionDurationSetsTheVolumeAtOnce()
        {
            scene.volumeButton.transitionDuration = 0f;
            // With a zero duration the volume is set during the call itself, without any frame
            // running.
            scene.volumeButton.SimpleInteraction(scene.hand);
            Assert.Equal(scene.volumeButton.lowVolume, audio.volume);
        }
    }
}
