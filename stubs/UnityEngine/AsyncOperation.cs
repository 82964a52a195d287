// Stand-in for the Unity engine (UnityEngine): AsyncOperation — an operation that completes on a later frame (or at once).
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> m_Completed;
        public bool isDone { get; private set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value(this); else m_Completed += value; }
            remove { m_Completed -= value; }
        }

        internal void Complete()
        {
            if (isDone) return;
            progress = 1f; isDone = true;
            var c = m_Completed; m_Completed = null;
            c?.Invoke(this);
        }
    }
}
