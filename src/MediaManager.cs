using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the project's media effectors.
/// </summary>
public class MediaManager : MonoBehaviour
{
    #region SingeltonPatter
    private static MediaManager _instance;
    public static MediaManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = GameObject.FindObjectOfType<MediaManager>();
            }
            return _instance;
        }
    }
    #endregion

    public List<BotMediaEffector> mediaEffectors = new List<BotMediaEffector>();

    public List<BotMediaEffector> GetAllMediaEffectors()
    {
        return mediaEffectors;
    }
}
