/*
 * Links a node to its part, its chain and the chain's configuration.
 */
using JalveVio.Bottango.Articulation;

public interface IPhysicsChainNode
{
    Part GetPart();
    PhysicsChain GetChain();
    PhysicsChainConfiguration GetChainConfiguration();
}
