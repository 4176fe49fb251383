namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// One item the user lays out in the project.
    /// </summary>
    public class Part : ISelectable
    {
        public string Name { get; set; }
    }
}
