// Stand-in for the Unity engine's player loop and its static helpers (Time, Application, Debug,
// LayerMask): the engine is not served here. Engine is the stand-in's own: the real engine runs its
// frames itself, here a host calls Engine.RunFrame.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal sealed class Pending
        {
            internal readonly MonoBehaviour owner;
            internal readonly string method;
            internal readonly double due;

            internal Pending(MonoBehaviour owner, string method, double due)
            {
                this.owner = owner;
                this.method = method;
                this.due = due;
            }
        }

        // Frame time is summed in floats, so a due time is met within this margin.
        const double Margin = 1e-4;
        internal static double time;
        internal static int frame;
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Pending> invokes = new List<Pending>();

        /// <summary>
        /// One frame: Awake then Start for behaviours that have not had them, Update on the active
        /// ones, the due coroutines and Invokes, then the audio sources.
        /// </summary>
        public static void RunFrame(float deltaTime)
        {
            Application.isPlaying = true;
            Time.deltaTime = deltaTime;
            time += deltaTime;
            frame++;
            List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
            foreach (GameObject go in GameObject.scene.ToArray())
                foreach (Component c in go.components)
                    if (c is MonoBehaviour b) behaviours.Add(b);

            foreach (MonoBehaviour b in behaviours)
            {
                if (b.awoken || b.destroyed) continue;
                b.awoken = true;
                Send(b, "Awake");
            }
            foreach (MonoBehaviour b in behaviours)
            {
                if (b.started || b.destroyed) continue;
                b.started = true;
                Send(b, "Start");
            }
            foreach (MonoBehaviour b in behaviours)
                if (!b.destroyed && b.gameObject.activeInHierarchy) Send(b, "Update");

            foreach (Coroutine c in coroutines.ToArray())
                if (c.resumeFrame <= frame && c.resumeTime <= time + Margin) Step(c);
            foreach (Pending p in invokes.ToArray())
            {
                if (p.due > time + Margin) continue;
                invokes.Remove(p);
                if (!p.owner.destroyed) Send(p.owner, p.method);
            }

            foreach (GameObject go in GameObject.scene.ToArray())
                foreach (Component c in go.components)
                    if (c is AudioSource source) source.Advance(deltaTime);
        }

        /// <summary>
        /// Ends play: every object is destroyed, pending calls dropped, and the clock set back.
        /// </summary>
        public static void Unload()
        {
            foreach (GameObject go in GameObject.scene.ToArray()) Object.Destroy(go);
            coroutines.Clear();
            invokes.Clear();
            time = 0;
            frame = 0;
            Application.isPlaying = false;
        }

        /// <summary>
        /// Runs a coroutine to its next yield and sets when it resumes: null in the next frame,
        /// WaitForSeconds after that much frame time.
        /// </summary>
        internal static void Step(Coroutine c)
        {
            coroutines.Remove(c);
            if (c.done || c.owner.destroyed || !c.routine.MoveNext())
            {
                c.done = true;
                return;
            }
            WaitForSeconds wait = c.routine.Current as WaitForSeconds;
            c.resumeFrame = frame + 1;
            c.resumeTime = wait != null ? time + wait.seconds : 0;
            coroutines.Add(c);
        }

        static void Send(MonoBehaviour b, string message)
        {
            MethodInfo method = FindMessage(b.GetType(), message);
            if (method != null) method.Invoke(b, null);
        }

        /// <summary>
        /// A method of that name on the class or its bases, at any access level.
        /// </summary>
        internal static MethodInfo FindMessage(Type type, string name)
        {
            const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (; type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(name, Flags);
                if (method != null) return method;
            }
            return null;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class Application
    {
        /// <summary>
        /// True once frames run, until Engine.Unload.
        /// </summary>
        public static bool isPlaying { get; internal set; }
    }

    public static class Debug
    {
        public static void LogWarning(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    public static class LayerMask
    {
        /// <summary>
        /// "Default" is 0 and the game's own "NoCol" has a number; any other name gives -1.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            return layerName == "Default" ? 0 : layerName == "NoCol" ? 26 : -1;
        }
    }
}
