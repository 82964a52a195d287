/*
 * Keeps a static registry of live instances so other code can find a scene position by its
 * searchID, with a second map to the rendering metadata on the same object. Awake registers each
 * instance and OnDestroy unregisters it. The searchID is saved and restored through XML export and
 * import.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Linq;

public class SearchablePositionProp : MonoBehaviour, IXml
{
    public string searchID = "";

    private static List<SearchablePositionProp> allInstances = new List<SearchablePositionProp>();

    public static IEnumerable<SearchablePositionProp> AllInstances => allInstances;

    private static Dictionary<SearchablePositionProp, TopdownActorRenderingMetadata> allActors =
        new Dictionary<SearchablePositionProp, TopdownActorRenderingMetadata>();

    public static TopdownActorRenderingMetadata FindActorByGuid(string instanceID)
    {
        // Both lookups scan linearly and return the first match in registration order, skipping
        // destroyed entries through Unity's null check, so a duplicate ID hides later objects.
        foreach (var pair in allActors)
        {
            if (pair.Key && pair.Key.searchID == instanceID)
            {
                return pair.Value;
            }
        }

        return null;
    }

    public static SearchablePositionProp FindByGuid(string instanceID)
    {
        foreach (SearchablePositionProp comp in allInstances)
        {
            if (comp && comp.searchID == instanceID)
            {
                return comp;
            }
        }

        return null;
    }

    public void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(transform.position, 0.25f);
    }

    private void Awake()
    {
        allInstances.Add(this);

        var metadata = GetComponent<TopdownActorRenderingMetadata>();

        if (metadata)
        {
            allActors.Add(this, metadata);
        }
    }

    private void OnDestroy()
    {
        allInstances.Remove(this);

        // Removal depends on metadata being present at destroy time, mirroring the check made in
        // Awake.
        if (GetComponent<TopdownActorRenderingMetadata>())
        {
            allActors.Remove(this);
        }
    }

    public XElement Export()
    {
        var propElement = new XElement("searchablePosition");
        propElement.Add(new XElement("searchID", searchID));
        return propElement;
    }

    public void Import(XElement element)
    {
        if (element == null) return;

        // Import expects the searchablePosition element as a child of the given one and leaves
        // searchID unchanged when either is missing.
        var propElement = element.Element("searchablePosition");
        if (propElement == null) return;

        XElement searchIDElement = propElement.Element("searchID");

        if (searchIDElement != null)
        {
            searchID = searchIDElement.Value;
        }
    }
}
