/*
 * Reconciles Steam Cloud saves with local save files when the title scene starts, then drives the
 * scene's fade-in. Start walks the cloud files: a file missing locally is written from the cloud,
 * and Options.xml is overwritten whenever SaveDate differs. Other files whose SaveDate differs
 * become CloudAndLocalSaveCompare entries. Entries whose name contains "TMP" are set aside and
 * resolved by the choice made for their base file, while each other entry is shown in the compare
 * panel one at a time. After the startup panels close, screenPhase becomes 2, which lets the tree
 * animator leave IDLE; once TreeGrowAnimation is called, Update fades light, sky, stars, fog and
 * HUD in together.
 */
using Cysharp.Threading.Tasks;
using HeathenEngineering.SteamworksIntegration;
using HeathenEngineering.SteamworksIntegration.API;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

/// <summary>
/// One cloud/local pair whose SaveDate values differ. selected starts as None, and only the
/// first SelectCloud or SelectLocal call does anything.
/// </summary>
public class CloudAndLocalSaveCompare
{
    /// <summary>
    /// Name without extension; FileName joins it with ext, e.g. "Slot1" and ".sav" give
    /// "Slot1.sav".
    /// </summary>
    public string file;
    public string ext;
    /// <summary>
    /// Stays None until one of the Select methods runs; Start reads it after the panel closes, and
    /// there None is handled the same way as Local.
    /// </summary>
    public ECloudAndLocalSaveCompare selected;

    /// <summary>
    /// Taken from the "DeathCount" key, or -1 when the key is absent.
    /// </summary>
    public int localRetryCount;
    public int cloudRetryCount;
    public string localSaveDate;
    public string cloudSaveDate;
    public string localPlayerName;
    public string cloudPlayerName;
    /// <summary>
    /// Raw cloud text kept so SelectCloud can write it to disk without reading the cloud again.
    /// </summary>
    public string cloudSaveData;

    public string FileName => $"{file}{ext}";

    public void SelectCloud()
    {
        // This guard makes the choice final: a second call of either Select method does nothing.
        if (selected != ECloudAndLocalSaveCompare.None)
            return;
        // Writes the cloud text over the local file under SaveData.CommonPath.
        File.WriteAllText(Path.Combine(SaveData.CommonPath, file + ext), cloudSaveData, Encoding.UTF8);
        selected = ECloudAndLocalSaveCompare.Cloud;
    }

    public void SelectLocal()
    {
        if (selected != ECloudAndLocalSaveCompare.None)
            return;
        // Reads the local file and uploads it under the same name, so the cloud copy matches
        // local; a failed upload is only logged and the choice still counts as Local.
        string data = File.ReadAllText(Path.Combine(SaveData.CommonPath, FileName), Encoding.UTF8);
        if (RemoteStorage.Client.FileWrite(FileName, data, Encoding.UTF8))
        {
            Debug.Log(FileName + " 클라우드에 저장 성공");
        }
        else
        {
            Debug.Log(FileName + " 클라우드에 저장 실패");
        }
        selected = ECloudAndLocalSaveCompare.Local;
    }
}

public class TitleSceneUIControlnitializer : MonoBehaviour
{
    private const uint EarlyAccessAppId = 0; // placeholder

    /// <summary>
    /// Start adds one entry for each non-Options cloud file whose SaveDate differs from the local
    /// copy, and only while Steam remote storage is usable.
    /// </summary>
    public List<CloudAndLocalSaveCompare> saveCompareList = new List<CloudAndLocalSaveCompare>();

    [Header("Tree")]
    public Animator2D_SpriteRenderer treeRenderer;
    /// <summary>
    /// Set by TreeGrowAnimation; while true, Update raises the light and the values tied to it each
    /// frame.
    /// </summary>
    private bool treeGrowAnimation;
    public GameObject particle;

    [Header("Camera")]
    public Camera mainCamera;
    /// <summary>
    /// Replaced in Awake by the camera's scene colour, which Update lerps back to.
    /// </summary>
    private Color defaultCameraBackground = new Color(0, 0, 0, 0);
    public SpriteRenderer starRenderer;
    public SpriteRenderer fogRenderer;

