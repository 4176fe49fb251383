namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// Comments give each pivot as a normalized offset within the part.
    /// </summary>
    public enum Pivot
    {
        Center, //0,0,0 normalized
        Top, //0,1,0 normalized
        Bottom, //0,-1,0 normalized
        Left, //-1,0,0 normalized
        Right, //1,0,0 normalized
        Forward, //0,0,-1 normalized
        Back, //0,0,1 normalized
        Custom //user defined 
    }
}
