// Stand-in for the game engine's YieldInstruction: what a coroutine can wait on.
namespace UnityEngine
{
    public class YieldInstruction
    {
        internal virtual bool KeepWaiting => false;
    }
}
