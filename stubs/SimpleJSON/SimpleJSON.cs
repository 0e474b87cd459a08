// Stand-in for the SimpleJSON library (SimpleJSON): JSON.Parse, JSONNode and JSONArray, parsed by System.Text.Json.
using System.Collections.Generic;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        /// <summary>The tree for the text; null for null or blank text. Malformed JSON throws System.Text.Json's JsonException.</summary>
        public static JSONNode Parse(string aJSON)
        {
            if (string.IsNullOrWhiteSpace(aJSON))
                return null;
            using var doc = JsonDocument.Parse(aJSON);
            return JSONNode.From(doc.RootElement.Clone());
        }
    }

    /// <summary>One JSON value. Strings, numbers, booleans and null carry their text in Value; objects are read by key.</summary>
    public class JSONNode
    {
        protected readonly JsonElement element;

        protected JSONNode(JsonElement element) { this.element = element; }

        internal static JSONNode From(JsonElement element)
            => element.ValueKind == JsonValueKind.Array ? new JSONArray(element) : new JSONNode(element);

        /// <summary>The text of a string, the literal of a number or boolean; empty for null, objects and arrays.</summary>
        public virtual string Value => element.ValueKind switch
        {
            JsonValueKind.String => element.GetString(),
            JsonValueKind.Number or JsonValueKind.True or JsonValueKind.False => element.GetRawText(),
            _ => "",
        };

        /// <summary>This node as an array, or null when it is not one.</summary>
        public JSONArray AsArray => this as JSONArray;

        /// <summary>True when the node's Value is that text (a string node compares its text).</summary>
        public static bool operator ==(JSONNode a, string b)
        {
            if (a is null) return b is null;
            return b != null && a.Value == b;
        }

        public static bool operator !=(JSONNode a, string b) => !(a == b);
    }

    public class JSONArray : JSONNode
    {
        readonly List<JSONNode> items = new List<JSONNode>();

        internal JSONArray(JsonElement element) : base(element)
        {
            foreach (var item in element.EnumerateArray())
                items.Add(From(item));
        }

        public int Count => items.Count;

        /// <summary>The item at that index; null outside the array.</summary>
        public JSONNode this[int aIndex] => aIndex >= 0 && aIndex < items.Count ? items[aIndex] : null;
    }
}
