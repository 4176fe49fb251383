using UnityEngine;

/// <summary>
/// The API server through which another program plays, seeks or records.
/// </summary>
public class APIManager : MonoBehaviour
{
    #region SingeltonPatter
    private static APIManager _instance;
    public static APIManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = GameObject.FindObjectOfType<APIManager>();
            }
            return _instance;
        }
    }
    #endregion

    /// <summary>
    /// True while the server listens on ProjectDefaults' API port.
    /// </summary>
    public bool ServerLive { get; private set; }
}
