namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// A chain of parts that move together under simulated physics.
    /// </summary>
    public class PhysicsChain
    {
    }
}
