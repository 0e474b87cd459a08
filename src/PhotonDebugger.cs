using UnityEngine;
using Photon.Pun;
using Debug = UnityEngine.Debug;

/*
 * Debugs messages from PhotonNetwork, including
 * how many messages per second are sent and
 * optionally the name of each message sent.
 **/
public class PhotonDebugger : MonoBehaviour
{
    /// <summary>
    /// Static, so every call to IncrementNumberOfMessages counts toward the same one-second window.
    /// </summary>
    static int numberOfMessages;
    float nextTimeToDebug;

    //Only accessed in editor window
    public bool enableDebug;
    public bool enableDebugName;

    //Accessed elsewhere to determine if logs should be printed
    public static bool debug;
    public static bool debugName;

    private void Start()
    {
        debug = enableDebug;
        debugName = enableDebugName;
    }

    // Update is called once per frame
    void Update()
    {
        // Copied every frame so editor toggles take effect while the game is running.
        debug = enableDebug;
        debugName = enableDebugName;

        // Unscaled time keeps the one-second window correct while the game is paused or slowed.
        if (Time.unscaledTime > nextTimeToDebug)
        {
            //If debugging is enabled, print how many messages were sent
            if (debug)
            {
                Debug.LogError("Messages sent this second: " + numberOfMessages);
            }

            //Prepare for next second
            nextTimeToDebug = Time.unscaledTime + 1;
            numberOfMessages = 0;
        }
    }

    /// <summary>
    /// Iterates the "number of messages" through PhotonDebugger.
    /// 
    /// Handles debug logs if debug messages are enabled.
    /// </summary>
    /// <param name="name">Optional label of the message to log</param>
    public static void IncrementNumberOfMessages(string name = "")
    {
        //print the specific message if it was requested
        if (name != "" && debug && debugName)
        {
            Debug.LogError(name);
        }

        //increment the number of messages
        numberOfMessages++;
    } 
}
