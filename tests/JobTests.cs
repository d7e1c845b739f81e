using System.Linq;
using System.Text.RegularExpressions;
using _Scripts.Configs;
using _Scripts.Managers;
using _Scripts.UI;
using Data_transfer;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>One test a job of JOBS.md, played through the example's scene and frame loop.</summary>
public class JobTests
{
    [Fact]
    public void Job01_StartRunsEntryPointsAndFadesTheCoverIn()
    {
        var scene = Play.Start();
        Assert.Equal("0 g", scene.GoldText.text);
        Assert.Equal(1f, scene.SparkSlider.value);
        Assert.True(scene.Cover.alpha > 0.9f);
        Host.Frames(40);
        Assert.Equal(0f, scene.Cover.alpha);
    }

    [Fact]
    public void Job02_BriefingPagesAdvanceAndBeginReleasesTheDrill()
    {
        var scene = Play.Start();
        Assert.Equal(("// mission", "-> next"), (scene.BriefingHeader.text, scene.BriefingLabel.text));
        Assert.Equal(new Color(1f, 0.8f, 0.3f), scene.BriefingHeader.color);
        Host.Press("enter");
        Host.Frames(40);
        Assert.Equal("// spark", scene.BriefingHeader.text);
        Host.Press("space");
        Host.Frames(40);
        Assert.False(scene.BriefingHeader.transform.parent.gameObject.activeSelf);
        Assert.Equal("-> begin", scene.BriefingLabel.text);
        float y = scene.Drill.transform.position.y;
        Host.Frames(30);
        Assert.Equal(y, scene.Drill.transform.position.y);
        Assert.True(Host.Click("BriefingButton"));
        Host.Frames(40);
        Assert.False(scene.BriefingPanel.GetComponent<CanvasGroup>().interactable);
        Assert.True(scene.Drill.transform.position.y < y);
        Assert.True(scene.Ambience.All(a => a.isPlaying));
        Host.Frames(90);
        Assert.Equal(0.6f, scene.Ambience[0].volume, 3);
    }

    [Fact]
    public void Job03_SteeringTurnsTheDrillAndAHeadOnHitDamagesAndRecoils()
    {
        var scene = Play.Begin();
        Play.ToOpenSpace(scene);
        Host.Frames(20, "d");
        Assert.Equal(new Vector2(8f, 0f), Play.Velocity(scene));
        Assert.Equal(90f, Play.Get<Transform>(scene.Drill, "_visualRoot").localEulerAngles.z, 0);
        Host.Frames(20, "left");
        Assert.Equal(270f, Play.Get<Transform>(scene.Drill, "_visualRoot").localEulerAngles.z, 0);
        Host.Frames(2, "w");
        Assert.Equal(new Vector2(0f, -8f * 0.35f), Play.Velocity(scene));

        var block = Play.PlaceBlock(scene, new Vector3(500f, 998f), 3);
        scene.Impulses.Impulses.Clear();
        Play.Until(() => Play.Heard("BlockHit"));
        Assert.Equal(0.2f, scene.Impulses.Impulses.Single().velocity.magnitude, 3);
        Assert.Equal(0.82f, block.GetComponent<SpriteRenderer>().color.r, 3);
        Host.Frames(2);
        Assert.True(Play.Velocity(scene).y > 0f);
    }

    [Fact]
    public void Job04_BlocksDarkenPerHpAndBreakWithEffects()
    {
        var scene = Play.Start();
        var block = Play.PlaceBlock(scene, new Vector3(500f, 998f), 3);
        var color = block.GetComponent<SpriteRenderer>();
        Assert.Equal(0.82f * 0.82f, color.color.r, 3);
        block.TakeDamage(1, new Vector2(500f, 998.5f), Vector2.up);
        Assert.Equal(0.82f, color.color.r, 3);
        var hit = GameObject.Find("HitParticles").GetComponent<ParticleSystem>();
        Assert.Equal(Mathf.Clamp01(0.55f - 0.15f), hit.startColor.colorMin.r, 2);
        block.TakeDamage(5, Vector2.zero, Vector2.up);
        Assert.False(block.gameObject.activeSelf);
        Assert.True(Play.Heard("BlockBreak"));
        Assert.Contains(scene.Impulses.Impulses, i => System.Math.Abs(i.velocity.magnitude - 0.4f) < 1e-3f);

        var hard = ScriptableObject.CreateInstance<BlockConfig>();
        GameScene.Set(hard, "IsIndestructible", true);
        block = Play.PlaceBlock(scene, new Vector3(510f, 998f), 3);
        block.Initialize(hard, 3);
        block.TakeDamage(5, Vector2.zero, Vector2.up);
        Assert.True(block.gameObject.activeSelf);
        Assert.Equal(1f, block.GetComponent<SpriteRenderer>().color.r);
    }
}
