using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace IxvoNo.Host
{
    // Plays Unity's part: builds the scene, runs the player loop at about 30 frames a second,
    // and between frames carries out the commands typed on standard input (one command per frame).
    public static class Program
    {
        private const double FrameSeconds = 1.0 / 30.0;

        public static int Main(string[] args)
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            // the page address a web build is opened at (its query names e.g. the docid a doc viewer shows)
            Application.absoluteURL = Array.Find(args, arg => arg.Contains("://")) ?? "";
            SceneManager.BuildScene = SceneBuilder.BuildScene;
            SceneBuilder.BuildScene();

            var reader = new CommandReader();
            reader.Start();
            var commands = new Commands();
            var clock = Stopwatch.StartNew();
            double waitUntil = 0;

            while (!commands.QuitRequested && !PlayerLoop.QuitRequested)
            {
                double frameStart = clock.Elapsed.TotalSeconds;
                bool idle = true;
                if (frameStart >= waitUntil && reader.TryNext(out string line))
                {
                    idle = false;
                    commands.Execute(line);
                    if (commands.WaitSeconds > 0) waitUntil = clock.Elapsed.TotalSeconds + commands.WaitSeconds;
                }
                else if (frameStart >= waitUntil && reader.Ended)
                {
                    // Nobody can type any more: end as if told to quit.
                    Console.Error.WriteLine("[host] standard input closed: quitting");
                    break;
                }

                PlayerLoop.RunFrame();

                // Frames run at about 30 a second while waiting or idle, and straight on while commands are queued.
                double left = frameStart + FrameSeconds - clock.Elapsed.TotalSeconds;
                if (idle && left > 0) Thread.Sleep(TimeSpan.FromSeconds(left));
            }

            PlayerLoop.Shutdown();
            Console.Out.Flush();
            return 0;
        }
    }
}
