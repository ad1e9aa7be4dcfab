// Stands in for Unity's Animator: records the parameters it is given; nothing is animated.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public void SetBool(string name, bool value)
        {
            bools[name] = value;
        }

        public bool GetBool(string name)
        {
            bool value;
            return bools.TryGetValue(name, out value) && value;
        }
    }
}
