using UnityEngine;

/// <summary>
/// Holds what is selected in the studio, one selection set for each kind of selectable.
/// </summary>
public class StudioSelectionManager : MonoBehaviour
{
    #region SingeltonPatter
    private static StudioSelectionManager _instance;
    public static StudioSelectionManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = GameObject.FindObjectOfType<StudioSelectionManager>();
            }
            return _instance;
        }
    }
    #endregion

    public SelectionSet KeyframeSelectionSet { get; } = new SelectionSet();
    public SelectionSet AnimationMakerSelectionSet { get; } = new SelectionSet();
    public SelectionSet PartSelectionSet { get; } = new SelectionSet();
    public SelectionSet BlendTargetSelectionSet { get; } = new SelectionSet();
}
