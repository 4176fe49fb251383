using UnityEngine;

namespace JalveVio.Bottango.ArticulationView
{
    /// <summary>
    /// The object that shows a part in the program's view.
    /// </summary>
    public abstract class PartView : MonoBehaviour
    {
    }
}
