using FMODUnity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// UI요소의 기본이 되는 클래스.
/// </summary>
[DisallowMultipleComponent]
public class UIBase : MonoBehaviour, IUIBase
{
    #region protected fields
    /// <summary>
    /// RectTransform.
    /// </summary>
    private RectTransform _rectTransform;
    #endregion

    #region fields
    /// <summary>
    /// 플레이어가 UI를 열 수 있는지 체크하는 값. (pause 시
    /// 플레이어가 인벤토리를 열 수 있게 하기위해 public으로 선언됨.)
    /// </summary>
    public bool isPlayerUITHing = default;

    /// <summary>
    /// 이 UI가 컨트롤 패널에 연결되는지 결정할 수 있는 값.
    /// </summary>
    public bool hasControl;

    /// <summary>
    /// 컨트롤러가 선택하고 있어야할 디폴트 대상 오브젝트.
    /// 만약 지정되어있지 않는다면, 컨트롤러는 대상을 선택하지 않으며
    /// 더이상 UI에 의해 움직이지 않게 됩니다.
    /// </summary>
    public GameObject defaultSelectable;

    /// <summary>
    /// UI창이 켜질때 나는 소리
    /// </summary>
    public StudioEventEmitter openSoundEvent;

    /// <summary>
    /// UI창이 꺼질때 나는 소리
    /// </summary>
    public StudioEventEmitter closeSoundEvent;
    #endregion

    #region properties
    /// <summary>
    /// Gets the Rect Transform.
    /// <br>Rect Transform : RectTransform.</br>
    /// </summary>
    public RectTransform rectTransform
    {
        get
        {
            // The cast is cached. Without a RectTransform it stays null, and the cast is repeated
            // on every access.
            if (!_rectTransform)
            {
                _rectTransform = transform as RectTransform;
            }

            return _rectTransform;
        }
    }

    /// <summary>
    /// 이 UI의 Canvas Group을 가져온다.
    /// </summary>
    public CanvasGroup CanvasGroup { get; private set; }
    
    /// <summary>
    /// 이 UI의 부모 UI Root를 가져온다.
    /// </summary>
    public UIRoot ParentRoot { get; private set; }

    /// <summary>
    /// UI 창이 지금 열려있는지 아닌지를 확인할 수 있는 값.
    /// <br>Active : <see cref="GameObject.activeSelf"/></br>
    /// </summary>
    public bool IsOpened => gameObject.activeSelf;

    /// <summary>
    /// 이 UI의 컨트롤 기능이 작동중인지를 확인할 수 있는 값.
    /// <br>보통 <see cref="Disable"/>과 <see cref="Enable"/>를 호출한 결과.</br>
    /// </summary>
    public bool IsControlEnabled { get; private set; }

    /// <summary>
    /// UIRoot의 <see cref="UIRoot.Find{T}"/> 함수를 호출했을 때 이 UI가 검색 대상이 되는지를 결정할 수 있는 값.
    /// <example>
    /// C#
    /// <code>
    /// public override bool CanBeSearchedByTypeHash => false;
    /// </code>
    /// </example>
    /// </summary>
    public virtual bool CanBeSearchedByTypeHash => true;

    /// <summary>
    /// 이 UI가 특정 다른 UI에 의해 조합되는지를 가져온다.
    /// <br><see langword="null"/>이 아니라면, 다른 UI에 의해 조합되었음을 뜻합니다.</br>
    /// <br>값은 <see cref="ControlCombine(UIBase, bool)"/>를 통해 설정됩니다.</br>
    /// </summary>
    public UIBase CombineTarget { get; private set; }

    /// <summary>
    /// 조합 대상 UI의 값을 참조하는지 재설정하는지 결정할 수 있는 값.
    /// <br><see langword="true"/>라면, 참조. <see langword="false"/>라면, 재설정.</br>
    /// </summary>
    public bool CombineAtLastArray { get; private set; }
    #endregion

    #region protected methods
    protected virtual void Awake()
    {
        // The CanvasGroup is read once here and may be null. Enable and Disable check for that.
        CanvasGroup = GetComponent<CanvasGroup>();
    }
    #endregion

