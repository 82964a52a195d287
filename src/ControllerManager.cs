/*
 * Loads every ControllerIconSet asset from the Resources folder at startup and indexes the sets by
 * asset name for lookup. It also keeps a fallback set, and callers reach both through the static
 * Instance once Awake has run.
 */
using System.Collections.Generic;
using UnityEngine;

public class ControllerManager : MonoBehaviour
{
    private bool isInitialized;

    private Dictionary<string, ControllerIconSet> container;

    private ControllerIconSet commonIconSet;

    public static ControllerManager Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
        this.isInitialized = true;
        this.container = new Dictionary<string, ControllerIconSet>();
        string str = "ControllerIconSet";
        // Asset names become dictionary keys, so two sets with the same name make Add throw.
        ControllerIconSet[] array = Resources.LoadAll<ControllerIconSet>(str);
        ControllerIconSet[] array2 = array;
        foreach (ControllerIconSet iconSet in array2)
        {
            this.container.Add(iconSet.name, iconSet);
            if (iconSet.name == "Common")
            {
                this.commonIconSet = iconSet;
            }
        }
        // With no set named Common, the first loaded set becomes the fallback and a warning is
        // logged; an empty load makes array[0] throw.
        if (!this.commonIconSet)
        {
            this.commonIconSet = array[0];
            Debug.LogWarning((object)("Common Icon Set를 발견할 수 없어서 " + array[0].name + "을 기본 컨트롤러 아이콧 셋으로 지정합니다."));
        }
    }

    private void OnDestroy()
    {
        if (isInitialized)
        {
            Instance = null;
        }
    }

    public ControllerIconSet GetController(string name)
    {
        if (this.container.TryGetValue(name, out ControllerIconSet value))
        {
            return value;
        }
        // Unknown names yield null rather than throwing.
        return null;
    }

    public ControllerIconSet GetCommonController()
    {
        return this.commonIconSet;
    }
}
