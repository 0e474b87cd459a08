/*
 * A ScriptableObject asset that works as a switchable debug channel. Its inspector toggles decide
 * whether the instance methods write to the Unity console or draw gizmos, and a colour marks
 * everything they output. Instance Raise overloads return at once when messages are off. Otherwise
 * they build one string, sometimes prefixed with a bold bracketed tag coloured through console
 * rich text, and pass it to Debug.Log, LogWarning or LogError by severity. Static OverrideRaise
 * overloads build the same strings without any asset, so no toggle stops them and the caller
 * supplies any colour. The DrawGizmo helpers only draw when called from a gizmo callback such as
 * OnDrawGizmos.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Debug Channel", menuName = "Scriptables/Debug Channel")]
public class DebugChannelSO : ScriptableObject
{
    [Header("Console Messages")]
    [SerializeField] bool m_enableDebugMessages = false;
    [SerializeField] bool m_enableErrorBreakPoints = false;


    [Header("Visuals")]
    [SerializeField] bool m_enableDebugGizmos = false;
    /// <summary>
    /// Used twice: as the tag colour in instance Raise headers and as the gizmo colour when no
    /// colour is passed. It defaults to black, so tags print black until it is changed.
    /// </summary>
    [SerializeField] Color m_channelDisplayColor = Color.black;


    public bool DebugMessagesEnabled { get { return m_enableDebugMessages; } }
    public bool ErrorBreakPointsEnabled { get { return m_enableErrorBreakPoints; } }

    public bool DebugGizmosEnabled { get { return m_enableDebugGizmos; } }
    public Color ChannelDisplayColor { get { return m_channelDisplayColor; } }


    //Console Messages
    public enum Severity
    {
        /// <summary>
        /// Each switch in this class maps Log to Debug.Log, Warning to Debug.LogWarning and Error
        /// to Debug.LogError. None of the switches has a default branch, so a value outside these
        /// three produces no output.
        /// </summary>
        Log,
        Warning,
        Error
    }

    #region Console Messages

    #region String Types
    /// <summary>
    /// The plain overload adds no tag and no colour. It appends a newline and a space, so "Lap
    /// done" is logged as "Lap done\n ". The suffix is only added after the enable check passes.
    /// </summary>
    public void Raise(string _message, Severity _severity = Severity.Log)
    {
        if (!m_enableDebugMessages)
            return;
        else
            _message += "\n ";

        switch (_severity)
        {
            case Severity.Log:
                Debug.Log(_message);
                break;

            case Severity.Warning:
                Debug.LogWarning(_message);
                break;

            case Severity.Error:
                Debug.LogError(_message);
                break;
        }
    }
    /// <summary>
    /// Each segment is followed by "\n", so ["a","b"] logs "a\nb\n". An empty array logs an empty
    /// string, and a null array throws at the foreach once messages are enabled.
    /// </summary>
    public void Raise(string[] _messages, Severity _severity = Severity.Log)
    {
        if (!m_enableDebugMessages)
            return;

        string message = "";

        foreach (string segment in _messages)
        {
            message += segment + "\n";
        }

        switch (_severity)
        {
            case Severity.Log:
                Debug.Log(message);
                break;

            case Severity.Warning:
                Debug.LogWarning(message);
                break;

            case Severity.Error:
                Debug.LogError(message);
                break;
        }
    }
    /// <summary>
    /// The header looks like "&lt;b&gt;[&lt;color=#RRGGBBAA&gt;Source&lt;/color&gt;]&lt;/b&gt;
    /// message\n ", and the console renders it as a bold, coloured tag. ToHtmlStringRGBA returns
    /// eight hex digits without a '#', which is why the '#' is written literally; opaque red
    /// (1,0,0,1) gives "FF0000FF".
    /// </summary>
    public void Raise(string _sourceType, string _message, Severity _severity = Severity.Log)
    {
        if (!m_enableDebugMessages)
            return;

        string header = "<b>[<color=#" + ColorUtility.ToHtmlStringRGBA(m_channelDisplayColor) + ">" + _sourceType + "</color>]</b> " + _message + "\n ";

        switch (_severity)
        {
            case Severity.Log:
                Debug.Log(header);
                break;

            case Severity.Warning:
                Debug.LogWarning(header);
                break;

            case Severity.Error:
                Debug.LogError(header);
                break;
        }
    }
    /// <summary>
    /// The first segment follows the tag on the same line, and each later segment gets its own line
    /// because every segment ends in "\n". Unlike the single-message form, no trailing space is
    /// added.
    /// </summary>
    public void Raise(string _sourceType, string[] _messages, Severity _severity = Severity.Log)
    {
        if (!m_enableDebugMessages)
            return;

        string header = "<b>[<color=#" + ColorUtility.ToHtmlStringRGBA(m_channelDisplayColor) + ">" + _sourceType + "</color>]</b> ";
        string message = header;

        foreach (string segment in _messages)
        {
            message += segment + "\n";
        }

        switch (_severity)
        {
            case Severity.Log:
                Debug.Log(message);
                break;

            case Severity.Warning:
                Debug.LogWarning(message);
                break;

            case Severity.Error:
                Debug.LogError(message);
                break;
        }
    }
    #endregion

    #region Object Types
    /// <summary>
    /// Object here resolves to UnityEngine.Object because only UnityEngine is imported. The tag is
    /// the runtime type's full name from GetType().ToString(), so passing `this` tags the message
    /// with the caller's class. A null source throws at GetType once messages are enabled.
    /// </summary>
    public void Raise(Object _sourceType, string _message, Severity _severity = Severity.Log)
    {
        if (!m_enableDebugMessages)
            return;

        string header = "<b>[<color=#" + ColorUtility.ToHtmlStringRGBA(m_channelDisplayColor) + ">" + _sourceType.GetType().ToString() + "</color>]</b> " + _message + "\n ";

        switch (_severity)
        {
            case Severity.Log:
                Debug.Log(header);
                break;

            case Severity.Warning:
                Debug.LogWarning(header);
                break;

            case Severity.Error:
                Debug.LogError(header);
                break;
        }
    }
    /// <summary>
    /// This is the array form of the Object-tagged overload. The tag and line layout match the
    /// string-tagged array overload.
    /// </summary>
    public void Raise(Object _sourceType, string[] _messages, Severity _severity = Severity.Log)
    {
        if (!m_enableDebugMessages)
            return;

        string header = "<b>[<color=#" + ColorUtility.ToHtmlStringRGBA(m_channelDisplayColor) + ">" + _sourceType.GetType().ToString() + "</color>]</b> ";
        string message = header;

        foreach (string segment in _messages)
        {
            message += segment + "\n";
        }

        switch (_severity)
        {
            case Severity.Log:
                Debug.Log(message);
                break;

            case Severity.Warning:
                Debug.LogWarning(message);
                break;

            case Severity.Error:
                Debug.LogError(message);
                break;
        }
    }
    #endregion

    #region Overrides
    /// <summary>
    /// The static overloads take no asset and check no flag, so they always reach the console. This
    /// one colours the tag with _color instead of a channel colour.
    /// </summary>
    public static void OverrideRaise(string _sourceType, string _message, Color _color, Severity _severity = Severity.Log)
    {
        string header = "<b>[<color=#" + ColorUtility.ToHtmlStringRGBA(_color) + ">" + _sourceType + "</color>]</b> " + _message + "\n ";

        switch (_severity)
        {
            case Severity.Log:
                Debug.Log(header);
                break;

            case Severity.Warning:
                Debug.LogWarning(header);
                break;

            case Severity.Error:
                Debug.LogError(header);
                break;
        }
    }
    /// <summary>
    /// This form has no &lt;color&gt; tag, so the bracketed source keeps the console's default text
    /// colour and is only bolded.
    /// </summary>
    public static void OverrideRaise(string _sourceType, string _message, Severity _severity = Severity.Log)
    {
        string header = "<b>[" + _sourceType + "]</b> " + _message + "\n ";

        switch (_severity)
        {
            case Severity.Log:
                Debug.Log(header);
                break;

            case Severity.Warning:
                Debug.LogWarning(header);
                break;

            case Severity.Error:
                Debug.LogError(header);
                break;
        }
    }
    /// <summary>
    /// This is the uncoloured array form: the first segment shares the tag line, and each segment
    /// ends in "\n".
    /// </summary>
    public static void OverrideRaise(string _sourceType, string[] _messages, Severity _severity = Severity.Log)
    {
        string header = "<b>[" + _sourceType + "]</b> ";
        string message = header;

        foreach (string segment in _messages)
        {
            message += segment + "\n";
        }

        switch (_severity)
        {
            case Severity.Log:
                Debug.Log(message);
                break;

            case Severity.Warning:
                Debug.LogWarning(message);
                break;

            case Severity.Error:
                Debug.LogError(message);
                break;
        }
    }
    /// <summary>
    /// This is the coloured array form, and its layout matches the instance overload that takes a
    /// string source.
    /// </summary>
    public static void OverrideRaise(string _sourceType, string[] _messages, Color _color, Severity _severity = Severity.Log)
    {
        string header = "<b>[<color=#" + ColorUtility.ToHtmlStringRGBA(_color) + ">" + _sourceType + "</color>]</b> ";
        string message = header;

        foreach (string segment in _messages)
        {
            message += segment + "\n";
        }

        switch (_severity)
        {
            case Severity.Log:
                Debug.Log(message);
                break;

            case Severity.Warning:
                Debug.LogWarning(message);
                break;

            case Severity.Error:
                Debug.LogError(message);
                break;
        }
    }

    /// <summary>
    /// This form uses the Object type name as the tag and colours it with _color; a null source
    /// throws at GetType.
    /// </summary>
    public static void OverrideRaise(Object _sourceType, string _message, Color _color, Severity _severity = Severity.Log)
    {
        string header = "<b>[<color=#" + ColorUtility.ToHtmlStringRGBA(_color) + ">" + _sourceType.GetType().ToString() + "</color>]</b> " + _message + "\n ";

        switch (_severity)
        {
            case Severity.Log:
                Debug.Log(header);
                break;

            case Severity.Warning:
                Debug.LogWarning(header);
                break;

            case Severity.Error:
                Debug.LogError(header);
                break;
        }
    }
    /// <summary>
    /// This form uses the Object type name as the tag with no colour, and ends with the same "\n "
    /// suffix as the other single-message forms.
    /// </summary>
    public static void OverrideRaise(Object _sourceType, string _message, Severity _severity = Severity.Log)
    {
        string header = "<b>[" + _sourceType.GetType().ToString() + "]</b> " + _message + "\n ";

        switch (_severity)
        {
            case Severity.Log:
                Debug.Log(header);
                break;

            case Severity.Warning:
                Debug.LogWarning(header);
                break;

            case Severity.Error:
                Debug.LogError(header);
                break;
        }
    }
    /// <summary>
    /// This is the uncoloured array form tagged by the Object's runtime type name.
    /// </summary>
    public static void OverrideRaise(Object _sourceType, string[] _messages, Severity _severity = Severity.Log)
    {
        string header = "<b>[" + _sourceType.GetType().ToString() + "]</b> ";
        string message = header;

        foreach (string segment in _messages)
        {
            message += segment + "\n";
        }

        switch (_severity)
        {
            case Severity.Log:
                Debug.Log(message);
                break;

            case Severity.Warning:
                Debug.LogWarning(message);
                break;

            case Severity.Error:
                Debug.LogError(message);
                break;
        }
    }
    /// <summary>
    /// This is the coloured array form tagged by the Object's runtime type name.
    /// </summary>
    public static void OverrideRaise(Object _sourceType, string[] _messages, Color _color, Severity _severity = Severity.Log)
    {
        string header = "<b>[<color=#" + ColorUtility.ToHtmlStringRGBA(_color) + ">" + _sourceType.GetType().ToString() + "</color>]</b> ";
        string message = header;

        foreach (string segment in _messages)
        {
            message += segment + "\n";
        }

        switch (_severity)
        {
            case Severity.Log:
                Debug.Log(message);
                break;

            case Severity.Warning:
                Debug.LogWarning(message);
                break;

            case Severity.Error:
                Debug.LogError(message);
                break;
        }
    }
    #endregion

    #endregion

    //Gizmo Drawing
    #region Gizmo Drawing
    public void DrawGizmoRay(Vector3 _origin, Vector3 _normal, float _length = 1f)
    {
        if (!m_enableDebugGizmos)
            return;

        // Gizmos.color is global drawing state, so each helper sets it just before drawing. That
        // keeps the colour of an earlier draw from carrying over.
        Gizmos.color = m_channelDisplayColor;
        // Normalizing makes _length the exact line length whatever the magnitude of _normal. A
        // normal of (0,3,0) with length 2 draws from the origin to the origin + (0,2,0). A zero
        // normal stays zero, so the line shrinks to a point.
        Gizmos.DrawLine(_origin, _origin + _normal.normalized * _length);
    }
    public void DrawGizmoRay(Vector3 _origin, Vector3 _normal, Color _color, float _length = 1f)
    {
        if (!m_enableDebugGizmos)
            return;

        // This overload uses the caller's colour instead of the channel colour, but it still
        // respects the gizmo toggle.
        Gizmos.color = _color;
        Gizmos.DrawLine(_origin, _origin + _normal.normalized * _length);
    }
    public void DrawGizmoSphere(Vector3 _origin, float _radius = 1f)
    {
        if (!m_enableDebugGizmos)
            return;

        Gizmos.color = m_channelDisplayColor;
        // DrawSphere draws a solid sphere; the radius defaults to 1 world unit.
        Gizmos.DrawSphere(_origin, _radius);
    }
    public void DrawGizmoSphere(Vector3 _origin, Color _color, float _radius = 1f)
    {
        if (!m_enableDebugGizmos)
            return;

        Gizmos.color = _color;
        Gizmos.DrawSphere(_origin, _radius);
    }
    public void DrawGizmoIcon( Vector3 _origin, string _name)
    {
        if (!m_enableDebugGizmos)
            return;

        Gizmos.color = m_channelDisplayColor;
        // Unity looks up the icon _name among the project's gizmo icon files. Passing false for
        // allowScaling keeps the icon the same size at any camera distance.
        Gizmos.DrawIcon(_origin, _name, false);
    }
    #endregion

}