    [Header("UI")]
    public CanvasGroup hud;
    public CanvasGroup interactableHud;
    /// <summary>
    /// Guards the one-time hand-off of selection and input to the HUD in Update.
    /// </summary>
    private bool hudInteractable;
    public UIBase defaultPanel;
    public UIBase languagePanel;
    public UIBase dataPanel;
    public UIBase eaScreen;
    public UI_CloudSaveComparer cloudSaveComparePanel;

    /// <summary>
    /// 0 until Start finishes syncing, 1 while startup panels may be open, and 2 once they close,
    /// which is the condition for the tree's IDLE to CHANGE transition.
    /// </summary>
    private int screenPhase;
    public Light2D globalLight;
        
    private void Awake()
    {
        globalLight.intensity = 0;

        starRenderer.color = new Color(1, 1, 1, 0);
        fogRenderer.color = new Color(1, 1, 1, 0);
        // Must be stored before the background is set to black, or the fade would end at black.
        defaultCameraBackground = mainCamera.backgroundColor;
        mainCamera.backgroundColor = Color.black;

        hud.alpha = 0;
        interactableHud.interactable = false;
    }

    private async UniTaskVoid Start()
    {
        // Only the first transition waits on screenPhase; CHANGE to CHANGE2 and CHANGE2 to LOOP
        // always pass.
        treeRenderer.SetTransition(new List<FSMTransitionMetadata>
        {
            new FSMTransitionMetadata("IDLE", "CHANGE", new FSMTransitionCriteria(() => screenPhase == 2), false),
            new FSMTransitionMetadata("CHANGE", "CHANGE2", new FSMTransitionCriteria(() => true), true),
            new FSMTransitionMetadata("CHANGE2", "LOOP", new FSMTransitionCriteria(() => true), true)
        });

        #region Cloud & Local Save Compare

        GameObject steamManager = SingletonObject.Find("SteamManager");
        // Cloud sync runs only with a SteamManager object, an initialized app and enabled remote
        // storage; otherwise Start adds nothing to saveCompareList.
        if (steamManager && App.Initialized && RemoteStorage.Client.IsEnabled)
        {
            foreach (RemoteStorageFile file in RemoteStorage.Client.GetFiles())
            {
                // This file is left out of sync in both directions.
                if (file.name == "DEMODAY.sav")
                    continue;
                // Options.xml is built with false as the first argument and every other file with
                // true; the local copy uses the same arguments so both sides parse alike.
                SaveData cloudSaveData = new SaveData(file.name != "Options.xml", SaveData.Extension, 20);
                byte[] fileData = file.Data;
                string fileDataString = Encoding.UTF8.GetString(fileData);
                cloudSaveData.LoadFromString(fileDataString);
                Debug.Log($"[클라우드 동기화] 클라우드에서 세이브 읽어옴 : {file.name}, {cloudSaveData.GetString("SaveDate", "")}");

                //클라우드에는 있지만 로컬에는 없는 파일이면
                string filePath = Path.Combine(SaveData.CommonPath, file.name);
                if (!File.Exists(filePath))
                {
                    Debug.Log("[클라우드 동기화] 로컬 파일이 존재하지 않으므로 클라우드의 파일을 로컬에 생성함");
                    try
                    {
                        File.WriteAllText(filePath, fileDataString, Encoding.UTF8);
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogError("[클라우드 동기화] 로컬 파일 생성 실패");
                        Debug.LogException(e);
                    }

                    //근데 옵션이면
                    try
                    {
                        if (file.name == "Options.xml")
                        {
                            // Reloading after the write lets the newly created options take
                            // effect; it still runs if the write above failed, and has its own
                            // catch.
                            OptionsBinding.Instance.LoadOptions();
                        }
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogError("[클라우드 동기화] 옵션 파일 로드 실패");
                        Debug.LogException(e);
                    }
                }
                //클라우드에도 있고 로컬에도 있는 파일이면
                else
                {
                    try
                    {
                        //파일 불러옴
                        string localSaveDataString = File.ReadAllText(filePath, Encoding.UTF8);
                        SaveData localSaveData = new SaveData(file.name != "Options.xml", SaveData.Extension, 20);
                        localSaveData.LoadFromString(localSaveDataString);
                        Debug.Log($"[클라우드 동기화] 로컬에서 세이브 읽어옴 : {file.name}, {localSaveData.GetString("SaveDate", "")}");
                        
                        //세이브 날짜 불러옴
                        string localSaveDate = localSaveData.GetString("SaveDate", "ERROR");
                        string cloudSaveDate = cloudSaveData.GetString("SaveDate", "ERROR");

                        //두 세이브 모두 손상됨. 이건 그냥 무시
                        if (localSaveDate == "ERROR" && cloudSaveDate == "ERROR")
                        {
                            Debug.LogError("[클라우드 동기화] 두 세이브는 모두 손상됨. 그냥 무시");
                            continue;
                        }

                        // Dates are compared only for equality, not order, so the code never
                        // judges which side is newer; the player picks.
                        if (localSaveDate != cloudSaveDate)
                        {
                            //옵션은 무조건 클라우드의 내용을 그대로 가져옴
                            if (file.name == "Options.xml")
                            {
                                Debug.Log("[클라우드 동기화] 옵션 파일은 비교하지 않고 덮어씌움");
                                File.WriteAllText(filePath, fileDataString, Encoding.UTF8);
                                OptionsBinding.Instance.LoadOptions();
                            }
                            //그게 아니라면 데이터 합치기 메뉴에서 직접 선택하게 함
                            else
                            {
                                // "Slot1.sav" gives file "Slot1" and ext ".sav"; a name without a
                                // dot makes s[1] throw, which the catch below logs before the loop
                                // moves to the next file.
                                string[] s = file.name.Split('.');
                                saveCompareList.Add(new CloudAndLocalSaveCompare
                                {
                                    file = s[0],
                                    ext = "." + s[1],
                                    localSaveDate = localSaveData.GetString("SaveDate", "ERROR"),
                                    cloudSaveDate = cloudSaveData.GetString("SaveDate", "ERROR"),
                                    
                                    localPlayerName = localSaveData.GetString("PlayerName", "ERROR"),
                                    cloudPlayerName = cloudSaveData.GetString("PlayerName", "ERROR"),

                                    localRetryCount = localSaveData.GetInt("DeathCount", -1),
                                    cloudRetryCount = cloudSaveData.GetInt("DeathCount", -1),
                                    cloudSaveData = fileDataString
                                });
                            }
                        }
                    }
                    catch (System.Exception e)
                    {
                        // Covers any failure in the block, including reading and parsing the local
                        // file, and the loop continues with the next cloud file.
                        Debug.LogError("[클라우드 동기화] 옵션 파일 덮어씌우기 실패");
                        Debug.LogException(e);
                    }
                }
            }
        }

        #endregion

        defaultPanel.Open();
        // Phase 1 marks that syncing is done; the tree still waits for phase 2.
        screenPhase = 1;

        //EA로 게임 구매한 경우
        if (steamManager && App.Initialized)
        {
            // The screen shows only when the running app id equals EarlyAccessAppId and the
            // EA_NeverShowAgain option is not set.
            if(App.Id == EarlyAccessAppId && eaScreen && !OptionsBinding.Instance.Options.GetBool("EA_NeverShowAgain", false))
            {
                eaScreen.Open();
            }
        }

        //데이터 수집 동의나 언어 설정이 초기화 안됐으면 창을 띄운다
        if (OptionsBinding.Instance)
        {
            if (!OptionsBinding.Instance.Options.GetBool("DataCollectionAgreementInitialized", false))
            {
                dataPanel.Open();
            }
            Debug.Log(OptionsBinding.Instance.Options.GetString("GamePlayLanguage", ""));
            if (string.IsNullOrEmpty(OptionsBinding.Instance.Options.GetString("GamePlayLanguage", "")))
            {
                languagePanel.Open();
            }
        }

        Dictionary<string, CloudAndLocalSaveCompare> tmpCompareList = new();
        // Walking backwards keeps RemoveAt from shifting entries not yet checked. The key drops
        // "TMP", so "Slot1TMP.sav" is keyed "Slot1.sav" to match its base file's FileName;
        // Dictionary.Add throws if two TMP entries reduce to the same key.
        for (int i = saveCompareList.Count - 1; i >= 0; i--)
        {
            if(saveCompareList[i].file.Contains("TMP"))
            {
                tmpCompareList.Add(saveCompareList[i].FileName.Replace("TMP", "").Trim(), saveCompareList[i]);
                saveCompareList.RemoveAt(i);
            }
        }

        foreach (CloudAndLocalSaveCompare saveCompare in saveCompareList)
        {
            // Each entry gets its own panel in list order; polling every 100 ms holds the loop
            // until the player closes it.
            cloudSaveComparePanel.Open(saveCompare);
            //창이 닫힐 때 까지 반복
            while (cloudSaveComparePanel.IsOpened)
            {
                await UniTask.Delay(100, false, PlayerLoopTiming.Update);
            }
            if (saveCompare.selected == ECloudAndLocalSaveCompare.Cloud)
            {
                // A cloud choice carries over to the matching TMP pair; with no differing TMP
                // pair, the local TMP file is deleted through SaveManager.
                if (tmpCompareList.TryGetValue(saveCompare.FileName, out var tmpSave))
                {
                    tmpSave.SelectCloud();
                }
                else
                {
                    SaveManager.DeleteFile(saveCompare.file + "TMP", true);
                }
            }
            else
            {
                // For Local or None, the local TMP file is uploaded when it exists and has a
                // differing pair; otherwise the cloud TMP file is written with a single space.
                string name = saveCompare.file + "TMP" + saveCompare.ext;
                if (File.Exists(Path.Combine(SaveData.CommonPath, name)) 
                    && tmpCompareList.TryGetValue(saveCompare.FileName, out var tmpSave))
                {
                    tmpSave.SelectLocal();
                }
                else
                {
                    if (RemoteStorage.Client.FileWrite(name, " ", Encoding.UTF8))
                    {
                        Debug.Log(name + " 클라우드에 저장 성공");
                    }
                    else
                    {
                        Debug.Log(name + " 클라우드에 저장 실패");
                    }
                }
            }
        }

        // Waits until every startup panel is closed, unless SteamInvitation.waitForExternalConnect
        // is set, which ends the wait at once.
        while (!SteamInvitation.waitForExternalConnect && (languagePanel.IsOpened || dataPanel.IsOpened || cloudSaveComparePanel.IsOpened || (eaScreen && eaScreen.IsOpened)))
        {
            await UniTask.Delay(100, false, PlayerLoopTiming.Update);
        }

        screenPhase = 2;
    }
    
