// The host program: builds the game's scene, runs frames, reads typed commands and prints the
// screen. "windows" runs the short example of the framework's window base instead.
using System;
using System.Globalization;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Options apply in order, and "windows" returns at once. Options placed before it have
            // already been applied.
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "windows")
                {
                    WindowsExample.Run();
                    return;
                }
                if (args[i] == "--seed" && i + 1 < args.Length)
                    UnityEngine.Random.InitState(int.Parse(args[++i]));
                else if (args[i] == "--url" && i + 1 < args.Length)
                    Application.absoluteURL = args[++i];
                else if (args[i] == "--signed-in")
                {
                    // Sets both login flags so the game starts as signed in and not as a guest.
                    NetworkManager.isLogin = true;
                    NetworkManager.isGuestLogin = false;
                }
            }

            GameScene.Build();
            // One frame runs before the first prompt so the scene's start-up has happened.
            Engine.Frame(Host.FrameTime);
            Console.WriteLine("commands: show | click Type.Method [n] | type Field text | tap col row | wait seconds | quit");

            string line;
            // The loop ends when the game asks to quit or when input runs out.
            while (!Application.quitRequested && (line = Console.ReadLine()) != null)
            {
                // The line is split into at most three parts, so typed text keeps its spaces:
                // "type Id my name" gives the text "my name".
                var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;
                string answer = null;
                try
                {
                    switch (words[0])
                    {
                        case "show": answer = Host.Show(); break;
                        // A third word is parsed as the click's number argument.
                        case "click": answer = words.Length < 2 ? "click Type.Method [n]" : Host.Click(words[1], words.Length > 2 ? int.Parse(words[2]) : null); break;
                        case "type": answer = words.Length < 2 ? "type Field text" : Host.Type(words[1], words.Length > 2 ? words[2] : ""); break;
                        case "tap": answer = words.Length < 3 ? "tap col row" : Host.Tap(int.Parse(words[1]), int.Parse(words[2])); break;
                        // With no number, the wait is 1 second. The invariant culture always reads
                        // "0.5" with a dot, whatever the machine's locale.
                        case "wait": Host.Wait(words.Length < 2 ? 1.0f : float.Parse(words[1], CultureInfo.InvariantCulture)); break;
                        case "quit": return;
                        default: answer = "unknown command " + words[0]; break;
                    }
                }
                catch (FormatException)
                {
                    answer = "not a number: " + line;
                }
                if (answer != null)
                    Console.WriteLine(answer.TrimEnd());
            }
        }
    }
}
