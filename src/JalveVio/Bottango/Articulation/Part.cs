using JalveVio.Bottango.ArticulationView;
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
        public PartView partView;

        public Part(string name)
        {
            Name = name;
        }
    }
}
