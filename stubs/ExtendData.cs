// Stand-in for the platform's runtime metadata assembly: only what this add-in calls.
using System.Collections.Generic;

namespace VALRELIO.Runtime.Metadata
{
    /// <summary>
    /// Extended settings of a metadata object, key to value.
    /// </summary>
    public class ExtendData : Dictionary<string, string>
    {
        public bool HasExtendData(string key)
        {
            return ContainsKey(key);
        }

        public string GetValue(string key)
        {
            return this[key];
        }
    }
}
