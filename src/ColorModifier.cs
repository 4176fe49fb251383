using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Gives a graphic of a view the colour of the item the view shows.
/// </summary>
public class ColorModifier : MonoBehaviour
{
    [SerializeField]
    private Graphic graphic;

    public void SetColor(Color c)
    {
        graphic.color = c;
    }
}
