/*
 * Applies the screen resolution, vsync and frame-rate cap through Unity, and records which of
 * three standard resolutions is in use in shared static state. Initialize reads the current screen
 * size, so it should run before CurrentResolutionType is read.
 */
using UnityEngine;

public static class DisplayManager
{
	public enum ResolutionType
	{
		None,
		FHD,
		QHD,
		UHD
	}

	public static int[] limitFPSValues = new int[5] { 0, 60, 120, 144, 240 };

	private static ResolutionType resolutionType = ResolutionType.None;

	public static ResolutionType CurrentResolutionType => resolutionType;

	public static void Initialize()
	{
		SetResolutionType(Screen.width, Screen.height);
	}

	public static void SetScreenResolution(int width, int height, FullScreenMode screenMode)
	{
		Screen.SetResolution(width, height, screenMode);
		SetResolutionType(width, height);
	}

	public static void SetVSyncAndLimitFPS(int vsync, int limitFPS)
	{
		QualitySettings.vSyncCount = vsync;
		// limitFPS is an index into limitFPSValues, not a rate: passing 2 sets targetFrameRate to
		// 120, and any index outside 0 to 4 throws.
		Application.targetFrameRate = limitFPSValues[limitFPS];
	}

	private static void SetResolutionType(int w, int h)
	{
		// Only exact sizes match, so 1920x1200 or a portrait 1080x1920 both fall through to None.
		if (w == 1920 && h == 1080)
		{
			resolutionType = ResolutionType.FHD;
		}
		else if (w == 2560 && h == 1440)
		{
			resolutionType = ResolutionType.QHD;
		}
		else if (w == 3840 && h == 2160)
		{
			resolutionType = ResolutionType.UHD;
		}
		else
		{
			resolutionType = ResolutionType.None;
		}
		Debug.Log((object)("Current Display Type is : " + resolutionType));
	}
}
