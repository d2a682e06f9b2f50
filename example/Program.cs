/*
 * Reads commands from standard input one line at a time until input ends, and applies each one to
 * a single scene. After a known command it prints the scene's state, and after anything else it
 * prints the usage line. The state is also printed once before any input.
 */
using System;
using System.Globalization;

namespace Example
{
    /// <summary>
    /// The start: reads one command a line, passes it on to the scene, runs its frames and prints
    /// the state. It ends at the end of its input.
    /// </summary>
    public static class Program
    {
        const string Usage = "usage: trigger | insert 1|2 | play | stop | ff | rew | volume | wait SECONDS";

        public static void Main()
        {
            // Invariant culture makes "wait 0.5" parse with a dot, and keeps the printed numbers
            // dot-separated whatever the machine's settings.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            WalkmanScene scene = new WalkmanScene();
            Console.WriteLine(scene.State());
            string line;
            // Lines are split on single spaces, so a doubled space or an empty line yields an
            // empty word, and such input gets the usage line.
            while ((line = Console.ReadLine()) != null)
                Console.WriteLine(Run(scene, line.Trim().Split(' ')) ? scene.State() : Usage);
        }

        static bool Run(WalkmanScene scene, string[] words)
        {
            float seconds;
            // The two-word commands are tried before the length check. "wait" takes only a
            // non-negative number, so "wait -1" or "wait x" falls through to the usage line.
            if (words.Length == 2 && words[0] == "insert" && (words[1] == "1" || words[1] == "2"))
                scene.Insert(scene.tapes[words[1] == "1" ? 0 : 1]);
            else if (words.Length == 2 && words[0] == "wait" && float.TryParse(words[1], out seconds) && seconds >= 0f)
                scene.Wait(seconds);
            else if (words.Length != 1)
                return false;
            else if (words[0] == "trigger")
                scene.PullTrigger();
            else if (words[0] == "play")
                scene.Press(scene.playButton);
            else if (words[0] == "stop")
                scene.Press(scene.stopButton);
            else if (words[0] == "ff")
                scene.Press(scene.ffButton);
            else if (words[0] == "rew")
                scene.Press(scene.rewButton);
            else if (words[0] == "volume")
                scene.Press(scene.volumeButton);
            else
                return false;
            return true;
        }
    }
}
