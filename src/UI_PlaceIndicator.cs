/*
 * Banner that shows a place name and description in three phases driven by Update. Enter fades the
 * name in and slides it right until x is 0. Loop waits on disableTimer while fading the
 * description in. Exit fades both out while sliding further right, then closes the banner at zero
 * alpha. Text is re-read from the stored LocalizedStrings on open and on every language change.
 */
using TMPro;
using UnityEngine;

public class UI_PlaceIndicator : UIBase
{
	public TextMeshProUGUI placeText;
	public TextMeshProUGUI placeDescriptionText;

	LocalizedString placeName;
	LocalizedString placeDescription;

	private float positionX;
	private float moveSpeed = 8f;

	[Header("Disable")]
	public Timer disableTimer = new Timer(3f);

	private EMovingPhase phase;

	private void OnEnable()
	{
		LocalizationManager.Instance.OnLanguageChanged += OnLanguageChanged;
	}

	private void OnDisable()
	{
		LocalizationManager.Instance.OnLanguageChanged -= OnLanguageChanged;
	}

	private void Update()
	{
		float alpha = placeText.color.a;
		float descriptionAlpha = placeDescriptionText.color.a;

		switch (phase)
		{
			case EMovingPhase.Enter:
				{
					alpha += Time.deltaTime;
					// Alpha rises by 1 per second. The slide starts at -8 and moves 8 units per
					// second, so both finish after about one second.
					if (alpha > 1f)
					{
						phase = EMovingPhase.Loop;
						alpha = 1f;
					}

					positionX += moveSpeed * Time.deltaTime;
					if (positionX > 0f)
					{
						positionX = 0f;
					}
					break;
				}
			case EMovingPhase.Loop:
				{
					// When disableTimer.Update returns true, the description becomes fully opaque
					// and Exit begins.
					if (disableTimer.Update(Time.deltaTime))
					{
						descriptionAlpha = 1f;
						phase = EMovingPhase.Exit;
					}
					else
					{
						// Description alpha is twice the timer's Ratio, clamped to at most 1.
						descriptionAlpha = Mathf.Clamp01(disableTimer.Ratio * 2f);
					}
					break;
				}
			case EMovingPhase.Exit:
				{
					alpha -= Time.deltaTime;
					if (alpha <= 0f)
					{
						alpha = 0f;
						Close();
					}

					descriptionAlpha = alpha;

					positionX += moveSpeed * Time.deltaTime;
					break;
				}
		}

		placeText.color = new Color(1f, 1f, 1f, alpha);
		placeText.transform.localPosition = new Vector3(positionX, 0f);
		placeDescriptionText.color = new Color(1f, 1f, 1f, descriptionAlpha);
	}

	public override void OnOpened()
	{
		base.OnOpened();

		phase = EMovingPhase.Enter;
		placeText.color = new Color(1f, 1f, 1f, 0f);
		placeDescriptionText.color = new Color(1f, 1f, 1f, 0f);
		// The slide starts one second's travel to the left of 0.
		positionX = -moveSpeed;
		placeText.transform.localPosition = new Vector3(-moveSpeed, 0f);
		placeText.text = placeName != null ? placeName.ToString() : "";
		placeDescriptionText.text = placeDescription != null ? placeDescription.ToString() : "";
	}

	public override void OnClosed()
	{
		base.OnClosed();

		placeName = null;
		placeDescription = null;
	}

	/// <summary>
	/// The strings must be stored before Open, so OnOpened can fill both texts.
	/// </summary>
	public void Open(LocalizedString name, LocalizedString description)
	{
		placeName = name;
		placeDescription = description;

		Open();
	}

	private void OnLanguageChanged(string cultureAndLanguage)
	{
		placeText.text = placeName != null ? placeName.ToString() : "";
		placeDescriptionText.text = placeDescription != null ? placeDescription.ToString() : "";
	}

	private enum EMovingPhase
	{
		/// <summary>
		/// No case in Update handles None, so alpha and positionX stay as they are in that phase.
		/// </summary>
		None,
		Enter,
		Loop,
		Exit,
	}
}
