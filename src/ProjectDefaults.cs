/*
 * Exposes the scene's single default-settings component through a lazily found static instance.
 */
using UnityEngine;

/// <summary>
/// The settings a project starts from.
/// </summary>
public class ProjectDefaults : MonoBehaviour
{
    #region SingeltonPatter
    private static ProjectDefaults _instance;
    public static ProjectDefaults Instance
    {
        get
        {
            if (_instance == null)
            {
                // Found in the scene on first access and cached; if none exists it stays null and
                // the search repeats next time.
                _instance = GameObject.FindObjectOfType<ProjectDefaults>();
            }
            return _instance;
        }
    }
    #endregion

    [SerializeField]
    public ProjectDefaultsData defaults = new ProjectDefaultsData();
}
