/*
 * Runs the demo without a window. Main sets the fixed step to FrameTime, registers DemoScene.Build
 * as scene 0, loads it, and then reads commands from standard input until it ends. Run dispatches
 * each command to Engine, Pointer or Screen. An exception from any one line is printed as an
 * error, and the loop goes on with the next line.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace Sollaren.Example
{
    /// <summary>
    /// The host: loads the demo scene and runs frames on the commands read from standard input,
    /// one a line, until the input ends.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Each frame lasts 0.02 seconds; Main uses this as the fixed step and Run advances every
        /// frame by it.
        /// </summary>
        const float FrameTime = 0.02f;

        public static void Main()
        {
            Time.fixedDeltaTime = FrameTime;
            Engine.Scenes.Add(DemoScene.Build);
            Engine.LoadScene(0);
            string line;
            while ((line = System.Console.ReadLine()) != null)
            {
                try
                {
                    Run(line.Trim());
                }
                catch (Exception e)
                {
                    System.Console.WriteLine($"error: {e.Message}");
                }
            }
        }

        static void Run(string line)
        {
            // Empty lines and lines starting with # are ignored.
            if (line.Length == 0 || line.StartsWith("#")) return;
            // Splitting at the first space only means "click Save game" keeps "Save game" as one
            // argument.
            string[] parts = line.Split(' ', 2);
            string argument = parts.Length > 1 ? parts[1].Trim() : string.Empty;
            switch (parts[0])
            {
                case "wait":
                    // Parsing with the invariant culture means 0.5 always reads as half a second,
                    // whatever the system locale.
                    Engine.Run(float.Parse(argument, CultureInfo.InvariantCulture), FrameTime);
                    break;
                // key, click and type each advance one frame after acting, while hold and release
                // only change key state until a later command runs frames.
                case "key":
                    Engine.PressKey(Key(argument));
                    Engine.Frame(FrameTime);
                    break;
                case "hold":
                    Engine.HoldKey(Key(argument));
                    break;
                case "release":
                    Engine.ReleaseKey(Key(argument));
                    break;
                case "show":
                    Screen.Show();
                    break;
                case "click":
                    Pointer.Click(argument);
                    Engine.Frame(FrameTime);
                    break;
                case "type":
                    Pointer.Type(argument);
                    Engine.Frame(FrameTime);
                    break;
                default:
                    throw new ArgumentException($"unknown command '{parts[0]}' (wait SECONDS, key NAME, hold NAME, release NAME, show, click TEXT, type TEXT)");
            }
        }

        /// <summary>
        /// Names match KeyCode ignoring case, so escape gives KeyCode.Escape. An unknown name
        /// throws, and Main prints the error.
        /// </summary>
        static KeyCode Key(string name) => Enum.TryParse(name, true, out KeyCode key) ? key : throw new ArgumentException($"unknown key '{name}'");
    }
}
