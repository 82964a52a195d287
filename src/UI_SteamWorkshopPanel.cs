/*
 * Runs a Steam Workshop panel with two parts: an upload section built from a local AddOns/Upload
 * folder, and a list of the user's subscribed Workshop items. OnOpened reads
 * Upload/Mod/metadata.json and Upload/thumbnail.png to fill the upload preview. If the Steam app
 * is initialized, it then runs a subscribed-items query whose callback spawns one icon per result;
 * SetSelectMod records the item whose page OpenItemPage shows in the Steam overlay. UploadButton
 * asks for an optional published id and then creates a new item or updates that one, and
 * isUploadProgresing keeps Close from working until it finishes. OnClosed destroys the spawned
 * icons and clears the selection.
 */
using System.Collections.Generic;
using System.IO;
using HeathenEngineering.SteamworksIntegration;
using API = HeathenEngineering.SteamworksIntegration.API;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UI_SteamWorkshopPanel : UIBase
{
    [Header("Sub Mod List")]
    public Transform modListPool;
    /// <summary>
    /// Template cloned into modListPool once per query result; each clone is set active after
    /// cloning, so the template itself can stay inactive.
    /// </summary>
    public UI_SteamWorkshopIcon modListIconOrigin;
    public UI_BratavexButton goToPageButton;

    [Header("Upload Mod")]
    public GameObject uploadModGroup;
    public TextMeshProUGUI uploadModTitle;
    public TextMeshProUGUI uploadModDescription;
    public Image uploadModPreviewImage;
    public GameObject uploadButton;

    /// <summary>
    /// Set when the user confirms the upload prompt and cleared by every validation failure and by
    /// the create/update completion callback; while it is true, Close returns without closing.
    /// </summary>
    private bool isUploadProgresing = false;

    public LocalizedString uploadPopupString = new LocalizedString("");
    public LocalizedString uploadPopupPlaceHolderString = new LocalizedString("");

    /// <summary>
    /// Clones spawned by HandleQueryResults; this panel owns them, and OnClosed destroys them all.
    /// </summary>
    private List<UI_SteamWorkshopIcon> modIcons = new List<UI_SteamWorkshopIcon>();

    public override void OnOpened()
    {
        base.OnOpened();

        bool activeUpload = false;
        
        //Upload Part
        string uploadPath = Path.Combine(Application.dataPath, "AddOns", "Upload");
        
        // The preview appears only if Upload exists and has at least one file, Upload/Mod exists
        // and has files, Mod/metadata.json exists and Upload/thumbnail.png exists; any missing
        // piece leaves activeUpload false and hides the group.
        if (Directory.Exists(uploadPath))
        {
            // GetFiles counts only top-level files, not subfolders, so an Upload folder holding
            // just the Mod folder counts as empty.
            if (Directory.GetFiles(uploadPath).Length > 0)
            {
                string modFolderPath = Path.Combine(uploadPath, "Mod");

                DirectoryInfo modDirectory = new DirectoryInfo(modFolderPath);

                if (modDirectory.Exists)
                {
                    if (modDirectory.GetFiles().Length > 0)
                    {
                        string metadataPath = Path.Combine(
                            modFolderPath, "metadata.json");

                        // Looks for "thumbnail.png", the same name UploadButton looks for.
                        FileInfo fileInfo = new FileInfo(Path.Combine(uploadPath, "thumbnail.png"));

                        if (File.Exists(metadataPath) && fileInfo.Exists)
                        {
                            WorkshopMetadata metadata = JsonUtility.FromJson<WorkshopMetadata>(
                                File.ReadAllText(metadataPath));

                            uploadModTitle.text = metadata.info.title;
                            uploadModDescription.text = metadata.info.description;

                            using (FileStream sourceStream = fileInfo.OpenRead())
                            {
                                byte[] bytes = new byte[fileInfo.Length];
                                sourceStream.Read(bytes, 0, bytes.Length);
                                
                                // LoadImage resizes the texture to the decoded image, so the 32x32
                                // starting size does not limit the preview.
                                Texture2D texture2D = new Texture2D(32, 32);
                                if (texture2D.LoadImage(bytes))
                                {
                                    // The sprite covers the whole texture with a centred pivot; if
                                    // LoadImage fails, the previous sprite stays on the image.
                                    Sprite sprite = Sprite.Create(texture2D, new Rect(0, 0, texture2D.width, texture2D.height), new Vector2(0.5f,0.5f));
                                    uploadModPreviewImage.sprite = sprite;
                                }
                            }
                            
                            activeUpload = true;
                        }
                    }
                }
            }
        }
        
        // Runs on every open, so the group hides again if the folder no longer passes the checks.
        uploadModGroup.SetActive(activeUpload);

        //Sub Mod Part
        if (HeathenEngineering.SteamworksIntegration.API.App.Initialized == false)
            return;

        // Without an initialized app or a query object there is no subscribed list; the upload
        // part above has already been set up either way.
        var q = UgcQuery.GetSubscribed();
        if (q == null)
            return;

        q.SetReturnMetadata(true);
        // HandleQueryResults runs later, when Steam returns the results, possibly after the panel
        // has closed.
        q.Execute(HandleQueryResults);
    }

    public override void Close()
    {
        if (isUploadProgresing) return;
        base.Close();
    }

    public override void OnClosed()
    {
        base.OnClosed();

        //Dispose Mod
        if (modIcons.Count > 0)
        {
            foreach (var modIcon in modIcons)
            {
                Destroy(modIcon.gameObject);
            }
            modIcons.Clear();
        }
        
        SetSelectMod(null);
    }

    private void HandleQueryResults(UgcQuery results)
    {
        // Results that arrive after closing are dropped; icons created then would come after
        // OnClosed's cleanup and would never be destroyed.
        if (IsOpened == false)
            return;
        
        foreach (var mod in results.ResultsList)
        {
            //Download If Item
            if (mod.IsInstalled == false)
            {
                // Requests a download for each uninstalled subscription; its icon is still created
                // right away.
                mod.DownloadItem(true);
            }

            var icon = Instantiate(modListIconOrigin, modListPool);
            icon.gameObject.SetActive(true);
            icon.SetItem(mod);
            // Hands the icon this panel, so the icon can reach the panel's public methods such as
            // SetSelectMod.
            icon.SetPanel(this);
            
            modIcons.Add(icon);
        }
    }

    public void OpenSteamWorkshopPage()
    {
        SteamFriends.ActivateGameOverlayToWebPage("https://steamcommunity.com/app/YOUR_APP_ID/workshop/", EActivateGameOverlayToWebPageMode.k_EActivateGameOverlayToWebPageMode_Default);
    }
    
    public void OpenItemPage()
    {
        //Open Steam Workshop Page
        if (curSelected == null)
        {
            // With nothing selected, the button falls back to the game's general Workshop page.
            OpenSteamWorkshopPage();
            return;
        }
        
        // The item page URL ends in the selected file id, e.g. id 123 gives
        // ...filedetails/?id=123.
        SteamFriends.ActivateGameOverlayToWebPage("https://steamcommunity.com/sharedfiles/filedetails/?id=" +  curSelected.FileId.ToString(), EActivateGameOverlayToWebPageMode.k_EActivateGameOverlayToWebPageMode_Default);
    }
    
    private void OpenRedirectToLegalPage()
    {
        SteamFriends.ActivateGameOverlayToWebPage("https://steamcommunity.com/sharedfiles/workshoplegalagreement", EActivateGameOverlayToWebPageMode.k_EActivateGameOverlayToWebPageMode_Default);
    }

    private WorkshopItem curSelected;
    /// <summary>
    /// Null disables goToPageButton and any item enables it; OnClosed and SelectUploadModButton use
    /// null to reset the selection.
    /// </summary>
    public void SetSelectMod(WorkshopItem item)
    {
        curSelected = item;
        
        //Visual For Icon
        if (item == null)
        {
            goToPageButton.interactable = false;
            return;
        }
        
        goToPageButton.interactable = true;
    }

    /// <summary>
    /// Switches to the subscribed tab; the current selection is kept.
    /// </summary>
    public void SelectSubModButton()
    {
        uploadButton.SetActive(false);
        goToPageButton.gameObject.SetActive(true);
    }
    
    public void SelectUploadModButton()
    {
        // Clears the selection before switching so the hidden page button is also disabled.
        SetSelectMod(null);
        
        uploadButton.SetActive(true);
        goToPageButton.gameObject.SetActive(false);
    }

    public void UploadButton()
    {
        // The lambda runs once the user confirms the prompt, with the typed text as id: empty
        // creates a new item, and a number updates the published item with that id.
        UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenInputYesNoPrefab(uploadPopupString.ToString(), id =>
        {
            isUploadProgresing = true;
            
            string uploadPath = Path.Combine(Application.dataPath, "AddOns", "Upload");
        
            // The folder is checked again at upload time rather than relying on what OnOpened saw.
            if (Directory.Exists(uploadPath) && Directory.GetFiles(uploadPath).Length > 0)
            {
                string modFolderPath = Path.Combine(uploadPath, "Mod");

                DirectoryInfo modDirectory = new DirectoryInfo(modFolderPath);
            
                if (modDirectory.Exists && modDirectory.GetFiles().Length > 0)
                {
                    string metadataPath = Path.Combine(
                        modFolderPath, "metadata.json");

                    // Each failure path clears isUploadProgresing before it returns so Close works
                    // again.
                    if (File.Exists(metadataPath) == false)
                    {
                        isUploadProgresing = false;
                        UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYes("Upload Fail : metadata.json doesn't exists", null);
                        return;
                    }
                    
                    FileInfo fileInfo = new FileInfo(Path.Combine(uploadPath, "thumbnail.png"));
                    if (fileInfo.Exists == false)
                    {
                        isUploadProgresing = false;
                        UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYes("Upload Fail : thumbnail Image doesn't exists", null);
                        return;
                    }
                    
                    WorkshopMetadata metadata;
                    try
                    {
                        // Malformed JSON is caught here and reported instead of escaping the
                        // confirmation callback.
                        metadata = JsonUtility.FromJson<WorkshopMetadata>(
                            File.ReadAllText(metadataPath));
                    }
                    catch (System.Exception)
                    {
                        isUploadProgresing = false;
                        UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYes("Upload Fail : metadata.json is invalid", null);
                        return;
                    }

                    // Items are always sent as private; the whole Mod folder is the content,
                    // thumbnail.png is the preview, and tags come from metadata.tags.
                    WorkshopItemData uploadData = new WorkshopItemData()
                    {
                        appId = API.App.Client.Id,
                        title = metadata.info.title,
                        description = metadata.info.description,
                        tags = metadata.tags.ToArray(),
                        visibility = ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPrivate,
                        content = modDirectory,
                        preview = fileInfo,
                    };

                    if (id.Length > 0)
                    {
                        ulong publishedId;
                        // E.g. "3012345678" parses and updates that item; "abc" or "-5" fails, and
                        // the else branch only clears the flag, with no message.
                        if (ulong.TryParse(id, out publishedId))
                        {
                            PublishedFileId_t publishedFileId_T = new PublishedFileId_t(publishedId);

                            uploadData.publishedFileId = publishedFileId_T;
                            
                            API.UserGeneratedContent.Client.UpdateItem(
                                uploadData,
                                null,
                                null,                                        
                                null,
                                createStatus =>
                                {
                                    // On error the message box shows the library's error text; on
                                    // success the overlay opens the updated item's page.
                                    if (createStatus.hasError)
                                    {
                                        //Upload Error
                                        UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYes("Upload Fail : " + createStatus.errorMessage, null);
                                    }
                                    else
                                    {
                                        SteamFriends.ActivateGameOverlayToWebPage(
                                            "https://steamcommunity.com/sharedfiles/filedetails/?id=" +
                                            createStatus.data.publishedFileId.ToString(), 
                                            EActivateGameOverlayToWebPageMode
                                                .k_EActivateGameOverlayToWebPageMode_Default);
                                    }

                                    // Cleared after both outcomes, so Close is only blocked while
                                    // Steam is working.
                                    isUploadProgresing = false;
                                },
                                handle =>
                                {
                                }
                            );
                        }
                        else
                        {
                            isUploadProgresing = false;
                        }
                    }
                    else
                    {
                        // No id was given, so a new Workshop item is created from the same data.
                        API.UserGeneratedContent.Client.CreateItem(
                            uploadData,
                            null,
                            null,
                            null,
                            createStatus =>
                            {
                                if (createStatus.hasError)
                                {
                                    //Upload Error
                                    UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYes("Upload Fail : " + createStatus.errorMessage, null);
                                }
                                else
                                {
                                    SteamFriends.ActivateGameOverlayToWebPage(
                                        "https://steamcommunity.com/sharedfiles/filedetails/?id=" +
                                        createStatus.data.publishedFileId.ToString(), 
                                        EActivateGameOverlayToWebPageMode
                                            .k_EActivateGameOverlayToWebPageMode_Default);
                                }

                                isUploadProgresing = false;
                            },
                            handle =>
                            {
                            },
                            result =>
                            {
                                // This callback is separate from the completion callback; when
                                // Steam reports the Workshop legal agreement is still pending, the
                                // overlay opens the agreement page.
                                if (result.m_bUserNeedsToAcceptWorkshopLegalAgreement)
                                {
                                    OpenRedirectToLegalPage();
                                }
                            }
                        );
                    }
                }
                else
                {
                    // Reached when Upload/Mod is missing or has no top-level files.
                    isUploadProgresing = false;
                    UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYes("Upload Fail : Empty Mod Folder", null);
                    return;
                }
            }
            else
            {
                // Reached when Upload is missing or has no top-level files.
                isUploadProgresing = false;
                UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYes("Upload Fail : Empty Upload Folder", null);
            }
        }, null, "", uploadPopupPlaceHolderString.ToString(), true);
    }
}
