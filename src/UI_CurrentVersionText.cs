using UnityEngine;
using TMPro;

/// <summary>
/// [File Purpose] 현재 빌드된 게임 버전(Version)을 UI 텍스트로 표시하는 스크립트입니다.
/// </summary>
public class UI_CurrentVersionText : MonoBehaviour
{
    public TextMeshProUGUI text;

    // Start is called before the first frame update
    void Start()
    {
        string version = Application.version;

        // UTC plus 9 hours gives KST; this time only goes into the log.
        System.DateTime kstTime = System.DateTime.UtcNow.AddHours(9);

        Debug.Log("==================================================");
        Debug.Log("     게임 시작 (Sephiria)");
        Debug.Log($"     버전: {version}");
        Debug.Log($"     실행 시간 (KST): {kstTime.ToString("yyyy-MM-dd HH:mm")}");
        Debug.Log("==================================================");

        text.text = Application.version;
    }
}
