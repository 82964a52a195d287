/*
 * A trigger volume holding custom light settings. It reacts only when the entering collider
 * belongs to the camera's observer object, and it saves and loads those settings, together with
 * its BoxCollider2D size and offset, as XML.
 */
using System.Xml.Linq;
using UnityEngine;

/// <summary>
/// 트리거조건
/// </summary>
public class SetCustomLightAmbient : MonoBehaviour, IXml
{
    public bool customLight = true;
    public Color customLightColor = Color.white;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // The comparison uses the collider's own game object, so colliders on the observer's child
        // objects do not match.
        if (GameCamera.Instance.Observer && GameCamera.Instance.Observer.gameObject == collision.gameObject)
        {
            SetLight(customLight);
        }
    }
    private void SetLight(bool value)
    {
    }
    public XElement Export()
    {
        XElement ele = new XElement("setCustomLightAmbient");

        XElement light = new XElement("customLight");
        light.Value = customLight.ToString();
        ele.Add(light);

        XElement color = new XElement("customLightColor");
        color.Value = BratavexUtility.ColorToString(customLightColor);
        ele.Add(color);

        // collider
        BoxCollider2D bc = GetComponent<BoxCollider2D>();
        var collider = new XElement("collider");
        collider.Add(new XElement("size", BratavexUtility.Vector2ToString(bc.size) ?? ""));
        collider.Add(new XElement("offset", BratavexUtility.Vector2ToString(bc.offset) ?? ""));
        ele.Add(collider);

        return ele;
    }

    public void Import(XElement element)
    {
        // Reads a setCustomLightAmbient child of the given element, so Export's result has to be
        // wrapped in a parent before it is passed back here.
        XElement ele = element.Element("setCustomLightAmbient");

        XElement custom = ele.Element("customLight");
        // bool.Parse accepts the True/False text that bool.ToString wrote in Export.
        customLight = bool.Parse(custom.Value);

        XElement color = ele.Element("customLightColor");
        customLightColor = BratavexUtility.ParseToColor(color.Value);

        // collider
        BoxCollider2D bc = GetComponent<BoxCollider2D>();
        XElement collider = ele.Element("collider");
        Vector2 size = BratavexUtility.ParseToVector2(collider.Element("size").Value);
        Vector2 offset = BratavexUtility.ParseToVector2(collider.Element("offset").Value);
        bc.size = size;
        bc.offset = offset;
    }
}
