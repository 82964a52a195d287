using System;

/// <summary>
/// Marker type used only to link the flow ports of cut scene nodes.
/// </summary>
[Serializable]
public class CutSceneEmpty
{
}
