/*
 * Runs movement sequences through MovementManager on two motors whose views are bare GameObjects.
 * The clock is set by hand through StepAt, which sets SerialTime.Now and then runs one engine
 * step. Each sequence reports its completion flag to completions and its update times in ms to
 * updates. The asserts show that a sequence's curve times count from the clock when Move is
 * called. They also check how each merge type treats moves already running: replacing stops them
 * where they stand, a new sequence keeps other drivers' moves, and merging drops a move that
 * overlaps the same driver's running one.
 */
using System;
using System.Collections.Generic;
using BotTangoSerial;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using Xunit;

/// <summary>
/// Movement sequences on two motors' views, on a serial clock the tests set.
/// </summary>
[Collection("Engine")]
public class MovementSequenceTests : IDisposable
{
    private readonly RunningStudio studio = new RunningStudio();
    private readonly Motor motorA = new Motor("A", 1, 1000, 2000, 1000, 1000);
    private readonly Motor motorB = new Motor("B", 2, 1000, 2000, 1000, 1000);
    private readonly MotorView viewA = new GameObject("A", typeof(MotorView)).GetComponent<MotorView>();
    private readonly MotorView viewB = new GameObject("B", typeof(MotorView)).GetComponent<MotorView>();
    /// <summary>
    /// Completion flags in order: true when a sequence finishes, false when it is stopped or
    /// replaced.
    /// </summary>
    private readonly List<bool> completions = new List<bool>();
    private readonly List<long> updates = new List<long>();

    public MovementSequenceTests()
    {
        motorA.partView = viewA;
        motorB.partView = viewB;
        // Sequences begin at clock 0 unless a test has stepped the clock on first.
        SerialTime.Now = 0;
    }

    /// <summary>
    /// A straight move from 0 to 1 between the times, in seconds.
    /// </summary>
    private IMovementCurve Rise(Motor motor, float start, float end)
    {
        return new CurvedDriverMovementCurve(motor.GetAnimatableDriver(), new BezierCurve(new Point(start, 0f), new Point(0f, 0f), new Point(end, 1f), new Point(0f, 0f)));
    }

    private void Move(MovementManager.MergeType mergeType, params IMovementCurve[] curves)
    {
        MovementManager.Instance.Move(new MovementManager.MovementSequence(new List<IMovementCurve>(curves), completions.Add, updates.Add, 0L), mergeType);
    }

    private void StepAt(long timeInMS)
    {
        // The clock is set before the step, so each frame samples moves at exactly this time.
        SerialTime.Now = timeInMS;
        EngineLoop.Step(0.02f);
    }

    [Fact]
    public void SequenceUpdatesEveryFrameAndCompletesOrIsStoppedEarly()
    {
        Move(MovementManager.MergeType.ReplaceSequenceAndIgnoreExistingCurves, Rise(motorA, 0f, 1f));
        StepAt(250);
        StepAt(1000);
        StepAt(1100);
        // The first update, at 0, comes from Move itself; nothing arrives at 1100 because the
        // sequence finished at 1000.
        Assert.Equal(new List<long> { 0, 250, 1000 }, updates);
        Assert.Equal(1f, viewA.movement);
        Assert.Equal(new List<bool> { true }, completions);

        Move(MovementManager.MergeType.ReplaceSequenceAndIgnoreExistingCurves, Rise(motorB, 0f, 1f));
        StepAt(1600);
        MovementManager.Instance.Stop();
        // B's move started at 1100, when Move was called, so at 1600 it is 500 ms into 1 s: 0.5.
        Assert.Equal(0.5f, viewB.movement, 3);
        Assert.Equal(new List<bool> { true, false }, completions);
        Assert.Null(MovementManager.Instance.inProgressSequence);
    }

    [Fact]
    public void ReplaceLeavesTheOldMoveWhereItIs()
    {
        Move(MovementManager.MergeType.ReplaceSequenceAndIgnoreExistingCurves, Rise(motorA, 0f, 1f));
        StepAt(500);
        Move(MovementManager.MergeType.ReplaceSequenceAndIgnoreExistingCurves, Rise(motorB, 0f, 1f));
        StepAt(2000);
        // A was replaced at 500 ms and stays at 0.5; its sequence reports false and B's reports
        // true.
        Assert.Equal(0.5f, viewA.movement, 3);
        Assert.Equal(1f, viewB.movement);
        Assert.Equal(new List<bool> { false, true }, completions);
    }

    [Fact]
    public void NewSequenceKeepsTheOldMovesOfOtherDrivers()
    {
        Move(MovementManager.MergeType.ReplaceSequenceAndIgnoreExistingCurves, Rise(motorA, 0f, 1f));
        StepAt(500);
        Move(MovementManager.MergeType.CreateNewSequenceAndKeepIncompleteCurves, Rise(motorB, 0f, 0.2f));
        StepAt(750);
        // A keeps running under the new sequence: 750 ms into its 1 s move gives 0.75.
        Assert.Equal(0.75f, viewA.movement, 2);
        StepAt(1000);
        Assert.Equal(1f, viewA.movement);
        Assert.Equal(new List<bool> { true, true }, completions);

        // A move merged into the running sequence is kept as well: B from 0.3 at 1.5 s to 1 at 2.2 s.
        Move(MovementManager.MergeType.ReplaceSequenceAndIgnoreExistingCurves, Rise(motorA, 0f, 1f));
        StepAt(1200);
        Move(MovementManager.MergeType.MergeNewCurvesIntoExistingSequence, Rise(motorB, 0f, 1f));
        StepAt(1500);
        Move(MovementManager.MergeType.CreateNewSequenceAndKeepIncompleteCurves, Rise(motorA, 0f, 0.2f));
        StepAt(1850);
        // B started at 1200, so at 1850 it is 650 ms into its 1 s move: 0.65.
        Assert.Equal(0.65f, viewB.movement, 2);
    }

    [Fact]
    public void MergedCurvesStartNowAndMayNotOverlapADriversMove()
    {
        Move(MovementManager.MergeType.ReplaceSequenceAndIgnoreExistingCurves, Rise(motorA, 0f, 1f));
        StepAt(400);
        Move(MovementManager.MergeType.MergeNewCurvesIntoExistingSequence, Rise(motorB, 0f, 0.5f), Rise(motorA, 0.5f, 1f), Rise(motorA, 0.6f, 1f));
        // At the same time as the merge, B has not moved yet, which shows that merged curves start
        // at the present time.
        StepAt(400);
        Assert.Equal(0f, viewB.movement, 2);
        StepAt(650);
        Assert.Equal(0.5f, viewB.movement, 3);
        // A's move from 0.5 s on would start at 0.9 s, inside its running move: dropped.
        StepAt(1200);
        // A's move from 0.6 s runs 1000–1400 ms, after its first move ends, so it is kept: at 1200
        // it stands halfway.
        Assert.Equal(0.5f, viewA.movement, 3);
        StepAt(1400);
        Assert.Equal(1f, viewA.movement);
        Assert.Equal(new List<bool> { true, true }, completions);
    }

    public void Dispose()
    {
        // Puts back the system clock in place of the times set by StepAt.
        SerialTime._time = new SystemTimeProvider();
        studio.Dispose();
    }
}
