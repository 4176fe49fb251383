/*
 * Plays one movement sequence at a time. Each frame it advances the sequence by the serial clock
 * and evaluates, for each driver, the curve that applies at the elapsed time. Move decides how a
 * new sequence meets the one in progress. It can replace it, or start fresh and carry over the old
 * sequence's unfinished curves trimmed. It can also merge the new curves into the running
 * timeline. A sequence clears inProgressSequence when it stops and reports whether it reached its
 * end. Project-clearing events stop playback and block new moves until a project or file is
 * loaded.
 */
using BotTangoSerial;
using System;
using System.Collections.Generic;
using System.Linq;
using JalveVio.Core.Events;
using UnityEngine;

/// <summary>
/// MovementManager:
/// This class serves as the controller responsible for playing back movement sequences.
/// </summary>
/// 
public class MovementManager : MonoBehaviour, IEventResponder
{
    /// <summary>
    /// Holds its curves both as a flat list and grouped per driver in start order. Its duration
    /// equals the latest curve end, and its time is the serial milliseconds elapsed since Start.
    /// </summary>
    public class MovementSequence
    {
        public List<IMovementCurve> curvesToPlay;
        /// <summary>
        /// Each list is kept sorted by start time; GetCurvesForTimeInMs relies on this to stop at
        /// the first curve that has not begun.
        /// </summary>
        Dictionary<IAnimatableDriver, List<IMovementCurve>> driversToCurvesInOrder;
        public Action<bool> onComplete;

        public Action<long> onUpdate;

        long durationInMS;
        long currentTimeInMS;
        long startSerialTime;

        MovementManager movementManager;

        public MovementSequence(List<IMovementCurve> curvesToPlay, Action<bool> onComplete, Action<long> onUpdate, long minimumDurationInMS)
        {
            this.curvesToPlay = curvesToPlay;
            this.onComplete = onComplete;
            this.onUpdate = onUpdate;

            driversToCurvesInOrder = new Dictionary<IAnimatableDriver, List<IMovementCurve>>();

            foreach (IMovementCurve curve in curvesToPlay)
            {
                // Duration is the latest end over all curves. For example, curves ending at 800
                // and 1200 ms give 1200, raised to minimumDurationInMS if that is larger.
                if (durationInMS < curve.GetStartTimeInMS() + curve.GetDurrationInMS())
                    durationInMS = curve.GetStartTimeInMS() + curve.GetDurrationInMS();

                if (!driversToCurvesInOrder.ContainsKey(curve.GetAnimatableDriver()))
                {
                    driversToCurvesInOrder.Add(curve.GetAnimatableDriver(), new List<IMovementCurve>());
                }
                driversToCurvesInOrder[curve.GetAnimatableDriver()].Add(curve);
            }

            foreach (IAnimatableDriver driver in driversToCurvesInOrder.Keys.ToList())
            {
                driversToCurvesInOrder[driver] = driversToCurvesInOrder[driver].OrderBy(o => o.GetStartTimeInMS()).ToList();
            }

            if (durationInMS < minimumDurationInMS)
                durationInMS = minimumDurationInMS;
        }

        /// <summary>
        /// Must run before Update or Stop: it sets the manager whose inProgressSequence Stop
        /// clears, and the serial time that elapsed time is measured from.
        /// </summary>
        public void Start(MovementManager movementManager)
        {
            this.movementManager = movementManager;

            foreach (IMovementCurve curve in curvesToPlay)
            {
                curve.TryEnqueueHardwareRequests();
                // Recomputed here because MergeWithDanglingCurves adds curves after construction
                // without updating the duration.
                if (durationInMS < curve.GetStartTimeInMS() + curve.GetDurrationInMS())
                    durationInMS = curve.GetStartTimeInMS() + curve.GetDurrationInMS();
            }

            startSerialTime = SerialTime.Now;
            // The first update evaluates at once. A sequence with zero duration completes and
            // stops right here.
            Update();
        }

