using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Holds the UI roots of the scene and reaches every UI element on them by its type
/// (<see cref="GetElement{T}"/>), keeps the control stack of the opened UIs, pools the short-lived
/// UI elements (<see cref="Pool"/>) and connects the UIs to the local player object.
/// </summary>
[DisallowMultipleComponent]
public class UIManager : MonoBehaviour
{
    /// <summary>
    /// The pool of the <see cref="UI_ObjectPoolable"/> elements: copies of the manager's pooling
    /// prefabs, placed under the root each names with GetParent.
    /// </summary>
    public class UIPool
    {
        private readonly UIManager owner;
        private readonly Dictionary<Type, Stack<UI_ObjectPoolable>> despawned = new Dictionary<Type, Stack<UI_ObjectPoolable>>();

        public UIPool(UIManager owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Takes a despawned T or makes a new one, places it at the world position and spawns it.
        /// </summary>
        public T Spawn<T>(Vector3 position) where T : UI_ObjectPoolable
        {
            T instance = null;

            if (despawned.TryGetValue(typeof(T), out Stack<UI_ObjectPoolable> stack))
            {
                // Copies destroyed with their scene are skipped.
                while (stack.Count > 0 && !instance)
                {
                    instance = stack.Pop() as T;
                }
            }

            if (!instance)
            {
                instance = Create<T>();
            }

            instance.transform.position = position;
            instance.gameObject.SetActive(true);
            instance.MarkSpawned();
            return instance;
        }

        /// <summary>
        /// Returns the element to the pool (same as its own Despawn).
        /// </summary>
        public void Despawn(UI_ObjectPoolable poolable)
        {
            if (poolable)
                poolable.Despawn();
        }

        /// <summary>
        /// Used by <see cref="UI_ObjectPoolable.Despawn"/>: deactivates the element and keeps it.
        /// </summary>
        public void Return(UI_ObjectPoolable poolable)
        {
            if (!poolable)
                return;

            poolable.gameObject.SetActive(false);

            Type type = poolable.GetType();
            if (!despawned.TryGetValue(type, out Stack<UI_ObjectPoolable> stack))
            {
                stack = new Stack<UI_ObjectPoolable>();
                despawned.Add(type, stack);
            }

            stack.Push(poolable);
        }

        private T Create<T>() where T : UI_ObjectPoolable
        {
            T prefab = null;
            foreach (UI_ObjectPoolable p in owner.poolingPrefabs)
            {
                if (p && p.GetType() == typeof(T))
                {
                    prefab = (T)p;
                    break;
                }
            }

            T instance;
            if (prefab)
            {
                UIRoot root = owner.GetRootFromType(prefab.GetParent());
                instance = Instantiate(prefab, root ? root.transform : owner.transform);
            }
            else
            {
                GameObject go = new GameObject(typeof(T).Name, typeof(RectTransform));
                go.SetActive(false);
                instance = go.AddComponent<T>();
                UIRoot root = owner.GetRootFromType(instance.GetParent());
                go.transform.SetParent(root ? root.transform : owner.transform, false);
            }

            // A copy made after its root collected its elements still learns its root.
            instance.SetRoot(owner.GetRootFromType(instance.GetParent()));

            return instance;
        }
    }

    public static UIManager Instance { get; private set; }

    /// <summary>
    /// The pool of the current UI manager.
    /// </summary>
    public static UIPool Pool => Instance ? Instance.pool : null;

    [Header("Roots")]
    [SerializeField]
    private List<UIRoot> roots = new List<UIRoot>();

    [Header("Pooling")]
    [SerializeField]
    private List<UI_ObjectPoolable> poolingPrefabs = new List<UI_ObjectPoolable>();

    [Header("Input")]
    /// <summary>
    /// Closes the UI on top of the control stack (when it allows it), or opens the pause panel
    /// when no UI is open.
    /// </summary>
    [SerializeField]
    private InputActionReference cancelAction;