    private void Update()
    {
        if (treeGrowAnimation)
        {
            // Intensity climbs 0.5 per second: it reaches 0.5 after one second and is clamped at 1
            // after two.
            globalLight.intensity += Time.deltaTime * 0.5f;
            if (globalLight.intensity >= 1)
            {
                globalLight.intensity = 1;
            }
            // At half intensity the HUD takes input once, focusing the default panel's
            // defaultSelectable.
            if (globalLight.intensity >= 0.5f && !hudInteractable)
            {
                defaultPanel.DoControlSelection(defaultPanel.defaultSelectable);
                interactableHud.interactable = true;
                hudInteractable = true;
            }

            // Stars, fog, HUD alpha and the sky all follow intensity, so they finish together at
            // 1.
            starRenderer.color = new Color(1, 1, 1, globalLight.intensity);
            fogRenderer.color = new Color(1, 1, 1, globalLight.intensity);
            mainCamera.backgroundColor = Color.Lerp(new Color(0, 0, 0, 0), defaultCameraBackground, globalLight.intensity);
            hud.alpha = globalLight.intensity;
        }
    }

    /// <summary>
    /// Starts the fade in Update and shows the particle object; nothing here resets either.
    /// </summary>
    public void TreeGrowAnimation()
    {
        treeGrowAnimation = true;
        particle.SetActive(true);
    }
}
