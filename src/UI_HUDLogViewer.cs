using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Game log on the HUD: each line written to the <see cref="GameLogWriter"/> (or spawned here)
/// shows for lineShowTime seconds, then fades out. The chat shows all kept lines (ShowAllLogs)
/// and makes the background opaque while it is open.
/// </summary>
public class UI_HUDLogViewer : UIBase
{
    public TextMeshProUGUI logLinePrefab;
    public RectTransform logContainer;
    public Image background;

    public int maxLogCount = 30;
    public float lineShowTime = 5f;
    public float lineFadeSpeed = 1f;

    [Range(0f, 1f)]
    public float opaqueBackgroundAlpha = 0.6f;

    private class LogLine
    {
        public TextMeshProUGUI text;
        public float remainingTime;
    }

    private readonly List<LogLine> lines = new List<LogLine>();

    private bool transparent = true;

    private void OnEnable()
    {
        if (GameLogWriter.Instance)
            GameLogWriter.Instance.OnLogAdded += SpawnLog;
    }

    private void OnDisable()
    {
        if (GameLogWriter.Instance)
            GameLogWriter.Instance.OnLogAdded -= SpawnLog;
    }

    public void SpawnLog(string log, Color color)
    {
        if (!logLinePrefab)
            return;

        TextMeshProUGUI text = Instantiate(logLinePrefab, logContainer ? logContainer : rectTransform);
        text.gameObject.SetActive(true);
        text.text = log;
        text.color = color;

        lines.Add(new LogLine { text = text, remainingTime = lineShowTime });

        while (lines.Count > maxLogCount)
        {
            if (lines[0].text)
                Destroy(lines[0].text.gameObject);
            lines.RemoveAt(0);
        }
    }

    /// <summary>
    /// Every kept line is shown again in full, for another lineShowTime.
    /// </summary>
    public void ShowAllLogs()
    {
        foreach (LogLine line in lines)
        {
            if (!line.text)
                continue;

            line.remainingTime = lineShowTime;
            SetAlpha(line.text, 1f);
        }
    }

    public void SetTransparency(bool transparent)
    {
        this.transparent = transparent;

        if (background)
        {
            Color color = background.color;
            color.a = transparent ? 0f : opaqueBackgroundAlpha;
            background.color = color;
        }
    }

    private void Update()
    {
        foreach (LogLine line in lines)
        {
            if (!line.text)
                continue;

            // While the background is opaque (chat open) the lines stay.
            if (!transparent)
                continue;

            line.remainingTime -= Time.unscaledDeltaTime;
            if (line.remainingTime <= 0f)
                SetAlpha(line.text, Mathf.Max(0f, line.text.color.a - lineFadeSpeed * Time.unscaledDeltaTime));
        }
    }

    private static void SetAlpha(TextMeshProUGUI text, float alpha)
    {
        Color color = text.color;
        color.a = alpha;
        text.color = color;
    }
}
