namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// The settings of a physics chain.
    /// </summary>
    public class PhysicsChainConfiguration
    {
    }
}
