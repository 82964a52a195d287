using System;
using System.Collections.Generic;

/// <summary>
/// The metadata.json of a workshop mod folder: its title, description and tags.
/// </summary>
[Serializable]
public class WorkshopMetadata
{
    [Serializable]
    public class Info
    {
        public string title = "";
        public string description = "";
    }

    public Info info = new Info();
    public List<string> tags = new List<string>();
}
