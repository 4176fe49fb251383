using System;
using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango.ArticulationView;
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
        /// <summary>
        /// The view template of each kind of part that has a view in the scene.
        /// </summary>
        public Dictionary<Type, PartView> viewTemplates = new Dictionary<Type, PartView>();
        /// <summary>
        /// The model of a reference media part: its canvas and the image that shows the video.
        /// </summary>
        public GameObject referenceMediaModelPrefab;

        /// <summary>
        /// Brings a part into the project, and a copy of its kind's view into the scene; a new part
        /// is one the user just made, not one loaded.
        /// </summary>
        public void AddPart(Part part, bool isNew)
        {
            parts.Add(part);
            if (viewTemplates.TryGetValue(part.GetType(), out PartView template))
            {
                PartView view = Instantiate(template, transform);
                view.gameObject.SetActive(true);
                view.Configure(new PartSpawnArguments(part, isNew));
            }
        }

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
        /// A jog of the animatables with no targets yet: the caller adds each one's target, so each
        /// is jogged once, to it.
        /// </summary>
        public Jogger.JogParams GetJogToHomeParams(List<IAnimatable> animatables)
        {
            return new Jogger.JogParams(new List<IAnimatableDriverTarget>());
        }
    }
}
