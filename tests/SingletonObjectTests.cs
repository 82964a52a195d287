using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

// The boot objects ("Managers", the network manager) are kept once: the first awakened copy wins,
// outlives scene loads, and its key leaves only with it.
[Collection("Engine")]
public class SingletonObjectTests
{
    [Fact]
    public void FirstCopyWinsAndSurvivesSceneLoads()
    {
        EngineLoop.Reset();
        GameObject prefab = EngineLoop.CreatePrefab("Managers", typeof(SingletonObject));
        var singleton = prefab.GetComponent<SingletonObject>();
        singleton.singletonGUID = "TestManagers";
        singleton.dontDestroyOnLoad = true;

        GameObject first = Object.Instantiate(prefab);
        GameObject second = Object.Instantiate(prefab);
        Assert.False(second.activeSelf);
        EngineLoop.Step();
        Assert.True(second == null);
        Assert.Same(first, SingletonObject.Find("TestManagers"));

        SceneManager.LoadScene("Other");
        EngineLoop.Step();
        Assert.True(first != null);
        Assert.True(SingletonObject.ContainsKey("TestManagers"));

        Object.Destroy(first);
        EngineLoop.Step();
        Assert.False(SingletonObject.ContainsKey("TestManagers"));
        Assert.Null(SingletonObject.Find("TestManagers"));
    }
}
