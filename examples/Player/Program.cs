// The host's part, what Unity's player does: it adds RootNode to the first GameObject, runs frames
// and prints each frame's drawing whenever it changes. Commands come from standard input.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using UnityEngine;

public static class Program
{
    private const float FrameSeconds = 1f / 30f;

    private static string[] shown = new string[0];

    public static int Main(string[] args)
    {
        Player.Reset(Application.persistentDataPath);
        RootNode root = new GameObject("Root").AddComponent<RootNode>();
        if (args.Length > 0)
        {
            root.FirstState = args[0];
        }
        BlockingCollection<string> commands = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                commands.Add(line);
            }
            // A reader thread feeds the frame loop, because Console.ReadLine blocks;
            // CompleteAdding at end of input lets the loop stop once every queued line is used.
            commands.CompleteAdding();
        }) { IsBackground = true }.Start();
        while (RunFrame())
        {
            // At most one command is taken per frame, and frames keep running while no input
            // waits.
            if (commands.TryTake(out string command))
            {
                // The split keeps at most three words, so the text of a type command keeps its
                // inner spaces.
                string[] words = command.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                string verb = words.Length > 0 ? words[0] : "";
                if (verb == "quit")
                {
                    break;
                }
                if (verb == "click" && words.Length > 1)
                {
                    // Everything after "click " is the target, so a target text may hold spaces.
                    Player.Click(command.Trim().Substring(6));
                }
                else if (verb == "type" && words.Length > 1)
                {
                    Player.Type(words[1], words.Length > 2 ? words[2] : "");
                }
                else if (verb == "wait" && words.Length > 1 && float.TryParse(words[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float seconds))
                {
                    // The wait is counted in frames of FrameSeconds, so "wait 1" runs about 30
                    // frames; it stops early if the game asks to quit.
                    for (float waited = 0f; waited < seconds && RunFrame(); waited += FrameSeconds)
                    {
                    }
                }
                else if (verb != "")
                {
                    Console.WriteLine("? commands: click <text or Id>, type <Id> <text>, wait <seconds>, quit");
                }
            }
            else if (commands.IsCompleted)
            {
                // Input has ended and the queue is empty.
                break;
            }
        }
        // Reached on quit, end of input or the game asking to quit.
        Player.Stop();
        return 0;
    }

    // One frame in real time; false once the game asked to quit.
    private static bool RunFrame()
    {
        Thread.Sleep(TimeSpan.FromSeconds(FrameSeconds));
        Player.Frame();
        // Output is printed only when the drawing differs from the last one printed.
        if (!Player.Lines.SequenceEqual(shown))
        {
            // ToArray takes a snapshot to compare later frames against.
            shown = Player.Lines.ToArray();
            Console.WriteLine("--- frame " + Time.frameCount);
            foreach (string line in shown)
            {
                Console.WriteLine(line);
            }
        }
        return !Player.QuitRequested;
    }
}
