// Stand-in for Unity's immediate-mode GUI (UnityEngine): layout groups do no drawing here; a selection grid
// records its entries for the host's screen and returns the entry the host's `grid` command chose.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class GUIContent
    {
        public string text;
        public GUIContent(string text, Texture image) { this.text = text; }
    }

    public class GUIStyle
    {
        public GUIStyle(string name) { }
    }

    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle button = new GUIStyle("button");
        public GUIStyle[] customStyles = new GUIStyle[0];
    }

    public sealed class GUILayoutOption
    {
        internal GUILayoutOption() { }
    }

    public static class GUILayout
    {
        /// <summary>The grids drawn in the last GUI pass (the engine clears it before each): entries and selected index.</summary>
        public static readonly List<(string[] entries, int selected)> DrawnGrids = new List<(string[], int)>();

        /// <summary>Set by the host's `grid N`: the entry the next selection grid returns.</summary>
        public static int? PendingChoice;

        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void FlexibleSpace() { }
        public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption(); }

        public static int SelectionGrid(int selected, GUIContent[] contents, int xCount, GUIStyle style, params GUILayoutOption[] options)
        {
            if (PendingChoice.HasValue && PendingChoice.Value >= 0 && PendingChoice.Value < contents.Length)
            {
                selected = PendingChoice.Value;
                PendingChoice = null;
            }
            DrawnGrids.Add((contents.Select(c => c?.text ?? "").ToArray(), selected));
            return selected;
        }
    }
}
