using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Plays the example's scene the way a player would, for the tests.</summary>
static class Play
{
    public static GameScene Start(int seed = 1)
    {
        Host.Start(seed);
        Host.Frames(1);
        AudioSource.Heard.Clear();
        return GameScene.Current;
    }

    /// <summary>Clicks through the three briefing pages and lets the panel slide away.</summary>
    public static GameScene Begin(int seed = 1)
    {
        var scene = Start(seed);
        Briefing();
        return scene;
    }

    public static void Briefing()
    {
        for (int i = 0; i < 3; i++)
        {
            Assert.True(Host.Click("BriefingButton"));
            Host.Frames(40);
        }
        AudioSource.Heard.Clear();
    }

    /// <summary>Drills from the start until the first station's panel is open.</summary>
    public static GameScene ToFirstStation()
    {
        var scene = Begin();
        Until(() => Host.Shown(scene.StationPanel));
        return scene;
    }

    public static void Until(Func<bool> condition, int maxFrames = 4000)
    {
        for (int i = 0; i < maxFrames && !condition(); i++) Host.Frames(1);
        Assert.True(condition());
    }

    public static T Get<T>(object target, string field) =>
        (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);

    public static void Call(object target, string method) =>
        target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, null);

    public static T Resolve<T>(this GameScene scene) => (T)scene.Scope.Container.Resolve(typeof(T));

    public static Block[] Blocks() => GameObject.Find("World").GetComponentsInChildren<Block>();

    /// <summary>Moves the drill to open space far from the rock, where nothing touches it.</summary>
    public static void ToOpenSpace(GameScene scene, float x = 500f, float y = 1000f)
    {
        scene.Drill.transform.position = new Vector3(x, y);
        Host.Frames(1);
    }

    /// <summary>A live block taken from the rock, moved to a place and set up afresh.</summary>
    public static Block PlaceBlock(GameScene scene, Vector3 position, int hp, ResourceConfig resource = null)
    {
        var block = Blocks().First(b => b.Resource == null);
        block.Initialize(block.BaseConfig, hp, resource);
        block.transform.position = position;
        return block;
    }

    public static ResourceConfig Resource(GameScene scene, int layer) =>
        Get<BlockGenerator.ResourceLayerData[]>(scene.Generator, "_resourceLayers")[layer].Resource;

    public static Vector2 Velocity(GameScene scene) => scene.Drill.GetComponent<Rigidbody2D>().linearVelocity;
    public static bool Heard(string name) => AudioSource.Heard.Contains(name);
}
