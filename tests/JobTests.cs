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
        protected readonly WalkmanScene scene = new WalkmanScene();
        protected SonyWalkman walkman => scene.walkman;
        protected AudioSource audio => scene.walkman.audioSource;
        protected Tape tape1 => scene.tapes[0];

        public void Dispose()
        {
            Engine.Unload();
        }

        protected static float Closeness(Quaternion a, Quaternion b)
        {
            return Math.Abs(a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w);
        }

        protected static bool Near(Vector3 a, Vector3 b)
        {
            return Vector3.Distance(a, b) < 1e-4f;
        }

        /// <summary>
        /// Opens the lid and inserts the first tape.
        /// </summary>
        protected void InsertFirstTape()
        {
            scene.PullTrigger();
            scene.Insert(tape1);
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
            Quaternion open = Quaternion.Euler(walkman.lidOpenEuler);
            float closed = Closeness(walkman.lidTransform.localRotation, open);
            scene.PullTrigger();
            Assert.True(walkman.IsLidOpen());
            scene.RunFrames(1);
            Assert.True(Closeness(walkman.lidTransform.localRotation, open) > closed);
            scene.Wait(2f);
            Assert.True(Closeness(walkman.lidTransform.localRotation, open) > 0.9999f);

            scene.PullTrigger();
            Assert.False(walkman.IsLidOpen());
            scene.Wait(2f);
            Assert.True(Closeness(walkman.lidTransform.localRotation, Quaternion.Euler(walkman.lidClosedEuler)) > 0.9999f);
        }
    }
}
