// Stand-in for the Unity engine (UnityEngine): PlayerPrefs — kept in memory for the run.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();

        public static void DeleteAll() { s_Values.Clear(); }
    }
}
