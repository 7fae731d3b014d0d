// Stand-in for ZenFulcrum Embedded Browser's JSONNode: a JSON value passed between the code and the page,
// held as a Newtonsoft JToken (null when the value is missing: Type Invalid).
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZenFulcrum.v3.EmbeddedBrowser
{
    public class JSONNode
    {
        public enum NodeType { Invalid, Null, Array, Object, String, Number, Bool }

        public JToken Token { get; }

        public JSONNode(JToken token)
        {
            Token = token;
        }

        public NodeType Type
        {
            get
            {
                switch (Token?.Type)
                {
                    case null: case JTokenType.Undefined: return NodeType.Invalid;
                    case JTokenType.Null: return NodeType.Null;
                    case JTokenType.Array: return NodeType.Array;
                    case JTokenType.Object: return NodeType.Object;
                    case JTokenType.Integer: case JTokenType.Float: return NodeType.Number;
                    case JTokenType.Boolean: return NodeType.Bool;
                    default: return NodeType.String;
                }
            }
        }

        /// <summary>An array's item; Invalid when there is none.</summary>
        public JSONNode this[int index] => new JSONNode(Token is JArray array && index >= 0 && index < array.Count ? array[index] : null);

        /// <summary>The plain value (string, number, bool) or, for an array or object, the node's JSON.</summary>
        public object Value => Token is JValue value ? value.Value : AsJSON;

        public string AsJSON => Token == null ? "undefined" : Token.ToString(Formatting.None);

        public override string ToString()
        {
            return AsJSON;
        }

        public static implicit operator JSONNode(string value)
        {
            return new JSONNode(new JValue(value));
        }

        /// <summary>A string node's text; other values give their JSON, a missing or null one null.</summary>
        public static explicit operator string(JSONNode node)
        {
            return node.Type == NodeType.String ? (string)node.Token : node.Type == NodeType.Invalid || node.Type == NodeType.Null ? null : node.AsJSON;
        }
    }
}