        public void Stop()
        {
            // Only a sequence that reached its end calls FinishForView on each driver's last
            // curve; an interrupted one skips this.
            if (IsComplete())
            {
                foreach (IAnimatableDriver driver in driversToCurvesInOrder.Keys)
                {
                    if (driversToCurvesInOrder[driver].Count > 0)
                    {
                        driversToCurvesInOrder[driver].Last().FinishForView();
                    }
                }
            }

            movementManager.inProgressSequence = null;
            if (onComplete != null)
                onComplete(currentTimeInMS >= durationInMS);
        }

        public void Update()
        {
            // Elapsed time is clamped to the duration, so the final frame evaluates curves exactly
            // at their end.
            currentTimeInMS = SerialTime.Now - startSerialTime;

            if (currentTimeInMS >= durationInMS)
            {
                currentTimeInMS = durationInMS;
            }

            List<IMovementCurve> curvesForThisFrame = GetCurvesForTimeInMs(currentTimeInMS);

            foreach (IMovementCurve curve in curvesForThisFrame)
            {
                curve.EvaluateForView(currentTimeInMS);
            }

            if (onUpdate != null)
                onUpdate(currentTimeInMS);

            if (IsComplete())
                Stop();
        }

        /// <summary>
        /// Picks, for each driver, the latest curve that has started by the given time; if none has
        /// started, the first curve is used. For example, with curves starting at 0, 500 and 1200
        /// ms, a time of 800 picks the 500 ms curve.
        /// </summary>
        List<IMovementCurve> GetCurvesForTimeInMs(float timeInMs)
        {
            List<IMovementCurve> workingCurves = new List<IMovementCurve>();

            foreach (IAnimatableDriver driver in driversToCurvesInOrder.Keys)
            {
                if (driversToCurvesInOrder[driver].Count > 0)
                {
                    IMovementCurve mostRelevant = null;
                    foreach (IMovementCurve curve in driversToCurvesInOrder[driver])
                    {
                        if (mostRelevant == null)
                        {
                            mostRelevant = curve;
                        }
                        else if (curve.GetStartTimeInMS() > timeInMs)
                        {
                            break;
                        }
                        else
                        {
                            mostRelevant = curve;
                        }
                    }

                    workingCurves.Add(mostRelevant);
                }
            }
            return workingCurves;
        }

        public bool IsComplete()
        {
            
            return (currentTimeInMS >= durationInMS);
        }

        public float GetDurration()
        {
            return durationInMS / 1000f;
        }

        /// <summary>
        /// Curves still running at the current time are trimmed in place to the rest of this
        /// sequence and rebased to zero; finished curves are left out. For example, at 1500 ms in a
        /// 3000 ms sequence, a curve over 1000–3000 ms becomes 0–1500 ms.
        /// </summary>
        public List<IMovementCurve> TrimForMerge()
        {
            List<IMovementCurve> trimmedCurves = new List<IMovementCurve>();
            foreach (IMovementCurve curve in curvesToPlay)
            {
                if (currentTimeInMS < curve.GetStartTimeInMS() + curve.GetDurrationInMS())
                {
                    curve.Trim(currentTimeInMS / 1000f, durationInMS / 1000f, true);
                    trimmedCurves.Add(curve);
                }
            }
            return trimmedCurves;
        }

        /// <summary>
        /// A carried-over curve is kept only for a driver that the new sequence does not move, so
        /// new curves take priority over old ones.
        /// </summary>
        public void MergeWithDanglingCurves(List<IMovementCurve> danglingCurves)
        {
            foreach (IMovementCurve curve in danglingCurves)
            {
                bool danglingAnimatableFollowedByNewSequence = false;
                foreach (IMovementCurve newCurve in curvesToPlay)
                {
                    if (newCurve.GetAnimatableDriver() == curve.GetAnimatableDriver())
                    {
                        danglingAnimatableFollowedByNewSequence = true;
                        break;
                    }
                }

                if (!danglingAnimatableFollowedByNewSequence)
                {
                    curvesToPlay.Add(curve);
                    if (!driversToCurvesInOrder.ContainsKey(curve.GetAnimatableDriver()))
                        driversToCurvesInOrder.Add(curve.GetAnimatableDriver(), new List<IMovementCurve>());
                    driversToCurvesInOrder[curve.GetAnimatableDriver()].Add(curve);
                }
            }
        }

