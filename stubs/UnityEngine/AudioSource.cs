// Stand-in for the game engine's AudioSource: a component that plays sound.
namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
    }
}
