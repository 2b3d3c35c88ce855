// A stand-in for the SimpleJSON library, with parsing handed on to Newtonsoft.Json. It holds only
// the members the scripts call: JSON.Parse, and nodes with string and int indexers, Value, AsInt,
// Count, Add, the implicit string conversions, equality with null and ToString as JSON text.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public static class JSON
    {
        /// <summary>
        /// Null for null, empty or blank text. Text that is not JSON throws Newtonsoft's
        /// JsonReaderException. Date-like strings stay strings.
        /// </summary>
        public static JSONNode Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            using (JsonTextReader reader = new JsonTextReader(new StringReader(text)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                JToken token = JToken.ReadFrom(reader);
                if (reader.Read())
                {
                    throw new JsonReaderException("Additional text after the JSON value: " + reader.Path);
                }
                return Wrap(token);
            }
        }

        private static JSONNode Wrap(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    JSONClass obj = new JSONClass();
                    foreach (JProperty property in ((JObject)token).Properties())
                    {
                        obj[property.Name] = Wrap(property.Value);
                    }
                    return obj;
                case JTokenType.Array:
                    JSONClass array = new JSONClass { isArray = true };
                    foreach (JToken item in (JArray)token)
                    {
                        array.Add(Wrap(item));
                    }
                    return array;
                case JTokenType.String:
                    return new JSONData((string)token, true);
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return new JSONData(null, false);
                case JTokenType.Boolean:
                    return new JSONData((bool)token ? "true" : "false", false);
                default:
                    // Numbers keep their invariant JSON text: 4 reads "4", 4.5 reads "4.5".
                    return new JSONData(token.ToString(Formatting.None), false);
            }
        }
    }

    /// <summary>
    /// A JSON value. Reading a missing key or index gives a node that equals null, whose Value is
    /// "", and which joins its parent once something is assigned through it.
    /// </summary>
    public abstract class JSONNode
    {
        public virtual JSONNode this[string key] { get { return new JSONLazy(this, key, -1); } set { } }

        public virtual JSONNode this[int index] { get { return new JSONLazy(this, null, index); } set { } }

        /// <summary>The text of a string, number or boolean; "" for null, objects and arrays.</summary>
        public virtual string Value { get { return string.Empty; } set { } }

        public virtual int Count { get { return 0; } }

        public int AsInt
        {
            get
            {
                int result;
                bool ok = int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
                return ok ? result : 0;
            }
        }

        /// <summary>Appends to an array, or to an object as an entry with no key.</summary>
        public virtual void Add(JSONNode item)
        {
        }

        internal virtual bool IsNull { get { return false; } }

        internal abstract void Write(StringBuilder text);

        public override string ToString()
        {
            StringBuilder text = new StringBuilder();
            Write(text);
            return text.ToString();
        }

        public static implicit operator JSONNode(string value)
        {
            return new JSONData(value, value != null);
        }

        /// <summary>Null for a null or missing node; JSON text for objects and arrays.</summary>
        public static implicit operator string(JSONNode node)
        {
            if (ReferenceEquals(node, null) || node.IsNull)
            {
                return null;
            }
            return node is JSONData ? node.Value : node.ToString();
        }

        public static bool operator ==(JSONNode a, object b)
        {
            bool aIsNull = ReferenceEquals(a, null) || a.IsNull;
            JSONNode other = b as JSONNode;
            if (b == null || (!ReferenceEquals(other, null) && other.IsNull))
            {
                return aIsNull;
            }
            if (b is string)
            {
                // A missing key reads "", so it equals string.Empty too.
                return !ReferenceEquals(a, null) && a.Value == (string)b;
            }
            if (aIsNull || ReferenceEquals(other, null))
            {
                return false;
            }
            return ReferenceEquals(a, b) || (a is JSONData && b is JSONData && a.Value == other.Value);
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return this == obj;
        }

        public override int GetHashCode()
        {
            return IsNull ? 0 : Value.GetHashCode();
        }
    }

    /// <summary>
    /// An object: keyed entries in order, and entries added with no key, which the int indexer
    /// reaches by position. A parsed array is one of these with no keys, written back as an array.
    /// </summary>
    public class JSONClass : JSONNode
    {
        private readonly List<string> keys = new List<string>();
        private readonly List<JSONNode> values = new List<JSONNode>();
        internal bool isArray;

        public override JSONNode this[string key]
        {
            get
            {
                int i = key == null ? -1 : keys.IndexOf(key);
                return i >= 0 ? values[i] : new JSONLazy(this, key, -1);
            }
            set
            {
                int i = key == null ? -1 : keys.IndexOf(key);
                if (i >= 0)
                {
                    values[i] = value ?? new JSONData(null, false);
                    return;
                }
                Add(value);
                keys[keys.Count - 1] = key;
                isArray = false;
            }
        }

        /// <summary>
        /// The entry at that position. Past the end, an array gives a missing node and appends what
        /// is set; an object gives null and changes nothing.
        /// </summary>
        public override JSONNode this[int index]
        {
            get { return index >= 0 && index < Count ? values[index] : isArray ? new JSONLazy(this, null, index) : null; }
            set
            {
                if (index >= 0 && index < values.Count)
                {
                    values[index] = value ?? new JSONData(null, false);
                }
                else if (isArray)
                {
                    Add(value);
                }
            }
        }

        public override int Count { get { return values.Count; } }

        public override void Add(JSONNode item)
        {
            keys.Add(null);
            values.Add(item ?? new JSONData(null, false));
        }

        internal override void Write(StringBuilder text)
        {
            text.Append(isArray ? '[' : '{');
            for (int i = 0; i < values.Count; i++)
            {
                text.Append(i == 0 ? "" : ",");
                if (!isArray)
                {
                    // An entry added with no key is written under its position.
                    string key = keys[i] ?? i.ToString(CultureInfo.InvariantCulture);
                    text.Append(JsonConvert.ToString(key)).Append(':');
                }
                values[i].Write(text);
            }
            text.Append(isArray ? ']' : '}');
        }
    }

    /// <summary>A string, number, boolean or null. A null equals null and its Value is "".</summary>
    internal class JSONData : JSONNode
    {
        private string value;
        private bool isString;

        public JSONData(string value, bool isString)
        {
            this.value = value;
            this.isString = isString;
        }

        public override string Value
        {
            get { return value ?? string.Empty; }
            set
            {
                this.value = value;
                isString = value != null;
            }
        }

        internal override bool IsNull { get { return value == null; } }

        internal override void Write(StringBuilder text)
        {
            text.Append(value == null ? "null" : isString ? JsonConvert.ToString(value) : value);
        }
    }

    /// <summary>
    /// What a missing key or index reads as. The first assignment through it (a Value, a key, an
    /// index or Add) makes the real node and puts it into the parent under that key or index.
    /// </summary>
    internal class JSONLazy : JSONNode
    {
        private readonly JSONNode parent;
        private readonly string key;
        private readonly int index;
        private JSONNode made;

        public JSONLazy(JSONNode parent, string key, int index)
        {
            this.parent = parent;
            this.key = key;
            this.index = index;
        }

        private JSONNode Make(JSONNode node)
        {
            if (ReferenceEquals(made, null))
            {
                made = node;
                if (key != null)
                {
                    parent[key] = node;
                }
                else
                {
                    parent[index] = node;
                }
            }
            return made;
        }

        public override JSONNode this[string subKey]
        {
            get { return ReferenceEquals(made, null) ? new JSONLazy(this, subKey, -1) : made[subKey]; }
            set { Make(new JSONClass())[subKey] = value; }
        }

        public override JSONNode this[int subIndex]
        {
            get { return ReferenceEquals(made, null) ? new JSONLazy(this, null, subIndex) : made[subIndex]; }
            set { Make(new JSONClass { isArray = true })[subIndex] = value; }
        }

        public override string Value
        {
            get { return ReferenceEquals(made, null) ? string.Empty : made.Value; }
            set { Make(new JSONData(value, value != null)).Value = value; }
        }

        public override int Count { get { return ReferenceEquals(made, null) ? 0 : made.Count; } }

        public override void Add(JSONNode item)
        {
            Make(new JSONClass { isArray = true }).Add(item);
        }

        internal override bool IsNull { get { return ReferenceEquals(made, null) || made.IsNull; } }

        internal override void Write(StringBuilder text)
        {
            if (!ReferenceEquals(made, null))
            {
                made.Write(text);
            }
        }
    }
}
