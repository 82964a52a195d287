/*
 * Single scene camera that follows the current observer and reconfigures backgrounds, lighting,
 * weather, audio, pathfinding and post-processing whenever that observer enters a floor.
 * SetObserver subscribes to the observer's floor and loading-screen events and hands its transform
 * to the target tracker. Each floor event restarts one coroutine. The coroutine polls until a
 * FloorGenerator with the matching guid exists, applies that floor's settings, waits for
 * generation to succeed, rescans the grid graph, and finally notifies the observer. Update
 * separately fades the loading screen in or out every frame.
 */
using System;
using System.Collections;
using Pathfinding;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Serializable settings for one background layer: sprite, offset, scroll ratio and per-axis repeat
/// flags.
/// </summary>
[Serializable]
public class ScrollLayerData {
	public Sprite sprite;
	public Vector2 offset;
	public float ratio;
	public bool repeatX;
	public bool repeatY;
}

// Game Camera.
[RequireComponent(typeof(Camera))]
public class GameCamera : MonoBehaviour {
	// Instance.
	static GameCamera instance;

	/// <summary>
	/// Null until the first GameCamera wakes, and again after that camera is destroyed.
	/// </summary>
	public static GameCamera Instance {
		get { return instance; }
	}

	// Current observer.
	public PlayerAvatar Observer { get; private set; }

	public Volume volume;
	public VolumeProfile defaultVolumeProfile;
	public VolumeProfile sepiaVolumeProfile;

	// Current seeing floor.
	public FloorGenerator CurrentSeeingFloor { get; private set; }

	// Camera aspect ratio.
	public float AspectRatio = 1.0f;

	// Camera.
	public Camera Camera { get; private set; }

	// Scrolling layers (based on current sprite plane (back -> front)).
	public ParallaxScrollLayer[] layers = new ParallaxScrollLayer[0];

	// Camera Target Tracker.
	public TargetTracker targetTracker;

	// Black Screen.
	public BlackScreen blackScreen;

	// Lens Effects.
	public RadialDistortion radialDistortion;
	public ReverseRadialDistortion reverseRadialDistortion;
	public Glitch glitch;

	// Read seeking floor.
	Coroutine seekingFloorCoroutine;

	[Header("Lighting")]
	public SunAndMoon sunAndMoon;
	public Light2D cameraAmbientLight;

	[Header("Weather")] public FogControl fogControl;
	public SnowControl snowControl;
	public RainControl rainControl;
	public FireSparkSpawner fireSparkSpawner;

	// Awake.
	void Awake() {
		// Singleton.
		if (instance == null) {
			// Only the first camera to wake claims the singleton. Later ones still get their
			// Camera but are not reachable through Instance.
			instance = this;
		}

		// get camera.
		Camera = GetComponent<Camera>();
	}
	
	void OnDestroy() {
		// This clears the singleton only if it belongs to this object, so destroying a duplicate
		// leaves the real one in place.
		if (instance == this) {
			instance = null;
		}
	}

	// Start.
	void Start() {
		// update camera.
		AspectRatio = Camera.aspect; // update initial aspect ratio.
	}

	/// <summary>
	/// Uses unscaled time so the fade still runs when timeScale is 0. The fade-in at 5 per second
	/// reaches full in 0.2s, and the fade-out at 1 per second takes 1s. Alpha is clamped to 0..1.
	/// </summary>
	void Update() {
		if (ScreenFader.Instance) {
			var currentAlpha = ScreenFader.Instance.loadingScreenImage.alpha;

			if (SteamInvitation.waitForExternalConnect) {
				currentAlpha += Time.unscaledDeltaTime * 5f;
				if (currentAlpha > 1f) currentAlpha = 1;
			} else {
				if (Observer) {
					if (Observer.loadingScreenType != -1) {
						currentAlpha += Time.unscaledDeltaTime * 5f;
						if (currentAlpha > 1f) currentAlpha = 1;
					} else {
						currentAlpha -= Time.unscaledDeltaTime;
						if (currentAlpha < 0f) currentAlpha = 0;
					}
				} else {
					currentAlpha -= Time.unscaledDeltaTime;
					if (currentAlpha < 0f) currentAlpha = 0;
				}
			}

			ScreenFader.Instance.loadingScreenImage.alpha = currentAlpha;
		}
	}

	public void SetCameraAmbientLightColor(Color color) {
		cameraAmbientLight.color = color;
	}

	/// <summary>
	/// Detaches the old observer's handlers before switching, so events from a previous observer no
	/// longer reach this camera. Passing null only detaches.
	/// </summary>
	public void SetObserver(PlayerAvatar observer, bool syncPosition = true) {
		if (Observer) {
			Observer.OnEnteredFloorClientside -= UpdateFloor;
			Observer.OnChangedLoadingScreenClientside -= ChangeLoadingScreen;
		}
		
		Observer = observer;

		if (Observer) {
			Observer.OnEnteredFloorClientside += UpdateFloor;
			Observer.OnChangedLoadingScreenClientside += ChangeLoadingScreen;
			targetTracker.SetTarget(Observer.transform, syncPosition);
		}
	}