        public void MergeWithMovementSequence(MovementSequence otherSequence)
        {
            List<IMovementCurve> curvesToAdd = new List<IMovementCurve>();
            List<IMovementCurve> curvesToEnqueue = new List<IMovementCurve>();

            foreach (IMovementCurve otherCurve in otherSequence.curvesToPlay)
            {
                // Two clones per curve: one shifted by the current time onto this sequence's
                // timeline, and one with its original start times for the hardware requests.
                IMovementCurve cloneForThisSequence = otherCurve.Clone();
                IMovementCurve cloneForHardware = otherCurve.Clone();
                cloneForThisSequence.OffsetStartTimeInMS(currentTimeInMS);

                if (driversToCurvesInOrder.ContainsKey(otherCurve.GetAnimatableDriver()) &&
                    driversToCurvesInOrder[otherCurve.GetAnimatableDriver()].Count > 0)
                {
                    // For a driver that already has curves, a curve is accepted only if it starts
                    // at or after the end of that driver's last curve. For example, at 2000 ms a
                    // curve that starts at 0 is shifted to 2000 ms; it is dropped if the last
                    // curve runs 1000–2500 ms.
                    if (cloneForThisSequence.GetStartTimeInMS() >=
                        (driversToCurvesInOrder[otherCurve.GetAnimatableDriver()].Last().GetStartTimeInMS() +
                         driversToCurvesInOrder[otherCurve.GetAnimatableDriver()].Last().GetDurrationInMS()))
                    {
                        curvesToAdd.Add(cloneForThisSequence);
                        curvesToEnqueue.Add(cloneForHardware);
                    }
                    else
                    {
                        Debug.LogWarning("Dropped curve from merge, cannot add to existing sequence. Consider merge dangling or replace");
                    }
                }
                else
                {
                    // A driver that is new to this sequence takes the shifted copy as it is.
                    curvesToAdd.Add(cloneForThisSequence);
                    curvesToEnqueue.Add(cloneForHardware);
                }
            }

            foreach (IMovementCurve curve in curvesToAdd)
            {
                curvesToPlay.Add(curve);
                if (!driversToCurvesInOrder.ContainsKey(curve.GetAnimatableDriver()))
                {
                    driversToCurvesInOrder.Add(curve.GetAnimatableDriver(), new List<IMovementCurve>());
                }
                driversToCurvesInOrder[curve.GetAnimatableDriver()].Add(curve);

                if (durationInMS < curve.GetStartTimeInMS() + curve.GetDurrationInMS())
                {
                    durationInMS = curve.GetStartTimeInMS() + curve.GetDurrationInMS();
                }
            }

            // Re-sorting keeps each driver's list in start order for GetCurvesForTimeInMs.
            foreach (IAnimatableDriver driver in driversToCurvesInOrder.Keys.ToList())
            {
                driversToCurvesInOrder[driver] = driversToCurvesInOrder[driver].OrderBy(o => o.GetStartTimeInMS()).ToList();
            }

            foreach (IMovementCurve curve in curvesToEnqueue)
            {
                curve.TryEnqueueHardwareRequests();
            }

            //Adding the callbacks to modifying sequence
            if (otherSequence.onUpdate != null)
                onUpdate += otherSequence.onUpdate;

            // When this sequence stops, its chained onComplete reaches the listeners of both
            // sequences.
            if (otherSequence.onComplete != null)
                onComplete += otherSequence.onComplete;
        }

    }

