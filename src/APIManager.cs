using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using JalveVio.Bottango.Articulation;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// The API server through which another program plays, seeks or records. It listens on this
/// machine at ProjectDefaults' API port; each line a client sends is one JSON request, run on the
/// main thread.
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

    private TcpListener listener;
    private ConcurrentQueue<JObject> requests = new ConcurrentQueue<JObject>();

    void Start()
    {
        listener = new TcpListener(IPAddress.Loopback, ProjectDefaults.Instance.defaults.apiPort);
        try
        {
            listener.Start();
        }
        catch (SocketException)
        {
            // Another program holds the port: the API stays off.
            return;
        }
        ServerLive = true;
        new Thread(AcceptClients) { IsBackground = true }.Start();
    }

    void OnDestroy()
    {
        ServerLive = false;
        listener?.Stop();
    }

    void Update()
    {
        while (requests.TryDequeue(out JObject request))
        {
            IAPIRequestAction action = BuildRequest(request);
            if (action != null)
            {
                action.Excecute();
            }
        }
    }

    private void AcceptClients()
    {
        try
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => ReadRequests(client)) { IsBackground = true }.Start();
            }
        }
        catch (System.Exception exception) when (exception is SocketException || exception is System.ObjectDisposedException)
        {
            // The listener was stopped.
        }
    }

    private void ReadRequests(TcpClient client)
    {
        using (client)
        using (StreamReader reader = new StreamReader(client.GetStream()))
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    requests.Enqueue(JObject.Parse(line));
                }
            }
            catch (System.Exception exception) when (exception is IOException || exception is System.ObjectDisposedException || exception is Newtonsoft.Json.JsonReaderException)
            {
                // The client went away or sent something that is not a request: drop it.
            }
        }
    }

    /// <summary>
    /// A request names a clip ("clip", by name), whether to play ("play"), a time in ms ("time")
    /// and whether to record ("record"), each optional; a clip not in the project makes no request.
    /// </summary>
    private IAPIRequestAction BuildRequest(JObject request)
    {
        AnimationStateChangeRequest change = new AnimationStateChangeRequest();
        string clipName = (string)request["clip"];
        if (clipName != null)
        {
            change.targetClip = AnimationManager.Instance.animationClips.Find(clip => clip.name == clipName);
            if (change.targetClip == null)
            {
                return null;
            }
        }
        change.shouldPlay = (bool?)request["play"];
        change.targetTimeInMS = (long?)request["time"];
        change.shouldRecord = (bool?)request["record"];
        return change;
    }
}
