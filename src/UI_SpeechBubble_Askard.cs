/*
 * Declares a separate speech bubble type that inherits all pooled bubble behaviour unchanged.
 */
using Febucci.UI.Core;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_SpeechBubble_Askard : UI_SpeechBubble
{
}