	void ChangeLoadingScreen(int screenType) {
		ScreenFader.Instance.SetLoadingScreen(screenType);
	}

	/// <summary>
	/// Stopping the previous coroutine means only the latest guid is applied, even if floors change
	/// quickly.
	/// </summary>
	void UpdateFloor(string guid) {
		CurrentSeeingFloor = null;
		if (seekingFloorCoroutine != null) {
			StopCoroutine(seekingFloorCoroutine);
		}

		seekingFloorCoroutine = StartCoroutine(UpdateFloorDataCoroutine(guid));
	}

	IEnumerator UpdateFloorDataCoroutine(string guid) {
		// seeking floor.
		FloorGenerator generator = null;

		// If no generator with this guid ever appears, the loop keeps waiting one frame at a time.
		while (true) {
			foreach (var item in FloorGenerator.FloorGenerators) {
				if (item && item.guid == guid) {
					generator = item;
					break;
				}
			}

			if (generator) {
				break;
			}
			else {
				yield return null;
			}
		}

		// change floor reference.
		CurrentSeeingFloor = generator;

		// change camera boundary rendering.
		if (CurrentSeeingFloor.cameraBoundary) {
			// The floor stores corners relative to itself, so the generator position is added to
			// get world corners.
			targetTracker.SetBoundaryRestriction(0,
				generator.cameraBoundaryDownLeft + (Vector2) generator.transform.position,
				generator.cameraBoundaryUpRight + (Vector2) generator.transform.position);
		}
		else {
			targetTracker.ResetBoundaryRestriction(0);
		}

		// reset layers.
		foreach (var layer in layers) {
			// Every layer is cleared first, so layers beyond the floor's data stay empty.
			layer.SetBackground(Camera, null, Vector2.zero, 0, false, false,
				generator.transform.position);
		}

		// set layers.
		for (int i = 0; i < generator.layerDatas.Count; i++) {
			// layerDatas.Count must not exceed layers.Length, because layers is indexed directly.
			var item = generator.layerDatas[i];
			layers[i].SetBackground(Camera, item.sprite, item.offset, item.ratio, item.repeatX, item.repeatY,
				generator.transform.position);
		}

		Camera.backgroundColor = generator.cameraBackgroundColor;
		sunAndMoon.dayCycle.UseSunLight = generator.multiplySunlight;
		sunAndMoon.dayCycle.SetDayLightColor(generator.dayLigthColor);

		rainControl.SetActive(generator.rain);
		fogControl.SetActive(generator.fog, generator.fogColor);

		bool forceDisableFireSpark = generator.fireSpark;
		if (CombatManager.Instance.FindHardBattleData(generator.currentHardBattleMode) != null) forceDisableFireSpark = true;
		fireSparkSpawner.SetActive(forceDisableFireSpark);

		// bgm.
		SoundManager.Instance.PlayBGM(generator.bgmSoundEvent);
		SoundManager.Instance.PlayAmbience(generator.ambienceSoundEvent);

		// bgm status change.
		FMODUnity.RuntimeManager.StudioSystem.setParameterByName("parameter:/Status/roomAmount",
			generator.roomAmount);

		// custom offset for big rooms
		targetTracker.SetGlobalOffset(generator.customGlobalCameraOffset);

		// Pathfinding setup waits until the floor reports successful generation.
		while (!generator.GenerateSuccess) {
			yield return null;
		}

		// wait 1 frame for destryoing floor for C04_mine01_insane01 problem.
		yield return null;

		// Refresh.
		if (AstarPath.active) {
			GridGraph graph = AstarPath.active.graphs[0] as GridGraph;
			if (graph != null) {
				Vector2 size = generator.Size;
				graph.center = generator.transform.position + (Vector3) generator.Center;
				// Node size 0.5 with twice the floor size in nodes covers the floor exactly. For
				// example, a size of 20x12 gives 40x24 nodes, which is 20x12 units.
				graph.SetDimensions(Mathf.FloorToInt(size.x) * 2, Mathf.FloorToInt(size.y) * 2, 0.5f);
				graph.Scan();
			}
		}		
		
		// The sepia profile is used only when stored floor data asks for it. Otherwise, including
		// when no data exists, the default profile is used.
		if (DungeonManager.Instance && DungeonManager.Instance.generatedFloors.TryGetValue(guid, out FloorData data)) {
			if (data.cameraEffect_Sepia) {
				volume.profile = sepiaVolumeProfile;
			}
			else {
				volume.profile = defaultVolumeProfile;
			}
		} else {
			volume.profile = defaultVolumeProfile;
		}
		
		// After a 1.5 second delay, the observer is checked again because it may have changed or
		// been destroyed during the waits.
		yield return new WaitForSeconds(1.5f);
		if (Observer && Observer.spawner) {
			Observer.spawner.OpenChapterStartTutorial();
			Observer.localDataStorage.OnFloorRenderFinalized(guid);
		}
	}
}
