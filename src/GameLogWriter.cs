using UnityEngine;

/// <summary>
/// Relays log lines to whoever subscribes; it keeps no history, so lines written before a
/// subscriber attaches are lost.
/// </summary>
public class GameLogWriter : MonoBehaviour
{
    // 싱글톤 인스턴스에 외부에서 접근할 수 있는 프로퍼티
    public static GameLogWriter Instance { get; private set; }

    public event System.Action<string, Color> OnLogAdded;

    private bool isInitialized = false;

    // 스크립트 초기화 단계에서 호출됨
    private void Awake()
    {
        // A later instance replaces the earlier one without destroying it.
        Instance = this;
        isInitialized = true;
    }

    // 스크립트가 파괴될 때 호출됨
    private void OnDestroy()
    {
        // Always true after Awake, so destroying any instance clears Instance, even if another
        // instance has replaced it.
        if (isInitialized)
        {
            Instance = null;
        }
    }

    public void WriteLog(string log, Color color)
    {
        OnLogAdded?.Invoke(log, color);
    }
}
