// The start: plays the engine's part for the program's scripts. It creates the objects the
// program's scene holds, runs frames until it is stopped (Ctrl+C), and shows the log.
using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        bool running = true;
        Console.CancelKeyPress += (sender, e) =>
        {
            e.Cancel = true;
            running = false;
        };

        Scene.Load();
        Scene.NewProject();

        // Each frame is stepped by the time the one before it really took, as the engine's
        // Time.deltaTime is.
        const float frameTime = 1f / 60f;
        float deltaTime = frameTime;
        Stopwatch clock = Stopwatch.StartNew();
        while (running)
        {
            try
            {
                EngineLoop.Step(deltaTime);
            }
            catch (Exception exception)
            {
                // The engine logs what a script throws and goes on running frames.
                Console.WriteLine(exception.InnerException ?? exception);
            }
            Thread.Sleep(TimeSpan.FromSeconds(frameTime));
            deltaTime = (float)clock.Elapsed.TotalSeconds;
            clock.Restart();
        }
        EngineLoop.Reset();
    }
}
