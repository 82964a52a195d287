/*
 * Holds the player's option files and applies them at startup. Awake registers the singleton and
 * loads Options with its saved key rebinds. It then loads or creates DeviceOptions, settles the
 * screen resolution, passes the VSync and frame-limit values to DisplayManager and starts Unity
 * Services. Both files are unencrypted SaveData with an .xml extension, and cloud save is switched
 * off only for DeviceOptions. Other code edits values through the two properties and calls Save,
 * which writes both files and raises OnOptionsChanged.
 */
using System;
using System.Text;
using Unity.Services.Core;
using UnityEngine;
using UnityEngine.InputSystem;

// Player Options Form Controller
public class OptionsBinding : MonoBehaviour
{
    public const float HalfTransparentAlpha = .5f;
    public InputActionAsset actionAsset;

    // Singleton instance
    public static OptionsBinding Instance { get; private set; }

    // Properties for player options
    public SaveData Options { get; private set; } 
    /// <summary>
    /// Kept in its own file with enableCloudSave off, so resolution and display values are not
    /// uploaded.
    /// </summary>
    public SaveData DeviceOptions { get; private set; } 

    public event Action OnOptionsChanged;

    private void Awake()
    {
        Instance = this;

        LoadOptions();

        DeviceOptions = new SaveData(false, ".xml");
        DeviceOptions.enableCloudSave = false;
        // A failed load (a missing or unreadable file with no usable backup) falls back to writing
        // a fresh file under the same name.
        if (!DeviceOptions.Load("DeviceOptions"))
        {
            DeviceOptions.CreateNew("DeviceOptions");
        }

        // 손상되거나 저장된 옵션 데이터가 없음, 기본 설정 적용
        if (!DeviceOptions.HasKey("ResolutionWidth") || !DeviceOptions.HasKey("ResolutionHeight"))
        {
            // On first run, or when either key is missing, records the current window size in
            // memory without changing the resolution; it reaches disk on the next Save.
            Debug.Log($"Initialize Resolution Width: {Screen.width}, Resolution Height: {Screen.height}");
            DeviceOptions.SetInt("ResolutionWidth", Screen.width);
            DeviceOptions.SetInt("ResolutionHeight", Screen.height);
        }
        else
        {
            bool shouldForceLoad = false;

            // -forceloadresolution 있을 경우에만 저장된 해상도 불러오기
            // 명령줄 확인
            try
            {
                var args = Environment.GetCommandLineArgs();
                if (args != null && args.Length > 0)
                {
                    // Each argument is compared case-insensitively; if reading the arguments
                    // fails, the flag stays false and the saved resolution is not applied.
                    shouldForceLoad = Array.Exists(args,
                        arg => arg.Equals("-forceloadresolution", StringComparison.OrdinalIgnoreCase));
                }
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"[Resolution] Failed to get command line args: {ex.Message}");
            }

            if (shouldForceLoad)
            {
                // Screen mode falls back to FullScreenWindow when it was never stored.
                var savedMode = DeviceOptions.GetInt("ScreenMode", (int)FullScreenMode.FullScreenWindow);
                var savedWidth = DeviceOptions.GetInt("ResolutionWidth", 1280);
                var savedHeight = DeviceOptions.GetInt("ResolutionHeight", 720);

                // Clamps each dimension separately to at least 640x360; for example, a saved
                // 800x300 is applied as 800x360.
                if (savedWidth < 640) savedWidth = 640;
                if (savedHeight < 360) savedHeight = 360;

                Debug.Log($"Restore Resolution Width: {savedWidth}, Resolution Height: {savedHeight}, Screen Mode: {savedMode}");
                DisplayManager.SetScreenResolution(savedWidth, savedHeight, (FullScreenMode)savedMode);
            }
            else
            {
                Debug.Log("[Resolution] Load Resolution is disabled");
            }
        }
        
        DisplayManager.Initialize();
        // VSync defaults to 1 and LimitFPS to 0 when the keys are absent.
        DisplayManager.SetVSyncAndLimitFPS(DeviceOptions.GetInt("VSync", 1), DeviceOptions.GetInt("LimitFPS", 0));

        InitializeAnalytics();
    }

    public void LoadOptions()
    {
        Options = new SaveData(false, ".xml");
        if (!Options.Load("Options"))
        {
            Options.CreateNew("Options");
        }
        
        // 저장된 키바인드 불러오기
        string rebindsJson = Options.GetString("KeyRebinds", "");
        if (!string.IsNullOrEmpty(rebindsJson))
        {
            // An empty or missing KeyRebinds entry leaves the asset's current overrides as they
            // are.
            actionAsset.LoadBindingOverridesFromJson(rebindsJson);
        }
    }


    /// <summary>
    /// Declared async void with an empty catch, so initialization errors are swallowed and Awake
    /// does not wait for it; the agreement flag is read from Options only after the await.
    /// </summary>
    private async void InitializeAnalytics()
    {
        try
        {
            await UnityServices.InitializeAsync();
            Debug.Log("Analytics State : " + UnityServices.State);
            
            if (UnityServices.State == ServicesInitializationState.Initialized && Options.GetBool("DataCollectionAgreement", false))
            {
                Debug.Log("Activate Analytics Data Collection");
            }

        }
        catch
        {
        }
    }

    private void Start()
    {
    }

    private void OnDestroy()
    {
        // Clears the static reference only while it still points at this instance.
        if (Instance == this)
        {
            Instance = null;
        }
        Options = null;
        DeviceOptions = null;
    }

    // Save player options to the file
    public void Save()
    {
        if (Options == null)
        {
            Debug.LogError("옵션값을 저장하는 파일이 바인딩 되지 않았습니다.");
            return;
        }

        // Options is written before DeviceOptions, and listeners are notified only after both
        // writes return.
        Options.Save();
        DeviceOptions.Save();

        OnOptionsChanged?.Invoke();
    }
    
    // 수집 허용/비허용 상태 변경
    public void ChangeDataCollectionAgreementState(bool agree)
    {
        // Sets both flags and saves Options at once, without touching DeviceOptions or raising
        // OnOptionsChanged.
        Options.SetBool("DataCollectionAgreement", agree);
        Options.SetBool("DataCollectionAgreementInitialized", true);
        Options.Save();
        
        if (agree)
        {
            Debug.Log("Activate Analytics Data Collection");
        }
        else
        {
            Debug.Log("Deactivate Analytics Data Collection");
        }
    }
}
