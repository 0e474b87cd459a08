using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ErrorLogger : MonoBehaviour
{
    //Allow us to manually trigger an error or exception
    public bool logError;
    public bool logException;

    /// <summary>
    /// Static, so shared by every instance; the last Awake to run sets the path and clears the
    /// dictionary.
    /// </summary>
    static string path;
    static Dictionary<string, float> sent;

    void Awake()
    {
        //define the path on the system, that exists outside the build so we can access it post shipping
        path = Path.Combine(System.Environment.CurrentDirectory, "log.txt");
        sent = new Dictionary<string, float>();
    }

    void OnEnable()
    {
        //subscribe to the even we want to listen to
        Application.logMessageReceivedThreaded += HandleLog;
    }

    void OnDisable()
    {
        //don't listen to event anymore
        Application.logMessageReceivedThreaded -= HandleLog;
    }

    //when the program closes
    void OnApplicationQuit()
    {
        //write to the log a bit of formatting
        LogEndOfExcution();

    }

    void Update()
    {
        //the way to manually trigger the logs, just allows us to test
        if (logError)
        {
            Debug.LogError("testing log error handling");
            logError = false;
        }
        if (logException)
        {
            Debug.LogException(new System.Exception("testing exception handling"));
            logException = false;
        }
    }


    void HandleLog(string logString, string stackTrace, LogType type)
    {
        //Add more types here if necessary. You can have separate methods for each type and specialise the data being sent. 
        //Noticed that even with exception you still get stack trace. Neat time saver
        if (type == LogType.Error || type == LogType.Exception)
        {
            // Warnings, asserts and plain logs are not written.
            LogEverywhereICan(logString, stackTrace);
        }
    }

    public static void WriteToLog(string message)
    {
        LogEverywhereICan(message, StackTraceUtility.ExtractStackTrace());
        // The print runs as a plain log, so HandleLog does not write this message a second time.
        print(message);
    }


    private static void LogEverywhereICan(string logString, string stackTrace)
    {
        LogToFileOnSystem(logString, stackTrace);
    }

    /// <summary>
    /// A stack trace that matches an entry still in sent returns false; expired entries are cleared
    /// first.
    /// </summary>
    static bool CanISendToServer(string stackTrace)
    {
        bool CanSend = true;
        RemoveOldSends();
        foreach (KeyValuePair<string, float> kvp in sent)
        {
            if (kvp.Key == stackTrace)
            {
                return CanSend = false;
            }
        }
        return CanSend;
    }

    static void RemoveOldSends()
    {
        List<string> toRemove = new List<string>();
        //find the ones to remove
        foreach (KeyValuePair<string, float> kvp in sent)
        {
            // An entry stores an expiry time and counts as expired once unscaled time passes it.
            if (kvp.Value < Time.unscaledTime)
            {
                toRemove.Add(kvp.Key);
            }
        }
        //remove the ones we don't need
        for (int i = 0; i < toRemove.Count; i++)
        {
            sent.Remove(toRemove[i]);
        }
    }

    // Log callbacks come from several threads; one writer at a time keeps entries whole.
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    static void LogToFileOnSystem(string message, string stackTrace)
    {
        //if the file doesn't already exist, create it
        if (!File.Exists(path))
        {
            // Create a file to write to. 
            using (StreamWriter sw = File.CreateText(path))
            {
                // The header is written only when the file is first created.
                sw.WriteLine("Welcome to the error log!");
                sw.WriteLine("");
            }
        }

        //Write to the log
        using (StreamWriter sw = File.AppendText(path))
        {
            // Each entry is a UTC timestamp, the message, the stack trace and a blank line.
            sw.WriteLine("UTC: " + System.DateTime.UtcNow);
            sw.WriteLine(message);
            sw.WriteLine(stackTrace);
            sw.WriteLine();
        }

    }

    void LogEndOfExcution()
    {
        //log to local file
        using (StreamWriter sw = File.AppendText(path))
        {
            // Appending creates the file if needed, and then it has no header.
            sw.WriteLine("////////////////");

            sw.WriteLine("END OF EXECUTION");
            sw.WriteLine("////////////////");

            sw.WriteLine("");
        }
    } 
}