    /// <summary>
    /// Number of UIs doing something with the player (opened UIs with control count here).
    /// While above zero the local player counts as busy.
    /// </summary>
    public int doingUIThingValue;

    private UIPool pool;

    private readonly Dictionary<Type, object> elementCache = new Dictionary<Type, object>();

    private bool allowPausePanelOpening = true;

    private int lastCollectFrame = -1;

    /// <summary>
    /// Every group of UIs that holds the control, oldest first. The last one has the control.
    /// </summary>
    public List<List<UIBase>> AllControlStack { get; } = new List<List<UIBase>>();

    /// <summary>
    /// The group of UIs that has the control now, or null when no UI with control is open.
    /// </summary>
    public List<UIBase> CurrentControlStack => AllControlStack.Count > 0 ? AllControlStack[AllControlStack.Count - 1] : null;

    /// <summary>
    /// The player object the UIs are connected to (null when none).
    /// </summary>
    public GameObject ConnectedPlayerObject { get; private set; }

    /// <summary>
    /// True while the HUD is hidden (cut scenes): damage numbers and the like are not shown.
    /// </summary>
    public bool IsHidden
    {
        get
        {
            UIRoot hud = GetRootFromType(EUIObjectPoolingParent.HUD);
            return hud && !hud.IsVisible;
        }
    }

    private void Awake()
    {
        if (Instance && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        pool = new UIPool(this);
        CollectRoots();

        // Roots added later in this frame are still looked for by the first failing lookup.
        lastCollectFrame = -1;
    }

    private void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }

    private void Update()
    {
        if (cancelAction && cancelAction.action != null && cancelAction.action.WasPressedThisFrame())
        {
            OnCancel();
        }
    }

    private void OnCancel()
    {
        List<UIBase> current = CurrentControlStack;

        if (current != null)
        {
            // The most recently opened UI of the group is closed first.
            for (int i = current.Count - 1; i >= 0; i--)
            {
                if (current[i].canCloseControlWithESC)
                {
                    current[i].Close();
                    return;
                }
            }

            return;
        }

        if (allowPausePanelOpening)
        {
            UI_PausePanel pausePanel = GetElement<UI_PausePanel>();
            if (pausePanel)
                pausePanel.Open();
        }
    }

    /// <summary>
    /// The UI element of type T on any root, or null.
    /// </summary>
    public T GetElement<T>() where T : class
    {
        if (elementCache.TryGetValue(typeof(T), out object cached) && cached is T c && !(cached is UnityEngine.Object o && !o))
            return c;

        T found = FindElement<T>();
        if (found == null && lastCollectFrame != Time.frameCount)
        {
            // Roots or elements made after this manager woke up are looked for again, at most
            // once a frame.
            CollectRoots();
            found = FindElement<T>();
        }

        if (found != null)
            elementCache[typeof(T)] = found;

        return found;
    }

    private T FindElement<T>() where T : class
    {
        foreach (UIRoot root in roots)
        {
            if (!root)
                continue;

            T found = root.Find<T>();
            if (found != null)
                return found;
        }

        return null;
    }

    /// <summary>
    /// Takes in the roots below this manager and the elements below each root.
    /// </summary>
    private void CollectRoots()
    {
        lastCollectFrame = Time.frameCount;
        roots.RemoveAll(r => !r);

        foreach (UIRoot root in GetComponentsInChildren<UIRoot>(true))
        {
            if (!roots.Contains(root))
                roots.Add(root);
        }

        foreach (UIRoot root in roots)
            root.Collect();
    }

    /// <summary>
    /// The root of the given type, or null.
    /// </summary>
    public UIRoot GetRootFromType(EUIObjectPoolingParent type)
    {
        for (int pass = 0; pass < 2; pass++)
        {
            foreach (UIRoot root in roots)
            {
                if (root && root.rootType == type)
                    return root;
            }

            if (pass == 0 && lastCollectFrame != Time.frameCount)
                CollectRoots();
        }

        return null;
    }

