/*
 * Shows a tutorial message box when the camera's observed object interacts with the book. The
 * entry shown is chosen by targetTutorialID, which is looked up among tutorialInfos and is the
 * only value saved to or loaded from XML.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using UnityEngine;

public class TutorialBook : MonoBehaviour, IXml
{
    public Interactable interactable;

    [System.Serializable]
    public class TutorialInfo
    {
        public string tutorialID = "UPPER";
        public LocalizedString title = new LocalizedString("");
        public RectTransform[] images = new RectTransform[0];
        public RectTransform[] texts = new RectTransform[0];
    }

    public TutorialInfo[] tutorialInfos = new TutorialInfo[0];

    Dictionary<string, TutorialInfo> cachedTutorialInfos = new Dictionary<string, TutorialInfo>();

    public string targetTutorialID = "";

    void Awake()
    {
        interactable.OnInteraction += HandleInteraction;

        foreach(var info in tutorialInfos)
        {
            // Indexer assignment means a later entry with a duplicate ID replaces the earlier one.
            cachedTutorialInfos[info.tutorialID] = info;
        }
    }

    private void OnDestroy()
    {
        interactable.OnInteraction -= HandleInteraction;
    }

    void HandleInteraction(GameObject actor)
    {
        // Interactions by any other actor are ignored, and an ID with no matching entry opens
        // nothing.
        if(actor == GameCamera.Instance.Observer.gameObject)
        {
            if (cachedTutorialInfos.TryGetValue(targetTutorialID, out TutorialInfo tutorialInfo))
            {
                UIManager.Instance.GetElement<UI_MessageBox_MultiImageYes>().Open(tutorialInfo.title.ToString(), tutorialInfo.images, tutorialInfo.texts, null);
            }
        }
    }

    // xml

    public XElement Export()
    {
        var element = new XElement("tutorialBook");
        var tutorialIdElement = new XElement("targetTutorialID", targetTutorialID);
        element.Add(tutorialIdElement);
        return element;
    }

    public void Import(XElement element)
    {
        // Expects a parent element that contains tutorialBook, since Export returns the
        // tutorialBook element itself.
        var tutorialElement = element.Element("tutorialBook").Element("targetTutorialID");
        targetTutorialID = tutorialElement.Value;
    }
}
