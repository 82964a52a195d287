using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Minimap element images by name, loaded on first use from the prefabs of the Resources
/// "MinimapElementImage" folder whose component implements <see cref="IMinimapElementImage"/>;
/// the first one with a name wins.
/// </summary>
public static class UIMinimapElementImageDatabase
{
    private static Dictionary<string, IMinimapElementImage> images;

    public static IMinimapElementImage FindByName(string name)
    {
        if (images == null)
        {
            images = new Dictionary<string, IMinimapElementImage>();
            foreach (GameObject prefab in Resources.LoadAll<GameObject>("MinimapElementImage"))
            {
                IMinimapElementImage image = prefab ? prefab.GetComponent<IMinimapElementImage>() : null;
                if (image != null && !string.IsNullOrEmpty(image.ElementName) && !images.ContainsKey(image.ElementName))
                {
                    images.Add(image.ElementName, image);
                }
            }
        }

        return name != null && images.TryGetValue(name, out IMinimapElementImage found) ? found : null;
    }
}
