using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

/// <summary>
/// Starts the program as the host does, collects the events it sends, and runs frames until a
/// condition holds. Tests that use it share the engine, so they run in one collection.
/// </summary>
public class RunningStudio : IEventResponder, IDisposable
{
    public readonly List<BaseEvent> Events = new List<BaseEvent>();

    public RunningStudio()
    {
        EngineLoop.Reset();
        Scene.Load();
        EventsManager.Instance.RegisterResponder(this);
        Scene.NewProject();
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        Events.Add(baseEvent);
    }

    public static void Until(Func<bool> condition, int milliseconds = 8000)
    {
        var timer = Stopwatch.StartNew();
        while (!condition())
        {
            if (timer.ElapsedMilliseconds > milliseconds)
            {
                throw new TimeoutException("condition not reached");
            }
            EngineLoop.Step(0.02f);
            Thread.Sleep(5);
        }
    }

    /// <summary>
    /// Shows the graph view, which hides the track area.
    /// </summary>
    public static void ShowGraph()
    {
        UnityEngine.Object.FindObjectOfType<TimeStampView>().GetComponentInChildren<AnimationKeyframesView_Graph>().gameObject.SetActive(true);
    }

    public void Dispose()
    {
        EngineLoop.Reset();
    }
}