    #region public methods
    /// <summary>
    /// 이 UI에 저장되어있는 Root Canvas를 설정합니다.
    /// </summary>
    /// <param name="parent">부모가 될 UI Root 입니다.</param>
    public void SetRoot(UIRoot parent)
    {
        ParentRoot = parent;
    }

    /// <summary>
    /// 이 UI를 다른 UI를 결합시킬 수 있게 합니다.
    /// </summary>
    /// <param name="attachTarget">결합시킬 대상 UI 입니다.</param>
    /// <param name="combine">이 UI를 Close 시킬 때, 대상 UI를 여는 대상 UI의 타입 배열을 마지막으로 정할것인지를 결정합니다.</param>
    public void ControlCombine(UIBase attachTarget, bool combine = false)
    {
        CombineTarget = attachTarget;
        CombineAtLastArray = combine;
    }

    /// <summary>
    /// UI를 엽니다.
    /// </summary>
    public void Open()
    {
        // Opening an open UI does nothing, so the sound and AddControl never run twice. ParentRoot
        // must already be set through SetRoot when hasControl is true. Opening clears any combine
        // target.
        if (!IsOpened)
        {
            if(openSoundEvent)
                openSoundEvent.Play();
            gameObject.SetActive(true);
            OnOpened();

            if (hasControl)
                ParentRoot.AddControl(this);

            CombineTarget = null;
        }
    }

    public virtual void OnOpened()
    {

    }

    public void AddControlToParent()
    {
        ParentRoot.AddControl(this);
    }

    public void RemoveControlFromParent()
    {
        ParentRoot.RemoveControl(this);
    }

    /// <summary>
    /// UI를 닫습니다.
    /// </summary>
    public virtual void Close()
    {
        // This mirrors Open: it does nothing when already closed, and ParentRoot is needed when
        // hasControl is true.
        if (IsOpened)
        {
            if(closeSoundEvent)
                closeSoundEvent.Play();
            gameObject.SetActive(false);
            OnClosed();

            if (hasControl)
                ParentRoot.RemoveControl(this);

            CombineTarget = null;
        }
    }

    public virtual void OnClosed()
    {

    }

    /// <summary>
    /// UI의 컨트롤 기능을 켭니다.
    /// </summary>
    public void Enable()
    {
        IsControlEnabled = true;

        if (CanvasGroup)
        {
            CanvasGroup.interactable = true;
            CanvasGroup.blocksRaycasts = true;
        }

        // With UseDefaultSelectable, the selection moves to defaultSelectable, and a null one
        // clears it. Otherwise the current selection is kept unless it is no longer interactable.
        if (EventSystem.current)
        {
            if (ControlsChangeHandler.Current && ControlsChangeHandler.Current.UseDefaultSelectable)
            {
                EventSystem.current.SetSelectedGameObject(defaultSelectable);
            }
            else
            {
                GameObject current = EventSystem.current.currentSelectedGameObject;

                if (current && current.TryGetComponent(out Selectable selectable) && !selectable.IsInteractable())
                {
                    EventSystem.current.SetSelectedGameObject(null);
                }
            }
        }
            

        OnControlEnabled();
    }

    protected virtual void OnControlEnabled()
    {
        
    }

    /// <summary>
    /// UI의 컨트롤 기능을 끕니다.
    /// </summary>
    public void Disable()
    {
        // Selection is left as it is. Only Enable changes it.
        IsControlEnabled = false;

        if (CanvasGroup)
        {
            CanvasGroup.interactable = false;
            CanvasGroup.blocksRaycasts = false;
        }

        OnControlDisabled();
    }

    protected virtual void OnControlDisabled()
    {
        
    }

    /// <summary>
    /// This uses the same selection rule as Enable, but for a given object, and it leaves
    /// IsControlEnabled and the CanvasGroup untouched.
    /// </summary>
    public void DoControlSelection(GameObject selectable)
    {
        if (!EventSystem.current)
            return;

        if (ControlsChangeHandler.Current && ControlsChangeHandler.Current.UseDefaultSelectable)
        {
            EventSystem.current.SetSelectedGameObject(selectable);
        }
        else
        {
            GameObject current = EventSystem.current.currentSelectedGameObject;

            if (current && current.TryGetComponent(out Selectable s) && !s.IsInteractable())
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
        }
    }
    #endregion

    public bool canCloseControlWithESC = true;
}
