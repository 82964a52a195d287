/*
 * Dialog for choosing between conflicting local and cloud saves. Open fills the two columns with
 * each save's modification date, player name and retry count. Each button reports the choice to
 * the comparison object and then closes the dialog.
 */
using UnityEngine;
using TMPro;

public class UI_CloudSaveComparer : UIBase
{
    [Header("Last Modified")]
    public LocalizedString lastModified = new LocalizedString("UI_CloudSave_LastModified");

    [Header("Save File Content")]
    public LocalizedString playerName = new LocalizedString("UI_CloudSave_PlayerName");
    public LocalizedString retryCount = new LocalizedString("UI_CloudSave_RetryCount");

    public TextMeshProUGUI localSaveFileLastModifiedText;
    public TextMeshProUGUI cloudSaveFileLastModifiedText;

    public TextMeshProUGUI localSaveFileText;
    public TextMeshProUGUI cloudSaveFileText;

    [Header("Save File Name")]
    public LocalizedString fileName = new LocalizedString("UI_CloudSave_FileName");
    public TextMeshProUGUI fileNameText;

    private CloudAndLocalSaveCompare saveCompare;

    /// <summary>
    /// Use this overload rather than plain Open, because both button handlers need saveCompare to
    /// be set.
    /// </summary>
    public void Open(CloudAndLocalSaveCompare saveCompare)
    {
        Open();

        this.saveCompare = saveCompare;

        // The LocalizedString labels go through string interpolation, and the values are
        // highlighted with TextMeshPro color tags.
        fileNameText.text = $"{fileName} : <color=yellow>{saveCompare.FileName}</color>";

        localSaveFileLastModifiedText.text = $"{lastModified}\n<color=yellow>{saveCompare.localSaveDate}</color>";
        cloudSaveFileLastModifiedText.text=$"{lastModified}\n<color=yellow>{saveCompare.cloudSaveDate}</color>";

        localSaveFileText.text = $"{playerName} : <color=yellow>{saveCompare.localPlayerName}</color>\n" +
                                 $"{retryCount} : <color=yellow>{saveCompare.localRetryCount}</color>";
        
        cloudSaveFileText.text = $"{playerName} : <color=yellow>{saveCompare.cloudPlayerName}</color>\n" +
                $"{retryCount} : <color=yellow>{saveCompare.cloudRetryCount}</color>";
    }

    /// <summary>
    /// The choice is reported before Close, and the call relies on the saveCompare stored by
    /// Open(CloudAndLocalSaveCompare).
    /// </summary>
    public void OnClickLocakButton()
    {
        saveCompare.SelectLocal();
        Close();
    }

    public void OnClickCloudButton()
    {
        saveCompare.SelectCloud();
        Close();
    }
}
