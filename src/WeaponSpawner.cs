/*
 * Shows a floating weapon pickup that an actor can equip by interacting with it. Start runs Spawn,
 * which picks the weapon from the database or from nonRandomWeapon and sets the icon, and Update
 * makes the icon bob. Interactive equips the weapon through the actor's WeaponControllerSimple,
 * then calls OnEquip, which may store it as the starting weapon. The spawned weapon is not cleared
 * after equipping, so the spawner stays usable. Export and Import carry its settings through XML.
 */
using Steamworks;
using System.Xml.Linq;
using UnityEngine;

public class WeaponSpawner : Interactable, IXml, IUITooltipOpener
{
	public SpriteRenderer weaponSprite;

	/// <summary>
	/// The weapon this spawner offers. Null means there is nothing to equip, which makes
	/// IsInteractable false and clears the icon.
	/// </summary>
	private WeaponEntity spawnedWeapon;

	public bool swap;

	public WeaponEntity nonRandomWeapon;

	/// <summary>
	/// Phase angle of the bobbing, in radians, which grows by 2 per second.
	/// </summary>
	private float radiusForFloating;

	public GameObject equipFxPrefab;

	public FMODUnity.StudioEventEmitter equipSoundEvent;

	public bool Showing { get; set; }

	[Header("Save")]
	public bool saveWeapon;

	public bool spawnWeaponRandomly = true;

	public string relatedSwitch = "";

	public bool isDestinySwitch = true;

	public UI_BaseTooltip LastTooltip { get; set; }

	private void Start()
	{
		Spawn();
	}

	private void Update()
	{
		Vector3 localPosition = weaponSprite.transform.localPosition;
		radiusForFloating += Time.deltaTime * 2f;
		// Eases y toward a target of 1 ± 0.2·sin(phase) at a rate of 2 per second instead of
		// snapping to it. Example: at y = 0.8 with a target of 1.0 and dt = 0.016, y moves by (1.0
		// - 0.8) · 2 · 0.016 = 0.0064.
		float y = (1f + Mathf.Sin(radiusForFloating) * 0.2f - localPosition.y) * 2f * Time.deltaTime;
		localPosition.y += y;
		weaponSprite.transform.localPosition = localPosition;
	}

	public override bool IsInteractable(GameObject actor)
	{
		if (base.IsInteractable(actor))
		{
			// Uses Unity object truthiness, so this is false when no weapon is set or the weapon
			// has been destroyed.
			return spawnedWeapon;
		}
		return false;
	}

	public override void Interactive(GameObject actor)
	{
		base.Interactive(actor);
		if (!spawnedWeapon)
		{
			return;
		}
		ItemController component = actor.GetComponent<ItemController>();
		// Equipping is refused while the actor is in the middle of an attack.
		if (component.IsAttacking)
		{
			return;
		}
		// Equips by id with sendToServer set to true, and OnEquip then receives the same id.
		actor.GetComponent<WeaponControllerSimple>().EquipWeapon(sendToServer: true, spawnedWeapon.id);
		OnEquip(actor, spawnedWeapon.id);
		if ((bool)equipFxPrefab)
		{
			SpriteFx.Pool.Spawn(equipFxPrefab, base.transform.position).SetBodyYPos(TopdownActor.CenterYPos);
		}
		if ((bool)equipSoundEvent)
		{
			equipSoundEvent.Play();
		}
		// spawnedWeapon is kept, so the icon stays the same and an open tooltip is opened again
		// for the same weapon.
		UpdateIcon();
		if (Showing)
		{
			UIManager.Instance.GetElement<UI_WeaponTooltip>().Open(this, null, Vector2.zero, spawnedWeapon);
		}
	}

