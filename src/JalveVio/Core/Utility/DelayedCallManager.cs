using System;
using System.Collections.Generic;
using UnityEngine;

namespace JalveVio.Core.Utility
{
    /// <summary>
    /// Runs calls in a later frame than the one they were asked for in.
    /// </summary>
    public class DelayedCallManager : MonoBehaviour
    {
        #region SingeltonPatter
        private static DelayedCallManager _instance;
        public static DelayedCallManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = GameObject.FindObjectOfType<DelayedCallManager>();
                }
                return _instance;
            }
        }
        #endregion

        private List<(int frame, Action call)> calls = new List<(int frame, Action call)>();

        /// <summary>
        /// Runs the call in the next frame's Update.
        /// </summary>
        public void NextFrameCall(Action call)
        {
            calls.Add((Time.frameCount, call));
        }

        private void Update()
        {
            foreach ((int frame, Action call) delayed in calls.ToArray())
            {
                if (delayed.frame < Time.frameCount)
                {
                    calls.Remove(delayed);
                    delayed.call();
                }
            }
        }
    }
}
