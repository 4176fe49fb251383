namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// A motor part. It is synchronized while its position on the hardware is known to match the
    /// program's.
    /// </summary>
    public abstract class Motor : EffectorPart
    {
        public bool synchronized { get; private set; }

        public void SetSynchronized(bool synchronized)
        {
            this.synchronized = synchronized;
        }
    }
}
