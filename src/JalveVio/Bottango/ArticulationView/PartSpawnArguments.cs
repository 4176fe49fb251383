using JalveVio.Bottango.Articulation;

namespace JalveVio.Bottango.ArticulationView
{
    /// <summary>
    /// What a part view is made for: its part, and whether the user just made it (not loaded it).
    /// </summary>
    public class PartSpawnArguments
    {
        public Part part;
        public bool isNew;

        public PartSpawnArguments(Part part, bool isNew)
        {
            this.part = part;
            this.isNew = isNew;
        }
    }
}
