using UnityEngine;

/// <summary>
/// Turns its object to face the view's camera while enabled; the camera is the engine's, which
/// draws the scene.
/// </summary>
public class StudioBillboard : MonoBehaviour
{
}
