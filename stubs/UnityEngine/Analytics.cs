// Stand-in for Unity's analytics (UnityEngine.Analytics), and the assertions namespace (UnityEngine.Assertions), which the game only names in a using directive.
using System;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok = 0 }

    public static class Analytics
    {
        /// <summary>No analytics service here: prints the event it would send.</summary>
        public static AnalyticsResult CustomEvent(string customEventName)
        {
            Console.WriteLine("[Analytics] " + customEventName);
            return AnalyticsResult.Ok;
        }
    }
}

namespace UnityEngine.Assertions
{
    // Nothing in it is called; the class keeps the namespace, so the using directive resolves.
    public static class Assert
    {
    }
}