	protected virtual void OnEquip(GameObject actor, int weaponId)
	{
		// Saving happens only when saveWeapon is set, a camera observer exists and is the server,
		// and the actor is that observer's own object. Any other actor equips the weapon without
		// it being stored.
		if (!saveWeapon || !GameCamera.Instance || !GameCamera.Instance.Observer || !GameCamera.Instance.Observer.isServer || actor != GameCamera.Instance.Observer.gameObject)
		{
			return;
		}
		bool flag = true;
		if (relatedSwitch != "")
		{
			// With a related switch, saving depends on that switch's state, read from the destiny
			// set or the regular set according to isDestinySwitch. An empty name always saves.
			flag = ((!isDestinySwitch) ? SwitchManager.GetSwitch(relatedSwitch) : SwitchManager.GetDestinySwitch(relatedSwitch));
		}
		if (flag)
		{
			if (actor.TryGetComponent<PlayerLocalDataStorage>(out var component))
			{
				component.NetworkdefaultWeapon = weaponId;
			}
			// Stores the id on the player's networked data and under the save key, then writes the
			// save.
			SaveManager.Current.SetInt("StartingWeaponID", weaponId);
			SaveManager.Save();
		}
	}

	public override void InteractionHighlighted()
	{
		base.InteractionHighlighted();
	}

	public override void InteractionDisabled()
	{
		base.InteractionDisabled();
		// Clears Showing so that later equips do not reopen the tooltip once interaction has
		// ended.
		Showing = false;
	}

	public void Spawn()
	{
		if (spawnWeaponRandomly)
		{
			spawnedWeapon = WeaponDatabase.FindWeaponById(1);
		}
		else
		{
			spawnedWeapon = nonRandomWeapon;
		}
		// When no weapon resolves, it logs an error and leaves the icon as it was.
		if (!spawnedWeapon)
		{
			Debug.LogError("스폰될 무기 참조가 없습니다.");
		}
		else
		{
			UpdateIcon();
		}
	}

	private void UpdateIcon()
	{
		if ((bool)spawnedWeapon)
		{
			if ((bool)TopdownActor.Shadow)
			{
				TopdownActor.Shadow.gameObject.SetActive(value: true);
			}
			weaponSprite.sprite = spawnedWeapon.icon;
		}
		else
		{
			if ((bool)TopdownActor.Shadow)
			{
				TopdownActor.Shadow.gameObject.SetActive(value: false);
			}
			weaponSprite.sprite = null;
		}
	}

	/// <summary>
	/// The saveWeapon setting and its switch settings are written only when saveWeapon is true.
	/// Example: with saveWeapon false and a nonRandomWeapon of id 5, the result is weaponSpawner
	/// containing spawnWeaponRandomly True and nonRandomWeapon 5.
	/// </summary>
	public XElement Export()
	{
		XElement xElement = new XElement("weaponSpawner");
		xElement.Add(new XElement("spawnWeaponRandomly", $"{spawnWeaponRandomly}"));
		if ((bool)nonRandomWeapon)
		{
			xElement.Add(new XElement("nonRandomWeapon", $"{nonRandomWeapon.id}"));
		}
		if (saveWeapon)
		{
			xElement.Add(new XElement("saveWeapon", $"{saveWeapon}"));
			xElement.Add(new XElement("relatedSwitch", relatedSwitch ?? ""));
			xElement.Add(new XElement("isDestinySwitch", $"{isDestinySwitch}"));
		}
		return xElement;
	}

	/// <summary>
	/// Expects the parent of a weaponSpawner element, whereas Export returns that element itself. A
	/// missing child leaves the matching field unchanged, and bool.Parse or int.Parse throws on
	/// malformed text.
	/// </summary>
	public void Import(XElement element)
	{
		XElement xElement = element.Element("weaponSpawner");
		if (xElement == null)
		{
			return;
		}
		XElement xElement2 = xElement.Element("spawnWeaponRandomly");
		if (xElement2 != null)
		{
			spawnWeaponRandomly = bool.Parse(xElement2.Value);
		}
		XElement xElement3 = xElement.Element("nonRandomWeapon");
		if (xElement3 != null)
		{
			nonRandomWeapon = WeaponDatabase.FindWeaponById(int.Parse(xElement3.Value));
		}
		XElement xElement4 = xElement.Element("saveWeapon");
		if (xElement4 != null)
		{
			saveWeapon = bool.Parse(xElement4.Value);
		}
		XElement xElement5 = xElement.Element("relatedSwitch");
		if (xElement5 != null)
		{
			relatedSwitch = xElement5.Value;
		}
		XElement xElement6 = xElement.Element("isDestinySwitch");
		if (xElement6 != null)
		{
			isDestinySwitch = bool.Parse(xElement6.Value);
		}
	}
}
