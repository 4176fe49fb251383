using System.Collections.Generic;
using System.Linq;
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

        public List<T> GetParts<T>()
        {
            return parts.OfType<T>().ToList();
        }

        public List<IAnimatable> GetAllAnimatables()
        {
            return GetParts<IAnimatable>();
        }

        /// <summary>
        /// A jog of the animatables to their home targets.
        /// </summary>
        public Jogger.JogParams GetJogToHomeParams(List<IAnimatable> animatables)
        {
            return new Jogger.JogParams(animatables.Select(a => a.GetAnimatableDriver().GetHomeTarget()).ToList());
        }
    }
}
