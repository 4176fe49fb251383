namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// A neighbouring keyframe that an insert changed, as the edit made to it, so undo can restore
    /// it.
    /// </summary>
    public class KeyframeInsertionNeighbor
    {
        public ICommandState editedCommandState;

        public KeyframeInsertionNeighbor(ICommandState editedCommandState)
        {
            this.editedCommandState = editedCommandState;
        }
    }
}
