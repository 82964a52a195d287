// Stand-in for the Unity Visual Effect Graph (UnityEngine.VFX): VisualEffect — keeps the values set on it; plays nothing.
using System.Collections.Generic;

namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
        private readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();

        public void SetFloat(string name, float f)
        {
            m_Floats[name] = f;
        }
    }
}
