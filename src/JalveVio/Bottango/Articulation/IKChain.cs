namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// A chain of parts posed by inverse kinematics; its view follows the parts as they move.
    /// </summary>
    public class IKChain : Part
    {
        public IKChain(string name) : base(name)
        {
        }
    }
}
