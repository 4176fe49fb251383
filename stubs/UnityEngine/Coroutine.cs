// Stand-in for the game engine's Coroutine: an IEnumerator stepped once a frame; it waits on
// null (the next frame), a YieldInstruction, another Coroutine or a nested IEnumerator.
using System.Collections;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        private readonly IEnumerator routine;
        private object waitingOn;
        private bool done;

        internal Coroutine(IEnumerator routine)
        {
            this.routine = routine;
        }

        internal override bool KeepWaiting => !done;

        internal void Stop()
        {
            done = true;
        }

        /// <summary>
        /// Runs the routine until its next yield; returns false when it has ended.
        /// </summary>
        internal bool Step()
        {
            if (done)
            {
                return false;
            }
            if (waitingOn is YieldInstruction instruction && instruction.KeepWaiting)
            {
                return true;
            }
            if (waitingOn is Coroutine nested && nested.KeepWaiting)
            {
                return true;
            }
            waitingOn = null;
            if (!routine.MoveNext())
            {
                done = true;
                return false;
            }
            waitingOn = routine.Current;
            if (waitingOn is IEnumerator enumerator)
            {
                var nestedRoutine = new Coroutine(enumerator);
                waitingOn = nestedRoutine.Step() ? nestedRoutine : null;
                EngineLoop.Track(nestedRoutine);
            }
            return true;
        }
    }
}