    /// <summary>
    /// Cut scenes and boss intros forbid opening the pause panel while they play.
    /// </summary>
    public void SetAllowPausePanelOpening(bool allowed)
    {
        allowPausePanelOpening = allowed;
    }

    /// <summary>
    /// Connects every UI under the roots that shows the player's state (<see cref="IUIPlayerSettable"/>) to the player object.
    /// </summary>
    public void ConnectPlayerObject(GameObject playerObject)
    {
        if (ConnectedPlayerObject)
            DisconnectPlayerObject();

        ConnectedPlayerObject = playerObject;

        foreach (IUIPlayerSettable settable in GetPlayerSettables())
        {
            settable.Connect(playerObject);
        }
    }

    /// <summary>
    /// Disconnects the UIs from the player object given to ConnectPlayerObject.
    /// </summary>
    public void DisconnectPlayerObject()
    {
        if (ConnectedPlayerObject == null)
            return;

        ConnectedPlayerObject = null;

        foreach (IUIPlayerSettable settable in GetPlayerSettables())
        {
            settable.Disconnect();
        }
    }

    private List<IUIPlayerSettable> GetPlayerSettables()
    {
        List<IUIPlayerSettable> result = new List<IUIPlayerSettable>();

        foreach (UIRoot root in roots)
        {
            if (!root)
                continue;

            foreach (IUIPlayerSettable settable in root.GetComponentsInChildren<IUIPlayerSettable>(true))
            {
                // One inside another UI that takes the player gets it from that UI (a container, the game over label's menu).
                Transform parent = ((Component)settable).transform.parent;
                if (!result.Contains(settable) && !(parent && parent.GetComponentInParent<IUIPlayerSettable>(true) != null))
                    result.Add(settable);
            }
        }

        return result;
    }

    /// <summary>
    /// An opened UI takes the control. A UI opened with a combine target (<see cref="UIBase.ControlCombine"/>)
    /// joins the group of that target instead of starting a new one; with CombineAtLastArray that
    /// group becomes the last one.
    /// </summary>
    public void PushControl(UIBase ui)
    {
        if (!ui || FindControlGroup(ui) != null)
            return;

        List<UIBase> group = ui.CombineTarget ? FindControlGroup(ui.CombineTarget) : null;

        if (group != null)
        {
            group.Add(ui);

            if (ui.CombineAtLastArray)
            {
                AllControlStack.Remove(group);
                AllControlStack.Add(group);
            }
        }
        else
        {
            AllControlStack.Add(new List<UIBase> { ui });
        }

        doingUIThingValue++;
        RefreshControl();
    }

    /// <summary>
    /// A closed UI gives the control back; an emptied group leaves the stack.
    /// </summary>
    public void PopControl(UIBase ui)
    {
        List<UIBase> group = FindControlGroup(ui);

        if (group == null)
            return;

        group.Remove(ui);

        if (group.Count == 0)
            AllControlStack.Remove(group);

        doingUIThingValue = Mathf.Max(0, doingUIThingValue - 1);

        if (ui)
            ui.Disable();

        RefreshControl();
    }

    private List<UIBase> FindControlGroup(UIBase ui)
    {
        foreach (List<UIBase> group in AllControlStack)
        {
            if (group.Contains(ui))
                return group;
        }

        return null;
    }

    /// <summary>
    /// Only the UIs of the last group have their controls enabled.
    /// </summary>
    private void RefreshControl()
    {
        for (int i = 0; i < AllControlStack.Count; i++)
        {
            bool hasControl = i == AllControlStack.Count - 1;

            foreach (UIBase ui in AllControlStack[i])
            {
                if (!ui)
                    continue;

                if (hasControl && !ui.IsControlEnabled)
                    ui.Enable();
                else if (!hasControl && ui.IsControlEnabled)
                    ui.Disable();
            }
        }
    }
}