    /// <summary>
    /// How Move treats a sequence that is already in progress. The first member is the value of a
    /// MergeType field left unset.
    /// </summary>
    public enum MergeType
    {
        ReplaceSequenceAndIgnoreExistingCurves,
        CreateNewSequenceAndKeepIncompleteCurves,
        MergeNewCurvesIntoExistingSequence
    }

    public void Move(MovementSequence movementSequence, MergeType mergeType)
    {
        if (block)
            return;

        if (inProgressSequence != null)
        {
            // The old sequence's onComplete receives its completion state. The old sequence is
            // then dropped without calling its Stop, and hardware movement is not stopped here.
            if (mergeType == MergeType.ReplaceSequenceAndIgnoreExistingCurves)
            {
                //If the moving sequence has an onComplete, call it.
                if (inProgressSequence.onComplete != null)
                    inProgressSequence.onComplete(inProgressSequence.IsComplete());
            }
            else if (mergeType == MergeType.CreateNewSequenceAndKeepIncompleteCurves)
            {
                // Hardware movement stops first. The trimmed remainder is re-enqueued when the new
                // sequence's Start runs.
                SerialCommsManager.Instance.StopAllMovement();
                List<IMovementCurve> danglingCurves = new List<IMovementCurve>();
                if (!inProgressSequence.IsComplete())
                {
                    danglingCurves = inProgressSequence.TrimForMerge();
                }

                // The old sequence's callbacks are chained onto the new one, so they fire when the
                // new one ends.
                movementSequence.onComplete += inProgressSequence.onComplete;
                movementSequence.onUpdate += inProgressSequence.onUpdate;
                movementSequence.MergeWithDanglingCurves(danglingCurves);
            }
            else if (mergeType == MergeType.MergeNewCurvesIntoExistingSequence)
            {
                // Merging keeps the running sequence and its clock; the new sequence itself is
                // never started.
                inProgressSequence.MergeWithMovementSequence(movementSequence);
                return;
            }
            
        }

        inProgressSequence = movementSequence;
        inProgressSequence.Start(this);
    }

    /// <summary>
    /// Unity calls this every frame, and it is what advances the sequence in progress.
    /// </summary>
    public void Update()
    {
        if (inProgressSequence != null)
        {
            inProgressSequence.Update();
        }
    }

    public void Stop()
    {
        if (inProgressSequence != null)
        {
            // Hardware stops first. The sequence's own Stop then reports completion and clears
            // inProgressSequence.
            SerialCommsManager.Instance.StopAllMovement();
            inProgressSequence.Stop();
            if (inProgressSequence != null)
            {
                inProgressSequence = null;
            }
        }        
    }

    /// <summary>
    /// Set by Move and cleared by the sequence's Stop.
    /// </summary>
    public MovementSequence inProgressSequence { get; private set; }

    /// <summary>
    /// Set while a file is being opened; Move ignores new sequences while it is set.
    /// </summary>
    private bool block = false;

    private static MovementManager _instance;
    /// <summary>
    /// Looked up in the scene on first use and then cached; it stays null, and is looked up again
    /// on later calls, while no MovementManager exists.
    /// </summary>
    public static MovementManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<MovementManager>();
            }
            return _instance;
        }
    }

    private void Awake()
    {
        EventsManager.Instance.RegisterResponder(this, true);
    }

    private void OnDestroy()
    {
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    /// <summary>
    /// Clearing for a file open stops playback and blocks Move. Loading a new project or opening a
    /// file lifts the block.
    /// </summary>
    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is JalveVio.Bottango.UI.UIEvent_ClearForFileOpening)
        {
            Stop();
            block = true;
        }
        else if (baseEvent is JalveVio.Bottango.UI.UIEvent_NewProjectLoaded ||
                baseEvent is JalveVio.Bottango.UI.UIEvent_FileOpened)
        {
            block = false;
        }
    }
}
