/*
 * Runs an in-world dialogue between a speaking unit and a listening unit. A caller sets the role
 * graph, speaker, listener and zoom with SetTalkingBehaviours before the panel opens. OnOpened
 * turns the two units toward each other, hides both HUD roots, opens the letterbox, points the
 * camera at the speaker and starts a coroutine that walks the graph's nodes until none remain.
 * Update fades the panel in, ends the talk if either unit enters battle, and after a close request
 * fades out and calls Close. OnClosed restores the HUD and camera and clears the shared
 * references, so each new conversation needs a fresh SetTalkingBehaviours call.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UI_ConversationPanel : UIBase 
{
    public UI_ConversationChoicePanel conversationChoicePanel;
    public UnitAvatar CurrentListening { get; private set; }

    /// <summary>
    /// Zoom given to SetZoom on open; each SetTalkingBehaviours call replaces it, 4 by default.
    /// </summary>
    private float zoom = 4f;

    private UnitAI_NewBasic currentSaying;
    private ConversationNode currentNode;
    private RoleGraph roleGraph;

    private Coroutine talkingCoroutine;

    public RectTransform avatarImageWrapper;
    public Image avatarImage;
    public TextMeshProUGUI avatarNameText;
    public TextMeshProUGUI factionText;

    /// <summary>
    /// Panel opacity from 0 to 1. It rises at 1.2 per second, about 0.83 s to full, and falls at 2
    /// per second, 0.5 s to empty.
    /// </summary>
    private float alpha = 0;
    /// <summary>
    /// Set by RequestClose or ForceQuitConversation; Update then fades out and calls Close once
    /// alpha reaches 0.
    /// </summary>
    private bool closeRequest = false;

    private void Update()
    {
        if (!closeRequest)
        {
            alpha += Time.deltaTime * 1.2f;
            if (alpha > 1)
            {
                alpha = 1;
            }
            // This battle check runs only while not closing, so the forced quit fires once and not
            // again during the fade-out.
            if ((currentSaying && currentSaying.Avatar.IsInBattle)||(CurrentListening && CurrentListening.IsInBattle))
            {
                ForceQuitConversation();
            }
        }
        else
        {
            alpha -= Time.deltaTime * 2f;
            if (alpha <= 0)
            {
                alpha = 0;
                Close();
            }
        }

        // Lifts the portrait as it fades in: with alpha 0.25 the y is clamp(0.5)*20+8 = 18, and
        // from alpha 0.5 on it stays at 28.
        avatarImageWrapper.anchoredPosition = new Vector2(avatarImageWrapper.anchoredPosition.x, Mathf.Clamp01(alpha * 2) * 20 + 8);
        CanvasGroup.alpha = alpha;
    }

    /// <summary>
    /// Must come before OnOpened, which reads the speaker and listener straight away.
    /// </summary>
    public void SetTalkingBehaviours(RoleGraph roleForConversation, UnitAI_NewBasic saying, UnitAvatar listening, float zoom = 4f)
    {
        roleGraph = roleForConversation;
        currentSaying = saying;
        CurrentListening = listening;
        this.zoom = zoom;
    }

    public override void OnOpened()
    {
        base.OnOpened();
        
        closeRequest = false;
        alpha = 0f;
        CanvasGroup.alpha = 0f;
        
        currentSaying.Avatar.Aim(CurrentListening.transform.position);
        CurrentListening.Aim(currentSaying.transform.position);
        
        currentSaying.Avatar.CancelCurrentAction();
        CurrentListening.CancelCurrentAction();
        
        avatarNameText.text = currentSaying.Avatar.Name;
        
        Faction f = FactionDatabase.FindFactionByName(currentSaying.Avatar.faction);
        factionText.text = f.aName.ToString();
        avatarImage.sprite = currentSaying.Avatar.FaceChipSprite;

        // With no face sprite the image shrinks to zero size. Otherwise it is drawn at twice the
        // sprite's pixel size, and the pixel pivot is turned into a 0..1 pivot, so a pivot of
        // (16,0) in a 32x32 sprite becomes (0.5,0).
        if (!avatarImage.sprite)
        {
            avatarImage.rectTransform.sizeDelta = new Vector2(0f, 0f);
        }
        else
        {
            Sprite sprite = avatarImage.sprite;
            avatarImage.rectTransform.sizeDelta = new Vector2(sprite.rect.width * 2, sprite.rect.height * 2);
            avatarImage.rectTransform.pivot = sprite.pivot / sprite.rect.size;
            avatarImage.rectTransform.anchoredPosition = Vector2.zero;
        }
        
        UIManager.Instance.GetRootFromType(EUIObjectPoolingParent.HUD).MakeVisible(false);
        UIManager.Instance.GetRootFromType(EUIObjectPoolingParent.DynamicHUD).MakeVisible(false);
        UIManager.Instance.GetElement<UI_EventLetterBox>().Open();

        GameCamera.Instance.targetTracker.SetZoom(zoom, 0.5f);
        GameCamera.Instance.targetTracker.SetTempTarget(currentSaying.transform, Vector2.up * 1.5f, 999999f, false);
        GameCamera.Instance.targetTracker.TurnOffGlobalOffset();
        
        talkingCoroutine = StartCoroutine(StartConversationCoroutine());
    }

    public override void OnClosed()
    {
        base.OnClosed();
        UIManager.Instance.GetRootFromType(EUIObjectPoolingParent.HUD).MakeVisible(true);
        UIManager.Instance.GetRootFromType(EUIObjectPoolingParent.DynamicHUD).MakeVisible(true);
        UIManager.Instance.GetElement<UI_EventLetterBox>().Close();

        GameCamera.Instance.targetTracker.ResetZoom(0.3f);
        GameCamera.Instance.targetTracker.ResetTempTarget();
        GameCamera.Instance.targetTracker.TurnOnGlobalOffset();

        // Needs currentSaying still set, so the references are cleared only after StopTalk.
        currentSaying.StopTalk();
        currentSaying = null;
        CurrentListening = null;
        roleGraph = null;
    }

    public void RequestClose()
    {
        closeRequest = true;
    }

    /// <summary>
    /// Unlike RequestClose, this stops the node coroutine at once, removes the speaker's bubble and
    /// stops the role graph. Clearing currentNode also turns SkipRequest into a no-op.
    /// </summary>
    public void ForceQuitConversation()
    {
        closeRequest = true;
        if (talkingCoroutine != null)
        {
            StopCoroutine(talkingCoroutine);
            talkingCoroutine = null;
        }
        if (currentSaying)
        {
            currentSaying.Avatar.DestroyCurrentSpeechBubble();
        }
        currentNode = null;
        if (roleGraph)
        {
            roleGraph.StopTalking();
        }
    }

    IEnumerator StartConversationCoroutine()
    {
        roleGraph.StartTalking(this, CurrentListening);

        currentNode = roleGraph.GetRootNode();

        // For each node the camera moves to that node's focus target, the node's DoSomething runs
        // to completion, and MoveNext gives the next node. A null node ends the loop, and one
        // extra frame passes between nodes.
        while (currentNode)
        {
            GameCamera.Instance.targetTracker.ResetTempTarget();
            GameCamera.Instance.targetTracker.SetTempTarget(currentNode.GetFocusTarget(), Vector2.up * 1.5f, 999999f, false);
            
            yield return currentNode.DoSomething();
            currentNode = currentNode.MoveNext();
            yield return null;
        }

        // This is the path when the talk ends on its own: fade out and stop the graph.
        currentNode = null;
        RequestClose();
        roleGraph.StopTalking();
    }

    public void SkipRequest()
    {
        if (currentNode)
        {
            currentNode.RequestSkip();
        }
    }

    /// <summary>
    /// The choice panel opens at the listener's world position. onSelectChoice receives the chosen
    /// index.
    /// </summary>
    public void OpenChoices(List<ConversationChoice> choices, System.Action<int> onSelectChoice)
    {
        conversationChoicePanel.SetChoices(choices, onSelectChoice, true);
        conversationChoicePanel.Open();
        conversationChoicePanel.transform.position = CurrentListening.transform.position;
    }
}
