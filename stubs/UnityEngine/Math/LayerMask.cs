// Stand-in for the Unity engine (UnityEngine): LayerMask, a bit mask of the 32 layers, and the project's layer table.
using System;

namespace UnityEngine
{
    // Saved like the engine saves it: its fields only.
    [Serializable]
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.Fields)]
    public struct LayerMask
    {
        // The project's layers by index (the names src/ asks for); empty slots are unnamed.
        private static readonly string[] layerNames =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI",
            "Tile", "Cliff", "Blockable", "Pit", "Pit_Water", "OnewayTile", "Clickable", "InteractableChecker",
            "TopdownWorld_1F", "TopdownWorld_1.5F", "TopdownWorld_2F", "TopdownWorld_2.5F", "TopdownWorld_3F",
            "TopdownWorld_Hidden", "TopdownWorld_Corpse",
            "", "", "", "", "", "", "", "", "", "", "",
        };

        [SerializeField] private int m_Mask;

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            return Array.IndexOf(layerNames, layerName);
        }

        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null) throw new ArgumentNullException(nameof(layerNames));
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
