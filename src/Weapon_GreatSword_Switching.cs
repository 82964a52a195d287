/*
 * Great sword that switches into and out of a twin mode. ActivateTwinWeapon swaps the sprites, the
 * blade add-on position, the sub weapon, the fire data entries and the sub-action prefab to their
 * twin versions, and cancels current actions. DeactivateTwinWeapon restores the defaults cached in
 * Awake. Update keeps the animator's TwinMode flag in step with isTwinMode except during
 * sub-actions.
 */
using UnityEngine;

public class Weapon_GreatSword_Switching : Weapon_GreatSword
{
	[Header("Twin Mode")]
	public GameObject switchingFxPrefab;

	public SpriteRenderer mainWeaponSpriteRenderer;

	public SpriteRenderer mainWeaponStancilSpriteRenderer;

	public Sprite twinModeMainWeaponSprite;

	private Sprite defaultMainWeaponSprite;

	public SpriteRenderer mainWeaponBladeAddon;

	public Sprite twinModeBladeAddonSprite;

	private Sprite defaultBladeAddonSprite;

	public Transform twinModeBladeAddonPosition;

	private Vector3 defaultBladeAddonPosition;

	public SubWeapon twinModeSubWeapon;

	/// <summary>
	/// Element-by-element copy of fireDatasById made in Awake, because twin mode overwrites that
	/// array's entries in place.
	/// </summary>
	private NewWeaponFireData[] defaultFireDatas;

	[Space(5f)]
	public FMODUnity.StudioEventEmitter turnOnSoundEvent;

	public FMODUnity.StudioEventEmitter turnOffSoundEvent;

	[Space(5f)]
	public NewWeaponFireData[] twinModeFireDatasById = new NewWeaponFireData[0];

	[Space(5f)]
	public WeaponSkillSubAction twinModeSubActionPrefab;

	private WeaponSkillSubAction defaultSubActionPrefab;

	private bool isTwinMode;

	private static string TwinModeAnimationHashString = "TwinMode";

	private static int TwinModeAnimationHash = -1;

	protected override void Awake()
	{
		if (TwinModeAnimationHash == -1)
		{
			TwinModeAnimationHash = Animator.StringToHash(TwinModeAnimationHashString);
		}
		base.Awake();
		// Captures the default sprites, blade position, sub-action prefab and fire data so that
		// DeactivateTwinWeapon can restore them.
		defaultMainWeaponSprite = mainWeaponSpriteRenderer.sprite;
		defaultBladeAddonSprite = mainWeaponBladeAddon.sprite;
		defaultBladeAddonPosition = mainWeaponBladeAddon.transform.localPosition;
		defaultSubActionPrefab = subActionPrefab;
		defaultFireDatas = new NewWeaponFireData[fireDatasById.Length];
		for (int i = 0; i < fireDatasById.Length; i++)
		{
			defaultFireDatas[i] = fireDatasById[i];
		}
	}

	protected override void Update()
	{
		base.Update();
		// During a sub-action, the animator's TwinMode flag is left as it is.
		if (!Owner.IsDoingSubAction)
		{
			Owner.animator.SetBool(TwinModeAnimationHash, isTwinMode);
		}
	}

	public void ActivateTwinWeapon()
	{
		mainWeaponSpriteRenderer.sprite = twinModeMainWeaponSprite;
		mainWeaponStancilSpriteRenderer.sprite = twinModeMainWeaponSprite;
		mainWeaponBladeAddon.sprite = twinModeBladeAddonSprite;
		mainWeaponBladeAddon.transform.localPosition = twinModeBladeAddonPosition.localPosition;
		subWeapon = twinModeSubWeapon;
		subWeapon.SetMainWeapon(this);
		subWeapon.Activate();
		// Cancels both the avatar's current action and the owner's current action.
		Avatar.CancelCurrentAction();
		Owner.animator.SetBool(TwinModeAnimationHash, value: true);
		Owner.CancelAction();
		// Overwrites entries by index, so twinModeFireDatasById needs at least as many entries as
		// fireDatasById.
		for (int i = 0; i < fireDatasById.Length; i++)
		{
			fireDatasById[i] = twinModeFireDatasById[i];
		}
		SpriteFx.Pool.Spawn(switchingFxPrefab, base.transform.position + Vector3.down * 1E-05f);
		if ((bool)turnOnSoundEvent)
		{
			turnOnSoundEvent.Play();
		}
		subActionPrefab = twinModeSubActionPrefab;
		isTwinMode = true;
	}

	public void DeactivateTwinWeapon()
	{
		mainWeaponSpriteRenderer.sprite = defaultMainWeaponSprite;
		mainWeaponStancilSpriteRenderer.sprite = defaultMainWeaponSprite;
		mainWeaponBladeAddon.sprite = defaultBladeAddonSprite;
		mainWeaponBladeAddon.transform.localPosition = defaultBladeAddonPosition;
		// Expects twin mode to be on, because it deactivates the twin sub weapon and then leaves
		// subWeapon null.
		subWeapon.Deactivate();
		subWeapon = null;
		for (int i = 0; i < fireDatasById.Length; i++)
		{
			fireDatasById[i] = defaultFireDatas[i];
		}
		SpriteFx.Pool.Spawn(switchingFxPrefab, base.transform.position + Vector3.down * 1E-05f);
		if ((bool)turnOffSoundEvent)
		{
			turnOffSoundEvent.Play();
		}
		subActionPrefab = defaultSubActionPrefab;
		isTwinMode = false;
	}
}
