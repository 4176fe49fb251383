// Stand-in for the Thread Ninja engine add-on's Task (namespace CielaSpike): a coroutine run on a
// worker thread. The engine steps the task as a coroutine of the behaviour that started it, which
// lasts until the routine has ended.
using System;
using System.Collections;
using System.Threading;

namespace CielaSpike
{
    public class Task : IEnumerator
    {
        private readonly IEnumerator routine;
        private Thread thread;
        private volatile bool done;

        internal Task(IEnumerator routine)
        {
            this.routine = routine;
        }

        /// <summary>
        /// Stops the routine before its next step; a step that is running goes on to its end.
        /// </summary>
        public void Cancel()
        {
            done = true;
        }

        public object Current => null;

        /// <summary>
        /// The first step starts the worker thread.
        /// </summary>
        public bool MoveNext()
        {
            if (thread == null)
            {
                thread = new Thread(Run) { IsBackground = true };
                thread.Start();
            }
            return !done;
        }

        public void Reset()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// An exception ends the task, as it does in the add-on.
        /// </summary>
        private void Run()
        {
            try
            {
                while (!done && routine.MoveNext())
                {
                }
            }
            catch (Exception)
            {
            }
            done = true;
        }
    }
}
