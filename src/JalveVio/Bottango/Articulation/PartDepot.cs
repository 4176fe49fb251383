using System.Collections.Generic;
using UnityEngine;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// Holds the project's parts.
    /// </summary>
    public class PartDepot : MonoBehaviour
    {
        #region SingeltonPatter
        private static PartDepot _instance;
        public static PartDepot Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = GameObject.FindObjectOfType<PartDepot>();
                }
                return _instance;
            }
        }
        #endregion

        public List<Part> parts = new List<Part>();

        public List<Part> GetAllParts()
        {
            return parts;
        }
    }
}
