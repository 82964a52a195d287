using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Short message at the top of the screen ("not enough money", "quest cleared", ...). It closes
/// itself autoCloseDelay seconds (real time) after it is shown. Messages opened while one shows
/// wait their turn; with queue false a message replaces the one showing and the waiting ones.
/// </summary>
public class UI_SystemMessage : UIBase
{
    public TextMeshProUGUI messageText;

    private struct Message
    {
        public string text;
        public float autoCloseDelay;
    }

    private readonly Queue<Message> waiting = new Queue<Message>();

    private float remainingTime;

    /// <summary>
    /// The text showing now.
    /// </summary>
    public string CurrentMessage => messageText ? messageText.text : null;

    public void Open(string message, float autoCloseDelay = 2f, bool queue = true)
    {
        Message next = new Message { text = message, autoCloseDelay = autoCloseDelay };

        if (IsOpened && queue)
        {
            // The same text already showing or waiting is not repeated.
            if (CurrentMessage == message)
                return;

            foreach (Message m in waiting)
            {
                if (m.text == message)
                    return;
            }

            waiting.Enqueue(next);
            return;
        }

        if (!queue)
            waiting.Clear();

        Show(next);
    }

    private void Show(Message message)
    {
        Open();

        if (messageText)
            messageText.text = message.text;

        remainingTime = message.autoCloseDelay;
    }

    private void Update()
    {
        // Real time, so messages also go away while the game is paused.
        remainingTime -= Time.unscaledDeltaTime;

        if (remainingTime > 0f)
            return;

        if (waiting.Count > 0)
            Show(waiting.Dequeue());
        else
            Close();
    }

    public override void OnClosed()
    {
        base.OnClosed();
        waiting.Clear();
    }
}
