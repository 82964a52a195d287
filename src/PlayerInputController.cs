/*
 * Routes Unity Input System callbacks for the local player into movement, aiming, attacks,
 * quick-slot casts, item use, interaction and panel toggling, and works out an aim point every
 * frame. SetPlayerObject caches the player's components, and most handlers return early until it
 * has run. Update turns the stored move and aim vectors into avatar movement and a position for
 * the avatar's aim object, and every Cast call reads that position through GetAimedPosition. The
 * handlers share moveInput, aimInput, aimedDiretion, autoAimedTarget and the UI-hover flag. Before
 * acting, they check the UI control stack, the screen fader and BlockAvatarInput. A gamepad cast
 * mode swaps the "Player" and "UI" action maps for "Magic_Joystick".
 */
using Mirror;
using Newtonsoft.Json;
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The public Handle methods take InputAction.CallbackContext, the signature used by PlayerInput
/// event callbacks. Each one ignores input while the component is disabled, except the J handlers,
/// which check joystiockMagicMapEnabled instead.
/// </summary>
public class PlayerInputController : MonoBehaviour
{
    /// <summary>
    /// These are compared by value with playerInput.currentControlScheme, so they must match the
    /// control scheme names in the input action asset character for character.
    /// </summary>
    public const string GamepadScheme = "Gamepad";
    public const string KeyboardAndMouseScheme = "Keyboard&Mouse";

    /// <summary>
    /// Awake sets this for the first controller, and OnDestroy clears it only if it still points to
    /// that object, so a destroyed duplicate cannot null out the live instance.
    /// </summary>
    public static PlayerInputController Instance { get; private set; }

    [Header("Messages")]
    public LocalizedString cannotOpenInBattleState = new LocalizedString("");

    [Header("UI Input")]
    public InputSystemUIInputModule uiInputModule;
    public UIInputModule customdUIInputModule;

    [Header("Player Input")]
    public PlayerInput playerInput;

    private bool blockAvatarInput; //플레이어 행동을 막는다.
    /// <summary>
    /// Setting true also halts the running countdown and runs the same cleanup as OnDisable without
    /// disabling the component: it releases the attack, leaves cast mode, stops movement, ends
    /// interaction and turns off the joystick map. Setting false only clears the flag, so movement
    /// resumes on the next Update. Setting true needs SetPlayerObject to have run first, since
    /// localDataStorage is used directly.
    /// </summary>
    public bool BlockAvatarInput
    {
        get => blockAvatarInput;
        set
        {
            blockAvatarInput = value;
            if (value)
            {
                localDataStorage.StopRunningCountdown();
                OnDisable();
            }
        }
    }

    [Header("Use Magics")]
    public int currentQuickSlotIdx;

    [Header("Player Components")]
    private GameObject playerObject;
    private PlayerAvatar avatar;
    private PlayerLocalDataStorage localDataStorage;
    public CombatBehaviour CombatBehaviour { get; private set; }
    private PlayerSpawner connectSpawner;
    private InteractableChecker interactableChecker;
    private SkillController skillController;
    private WeaponControllerSimple weaponController;
    private ItemController itemController;
    private LevelController playerLevelController;
    private IntegratedActionController integratedActionController;

    [Header("Interactive")]
    private bool interactiveClicked;
    /// <summary>
    /// The end of each Update writes this from the EventSystem pointer-over test, so handlers see
    /// the value from the latest Update and not from the moment of their own event.
    /// </summary>
    private bool isAnyUIHovered;

    [Header("Movement and aim")]
    private Vector2 moveInput;
    /// <summary>
    /// This is the last resolved aim direction and is kept across frames. The gamepad path reuses
    /// it when both sticks are idle, and dash uses it as its offset.
    /// </summary>
    private Vector2 aimedDiretion; //조작 방향.
    /// <summary>
    /// Update treats this as a screen position under keyboard and mouse, converting it with
    /// ScreenToWorldPoint, and as a stick vector under gamepad.
    /// </summary>
    private Vector2 aimInput;

    [Header("Auto Aim")]
    public UnitAvatar autoAimedTarget;
    /// <summary>
    /// The target search in Update runs only on frames where this timer's Update returns true, with
    /// a period of 0.05 seconds.
    /// </summary>
    public Timer autoAimRefreshTimer = new Timer(0.05f);

    [Header("Joystick Magic")]
    private InputActionMap joystickMagicMap;
    private InputActionMap uiMap;
    private InputActionMap playerCommonMap;
    /// <summary>
    /// This tracks which side of the map swap SetEnableJoystickMap last applied. The J handlers use
    /// it as their enable guard, and HandleOnDash treats a dash as released while it is true.
    /// </summary>
    private bool joystiockMagicMapEnabled;

    /// <summary>
    /// OnApplicationQuit sets this so that, during shutdown, OnDisable skips its cleanup, which
    /// reaches into the avatar and UIManager.
    /// </summary>
    private bool isApplicationQuitting;
    /// <summary>
    /// This turns on the keyboard cheats in Update. Awake sets it from a command-line flag, and
    /// because it is public it can also be set in the Inspector.
    /// </summary>
    public bool isTestMode;

