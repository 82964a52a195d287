// Stand-in for the Unity engine (UnityEngine): ScriptableObject — data objects made with CreateInstance.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(Type type)
        {
            // An abstract or non-ScriptableObject type throws here; Unity logs an error and
            // returns null.
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Cloner.NewSerialized(so);
            so.AwakeAndEnable();
            return so;
        }
        internal void AwakeAndEnable() { Messages.Call(this, "Awake"); Messages.Call(this, "OnEnable"); }
    }
}
