// The start: the first scene built in code (see FirstScene.cs): the game camera with its shakes, screen effects, day cycle and weather.
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

static partial class FirstScene
{
    /// <summary>The game camera with what a floor sets on it: the day cycle with its sun and moon, the weather, the sparks.</summary>
    static void CameraRig(GameObject root)
    {
        GameObject camera = Child(root, "GameCamera", typeof(Camera), typeof(TargetTracker), typeof(Volume), typeof(GameCamera));
        camera.tag = "MainCamera";
        var gameCamera = camera.GetComponent<GameCamera>();
        var tracker = camera.GetComponent<TargetTracker>();
        gameCamera.targetTracker = tracker;
        // The shakes a hit or a stomp starts: one for the very short ones, a pool for the rest.
        tracker.veryShortShake = Child(camera, "VeryShortShake", typeof(ShakeCamera)).GetComponent<ShakeCamera>();
        tracker.shakePool = new ShakeCamera[8];
        for (int i = 0; i < tracker.shakePool.Length; i++)
            tracker.shakePool[i] = Child(camera, "Shake" + i, typeof(ShakeCamera)).GetComponent<ShakeCamera>();
        // The screen effects the events play on the camera (blank materials).
        gameCamera.glitch = Child(camera, "Glitch", typeof(Animator), typeof(Glitch)).GetComponent<Glitch>();
        gameCamera.glitch.glitchMaterial = new Material(Shader.Find("Sprites/Default"));
        gameCamera.radialDistortion = Child(camera, "RadialDistortion", typeof(Animator), typeof(RadialDistortion)).GetComponent<RadialDistortion>();
        gameCamera.radialDistortion.distortionMaterial = new Material(Shader.Find("Sprites/Default"));
        gameCamera.reverseRadialDistortion = Child(camera, "ReverseRadialDistortion", typeof(Animator), typeof(ReverseRadialDistortion)).GetComponent<ReverseRadialDistortion>();
        gameCamera.reverseRadialDistortion.distortionMaterial = new Material(Shader.Find("Sprites/Default"));
        gameCamera.cameraAmbientLight = Child(camera, "AmbientLight", typeof(Light2D)).GetComponent<Light2D>();
        gameCamera.volume = camera.GetComponent<Volume>();
        gameCamera.defaultVolumeProfile = ScriptableObject.CreateInstance<VolumeProfile>();
        gameCamera.sepiaVolumeProfile = ScriptableObject.CreateInstance<VolumeProfile>();

        var sun = Child(camera, "SunAndMoon", typeof(SunAndMoon)).GetComponent<SunAndMoon>();
        sun.moon = Child(sun.gameObject, "Moon").transform;
        sun.flares = Child(sun.gameObject, "Flares").transform;
        var day = Child(camera, "DayCycle", typeof(Light2D), typeof(DayCycle)).GetComponent<DayCycle>();
        day.globalLight = day.GetComponent<Light2D>();
        // The clock's speed: a whole day in ten minutes.
        day.realtime = 1f / 600f;
        day.sunAndMoon = sun;
        day.backgroundStar = Child(camera, "BackgroundStar", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        day.backgroundFog = Child(camera, "BackgroundFog", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        day.backgroundCamera = Child(camera, "BackgroundCamera", typeof(Camera)).GetComponent<Camera>();
        sun.dayCycle = day;
        gameCamera.sunAndMoon = sun;
        gameCamera.rainControl = Child(camera, "Rain", typeof(RainControl)).GetComponent<RainControl>();
        gameCamera.fogControl = Child(camera, "Fog", typeof(FogControl)).GetComponent<FogControl>();
        gameCamera.fireSparkSpawner = Child(camera, "FireSparks", typeof(FireSparkSpawner)).GetComponent<FireSparkSpawner>();
    }
}