    /// <summary>
    /// When the requested state differs from the current one and the map is being turned off, every
    /// J handler is first called with an empty context. Its action is null, so each one reads as
    /// released and stops its quick slot. These calls come before the flag flips because the J
    /// handlers return at once when joystiockMagicMapEnabled is false. The map enabling below is
    /// applied again on every call, even when the state did not change.
    /// </summary>
    private void SetEnableJoystickMap(bool enable)
    {
        if (joystiockMagicMapEnabled != enable)
        {
            if (!enable)
            {
                // Any exception from these calls is logged, and the state change still goes ahead.
                try
                {
                    HandleOnQuickCast1J(new InputAction.CallbackContext());
                    HandleOnQuickCast2J(new InputAction.CallbackContext());
                    HandleOnQuickCast3J(new InputAction.CallbackContext());
                    HandleOnQuickCast4J(new InputAction.CallbackContext());
                    HandleOnQuickCast5J(new InputAction.CallbackContext());
                    HandleOnQuickCast6J(new InputAction.CallbackContext());
                    HandleOnQuickCast7J(new InputAction.CallbackContext());
                    HandleOnQuickCast8J(new InputAction.CallbackContext());
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }

            joystiockMagicMapEnabled = enable;
        }

        // Magic mode turns off the Player and UI maps. It then sends empty contexts to
        // HandleOnFire and HandleOnSubFire, which read as released and stop the basic-attack and
        // sub-attack casts.
        if (joystiockMagicMapEnabled)
        {
            joystickMagicMap.Enable();
            playerCommonMap.Disable();
            uiMap.Disable();

            HandleOnFire(new());
            HandleOnSubFire(new());
        }
        else
        {
            if (joystickMagicMap != null)
                joystickMagicMap.Disable();

            if (playerCommonMap != null)
                playerCommonMap.Enable();

            if (uiMap != null)
                uiMap.Enable();
        }
    }

    //=========================================================================
    #region MonoBehaviours
    //=========================================================================
    private void Awake()
    {
        // A second controller destroys its whole GameObject and returns before touching Instance
        // or the action maps.
        if (Instance)
        {
            Destroy(gameObject);

            return;
        }

        Instance = this;

        // The maps are looked up by name in the PlayerInput asset. The Player map starts on and
        // the gamepad magic map starts off. Magic_Keyboard is enabled here and not touched
        // anywhere else in this class.
        playerCommonMap = playerInput.actions.FindActionMap("Player");
        joystickMagicMap = playerInput.actions.FindActionMap("Magic_Joystick");
        uiMap = playerInput.actions.FindActionMap("UI");

        playerCommonMap.Enable();
        joystickMagicMap.Disable();

        InputActionMap keyboardMagicMap = playerInput.actions.FindActionMap("Magic_Keyboard");
        keyboardMagicMap.Enable();

        // The flag is compared after ToLower, so "-TEST_MODE" also turns on isTestMode.
        string[] arguments = Environment.GetCommandLineArgs();
        if (arguments != null)
            foreach (var arg in arguments)
                if (arg.ToLower() == "-test_mode")
                    isTestMode = true;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;

        if (UI_Cursor.Current)
            UI_Cursor.Current.SetCursorType(0);
    }

    void OnApplicationQuit()
    {
        isApplicationQuitting = true;
    }

    /// <summary>
    /// The BlockAvatarInput setter also calls this directly. moveInput is cleared so a later Update
    /// cannot resume movement with a stale vector.
    /// </summary>
    private void OnDisable()
    {
        if (isApplicationQuitting) return;

        // With no avatar bound yet, the avatar cleanup is skipped. interactableChecker is touched
        // only when interactiveClicked is set, and that can only happen once a player is bound.
        if (avatar)
        {
            avatar.AttackButtonUp();
            avatar.SetCastMode(false);

            avatar.localDataStorage.StopRunningCountdown();
            avatar.localDataStorage.Stop();
        }

        moveInput = default;

        if (interactiveClicked)
        {
            interactiveClicked = false;
            interactableChecker.OnInteractionStop();
        }

        // The bar may be absent, so it is checked before its cast-mode display is reset.
        UI_SkillQuickSlotBar quickSlotBar = UIManager.Instance.GetElement<UI_SkillQuickSlotBar>();

        if(quickSlotBar)
            quickSlotBar.SetCastMode(false);

        SetEnableJoystickMap(false);
    }

    /// <summary>
    /// This runs both when focus is gained and when it is lost, since focusStatus is not read. With
    /// CastModeInputType 0, the hold setting noted on HandleOnActivateCastMode, it resets the
    /// auto-aim target, cast mode, the bar display and the joystick map.
    /// </summary>
    private void OnApplicationFocus(bool focusStatus)
    {
        if (avatar && OptionsBinding.Instance.Options.GetInt("CastModeInputType") == 0)
        {
            autoAimedTarget = null;

            avatar.SetCastMode(false);
            UIManager.Instance.GetElement<UI_SkillQuickSlotBar>().SetCastMode(false);
            SetEnableJoystickMap(false);
        }
    }
    #endregion

    //=========================================================================
    #region Player Own system
    //=========================================================================
    void Update()
    {
        // Nothing runs until SetPlayerObject has supplied a player that carries a PlayerAvatar.
        if (!playerObject || !avatar)
            return;

        // Mouse processing is chosen by the control scheme name. mouse_world_pos stays zero when
        // the scheme is not keyboard and mouse, or when no GameCamera exists.
        bool process_with_mouse = playerInput.currentControlScheme.Equals(KeyboardAndMouseScheme);
        Vector2 mouse_world_pos = default;

        if (process_with_mouse)
        {
            mouse_world_pos = GameCamera.Instance
                ? GameCamera.Instance.Camera.ScreenToWorldPoint(aimInput)
                : Vector2.zero;
        }

        // A null CurrentControlStack means no UI panel holds control, and the whole class relies
        // on that. noUIOpened stays true when there is no UIManager at all.
        bool noUIOpened = true;

        if (UIManager.Instance)
        {
            noUIOpened = UIManager.Instance.CurrentControlStack == null;

            if (noUIOpened)
                UI_Cursor.Current.SetCursorType(UI_Cursor.ECursorType.InGameCursor);
            else
                UI_Cursor.Current.SetCursorType(UI_Cursor.ECursorType.UICursor);

            // Interaction is allowed only while no UI is open and the avatar is alive.
            if (interactableChecker)
                interactableChecker.canDoInteractive = UIManager.Instance.CurrentControlStack == null && !avatar.IsDead;
        }

        // These test cheats are read only while no UI panel holds control.
        if (isTestMode && UIManager.Instance.CurrentControlStack == null)
        {
            if (Keyboard.current.semicolonKey.wasPressedThisFrame)
            {
                GameLogWriter.Instance.WriteLog("[Test Mode Cheat] Kill all emeny", Color.white);

                // The list is walked from the end so indices stay valid if a killed unit is
                // removed from AllCreatures during ApplyDamage. Only living units whose relation
                // to the player's faction is Hostile are hit.
                for (int i = CombatManager.Instance.AllCreatures.Count - 1; i >= 0; i--)
                {
                    UnitAvatar unitAvatar = CombatManager.Instance.AllCreatures[i];

                    if ((bool)unitAvatar)
                    {
                        if (unitAvatar.IsDead)
                            continue;

                        if (RuntimeFactionManager.Instance.GetRelationBehaviour(unitAvatar.faction, avatar.faction, unitAvatar.attackableTargetSelector)
                        != FactionRelationBehaviour.EInteractionBehaviour.Hostile)
                            continue;

                        unitAvatar.ApplyDamage(
                            DamageInstance.GetDamage(
                                default,
                                null,
                                unitAvatar.transform.position,
                                4294967295L,
                                10_000_000,
                                EDamageType.Fall,
                                EDamageFromType.None,
                                default,
                                5,
                                1f)
                            );
                    }
                }
            }

            // This calls StartStun(1) on every living hostile unit, using the same filter as the
            // kill cheat.
            if (Keyboard.current.rightBracketKey.wasPressedThisFrame)
            {
                GameLogWriter.Instance.WriteLog("[Test Mode Cheat] Stun all emeny", Color.white);

                for (int i = CombatManager.Instance.AllCreatures.Count - 1; i >= 0; i--)
                {
                    UnitAvatar unitAvatar = CombatManager.Instance.AllCreatures[i];

                    if ((bool)unitAvatar)
                    {
                        if (unitAvatar.IsDead)
                            continue;

                        if (RuntimeFactionManager.Instance.GetRelationBehaviour(unitAvatar.faction, avatar.faction, unitAvatar.attackableTargetSelector)
                        != FactionRelationBehaviour.EInteractionBehaviour.Hostile)
                            continue;

                        unitAvatar.StartStun(1);
                    }
                }
            }

            if (Keyboard.current.quoteKey.wasPressedThisFrame)
            {
                avatar.HealPercent(100, false);
                GameLogWriter.Instance.WriteLog("[Test Mode Cheat] 100% Heal", Color.white);
            }
        }

        // This records whether the avatar moved this frame. The mouse aim branch below uses it
        // when no weapon is held.
        var processPlayerMove = false;

        // Movement needs an unblocked avatar, a fader in FadeIn or FadeEnd, no open UI and an
        // input longer than 0.4. Example: a stick at (0.3, 0.2) has a squared length of 0.13,
        // which is under 0.16, so the avatar is stopped instead of moved. While BlockAvatarInput
        // is true, neither Move nor Stop is called here.
        if (BlockAvatarInput == false)
        {
            if (ValidateScreenFader_PlayerMove() && noUIOpened && moveInput.sqrMagnitude > 0.4f * 0.4f)
            {
                avatar.localDataStorage.Move(moveInput);
                processPlayerMove = true;
            }
            else
                avatar.localDataStorage.Stop();
        }

        // Target search and aim resolution run only with no UI open. Otherwise the aim object
        // keeps its last position.
        if (noUIOpened && UIManager.Instance)
        {
            // Each tick clears the previous target on this class and on the cursor, then sets the
            // cursor's visibility and searches again. A target that dies or leaves range is
            // therefore dropped within one period.
            if (autoAimRefreshTimer.Update(Time.deltaTime))
            {
                autoAimedTarget = null;
                UIManager.Instance.GetElement<UI_TargetingCursor>().SetTarget(null);

                // This is true if any weapon quick slot holds a Magic or Active entry. It affects
                // only cursor visibility.
                bool isMagicQuickslotOccupied = false;

                if (integratedActionController)
                {
                    for (int i = 0; i < integratedActionController.quickSlotsWeapon.Length; i++)
                    {
                        if (integratedActionController.quickSlotsWeapon[i].Type == QuickSlotType.Magic ||
                        integratedActionController.quickSlotsWeapon[i].Type == QuickSlotType.Active)
                        {
                            isMagicQuickslotOccupied = true;
                            break;
                        }
                    }
                }


                // The && binds before the ||, so the first test is "avatar exists and cast mode is
                // on". The auto-aim cursor shows in that case or with a ranged weapon, and a plain
                // cursor shows when magic is only slotted.
                if (avatar && avatar.activeMagicCastModeClientside || // 마법 사용
                (weaponController && weaponController.currentWeapon && weaponController.currentWeapon.isRangedWeapon)) // 원거리 무기로 사격
                {
                    UIManager.Instance.GetElement<UI_TargetingCursor>().SetVisible(true, autoAim: true);
                }
                else if (isMagicQuickslotOccupied) // 마법을 단축키에 등록해 둔 경우
                    UIManager.Instance.GetElement<UI_TargetingCursor>().SetVisible(true, autoAim: false);
                else
                    UIManager.Instance.GetElement<UI_TargetingCursor>().SetVisible(false);

                // Mouse aim assist needs the KeyboardAimSupport option set to 1. It picks the
                // nearest hostile within 2 units of the cursor, a squared radius of 4.
                if (process_with_mouse)
                {
                    if (OptionsBinding.Instance && OptionsBinding.Instance.Options.GetInt("KeyboardAimSupport") == 1)
                        autoAimedTarget = SearchTargetNearestPoint(avatar, mouse_world_pos, 2 * 2);
                }
                else
                {
                    // Gamepad aim assist is on by default, because GetInt falls back to 1. A
                    // deflected aim stick picks the unit best aligned with it. If none is found,
                    // the nearest hostile within 10 units of the avatar is used. Example: a stick
                    // at (0.2, 0.3) has a squared length of 0.13 and is ignored, so only the
                    // radius search runs.
                    if (OptionsBinding.Instance && OptionsBinding.Instance.Options.GetInt("GamepadAimSupport", 1) == 1)
                    {
                        if (aimInput.sqrMagnitude > 0.4f * 0.4f)
                            autoAimedTarget = SearchTargetNearestAngle(avatar, aimInput);

                        if (!autoAimedTarget)// 범용 타겟
                            autoAimedTarget = SearchTargetNearestPoint(avatar, avatar.transform.position, 10 * 10);
                    }
                }

                if ((bool)autoAimedTarget)
                {
                    UIManager.Instance.GetElement<UI_TargetingCursor>().SetTarget(autoAimedTarget);
                }
            }

            //1. 자동 조준
            if (autoAimedTarget && UIManager.Instance.GetElement<UI_TargetingCursor>().AutoAiming)
            {
                // Auto-aim overrides manual aim only while the cursor reports AutoAiming. The aim
                // direction then becomes the offset from the avatar to the target.
                avatar.NetworkaimObject.transform.position = autoAimedTarget.transform.position;
                aimedDiretion = autoAimedTarget.transform.position - avatar.transform.position;
            }
            else if (process_with_mouse)
            {
                // With a weapon, the mouse point is used directly, so aimedDiretion can be several
                // units long. Without one, aim follows movement and is left where it was while the
                // avatar stands still.
                if (weaponController.HasWeapon())
                {
                    avatar.NetworkaimObject.transform.position = mouse_world_pos;
                    aimedDiretion = mouse_world_pos - (Vector2)avatar.transform.position;
                }
                else
                {
                    if (processPlayerMove)
                    {
                        avatar.NetworkaimObject.transform.position = avatar.transform.position + (Vector3)moveInput;
                        aimedDiretion = moveInput;
                    }
                }
            }
            else
            {
                // The gamepad order is aim stick first, then move stick, each past the 0.4 dead
                // zone. With both idle, the aim object is placed again at the avatar plus the last
                // direction, so it keeps following the avatar.
                if (aimInput.sqrMagnitude > 0.4f * 0.4f)
                {
                    avatar.NetworkaimObject.transform.position = avatar.transform.position + (Vector3)aimInput;
                    aimedDiretion = aimInput;
                }
                else if (moveInput.sqrMagnitude > 0.4f * 0.4f)
                {
                    avatar.NetworkaimObject.transform.position = avatar.transform.position + (Vector3)moveInput;
                    aimedDiretion = moveInput;
                }
                else
                    avatar.NetworkaimObject.transform.position = avatar.transform.position + (Vector3)aimedDiretion;
            }
        }

        // The fire, sub-fire, reload, ping and quick-cast handlers read this to decide whether a
        // press lands on UI instead of the game.
        if (EventSystem.current && EventSystem.current.IsPointerOverGameObject())
            isAnyUIHovered = true;
        else
            isAnyUIHovered = false;
    }
    #endregion

    //=========================================================================
    #region Player Input Mapping
    //=========================================================================
    public void SetPlayerObject(GameObject target)
    {
        // This caches the player's components, and gameplay input has no effect until it has been
        // called. InteractableChecker is searched for in children, and the rest on the object
        // itself.
        playerObject = target;
        CombatBehaviour = playerObject.GetComponent<CombatBehaviour>();
        avatar = playerObject.GetComponent<PlayerAvatar>();
        connectSpawner = playerObject.GetComponent<PlayerSpawner>();
        playerLevelController = playerObject.GetComponent<LevelController>();
        skillController = playerObject.GetComponent<SkillController>();
        weaponController = playerObject.GetComponent<WeaponControllerSimple>();
        itemController = playerObject.GetComponent<ItemController>();
        localDataStorage = playerObject.GetComponent<PlayerLocalDataStorage>();
        integratedActionController = playerObject.GetComponent<IntegratedActionController>();
        interactableChecker = playerObject.GetComponentInChildren<InteractableChecker>();
    }

    /// <summary>
    /// This only stores the vector. Update applies the dead zone and moves the avatar.
    /// </summary>
    public void HandleOnMove(InputAction.CallbackContext input)
    {
        if (!enabled) return;

        moveInput = input.ReadValue<Vector2>();
    }

    /// <summary>
    /// This stores the raw value for Update. Under keyboard and mouse it is a screen position, not
    /// a direction.
    /// </summary>
    public void HandleOnAim(InputAction.CallbackContext input)
    {
        if (!enabled) return;

        aimInput = input.ReadValue<Vector2>();
    }

    /// <summary>
    /// A dash needs a press, no open UI, an allowed fader state and no block. The position passed
    /// to Dash is the avatar position plus aimedDiretion, so it lies as far away as the current aim
    /// is long. With mouse aim five units away, it is five units away. Every other case stops the
    /// running countdown. That includes a release and an active joystick magic map, which counts as
    /// not pressed.
    /// </summary>
    public void HandleOnDash(InputAction.CallbackContext input)
    {
        if (!enabled) return;

        if (!playerObject)
            return;

        var isInputPressed = !joystiockMagicMapEnabled && input.action != null && input.action.IsPressed();

        if (UIManager.Instance.CurrentControlStack != null)
        {
            localDataStorage.StopRunningCountdown();
            return;
        }

        if (!ValidateScreenFader_PlayerMove() || BlockAvatarInput)
        {
            localDataStorage.StopRunningCountdown();
            return;
        }

        // An aim shorter than 0.1 (a squared length under 0.01) produces no dash and leaves the
        // countdown as it was.
        if (isInputPressed)
        {
            // 회피 방향
            if (aimedDiretion.sqrMagnitude < 0.01f)
                return;

            Vector3 dashMovePosition = avatar.transform.position + (Vector3)aimedDiretion;
            avatar.Dash(dashMovePosition);

            localDataStorage.StartRunningCountdown();
        }
        else
            localDataStorage.StopRunningCountdown();
    }

    /// <summary>
    /// Release handling comes before any UI check, so a release always stops a cast: the current
    /// quick slot in cast mode, or the basic attack otherwise. With UI open, a press skips every
    /// open conversation, cutscene and speech bubble, each checked on its own. A release clicks the
    /// world map or binds the basic-attack slot. With no UI open, a press casts unless the pointer
    /// is over UI, whatever the device.
    /// </summary>
    public void HandleOnFire(InputAction.CallbackContext input)
    {
        if (!enabled) return;

        if (!playerObject)
            return;

        // Empty contexts from SetEnableJoystickMap have no action, so they read as neither pressed
        // nor released.
        var isInputPressed = input.action != null && input.action.IsPressed();
        var isInputReleased = input.action != null && input.action.WasReleasedThisFrame();

        if (!isInputPressed)
        {
            if (avatar.activeMagicCastModeClientside)
            {
                integratedActionController.CastStop(currentQuickSlotIdx);
            }
            else
                integratedActionController.CastStop((int)QuickSlotIdx.BasicAttack);
        }


        if (UIManager.Instance.CurrentControlStack != null)
        {
            if (isInputPressed)
            {
                var conversationPanel = UIManager.Instance.GetElement<UI_ConversationPanel>();
                // 대화 넘기기
                if (conversationPanel.IsOpened)
                    conversationPanel.SkipRequest();

                var cutsceneConversation = UIManager.Instance.GetElement<UI_CutSceneConversationEventPanel>();

                if (cutsceneConversation.IsOpened)
                {
                    Debug.Log("Skip Button");
                    cutsceneConversation.SkipRequest();
                }

                if (NetworkCutScenePlayer.CurrentPlayingServerside)
                    NetworkCutScenePlayer.CurrentPlayingServerside.SkipRequest();

                if (SImpleConversationProp.CurrentConversationProp)
                    SImpleConversationProp.CurrentConversationProp.SkipCurrentSpeechBubble();
            }

            if (isInputReleased) //지도 클릭 처리
                if (UIManager.Instance.GetElement<UI_NewWorldMapPanel>().IsOpened)
                    avatar.RequestWorldMapMouseClick();

            if (isInputReleased) //퀵슬롯 슬롯 세팅 
            {
                // The mouse flag comes from the path of the triggering control, so a gamepad
                // button release binds with false.
                bool isMouseInput = (input.control != null &&
                (input.control.path.Contains("Mouse/left") ||
                input.control.path.Contains("Mouse/right")));

                // Only the first character status panel found in the stack receives the binding.
                foreach (var item in UIManager.Instance.CurrentControlStack)
                {
                    if (item is UI_CharacterStatusPanel cs)
                    {
                        cs.BindQuickSkill((int)QuickSlotIdx.BasicAttack, isMouseInput);
                        break;
                    }
                }
            }

            // Any open UI consumes the input here, so nothing below it casts.
            return;
        }

        if (!ValidateScreenFader_PlayerMove() || BlockAvatarInput)
            return;

        if (isInputPressed)
            if (!isAnyUIHovered)
            {
                if (avatar.activeMagicCastModeClientside)
                    Cast(currentQuickSlotIdx);
                else
                    integratedActionController.Cast((int)QuickSlotIdx.BasicAttack, GetAimedPosition(), autoAimedTarget);
            }
    }

    /// <summary>
    /// A ping is created on release, and only with nothing open, no hovered UI, an allowed fader
    /// state and no block.
    /// </summary>
    public void HandleOnPing(InputAction.CallbackContext input)
    {
        if (!enabled) return;

        if (!playerObject)
            return;

        bool isInputPressed = input.action.IsPressed();
        bool isInputReleased = input.action.WasReleasedThisFrame();

        if (!ValidateScreenFader_PlayerMove() || UIManager.Instance.CurrentControlStack != null || isAnyUIHovered)
            return;

        if (BlockAvatarInput)
            return;

        if (isInputReleased)
            connectSpawner.CreateMultiplayPing();
    }

    /// <summary>
    /// This has the same shape as HandleOnFire for the BasicAttack2 slot, without the dialog
    /// skipping. Over hovered UI, only controls whose path contains Mouse are held back, so a
    /// gamepad button still casts.
    /// </summary>
    public void HandleOnSubFire(InputAction.CallbackContext input)
    {
        if (!enabled) return;

        if (!playerObject)
            return;

        var isInputPressed = input.action != null && input.action.IsPressed();
        var isInputReleased = input.action != null && input.action.WasReleasedThisFrame();

        if (!isInputPressed)
            integratedActionController.CastStop((int)QuickSlotIdx.BasicAttack2);

        if (UIManager.Instance.CurrentControlStack != null)
        {
            if (isInputReleased) //퀵슬롯 슬롯 세팅 
            {
                var isMouseInput = (input.control != null &&
                (input.control.path.Contains("Mouse/left") ||
                input.control.path.Contains("Mouse/right")));

                foreach (var item in UIManager.Instance.CurrentControlStack)
                {
                    if (item is UI_CharacterStatusPanel cs)
                    {
                        cs.BindQuickSkill((int)QuickSlotIdx.BasicAttack2, isMouseInput);
                        break;
                    }
                }
            }


            return;
        }

        if (!ValidateScreenFader_PlayerMove() || BlockAvatarInput)
            return;

        if (isInputPressed)
            if (!isAnyUIHovered || !(input.control != null && input.control.path.Contains("Mouse"))) //UI와 중첩되었을 때 마우스 조작은 UI 먼저
            {
                integratedActionController.Cast((int)QuickSlotIdx.BasicAttack2, GetAimedPosition(), autoAimedTarget);
            }
    }

    /// <summary>
    /// This works on BasicAttack3 and does no slot binding while UI is open. Each press calls
    /// CastStop before Cast. Over UI, only the left and right mouse button paths are held back,
    /// while sub-fire holds back any mouse path.
    /// </summary>
    public void HandleOnReload(InputAction.CallbackContext input)
    {
        if (!enabled) return;

        if (!playerObject)
            return;

        var isInputPressed = input.action != null && input.action.IsPressed();

        if (!isInputPressed)
            integratedActionController.CastStop((int)QuickSlotIdx.BasicAttack3);

        if (UIManager.Instance.CurrentControlStack != null)
            return;

        if (!ValidateScreenFader_PlayerMove() || BlockAvatarInput)
            return;

        if (isInputPressed)
            if (!isAnyUIHovered || !(input.control != null &&
            (input.control.path.Contains("Mouse/left") ||
            input.control.path.Contains("Mouse/right")))) //UI와 중첩되었을 때 마우스 조작은 UI 먼저
            {
                integratedActionController.CastStop((int)QuickSlotIdx.BasicAttack3);
                integratedActionController.Cast((int)QuickSlotIdx.BasicAttack3, GetAimedPosition(), autoAimedTarget);
            }
    }

    //inputType => 0 홀드, 1 토글
    public void HandleOnActivateCastMode(InputAction.CallbackContext input)
    {
        // Any open UI forces hold behaviour and then cancels cast mode, except when the character
        // status panel is open and the shop is not. In hold mode the cast state follows whether
        // the button is pressed. In toggle mode it flips only on performed. Turning cast mode off
        // stops every quick slot, and turning it on stops the three basic-attack slots. On
        // Gamepad, the joystick map follows the cast state and the bar display is not updated.
        if (!enabled) return;

        if (!playerObject)
            return;

        var castModeType = OptionsBinding.Instance.Options.GetInt("CastModeInputType");
        // This counts AllControlStack, so any panel anywhere in the stack counts as open.
        var isAnyUIOpened = UIManager.Instance.AllControlStack.Count > 0;

        if (isAnyUIOpened)
        {
            castModeType = 0;//알 수 없는 조작은 홀드로 처리

            if (UIManager.Instance.GetElement<UI_CharacterStatusPanel>().IsOpened &&
                UIManager.Instance.GetElement<UI_ShopPanel>().IsOpened == false)
                isAnyUIOpened = false;
        }

        if (isAnyUIOpened)
        {
            autoAimedTarget = null;

            avatar.SetCastMode(false);
            SetEnableJoystickMap(false);
            UIManager.Instance.GetElement<UI_SkillQuickSlotBar>().SetCastMode(false);

            return;
        }

        if (castModeType == 0)
        {
            if (input.action.IsPressed())
                avatar.SetCastMode(true);
            else
                avatar.SetCastMode(false);

            if (!avatar.activeMagicCastModeClientside)
            {
                for (int i = 0; i < integratedActionController.quickSlots.Length; i++)
                    integratedActionController.CastStop(i);
            }
            else
            {
                integratedActionController.CastStop((int)QuickSlotIdx.BasicAttack);
                integratedActionController.CastStop((int)QuickSlotIdx.BasicAttack2);
                integratedActionController.CastStop((int)QuickSlotIdx.BasicAttack3);
            }
        }
        else if (input.performed)
        {
            avatar.SetCastMode(!avatar.activeMagicCastModeClientside);

            if (!avatar.activeMagicCastModeClientside)
            {
                for (int i = 0; i < integratedActionController.quickSlots.Length; i++)
                    integratedActionController.CastStop(i);
            }
            else
            {
                integratedActionController.CastStop((int)QuickSlotIdx.BasicAttack);
                integratedActionController.CastStop((int)QuickSlotIdx.BasicAttack2);
                integratedActionController.CastStop((int)QuickSlotIdx.BasicAttack3);
            }
        }

        if (playerInput.currentControlScheme == GamepadScheme)
        {
            SetEnableJoystickMap(avatar.activeMagicCastModeClientside);
            return;
        }

        UIManager.Instance.GetElement<UI_SkillQuickSlotBar>().SetCastMode(avatar.activeMagicCastModeClientside);
    } //active magic cast mode

    /// <summary>
    /// This resets the auto-aim target, cast mode, the joystick map and the bar display to off. The
    /// avatar is checked because it may not be bound yet.
    /// </summary>
    public void UpdateCastModeJoystickMap(PlayerInput input)
    {
        autoAimedTarget = null;
        autoAimRefreshTimer.SetTimer(999); //갱신을 바로 함

        if (avatar)
            avatar.SetCastMode(false);

        SetEnableJoystickMap(false);
        UIManager.Instance.GetElement<UI_SkillQuickSlotBar>().SetCastMode(false);
    }

    /// <summary>
    /// This casts slot idx at the aim point resolved in Update, with the current auto-aim target.
    /// </summary>
    void Cast(int idx)
    {
        integratedActionController.Cast(idx, GetAimedPosition(), autoAimedTarget);
    }

    void Cast1(Vector2 direction)
    {
        integratedActionController.Cast(0, GetAimedPosition(), autoAimedTarget);
    }

    void Cast2(Vector2 direction)
    {
        integratedActionController.Cast(1, GetAimedPosition(), autoAimedTarget);
    }

    void Cast3(Vector2 direction)
    {
        integratedActionController.Cast(2, GetAimedPosition(), autoAimedTarget);
    }

    void Cast4(Vector2 direction)
    {
        integratedActionController.Cast(3, GetAimedPosition(), autoAimedTarget);
    }

    void Cast5(Vector2 direction)
    {
        integratedActionController.Cast(4, GetAimedPosition(), autoAimedTarget);
    }

    void Cast6(Vector2 direction)
    {
        integratedActionController.Cast(5, GetAimedPosition(), autoAimedTarget);
    }

    void Cast7(Vector2 direction)
    {
        integratedActionController.Cast(6, GetAimedPosition(), autoAimedTarget);
    }

    void Cast8(Vector2 direction)
    {
        integratedActionController.Cast(7, GetAimedPosition(), autoAimedTarget);
    }

    /// <summary>
    /// This handles keyboard quick slot 0, and the seven handlers after it differ only in the slot
    /// index, 1 to 7. A release stops the slot before any UI check. With UI open, a release binds
    /// slot 0 in the character status panel, flagged as mouse when the control path is a left or
    /// right mouse button. Otherwise a press casts unless a mouse control is pressed over UI, and
    /// cast mode is not required.
    /// </summary>
    public void HandleOnQuickCast1(InputAction.CallbackContext input)
    {
        if (!enabled) return;

        if (!playerObject)
            return;

        bool isInputPressed = input.action != null && input.action.IsPressed();
        bool isInputReleased = input.action != null && input.action.WasReleasedThisFrame();

        if (!isInputPressed)
            integratedActionController.CastStop(0);

        if (UIManager.Instance.CurrentControlStack != null)
        {
            if (isInputReleased) //퀵슬롯 슬롯 세팅 
            {
                bool isMouseInput = (input.control != null &&
                (input.control.path.Contains("Mouse/left") ||
                input.control.path.Contains("Mouse/right")));

                foreach (var item in UIManager.Instance.CurrentControlStack)
                {
                    if (item is UI_CharacterStatusPanel cs)
                    {
                        cs.BindQuickSkill(0, isMouseInput);
                        break;
                    }
                }
            }

            return;
        }

        if (!ValidateScreenFader_PlayerMove() || BlockAvatarInput)
            return;

        if (isInputPressed)
            if (!isAnyUIHovered || !(input.control != null && input.control.path.Contains("Mouse"))) //UI와 중첩되었을 때 마우스 조작은 UI 먼저
            {
                integratedActionController.Cast(0, GetAimedPosition(), autoAimedTarget);
            }
    }

    /// <summary>
    /// This is the slot 1 version of HandleOnQuickCast1.
    /// </summary>
    public void HandleOnQuickCast2(InputAction.CallbackContext input)
    {
        if (!enabled) return;

        if (!playerObject)
            return;

        bool isInputPressed = input.action != null && input.action.IsPressed();
        bool isInputReleased = input.action != null && input.action.WasReleasedThisFrame();

        if (!isInputPressed)
            integratedActionController.CastStop(1);

        if (UIManager.Instance.CurrentControlStack != null)
        {
            if (isInputReleased) //퀵슬롯 슬롯 세팅 
            {
                var isMouseInput = (input.control != null &&
                (input.control.path.Contains("Mouse/left") ||
                input.control.path.Contains("Mouse/right")));

                foreach (var item in UIManager.Instance.CurrentControlStack)
                {
                    if (item is UI_CharacterStatusPanel cs)
                    {
                        cs.BindQuickSkill(1, isMouseInput);
                        break;
                    }
                }
            }

            return;
        }

        if (!ValidateScreenFader_PlayerMove() || BlockAvatarInput)
            return;

        if (isInputPressed)
            if (!isAnyUIHovered || !(input.control != null && input.control.path.Contains("Mouse"))) //UI와 중첩되었을 때 마우스 조작은 UI 먼저
            {
                integratedActionController.Cast(1, GetAimedPosition(), autoAimedTarget);
            }
    }

    /// <summary>
    /// This is the slot 2 version of HandleOnQuickCast1.
    /// </summary>
    public void HandleOnQuickCast3(InputAction.CallbackContext input)
    {
        if (!enabled) return;

        if (!playerObject)
            return;

        bool isInputPressed = input.action != null && input.action.IsPressed();
        bool isInputReleased = input.action != null && input.action.WasReleasedThisFrame();

        if (!isInputPressed)
            integratedActionController.CastStop(2);

        if (UIManager.Instance.CurrentControlStack != null)
        {
            if (isInputReleased) //퀵슬롯 슬롯 세팅 
            {
                var isMouseInput = (input.control != null &&
                (input.control.path.Contains("Mouse/left") ||
                input.control.path.Contains("Mouse/right")));

                foreach (var item in UIManager.Instance.CurrentControlStack)
                {
                    if (item is UI_CharacterStatusPanel cs)
                    {
                        cs.BindQuickSkill(2, isMouseInput);
                        break;
                    }
                }
            }

            return;
        }

        if (!ValidateScreenFader_PlayerMove() || BlockAvatarInput)
            return;

        if (isInputPressed)
            if (!isAnyUIHovered || !(input.control != null && input.control.path.Contains("Mouse"))) //UI와 중첩되었을 때 마우스 조작은 UI 먼저
            {
                integratedActionController.Cast(2, GetAimedPosition(), autoAimedTarget);
            }
    }

    /// <summary>
    /// This is the slot 3 version of HandleOnQuickCast1.
    /// </summary>
    public void HandleOnQuickCast4(InputAction.CallbackContext input)
    {
        if (!enabled) return;

        if (!playerObject)
            return;

        bool isInputPressed = input.action != null && input.action.IsPressed();
        bool isInputReleased = input.action != null && input.action.WasReleasedThisFrame();

        if (!isInputPressed)
            integratedActionController.CastStop(3);

        if (UIManager.Instance.CurrentControlStack != null)
        {
            if (isInputReleased) //퀵슬롯 슬롯 세팅 
            {
                var isMouseInput = (input.control != null &&
                (input.control.path.Contains("Mouse/left") ||
                input.control.path.Contains("Mouse/right")));

                foreach (var item in UIManager.Instance.CurrentControlStack)
                {
                    if (item is UI_CharacterStatusPanel cs)
                    {
                        cs.BindQuickSkill(3, isMouseInput);
                        break;
                    }
                }
            }

            return;
        }

        if (!ValidateScreenFader_PlayerMove() || BlockAvatarInput)
            return;

        if (isInputPressed)
            if (!isAnyUIHovered || !(input.control != null && input.control.path.Contains("Mouse"))) //UI와 중첩되었을 때 마우스 조작은 UI 먼저
            {
                integratedActionController.Cast(3, GetAimedPosition(), autoAimedTarget);
            }
    }

    /// <summary>
    /// This is the slot 4 version of HandleOnQuickCast1.
    /// </summary>
    public void HandleOnQuickCast5(InputAction.CallbackContext input)
    {
        if (!enabled) return;

        if (!playerObject)
            return;

        bool isInputPressed = input.action != null && input.action.IsPressed();
        bool isInputReleased = input.action != null && input.action.WasReleasedThisFrame();

        if (!isInputPressed)
            integratedActionController.CastStop(4);

        if (UIManager.Instance.CurrentControlStack != null)
        {
            if (isInputReleased) //퀵슬롯 슬롯 세팅 
            {
                var isMouseInput = (input.control != null &&
                (input.control.path.Contains("Mouse/left") ||
                input.control.path.Contains("Mouse/right")));

                foreach (var item in UIManager.Instance.CurrentControlStack)
                {
                    if (item is UI_CharacterStatusPanel cs)
                    {
                        cs.BindQuickSkill(4, isMouseInput);
                        break;
                    }
                }
            }

            return;
        }

        if (!ValidateScreenFader_PlayerMove() || BlockAvatarInput)
            return;

        if (isInputPressed)
            if (!isAnyUIHovered || !(input.control != null && input.control.path.Contains("Mouse"))) //UI와 중첩되었을 때 마우스 조작은 UI 먼저
            {
                integratedActionController.Cast(4, GetAimedPosition(), autoAimedTarget);
            }
    }

    /// <summary>
    /// This is the slot 5 version of HandleOnQuickCast1.
    /// </summary>
    public void HandleOnQuickCast6(InputAction.CallbackContext input)
    {
        if (!enabled) return;

        if (!playerObject)
            return;

        bool isInputPressed = input.action != null && input.action.IsPressed();
        bool isInputReleased = input.action != null && input.action.WasReleasedThisFrame();

        if (!isInputPressed)
            integratedActionController.CastStop(5);

        if (UIManager.Instance.CurrentControlStack != null)
        {
            if (isInputReleased) //퀵슬롯 슬롯 세팅 
            {
                var isMouseInput = (input.control != null &&
                (input.control.path.Contains("Mouse/left") ||
                input.control.path.Contains("Mouse/right")));

                foreach (var item in UIManager.Instance.CurrentControlStack)
                {
                    if (item is UI_CharacterStatusPanel cs)
                    {
                        cs.BindQuickSkill(5, isMouseInput);
                        break;
                    }
                }
            }

            return;
        }

        if (!ValidateScreenFader_PlayerMove() || BlockAvatarInput)
            return;

        if (isInputPressed)
            if (!isAnyUIHovered || !(input.control != null && input.control.path.Contains("Mouse"))) //UI와 중첩되었을 때 마우스 조작은 UI 먼저
            {
                integratedActionController.Cast(5, GetAimedPosition(), autoAimedTarget);
            }
    }

    /// <summary>
    /// This is the slot 6 version of HandleOnQuickCast1.
    /// </summary>
    public void HandleOnQuickCast7(InputAction.CallbackContext input)
    {
        if (!enabled) return;

        if (!playerObject)
            return;

        bool isInputPressed = input.action != null && input.action.IsPressed();
        bool isInputReleased = input.action != null && input.action.WasReleasedThisFrame();

        if (!isInputPressed)
            integratedActionController.CastStop(6);

        if (UIManager.Instance.CurrentControlStack != null)
        {
            if (isInputReleased) //퀵슬롯 슬롯 세팅 
            {
                var isMouseInput = (input.control != null &&
                (input.control.path.Contains("Mouse/left") ||
                input.control.path.Contains("Mouse/right")));

                foreach (var item in UIManager.Instance.CurrentControlStack)
                {
                    if (item is UI_CharacterStatusPanel cs)
                    {
                        cs.BindQuickSkill(6, isMouseInput);
                        break;
                    }
                }
            }

            return;
        }

        if (!ValidateScreenFader_PlayerMove() || BlockAvatarInput)
            return;

        if (isInputPressed)
            if (!isAnyUIHovered || !(input.control != null && input.control.path.Contains("Mouse"))) //UI와 중첩되었을 때 마우스 조작은 UI 먼저
            {
                integratedActionController.Cast(6, GetAimedPosition(), autoAimedTarget);
            }
    }

    /// <summary>
    /// This is the slot 7 version of HandleOnQuickCast1.
    /// </summary>
    public void HandleOnQuickCast8(InputAction.CallbackContext input)
    {
        if (!enabled) return;

        if (!playerObject)
            return;

        bool isInputPressed = input.action != null && input.action.IsPressed();
        bool isInputReleased = input.action != null && input.action.WasReleasedThisFrame();

        if (!isInputPressed)
            integratedActionController.CastStop(7);

        if (UIManager.Instance.CurrentControlStack != null)
        {
            if (isInputReleased) //퀵슬롯 슬롯 세팅 
            {
                var isMouseInput = (input.control != null &&
                (input.control.path.Contains("Mouse/left") ||
                input.control.path.Contains("Mouse/right")));

                foreach (var item in UIManager.Instance.CurrentControlStack)
                {
                    if (item is UI_CharacterStatusPanel cs)
                    {
                        cs.BindQuickSkill(7, isMouseInput);
                        break;
                    }
                }
            }

            return;
        }

        if (!ValidateScreenFader_PlayerMove() || BlockAvatarInput)
            return;

        if (isInputPressed)
            if (!isAnyUIHovered || !(input.control != null && input.control.path.Contains("Mouse"))) //UI와 중첩되었을 때 마우스 조작은 UI 먼저
            {
                integratedActionController.Cast(7, GetAimedPosition(), autoAimedTarget);
            }
    }

    /// <summary>
    /// This is gamepad cast-mode slot 0. It is guarded by the joystick map flag instead of enabled,
    /// so it also runs for the empty contexts SetEnableJoystickMap sends while the flag is still
    /// true. Binding happens on press, not release, and always with the mouse flag false. A press
    /// casts only while cast mode is on, and it also clicks slot 0 on the quick-slot bar.
    /// </summary>
    public void HandleOnQuickCast1J(InputAction.CallbackContext input)
    {
        if (!joystiockMagicMapEnabled) return;

        var isInputPressed = input.action != null && input.action.IsPressed();

        if (!isInputPressed)
            integratedActionController.CastStop(0);

        if (UIManager.Instance.CurrentControlStack != null)
        {
            if (isInputPressed)
            {
                foreach (var item in UIManager.Instance.CurrentControlStack)
                {
                    if (item is UI_CharacterStatusPanel cs)
                    {
                        cs.BindQuickSkill(0, false);
                        break;
                    }
                }
            }

            return;
        }

        if (!ValidateScreenFader_PlayerMove() || BlockAvatarInput)
            return;

        if (isInputPressed)
        {
            if (avatar.activeMagicCastModeClientside)
            {
                Cast(0);
                UIManager.Instance.GetElement<UI_SkillQuickSlotBar>().Click(0);
            }
        }
    }

    /// <summary>
    /// This is the slot 1 version of HandleOnQuickCast1J.
    /// </summary>
    public void HandleOnQuickCast2J(InputAction.CallbackContext input)
    {
        if (!joystiockMagicMapEnabled) return;

        var isInputPressed = input.action != null && input.action.IsPressed();

        if (!isInputPressed)
            integratedActionController.CastStop(1);

        if (UIManager.Instance.CurrentControlStack != null)
        {
            if (isInputPressed)
            {
                foreach (var item in UIManager.Instance.CurrentControlStack)
                {
                    if (item is UI_CharacterStatusPanel cs)
                    {
                        cs.BindQuickSkill(1, false);
                        break;
                    }
                }
            }

            return;
        }

        if (!ValidateScreenFader_PlayerMove() || BlockAvatarInput)
            return;

        if (isInputPressed)
        {
            if (avatar.activeMagicCastModeClientside)
            {
                Cast(1);
                UIManager.Instance.GetElement<UI_SkillQuickSlotBar>().Click(1);
            }
        }
    }

    /// <summary>
    /// This is the slot 2 version of HandleOnQuickCast1J.
    /// </summary>
    public void HandleOnQuickCast3J(InputAction.CallbackContext input)
    {
        if (!joystiockMagicMapEnabled) return;

        var isInputPressed = input.action != null && input.action.IsPressed();

        if (!isInputPressed)
            integratedActionController.CastStop(2);

        if (UIManager.Instance.CurrentControlStack != null)
        {
            if (isInputPressed)
            {
                foreach (var item in UIManager.Instance.CurrentControlStack)
                {
                    if (item is UI_CharacterStatusPanel cs)
                    {
                        cs.BindQuickSkill(2, false);
                        break;
                    }
                }
            }

            return;
        }

        if (!ValidateScreenFader_PlayerMove() || BlockAvatarInput)
            return;

        if (isInputPressed)
        {
            if (avatar.activeMagicCastModeClientside)
            {
                Cast(2);
                UIManager.Instance.GetElement<UI_SkillQuickSlotBar>().Click(2);
            }
        }
    }

    /// <summary>
    /// This is the slot 3 version of HandleOnQuickCast1J.
    /// </summary>
    public void HandleOnQuickCast4J(InputAction.CallbackContext input)
    {
        if (!joystiockMagicMapEnabled) return;

        var isInputPressed = input.action != null && input.action.IsPressed();

        if (!isInputPressed)
            integratedActionController.CastStop(3);

        if (UIManager.Instance.CurrentControlStack != null)
        {
            if (isInputPressed)
            {
                foreach (var item in UIManager.Instance.CurrentControlStack)
                {
                    if (item is UI_CharacterStatusPanel cs)
                    {
                        cs.BindQuickSkill(3, false);
                        break;
                    }
                }
            }

            return;
        }

        if (!ValidateScreenFader_PlayerMove() || BlockAvatarInput)
            return;

        if (isInputPressed)
        {
            if (avatar.activeMagicCastModeClientside)
            {
                Cast(3);
                UIManager.Instance.GetElement<UI_SkillQuickSlotBar>().Click(3);
            }
        }
    }

    /// <summary>
    /// This is the slot 4 version of HandleOnQuickCast1J.
    /// </summary>
    public void HandleOnQuickCast5J(InputAction.CallbackContext input)
    {
        if (!joystiockMagicMapEnabled) return;

        var isInputPressed = input.action != null && input.action.IsPressed();

        if (!isInputPressed)
            integratedActionController.CastStop(4);

        if (UIManager.Instance.CurrentControlStack != null)
        {
            if (isInputPressed)
            {
                foreach (var item in UIManager.Instance.CurrentControlStack)
                {
                    if (item is UI_CharacterStatusPanel cs)
                    {
                        cs.BindQuickSkill(4, false);
                        break;
                    }
                }
            }

            return;
        }

        if (!ValidateScreenFader_PlayerMove() || BlockAvatarInput)
            return;

        if (isInputPressed)
        {
            if (avatar.activeMagicCastModeClientside)
            {
                Cast(4);
                UIManager.Instance.GetElement<UI_SkillQuickSlotBar>().Click(4);
            }
        }
    }

    /// <summary>
    /// This is the slot 5 version of HandleOnQuickCast1J.
    /// </summary>
    public void HandleOnQuickCast6J(InputAction.CallbackContext input)
    {
        if (!joystiockMagicMapEnabled) return;

        var isInputPressed = input.action != null && input.action.IsPressed();

        if (!isInputPressed)
            integratedActionController.CastStop(5);

        if (UIManager.Instance.CurrentControlStack != null)
        {
            if (isInputPressed)
            {
                foreach (var item in UIManager.Instance.CurrentControlStack)
                {
                    if (item is UI_CharacterStatusPanel cs)
                    {
                        cs.BindQuickSkill(5, false);
                        break;
                    }
                }
            }

            return;
        }

        if (!ValidateScreenFader_PlayerMove() || BlockAvatarInput)
            return;

        if (isInputPressed)
        {
            if (avatar.activeMagicCastModeClientside)
            {
                Cast(5);
                UIManager.Instance.GetElement<UI_SkillQuickSlotBar>().Click(5);
            }
        }
    }

    /// <summary>
    /// This is the slot 6 version of HandleOnQuickCast1J.
    /// </summary>
    public void HandleOnQuickCast7J(InputAction.CallbackContext input)
    {
        if (!joystiockMagicMapEnabled) return;

        var isInputPressed = input.action != null && input.action.IsPressed();

        if (!isInputPressed)
            integratedActionController.CastStop(6);

        if (UIManager.Instance.CurrentControlStack != null)
        {
            if (isInputPressed)
            {
                foreach (var item in UIManager.Instance.CurrentControlStack)
                {
                    if (item is UI_CharacterStatusPanel cs)
                    {
                        cs.BindQuickSkill(6, false);
                        break;
                    }
                }
            }

            return;
        }

        if (!ValidateScreenFader_PlayerMove() || BlockAvatarInput)
            return;

        if (isInputPressed)
        {
            if (avatar.activeMagicCastModeClientside)
            {
                Cast(6);
                UIManager.Instance.GetElement<UI_SkillQuickSlotBar>().Click(6);
            }
        }
    }

    /// <summary>
    /// This is the slot 7 version of HandleOnQuickCast1J.
    /// </summary>
    public void HandleOnQuickCast8J(InputAction.CallbackContext input)
    {
        if (!joystiockMagicMapEnabled) return;

        var isInputPressed = input.action != null && input.action.IsPressed();

        if (!isInputPressed)
            integratedActionController.CastStop(7);

        if (UIManager.Instance.CurrentControlStack != null)
        {
            if (isInputPressed)
            {
                foreach (var item in UIManager.Instance.CurrentControlStack)
                {
                    if (item is UI_CharacterStatusPanel cs)
                    {
                        cs.BindQuickSkill(7, false);
                        break;
                    }
                }
            }

            return;
        }

        if (!ValidateScreenFader_PlayerMove() || BlockAvatarInput)
            return;

        if (isInputPressed)
        {
            if (avatar.activeMagicCastModeClientside)
            {
                Cast(7);
                UIManager.Instance.GetElement<UI_SkillQuickSlotBar>().Click(7);
            }
        }
    }

    /// <summary>
    /// Out of battle, a press with unspent stat points opens the level controller instead of using
    /// an item, and the release of that press still reaches UseItemKeyUp. Otherwise press and
    /// release map to UseItemKeyDown and UseItemKeyUp.
    /// </summary>
    public void HandleOnUseItem(InputAction.CallbackContext input)
    {
        if (!enabled) return;

        if (!playerObject)
            return;

        if (!ValidateScreenFader_PlayerMove())
            return;

        if (UIManager.Instance.CurrentControlStack != null)
            return;

        if (BlockAvatarInput)
            return;

        if (!avatar.IsInBattle)
        {
            if (input.action.IsPressed())
            {
                if (playerLevelController.AvailableStatPoint > 0)
                {
                    playerLevelController.Open();
                    return;
                }
            }
        }


        if (input.action.IsPressed())
            itemController.UseItemKeyDown();
        else
            itemController.UseItemKeyUp();
    }

    /// <summary>
    /// The sign of the axis picks the step. Any positive value steps +1, any negative value steps
    /// -1, and zero does nothing. In cast mode the index wraps around until it reaches a slot
    /// holding a magic, an active, or a weapon button other than -1, and it stops after one full
    /// cycle. Example with 8 slots: stepping +1 from 7 wraps to 0, and stepping -1 from 0 wraps to
    /// 7. If no slot qualifies, the index ends where it began. Outside cast mode the item quick
    /// slot advances instead.
    /// </summary>
    public void HandleOnSelectNextQuickSlotItem(InputAction.CallbackContext input)
    {
        if (!enabled) return;

        if (!playerObject)
            return;

        if (!ValidateScreenFader_PlayerMove())
            return;

        if (UIManager.Instance.CurrentControlStack != null)
            return;

        if (BlockAvatarInput)
            return;


        float dir = input.ReadValue<float>();

        if (Mathf.Abs(dir) > float.Epsilon)
        {
            int processDir = Mathf.RoundToInt(Mathf.Sign(dir));

            if (avatar.activeMagicCastModeClientside)
            {
                int firstIdx = currentQuickSlotIdx;
                bool skillFound = false;

                do
                {
                    currentQuickSlotIdx += processDir;

                    if (currentQuickSlotIdx >= integratedActionController.quickSlots.Length)
                        currentQuickSlotIdx = 0;
                    else if (currentQuickSlotIdx < 0)
                        currentQuickSlotIdx = Mathf.Max(0, integratedActionController.quickSlots.Length - 1);

                    if (integratedActionController.quickSlots[currentQuickSlotIdx].magic != null ||
                    integratedActionController.quickSlots[currentQuickSlotIdx].active != null ||
                    integratedActionController.quickSlots[currentQuickSlotIdx].weaponButton != -1)
                    {
                        skillFound = true;
                        break;
                    }
                }
                while (currentQuickSlotIdx != firstIdx && !skillFound);

                // The bar is updated even when no slot qualified.
                UIManager.Instance.GetElement<UI_SkillQuickSlotBar>().SetQuickSlotIdx(currentQuickSlotIdx);
            }
            else
            {
                if (itemController.CanSelect)
                    itemController.SelectNextQuickSlot(processDir);
            }
        }
    }

    /// <summary>
    /// This uses the stricter UI fader check. With UI open, a press acts only on the first match,
    /// in this order: conversation skip, cutscene conversation skip, inventory take-all, network
    /// cutscene skip, speech bubble skip. With no UI open, a press starts interaction only when the
    /// checker counts at least one interactable. The release stops it only if it was started.
    /// </summary>
    public void HandleOnInteractive(InputAction.CallbackContext input)
    {
        if (!enabled) return;

        if (!playerObject)
            return;

        if (!ValidateScreenFader_UI())
            return;

        if (UIManager.Instance.CurrentControlStack != null)
        {
            if (input.action.IsPressed())
            {
                // 대화 넘기기
                if (UIManager.Instance.GetElement<UI_ConversationPanel>().IsOpened)
                    UIManager.Instance.GetElement<UI_ConversationPanel>().SkipRequest();
                else if (UIManager.Instance.GetElement<UI_CutSceneConversationEventPanel>().IsOpened)
                    UIManager.Instance.GetElement<UI_CutSceneConversationEventPanel>().SkipRequest();
                else if (UIManager.Instance.GetElement<UI_InventoryViewer>().IsOpened)
                    UIManager.Instance.GetElement<UI_InventoryViewer>().AcquireAll();
                else if (NetworkCutScenePlayer.CurrentPlayingServerside)
                    NetworkCutScenePlayer.CurrentPlayingServerside.SkipRequest();
                else if (SImpleConversationProp.CurrentConversationProp)
                    SImpleConversationProp.CurrentConversationProp.SkipCurrentSpeechBubble();
            }

            return;
        }

        if (BlockAvatarInput)
            return;

        if (input.action.IsPressed())
        {
            if (interactableChecker.CurrentInteractableCount > 0)
            {
                interactiveClicked = true;
                interactableChecker.OnInteractionStart();
            }
        }
        else if (interactiveClicked)
        {
            interactiveClicked = false;
            interactableChecker.OnInteractionStop();
        }

    }

    /// <summary>
    /// This acts only on performed and only with UI open. It takes the first match, in this order:
    /// reward-panel skip, conversation, cutscene conversation, network cutscene, speech bubble.
    /// Nothing happens when no UI is open.
    /// </summary>
    public void HandleOnSubmit(InputAction.CallbackContext input)
    {
        if (!enabled) return;

        if (!input.performed)
            return;

        if (!playerObject)
            return;

        if (!ValidateScreenFader_UI())
            return;

        if (UIManager.Instance.CurrentControlStack != null)
        {
            if (input.action.IsPressed())
            {
                if (UIManager.Instance.GetElement<UI_SephiriteRewardPanel>().IsOpened)
                    UIManager.Instance.GetElement<UI_SephiriteRewardPanel>().Skip();
                else if (UIManager.Instance.GetElement<UI_ConversationPanel>().IsOpened)
                    UIManager.Instance.GetElement<UI_ConversationPanel>().SkipRequest();
                else if (UIManager.Instance.GetElement<UI_CutSceneConversationEventPanel>().IsOpened)
                    UIManager.Instance.GetElement<UI_CutSceneConversationEventPanel>().SkipRequest();
                else if (NetworkCutScenePlayer.CurrentPlayingServerside)
                    NetworkCutScenePlayer.CurrentPlayingServerside.SkipRequest();
                else if (SImpleConversationProp.CurrentConversationProp)
                    SImpleConversationProp.CurrentConversationProp.SkipCurrentSpeechBubble();
            }
        }
    }

    /// <summary>
    /// This runs the same chain as HandleOnSubmit, without the reward panel.
    /// </summary>
    public void HandleOnClick(InputAction.CallbackContext input)
    {
        if (!enabled) return;

        if (!input.performed)
            return;

        if (!playerObject)
            return;

        if (!ValidateScreenFader_UI())
            return;

        if (UIManager.Instance.CurrentControlStack != null)
        {
            if (input.action.IsPressed())
            {
                if (UIManager.Instance.GetElement<UI_ConversationPanel>().IsOpened)
                    UIManager.Instance.GetElement<UI_ConversationPanel>().SkipRequest();
                else if (UIManager.Instance.GetElement<UI_CutSceneConversationEventPanel>().IsOpened)
                    UIManager.Instance.GetElement<UI_CutSceneConversationEventPanel>().SkipRequest();
                else if (NetworkCutScenePlayer.CurrentPlayingServerside)
                    NetworkCutScenePlayer.CurrentPlayingServerside.SkipRequest();
                else if (SImpleConversationProp.CurrentConversationProp)
                    SImpleConversationProp.CurrentConversationProp.SkipCurrentSpeechBubble();
            }
        }
    }

    /// <summary>
    /// This opens chat input only while no UI panel holds control.
    /// </summary>
    public void HandleChat(InputAction.CallbackContext input)
    {
        if (!enabled) return;

        if (input.performed)
        {
            if (!playerObject)
                return;

            if (!ValidateScreenFader_UI())
                return;

            if (UIManager.Instance.CurrentControlStack == null)
                UIManager.Instance.GetElement<UI_ChatInput>().Chat();
        }
    }

    /// <summary>
    /// Opening is refused in battle, with a 3-second message. The checks run in order: combine with
    /// the reward panel; combine with the stats panel when the ability panel is closed; then open
    /// when the stack is empty or holds the level-up, world map or game-over panel for non-dpad
    /// input. Because &amp;&amp; binds before ||, an empty stack opens the panel even for dpad
    /// input, and the game-over case also needs IsReadyStatsPanel. While the panel is open, only
    /// keyboard and mouse close it, together with the reward and shop panels.
    /// </summary>
    public void HandleOnOpenCharacterStatusPanel(InputAction.CallbackContext input)
    {
        if (!enabled) return;

        if (input.performed)
        {
            if (!playerObject)
                return;

            if (!ValidateScreenFader_UI())
                return;

            // A dpad press does not open the panel over the level-up, world map or game-over
            // panels.
            bool isDpadInput = input.control.path.Contains("dpad"); //dpad가 관련되어 있다는 이야기

            var characterStatusPanel = UIManager.Instance.GetElement<UI_CharacterStatusPanel>();
            if (!characterStatusPanel.IsOpened)
            {
                if (avatar.IsInBattle)
                {
                    UIManager.Instance.GetElement<UI_SystemMessage>()
                    .Open(cannotOpenInBattleState.ToString(), 3f, false);

                    return;
                }

                if (UIManager.Instance.GetElement<UI_SephiriteRewardPanel>().IsOpened)
                {
                    characterStatusPanel.ControlCombine(UIManager.Instance.GetElement<UI_SephiriteRewardPanel>());
                    characterStatusPanel.Open();

                    return;
                }

                if (UIManager.Instance.GetElement<UI_StatsPanel>().IsOpened &&
                !UIManager.Instance.GetElement<UI_AbilityPanel>().IsOpened)
                {
                    characterStatusPanel.ControlCombine(UIManager.Instance.GetElement<UI_StatsPanel>(), true);
                    characterStatusPanel.Open();

                    return;
                }

                if (UIManager.Instance.CurrentControlStack == null ||
                UIManager.Instance.CurrentControlStack.Contains(UIManager.Instance.GetElement<UI_LevelUpPanel>()) && !isDpadInput)
                {
                    characterStatusPanel.Open();

                    return;
                }

                if (UIManager.Instance.CurrentControlStack == null ||
                UIManager.Instance.CurrentControlStack.Contains(UIManager.Instance.GetElement<UI_NewWorldMapPanel>()) && !isDpadInput)
                {
                    characterStatusPanel.Open();

                    return;
                }

                if (UIManager.Instance.CurrentControlStack == null ||
                UIManager.Instance.CurrentControlStack.Contains(UIManager.Instance.GetElement<UI_GameOverLabel>()) && !isDpadInput)
                {
                    if (UIManager.Instance.GetElement<UI_GameOverLabel>().IsReadyStatsPanel == true)
                    {
                        characterStatusPanel.ControlCombine(UIManager.Instance.GetElement<UI_GameOverLabel>());
                        characterStatusPanel.Open();

                        return;
                    }
                }
            }
            else
            {
                if(playerInput.currentControlScheme == KeyboardAndMouseScheme)
                {
                    characterStatusPanel.Close();

                    if(UIManager.Instance.GetElement<UI_SephiriteRewardPanel>().IsOpened)
                        UIManager.Instance.GetElement<UI_SephiriteRewardPanel>().Close();

                    if(UIManager.Instance.GetElement<UI_ShopPanel>().IsOpened)
                        UIManager.Instance.GetElement<UI_ShopPanel>().Close();
                }
            }
        }
    }

    /// <summary>
    /// An open stats panel closes under any control scheme. Opening is refused in battle with a
    /// message. The reward-panel branch does not return, so the checks after it still run and may
    /// call Open again with another panel combined.
    /// </summary>
    public void HandleOpenStatsPanel(InputAction.CallbackContext input)
    {
        if (!enabled) return;

        if (input.performed)
        {
            if (!playerObject)
                return;

            if (!ValidateScreenFader_UI())
                return;

            bool isDpadInput = input.control.path.Contains("dpad"); //dpad가 관련되어 있다는 이야기

            var statsPanel = UIManager.Instance.GetElement<UI_StatsPanel>();

            if (statsPanel.IsOpened)
            {
                statsPanel.Close();
                return;
            }

            if (avatar.IsInBattle)
            {
                UIManager.Instance.GetElement<UI_SystemMessage>()
                .Open(cannotOpenInBattleState.ToString(), 3f, false);

                return;
            }

            if (UIManager.Instance.GetElement<UI_SephiriteRewardPanel>().IsOpened)
            {
                statsPanel.ControlCombine(UIManager.Instance.GetElement<UI_SephiriteRewardPanel>(), true);
                statsPanel.Open();
            }

            if (UIManager.Instance.GetElement<UI_CharacterStatusPanel>().IsOpened)
            {
                statsPanel.ControlCombine(UIManager.Instance.GetElement<UI_CharacterStatusPanel>(), true);
                statsPanel.Open();
                return;
            }

            if (UIManager.Instance.GetElement<UI_AbilityPanel>().IsOpened)
            {
                statsPanel.ControlCombine(UIManager.Instance.GetElement<UI_AbilityPanel>(), true);
                statsPanel.Open();

                return;
            }

            if (UIManager.Instance.CurrentControlStack == null ||
            UIManager.Instance.CurrentControlStack.Contains(UIManager.Instance.GetElement<UI_LevelUpPanel>()) && !isDpadInput)
            {
                statsPanel.Open();

                return;
            }

            if (UIManager.Instance.CurrentControlStack == null ||
            UIManager.Instance.CurrentControlStack.Contains(UIManager.Instance.GetElement<UI_NewWorldMapPanel>()) && !isDpadInput)
            {
                statsPanel.Open();

                return;
            }

            if (UIManager.Instance.CurrentControlStack == null ||
            UIManager.Instance.CurrentControlStack.Contains(UIManager.Instance.GetElement<UI_GameOverLabel>()) && !isDpadInput)
            {
                if (UIManager.Instance.GetElement<UI_GameOverLabel>().IsReadyStatsPanel == true)
                {
                    statsPanel.ControlCombine(UIManager.Instance.GetElement<UI_GameOverLabel>());
                    statsPanel.Open();
                }

                return;
            }
        }
    }

    
    /// <summary>
    /// This works only once the RebuildHomeClear destiny switch is set, defaulting to false. An
    /// open panel closes on a keyboard and mouse press or a non-dpad gamepad press. A closed panel
    /// opens only with no UI holding control and outside battle.
    /// </summary>
    public void HandleOpenPassivePanel(InputAction.CallbackContext input)
    {
        if (!enabled) return;

        if (input.performed)
        {
            if (!playerObject)
                return;

            if (!ValidateScreenFader_UI())
                return;

            if(!SwitchManager.GetDestinySwitch("RebuildHomeClear",false))
                return;

            bool isDpadInput = input.control.path.Contains("dpad"); //dpad가 관련되어 있다는 이야기
            var passivepanel = UIManager.Instance.GetElement<UI_PassivePanel>();

            if (passivepanel.IsOpened)
            {
                if(playerInput.currentControlScheme == KeyboardAndMouseScheme)
                {
                    passivepanel.Close(); 
                    return;
                }

                if(!isDpadInput)//esc 의도 체크
                {
                    passivepanel.Close();
                    return;
                }
            }
            else
            {
                if(UIManager.Instance.CurrentControlStack != null)
                    return;

                if (avatar.IsInBattle)
                {
                    UIManager.Instance.GetElement<UI_SystemMessage>()
                    .Open(cannotOpenInBattleState.ToString(), 3f, false);

                    return;
                }

                passivepanel.Open();
            }
        }
    }

	/// <summary>
	/// This toggles UI_StatsPanel, checking in the same order as HandleOpenStatsPanel. It makes no
	/// dpad distinction, its reward-panel branch returns, and it closes the panel only under
	/// keyboard and mouse.
	/// </summary>
	public void HandleOpenLevelUpPanel(InputAction.CallbackContext input)
    {
        if (!enabled) return;

        if (input.performed)
        {
            if (!playerObject)
                return;

            if (!ValidateScreenFader_UI())
                return;

            var statsPanel = UIManager.Instance.GetElement<UI_StatsPanel>();
            if (!statsPanel.IsOpened)
            {
                if (avatar.IsInBattle)
                {
                    UIManager.Instance.GetElement<UI_SystemMessage>()
                    .Open(cannotOpenInBattleState.ToString(), 3f, false);

                    return;
                }

                if (UIManager.Instance.GetElement<UI_SephiriteRewardPanel>().IsOpened)
                {
                    statsPanel.ControlCombine(UIManager.Instance.GetElement<UI_SephiriteRewardPanel>());
                    statsPanel.Open();

                    return;
                }

                if (UIManager.Instance.GetElement<UI_CharacterStatusPanel>().IsOpened)
                {
                    statsPanel.ControlCombine(UIManager.Instance.GetElement<UI_CharacterStatusPanel>(), true);
                    statsPanel.Open();

                    return;
                }

                if (UIManager.Instance.CurrentControlStack == null ||
                UIManager.Instance.CurrentControlStack.Contains(UIManager.Instance.GetElement<UI_LevelUpPanel>()))
                {
                    statsPanel.Open();

                    return;
                }

                if (UIManager.Instance.CurrentControlStack == null ||
                UIManager.Instance.CurrentControlStack.Contains(UIManager.Instance.GetElement<UI_NewWorldMapPanel>()))
                {
                    statsPanel.Open();

                    return;
                }
            }
            else
            {
                if(playerInput.currentControlScheme == KeyboardAndMouseScheme)
                    statsPanel.Close();
            }
        }
    }

    /// <summary>
    /// This is gated by ScreenFader's IsTestMode, not by this class's isTestMode, and works only
    /// with no UI open.
    /// </summary>
    public void HandleOnOpenDevCommandPanel(InputAction.CallbackContext input)
    {
        if (!enabled) return;

        if (input.performed)
        {
            if (!playerObject)
                return;

            if (!ValidateScreenFader_UI())
                return;

            if (UIManager.Instance.CurrentControlStack != null)
                return;

            if (ScreenFader.Instance.IsTestMode == true)
                UIManager.Instance.GetElement<UI_DevCommandlinePanel>().Open();
        }
    }

    /// <summary>
    /// This does nothing, and shows no message, when the run's CurrentGame value is 0 or the avatar
    /// is in battle. A closed map opens only with no UI holding control, showing the avatar's
    /// current floor. An open map closes on keyboard and mouse, or on non-dpad gamepad input.
    /// </summary>
    public void HandleOnOpenMapPanel(InputAction.CallbackContext input)
    {
        if (!enabled) return;

        if (input.performed)
        {
            if (!playerObject)
                return;

            if (SaveManager.CurrentRun.GetInt("CurrentGame", 6) == 0)
                return;

            if (!ValidateScreenFader_UI())
                return;

            if (avatar.IsInBattle)
                return;

            bool isDpadInput = input.control.path.Contains("dpad"); //dpad가 관련되어 있다는 이야기

            var mapPanel = UIManager.Instance.GetElement<UI_MapPanel>();
            if (!mapPanel.IsOpened)
            {
                if (UIManager.Instance.CurrentControlStack != null)
                    return;

                mapPanel.Open();
                mapPanel.Show(avatar.currentFloorGuid);

                return;
            }
            else
            {
                if(playerInput.currentControlScheme == KeyboardAndMouseScheme)
                {
                    mapPanel.Close();
                    return;
                }

                if(!isDpadInput)
                    mapPanel.Close();
            }
        }
    }
    #endregion

    //=========================================================================
    #region Utils
    //=========================================================================
    bool ValidateScreenFader_PlayerMove()
    {
        // Movement and combat are allowed with no fader, or in FadeIn or FadeEnd while
        // currentLoadingScreenType is -1. The && binds tighter than ||, so the loading check
        // covers both fade states but not the no-fader case.
        var fader = ScreenFader.Instance;

        return !fader ||
                           (fader.FadingState == ScreenFader.EFadingState.FadeIn ||
                                fader.FadingState == ScreenFader.EFadingState.FadeEnd)
                                && fader.currentLoadingScreenType == -1;
    }
    
    bool ValidateScreenFader_UI()
    {
        // This is stricter than the movement check. Only FadeIn qualifies, so UI input is refused
        // in FadeEnd, where movement is still allowed.
        var fader = ScreenFader.Instance;

        return !fader ||
                           (fader.FadingState == ScreenFader.EFadingState.FadeIn
                                && fader.currentLoadingScreenType == -1);
    }
    #endregion

    private Vector2 GetAimedPosition()
    {
        // This reads the aim object that Update places each frame. Casts therefore use the aim
        // from the latest Update, not the aim at the moment of the input event.
        return avatar.NetworkaimObject.transform.position;
    }

    /// <summary>
    /// This keeps the unit closest to the given point within the square root of sqrRadius. It skips
    /// null, self, untargetable, dead and non-hostile units. Example: sqrRadius 4 admits a unit at
    /// offset (1, 1.5), squared 3.25, but not one at (2, 1), squared 5. On a tie the earlier unit
    /// stays, and null comes back when nothing qualifies.
    /// </summary>
    public static UnitAvatar SearchTargetNearestPoint(UnitAvatar avatar, Vector2 mouseWorldPosition, float sqrRadius) //오리지널 마우스 조준점
    {
        UnitAvatar pickedAvatar = null;

        foreach (var unit in CombatManager.Instance.AllCreatures)
        {
            if (!unit || unit == avatar || unit.canBeTarget.IsFalse() || unit.IsDead)
                continue;

            // A unit counts as hostile when its faction layer shares a bit with the avatar's
            // hostile layer mask.
            if ((avatar.GetHostileFactionLayers(EDamageFromType.None) & RuntimeFactionManager.Instance.FindFactionLayer(unit.faction)) == 0L)
                continue;

            Vector2 diff = (Vector2)unit.transform.position - mouseWorldPosition;
            if (diff.sqrMagnitude > sqrRadius)
                continue;


            if (!pickedAvatar)
                pickedAvatar = unit;
            else
            {
                var beforeDiff = (Vector2)pickedAvatar.transform.position - mouseWorldPosition;

                if (diff.sqrMagnitude < beforeDiff.sqrMagnitude)
                    pickedAvatar = unit;
            }
        }

        return pickedAvatar;
    }

    /// <summary>
    /// This picks the unit within 10 units whose direction from the avatar best matches input,
    /// using the dot product with the normalized offset. input itself is used as given, and because
    /// the same vector scales every dot, the ranking does not change. Example with input (1, 0): a
    /// unit at (3, 0) scores 1 and beats one at (0, 4), which scores 0. maxDot starts at -1 with a
    /// strict comparison, so with a unit-length input, a unit directly behind scores -1 and is
    /// never picked.
    /// </summary>
    public static UnitAvatar SearchTargetNearestAngle(UnitAvatar avatar, Vector2 input) //벡터정규화 점
    {
        UnitAvatar pickedAvatar = null;
        float maxDot = -1;

        foreach (var unit in CombatManager.Instance.AllCreatures)
        {
            if (unit == avatar || !unit || unit.canBeTarget.IsFalse() || unit.IsDead)
                continue;

            if ((avatar.GetHostileFactionLayers(EDamageFromType.None) & RuntimeFactionManager.Instance.FindFactionLayer(unit.faction)) == 0L)
                continue;

            if (((Vector2)unit.transform.position - (Vector2)avatar.transform.position).sqrMagnitude > 10 * 10) // 10칸 제한
                continue;

            Vector2 diff = ((Vector2)unit.transform.position - (Vector2)avatar.transform.position).normalized;

            float dot = Vector2.Dot(input, diff); // 정규화 필수

            if (dot > maxDot)
            {
                maxDot = dot;
                pickedAvatar = unit;
            }
        }

        return pickedAvatar;
    }
}
