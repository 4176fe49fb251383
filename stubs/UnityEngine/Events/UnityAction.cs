// Stand-in for the game engine's Events.UnityAction: a callback with no arguments.
namespace UnityEngine.Events
{
    public delegate void UnityAction();
}
