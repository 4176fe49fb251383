using JalveVio.Bottango.ArticulationView;
using Newtonsoft.Json;
using UnityEngine;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// One item the user lays out in the project, shown in the view by its part view.
    /// </summary>
    public class Part : ISelectable
    {
        public string Name { get; set; }
        public Color Color { get; set; } = Color.white;
        [JsonIgnore] public PartView partView;
        private Vector3 size;

        /// <summary>
        /// The part's extent on each axis; its view follows a change.
        /// </summary>
        public Vector3 Size
        {
            get
            {
                return size;
            }
            set
            {
                size = value;
                if (partView != null)
                {
                    partView.UpdateViewSize();
                }
            }
        }

        public Part(string name)
        {
            Name = name;
        }
    }
}
