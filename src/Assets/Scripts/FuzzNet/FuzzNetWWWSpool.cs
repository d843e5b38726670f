using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// This specialised WWW spooler allows for request retries and forces WWW
/// to connect to a random server on each retry.
/// </summary>
public class FuzzNetWWWSpool : MonoBehaviour
{
	private const string PROTOCOL_PREFIX = "http://";

	/// <summary>
	/// How many times are we allow to retry before trying a different endpoint?
	/// </summary>
	private const int RETRIES_PER_NODE = 2;

	/// <summary>
	/// Requests run one at a time in FIFO order. A queued request only starts on a later Update.
	/// </summary>
	private Queue<WWWTask> wwwQueue = new Queue<WWWTask>();

	//SINGLETON======================================================================
	public static FuzzNetWWWSpool Singleton { get; private set; }

    //INTERNAL CLASSES===============================================================
    public class WWWTask
    {
        /// <summary>
        /// Shared by all tasks. It only numbers tasks for the log messages.
        /// </summary>
        public static int indexCounter;

        public string[] endPoints;
        public string path;
        public byte[] postData;
        public Dictionary<string, string> headers;
        public Action<WWW> onWebRequestFinished;

        public WWW www;

        public int index = indexCounter++;
    }

	//PUBLIC FUNCTIONS===============================================================
	public int Count
    {
        get
        {
            // Includes the request in flight, not just the queued ones.
            return wwwQueue.Count + (((currentTask != null) ? 1 : 0));
        }
    }

    /// <summary>
    /// A null postData means a GET. Headers are only sent with POST data.
    /// </summary>
    public void SendRequest(string[] endPoints, string path, Action<WWW> onWebRequestFinished)
    {
        wwwQueue.Enqueue(new WWWTask()
        {
            endPoints = endPoints,
            path = path,
            onWebRequestFinished = onWebRequestFinished
        });
    }

    public void SendRequest(string[] endPoints, string path, byte[] postData, Action<WWW> onWebRequestFinished)
    {
        wwwQueue.Enqueue(new WWWTask()
        {
            endPoints = endPoints,
            path = path,
            onWebRequestFinished = onWebRequestFinished,
            postData = postData,
        });
    }

    public void SendRequest(string[] endPoints, string path, byte[] postData, Dictionary<string, string> headers, Action<WWW> onWebRequestFinished)
    {
        WWWTask newTask = new WWWTask()
        {
            endPoints = endPoints,
            path = path,
            onWebRequestFinished = onWebRequestFinished,
            postData = postData,
            headers = headers,
        };

        wwwQueue.Enqueue(newTask);
        FuzzNetWWWSpool.DebugLog("Queuing a request: " + newTask.index);
    }

    //MONOBEHAVIRO FUNCTIONS=========================================================
    private void Awake()
    {
        // A second instance destroys the earlier one's GameObject and takes over. Requests still
        // queued on the old one are lost with it.
        if (Singleton != null)
        {
            Debug.LogError("ASSERT: Reassigning FuzzNetWWWSpool. Is this intentional? Probably not.");

            // Kill the current object of the *same type* and keep the singleton.
            GameObject.Destroy(Singleton.gameObject);
        }

        Singleton = this;
        // Keeps the spool and its queue across scene loads.
        GameObject.DontDestroyOnLoad(gameObject);
    }

	//Store the nextServerIndex for testing purposes.
	private int lastSelectedServerIndex = 0;

    //The request currently being processed.
    private WWWTask currentTask = null;

    //Tracks the attempts to each endpoint. If all endpoints have been checked
    //the request will be abandoned.
    private int[] endpointConnectionAttempts = null;

	private void Update()
    {
    	//If we don't currently have a task
        if (currentTask == null)
        {
        	//But we do have items in the queue
            if (wwwQueue.Count > 0)
            {
            	//grab one from the queue
                currentTask = wwwQueue.Dequeue();
                FuzzNetWWWSpool.DebugLog("Unqueuing a request: " + currentTask.index);

                //Setup the endpoint attempts.
                endpointConnectionAttempts = new int[currentTask.endPoints.Length];

                //Perform the www request.
                if (!PerformWWWInitiation())
                {
                    FuzzNetWWWSpool.DebugLog("Nulling a request: " + currentTask.index);
                    currentTask = null;
                    return;
                }
            }
        }
        else
        {
            //The request is done
            if (currentTask.www.isDone || !string.IsNullOrEmpty(currentTask.www.error))
            {
            	FuzzNetWWWSpool.DebugLog("Finished a request: " + currentTask.index);

            	//But we got an answer
                if (string.IsNullOrEmpty(currentTask.www.error))
                {
                    try
                    {
                        FuzzNetWWWSpool.DebugLog("Calling onWebRequestFinished for request: " + currentTask.index);
                        // Callback exceptions are logged so one bad handler cannot stall the
                        // queue. The finally block always frees the slot for the next task.
                        currentTask.onWebRequestFinished(currentTask.www);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogException(ex);
                    }
                    finally
                    {
                        currentTask = null;
                    }
                }
                //The request was not succesful
                else
                {
                    //Retry it, but using a differnet server.
                    if (!PerformWWWInitiation())
                    {
                        //If we couldn't reinitiate because we are out of connections, send the error.
                        try
                        {
                            currentTask.onWebRequestFinished(currentTask.www);
                        }
                        catch (Exception ex)
                        {
                            Debug.LogException(ex);
                        }

                        FuzzNetWWWSpool.DebugLog("After retry, nulling a request: " + currentTask.index);
                        currentTask = null;
                    }
                }
            }
        }
    }

    private bool PerformWWWInitiation()
    {
        //Check if we can actually perform the retry, or if all endpoints
        //have been exhausted.
        bool canDoNewConnection = false;

        // A new attempt is allowed if any endpoint is still under RETRIES_PER_NODE.
        for (int i = 0; i < endpointConnectionAttempts.Length; i++)
        {
            if (endpointConnectionAttempts[i] < RETRIES_PER_NODE)
            {
                canDoNewConnection = true;
            }
        }

        if (!canDoNewConnection)
            return false;

        //Select a random new endpoint.
        do
        {
            // The max of Random.Range is exclusive here. The loop ends because the check above
            // found at least one endpoint with attempts left.
            lastSelectedServerIndex = UnityEngine.Random.Range(0, currentTask.endPoints.Length);
        }
        while (endpointConnectionAttempts[lastSelectedServerIndex] >= RETRIES_PER_NODE);

        //Assign the task based on whether it has post data or not.
        if (currentTask.postData == null)
        {
            currentTask.www = new WWW(PROTOCOL_PREFIX + currentTask.endPoints[ lastSelectedServerIndex ] + currentTask.path);
            FuzzNetWWWSpool.DebugLog("Started GET for request: " + currentTask.index);
        }
        else if(currentTask.headers == null)
        {
            currentTask.www = new WWW(PROTOCOL_PREFIX + currentTask.endPoints[lastSelectedServerIndex] + currentTask.path, currentTask.postData);
            FuzzNetWWWSpool.DebugLog("Started POST (without headers) for request: " + currentTask.index);
        }
        else
        {
            currentTask.www = new WWW(PROTOCOL_PREFIX + currentTask.endPoints[lastSelectedServerIndex] + currentTask.path, currentTask.postData, currentTask.headers);
            FuzzNetWWWSpool.DebugLog("Started POST (with headers) for request: " + currentTask.index);
        }

        // An attempt is counted when it is started, not when it fails.
        endpointConnectionAttempts[lastSelectedServerIndex]++;

        return true;
    }

	public static void DebugLog(string msg)
    {
    }
}
