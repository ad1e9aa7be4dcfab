// Stand-in for SimpleJSONWGCrossPromotion, the copy of SimpleJSON renamed for the cross-promotion
// plugin: only what its callers use (JSONNode.Parse, the indexers, AsBool), over SimpleJSON.
namespace SimpleJSONWGCrossPromotion
{
    public class JSONNode
    {
        readonly SimpleJSON.JSONNode node;

        JSONNode(SimpleJSON.JSONNode node) { this.node = node; }

        /// <summary>Parses JSON text; text that is not JSON gives null.</summary>
        public static JSONNode Parse(string aJSON)
        {
            SimpleJSON.JSONNode parsed = SimpleJSON.JSONNode.Parse(aJSON);
            return parsed == null ? null : new JSONNode(parsed);
        }

        public JSONNode this[string aKey] { get { return new JSONNode(node[aKey]); } }
        public JSONNode this[int aIndex] { get { return new JSONNode(node[aIndex]); } }
        public bool AsBool { get { return node.AsBool; } }
    }
}
