/*
 * Shows controller button glyphs for an input action. It gathers each bound control's device
 * layout and device-less path, picks an icon set per layout, and puts the matching sprite into a
 * glyph image sized from that sprite. It refreshes in Awake and on every controls change, and it
 * may deactivate its own GameObject for keyboard/mouse or other devices.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public class UI_ControllerGlyphImage : MonoBehaviour
{
	[Header("Image Size")]
	public float autoFitScale = 1;

	[Header("UI Elements (Composite)")]
	public Image[] glyphImages = new Image[0];
	public Text[] alternativeTexts = new Text[0];

	[Header("ControllerSpecific")]
	public bool disableOnKeyboard;
	public bool disableOnJoystick;

	[Header("Input")]
	public InputActionReference input;
	public int onlyOneImageIdx;
	
	private void Awake()
	{
		if (ControlsChangeHandler.Current)
		{
			ControlsChangeHandler.Current.OnControlsChanged += HandleChangedControl;
			// The subscription and first refresh happen only if a handler exists at Awake;
			// otherwise the glyphs stay as authored.
			UpdateGlyph(ControlsChangeHandler.Current.PlayerInput);
		}
	}
	private void OnDestroy()
	{
		if (ControlsChangeHandler.Current)
			ControlsChangeHandler.Current.OnControlsChanged -= HandleChangedControl;
	}

	private void HandleChangedControl(PlayerInput playerInput)
	{
		UpdateGlyph(playerInput);
	}

	public void UpdateGlyph(PlayerInput playerInput)
	{
		List<string> layouts = new List<string>();
		List<string> originalPaths = new List<string>();

		var action = input.ToInputAction();
		if(action != null)
        {
			// The lookup uses the controls the action currently resolves to, and the playerInput
			// argument is not consulted.
			var controls = action.controls;
            for(int i = 0; i < controls.Count; i++)
            {
				layouts.Add(action.controls[i].device.layout);

				var path = InputControlPath.ToHumanReadableString(controls[i].path, InputControlPath.HumanReadableStringOptions.OmitDevice);

				originalPaths.Add(path);
			}
		}

		// All images are hidden first, so any slot that receives no binding stays off.
		for (int i = 0; i < glyphImages.Length; i++)
		{
			if (glyphImages[i])
			{
				glyphImages[i].enabled = false;
			}
		}

		int imageIdx;
		for (int i = 0; i < originalPaths.Count; i++)
        {
			// A single binding goes to the clamped onlyOneImageIdx slot; for example,
			// onlyOneImageIdx 3 with 2 images uses slot 1.
			if (originalPaths.Count == 1)
            {
				imageIdx = Mathf.Clamp(onlyOneImageIdx, 0, glyphImages.Length -1);
            }
            else
            {
				imageIdx = i;
            }

			
			// Bindings beyond the number of glyph images are skipped.
			if (i < glyphImages.Length)
			{
				ControllerIconSet iconSet;

                // Layouts derived from DualShock or Xbox One share their family's icon set, while
                // other layouts look up by exact name and fall back to the common set.
                if (InputSystem.IsFirstLayoutBasedOnSecond(layouts[i], "DualShockGamepad"))
                {
                    iconSet = ControllerManager.Instance.GetController("DualShock");
                }
                else if (InputSystem.IsFirstLayoutBasedOnSecond(layouts[i], "XboxOne"))
                {
                    iconSet = ControllerManager.Instance.GetController("XboxOne");
                }
                else
				{
					iconSet = ControllerManager.Instance.GetController(layouts[i]);
					if (!iconSet)
					{
						iconSet = ControllerManager.Instance.GetCommonController();
					}
				}

				// Every binding sets the active state, so the last binding processed decides
				// whether the object stays visible.
				if(layouts[i] == "Keyboard" || layouts[i] == "Mouse")
                {
					gameObject.SetActive(!disableOnKeyboard);
				}
                else
				{
					gameObject.SetActive(!disableOnJoystick);
				}


				if (glyphImages[imageIdx])
				{
					glyphImages[imageIdx].enabled = true;
					glyphImages[imageIdx].sprite = iconSet.FindButtonIcon(originalPaths[i]);
					// The image takes the sprite's pixel size times autoFitScale; with no matching
					// icon it collapses to zero size.
					if(glyphImages[imageIdx].sprite)
                        glyphImages[imageIdx].rectTransform.sizeDelta = glyphImages[imageIdx].sprite.rect.size * autoFitScale;
					else
                        glyphImages[imageIdx].rectTransform.sizeDelta = new Vector2(0,0);
				}
			}


		}
	}

}
