/*
 * Keeps one HUD widget per named effect for the connected player, driven by five avatar events.
 * Each widget is created from the database prefab for its id and tracked by name in
 * instantiatedHUDs. It is also tracked in the boon or condition table and parented to the matching
 * zone, and later events address it by name. Each zone is shown only while its table is non-empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class UI_PlayerEffectHUD : UIBase, IUIPlayerSettable
{
	private UnitAvatar playerAvatar;
	/// <summary>
	/// Master table keyed by instance name. The boon and condition tables hold the same widgets,
	/// split by effect type.
	/// </summary>
	private Dictionary<string, UI_EffectHUD_Basic> instantiatedHUDs = new Dictionary<string, UI_EffectHUD_Basic>();

	private Dictionary<string, UI_EffectHUD_Basic> instantiatedBoons = new Dictionary<string, UI_EffectHUD_Basic>();
	private Dictionary<string, UI_EffectHUD_Basic> instantiatedConditions = new Dictionary<string, UI_EffectHUD_Basic>();

	public RectTransform boonZone;
	public RectTransform conditionZone;

	public void Connect(GameObject playerObject)
	{
		playerAvatar = playerObject.GetComponent<PlayerAvatar>();
		if (!playerAvatar)
		{
			return;
		}

		playerAvatar.OnEffectHUDCreated += OnEffectHUDCreated;
		playerAvatar.OnEffectHUDDestroyed += OnEffectHUDDestroyed;
		playerAvatar.OnEffectHUDSetValue += OnEffectHUDSetValue;
		playerAvatar.OnEffectHUDSetFillAmount += OnEffectHUDSetFillAmount;
		playerAvatar.OnEffectHUDFlash += OnEffectHUDFlash;
	}

	public void Disconnect()
	{
		foreach (UI_EffectHUD_Basic hud in instantiatedHUDs.Values)
		{
			if (hud)
			{
				Destroy(hud.gameObject);
			}
		}

		instantiatedHUDs.Clear();
		instantiatedBoons.Clear();
		instantiatedConditions.Clear();
		// Refreshing after the clear hides both zones.
		RefreshBoonAndConditionZone();

		// Widgets are cleared even when no avatar was connected.
		if (!playerAvatar)
		{
			return;
		}

		playerAvatar.OnEffectHUDCreated -= OnEffectHUDCreated;
		playerAvatar.OnEffectHUDDestroyed -= OnEffectHUDDestroyed;
		playerAvatar.OnEffectHUDSetValue -= OnEffectHUDSetValue;
		playerAvatar.OnEffectHUDSetFillAmount -= OnEffectHUDSetFillAmount;
		playerAvatar.OnEffectHUDFlash -= OnEffectHUDFlash;
		playerAvatar = null;
	}

	private void OnEffectHUDCreated(string id, string name)
	{
		EffectHUDEntity entity = EffectHUDDatabase.FindHUDById(id);
		if (entity == null)
		{
			Debug.Log($"!! HUD Entity = {id}를 찾을 수 없습니다 !!");
			return;
		}

		// A duplicate name is ignored, so the first widget stays.
		if (instantiatedHUDs.ContainsKey(name))
		{
			return;
		}

		GameObject hudObject = Instantiate(entity.hudPrefab);
		hudObject.name = name;

		// Only a prefab that carries UI_EffectHUD_Basic is tracked and placed in a zone.
		if (hudObject.TryGetComponent(out UI_EffectHUD_Basic hud))
		{
			instantiatedHUDs.Add(name, hud);
			// Every effect type other than Boon goes to the condition zone.
			if (hud.effectType == UI_EffectHUD_Basic.EEffectType.Boon)
			{
				hudObject.transform.SetParent(boonZone, false);
				instantiatedBoons.Add(name, hud);
			}
			else
			{
				hudObject.transform.SetParent(conditionZone, false);
				instantiatedConditions.Add(name, hud);
			}

			// Widgets marked firstSibling move to the front of their zone's children.
			if (hud.firstSibling)
			{
				hud.transform.SetAsFirstSibling();
			}
		}

		RefreshBoonAndConditionZone();
	}

	private void OnEffectHUDDestroyed(string name)
	{
		if (instantiatedBoons.ContainsKey(name))
		{
			instantiatedBoons.Remove(name);
		}

		if (instantiatedConditions.ContainsKey(name))
		{
			instantiatedConditions.Remove(name);
		}

		if (!instantiatedHUDs.ContainsKey(name))
		{
			return;
		}

		// Unity's Destroy takes effect later, but the entry is removed at once, so later events
		// for this name are ignored.
		Destroy(instantiatedHUDs[name].gameObject);
		instantiatedHUDs.Remove(name);
		RefreshBoonAndConditionZone();
	}

	private void OnEffectHUDSetValue(string name, string value)
	{
		if (!instantiatedHUDs.ContainsKey(name))
		{
			return;
		}

		instantiatedHUDs[name].SetValue(value);
	}

	private void OnEffectHUDSetFillAmount(string name, float ratio)
	{
		if (!instantiatedHUDs.ContainsKey(name))
		{
			return;
		}

		instantiatedHUDs[name].SetFillAmount(ratio);
	}

	private void OnEffectHUDFlash(string name)
	{
		if (!instantiatedHUDs.ContainsKey(name))
		{
			return;
		}

		instantiatedHUDs[name].ResetAlpha();
	}

	/// <summary>
	/// 보상, 상태 표시가 하나도 없는 영역은 숨깁니다.
	/// </summary>
	public void RefreshBoonAndConditionZone()
	{
		boonZone.gameObject.SetActive(instantiatedBoons.Count > 0);
		conditionZone.gameObject.SetActive(instantiatedConditions.Count > 0);
	}
}
