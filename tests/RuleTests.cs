/*
 * Checks the rules below the jobs by resolving the scene's own services from its container and
 * calling them directly, sometimes after setting private fields through GameScene.Set. Each test
 * starts its own scene through Play or Host, so numbers such as gold begin at zero. Worked numbers
 * such as costs, capacities and colours are asserted exactly, so changing a config value means
 * changing these tests too.
 */
using System;
using System.Linq;
using Data_transfer;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static BlockGenerator;

/// <summary>The rules the jobs rest on, each group through the scene's own container and objects.</summary>
public class RuleTests
{
    [Fact]
    public void UpgradesChargeLevelByLevelUpToMaxAndRefuseWithoutGold()
    {
        var scene = Play.Start();
        var upgrades = scene.Resolve<UpgradeService>();
        var gold = scene.Resolve<CurrencyService>();
        int raised = 0;
        upgrades.OnUpgraded += _ => raised++;
        Assert.False(upgrades.TryUpgrade(UpgradeType.Mobility));
        Assert.Equal((0, 0f, 10), (upgrades.GetLevel(UpgradeType.Mobility), upgrades.GetBonusValue(UpgradeType.Mobility), upgrades.GetNextCost(UpgradeType.Mobility)));
        gold.AddGold(100);
        Assert.True(upgrades.TryUpgrade(UpgradeType.Mobility));
        // The first level costs 10 (100 → 90), gives a bonus of 1.5 and makes the next level cost
        // 25.
        Assert.Equal((1, 1.5f, 25, 90), (upgrades.GetLevel(UpgradeType.Mobility), upgrades.GetBonusValue(UpgradeType.Mobility), upgrades.GetNextCost(UpgradeType.Mobility), gold.Gold));
        Assert.True(upgrades.TryUpgrade(UpgradeType.Mobility) && upgrades.TryUpgrade(UpgradeType.Mobility));
        // Levels two and three cost 25 and 50, so 90 − 75 = 15 gold is left, with a bonus of 5 at
        // the maximum level 3.
        Assert.Equal((3, 5f, true, 15), (upgrades.GetLevel(UpgradeType.Mobility), upgrades.GetBonusValue(UpgradeType.Mobility), upgrades.IsMaxLevel(UpgradeType.Mobility), gold.Gold));
        Assert.False(upgrades.CanUpgrade(UpgradeType.Mobility) || upgrades.TryUpgrade(UpgradeType.Mobility));
        // With 15 gold the first SparkCapacity level (cost 10) succeeds and leaves 5, which is too
        // little for the second.
        Assert.False(upgrades.TryUpgrade(UpgradeType.SparkCapacity) && upgrades.TryUpgrade(UpgradeType.SparkCapacity));
        // Four successful upgrades (three Mobility and one SparkCapacity) raised four events.
        Assert.Equal((5, 4), (gold.Gold, raised));
    }

    [Fact]
    public void GoldIgnoresNonPositiveAmountsAndRefusesOverspending()
    {
        var scene = Play.Start();
        var gold = scene.Resolve<CurrencyService>();
        int events = 0;
        gold.OnGoldChanged += _ => events++;
        gold.AddGold(0);
        gold.AddGold(-5);
        // Adding zero or a negative amount changes nothing, raises no event and plays no sound.
        Assert.Equal((0, 0), (gold.Gold, events));
        Assert.DoesNotContain("GoldAdd", AudioSource.Heard);
        Assert.False(gold.TrySpendGold(1));
        gold.AddGold(7);
        // Spending zero, a negative amount or more than is held is refused.
        Assert.False(gold.TrySpendGold(0) || gold.TrySpendGold(-1) || gold.TrySpendGold(8));
        Assert.True(gold.TrySpendGold(7));
        // Only the add of 7 and the spend of 7 raised events.
        Assert.Equal((0, 2), (gold.Gold, events));
    }

    [Fact]
    public void SparkIsCappedGoesOutOnceAndRefillsToTheUpgradedCapacity()
    {
        var scene = Play.Begin();
        Play.ToOpenSpace(scene);
        var spark = scene.Spark;
        float Target() => Play.Get<float>(spark, "_targetCharge");
        int outs = 0;
        spark.OnExtinguished += () => outs++;
        spark.AddCharge(50f);
        // Charge is capped at the capacity of 100.
        Assert.Equal(100f, Target());
        spark.SetDocked(true);
        Host.Frames(30);
        // While docked, 30 frames drain nothing.
        Assert.Equal(100f, Target());
        spark.Consume(150f);
        spark.Consume(10f);
        spark.AddCharge(20f);
        // Going out raises its event only once, and charge added afterwards does not bring the
        // spark back.
        Assert.Equal((1, 0f), (outs, Target()));
        spark.RestoreFullCharge();
        Host.Frames(60);
        Assert.Equal(1f, spark.ChargeNormalized);
        scene.Resolve<CurrencyService>().AddGold(10);
        Assert.True(scene.Resolve<UpgradeService>().TryUpgrade(UpgradeType.SparkCapacity));
        // Capacity rises to 125 at once, so the same charge now reads 100 / 125 = 0.8.
        Assert.Equal(0.8f, spark.ChargeNormalized, 3);
        Host.Frames(60);
        // Within 60 frames the spark refills to the new capacity.
        Assert.Equal((125f, 1f), (Target(), spark.ChargeNormalized));
    }

    [Fact]
    public void RunTimerCountsFromTheBriefingsEndAndStopsOnce()
    {
        var scene = Play.Start();
        var timer = scene.Resolve<RunTimer>();
        Play.PlaceBlock(scene, new Vector3(500f, 998f), 1).TakeDamage(1, Vector2.zero, Vector2.down);
        // A block broken before the briefing ends is still counted at first.
        Assert.Equal(1, timer.DestroyedBlocksCount);
        Play.Call(timer, "StopTimer");
        Assert.Equal("00:00", timer.GetFormattedTime());
        Play.ToOpenSpace(scene);
        Play.Briefing();
        // Finishing the briefing starts the run and resets the broken-block count to 0.
        Assert.Equal(0, timer.DestroyedBlocksCount);
        Host.Frames(60);
        Play.Call(timer, "StopTimer");
        float elapsed = timer.ElapsedSeconds;
        // Sixty frames after the start, between 1 and 1.5 seconds have passed.
        Assert.InRange(elapsed, 1f, 1.5f);
        Host.Frames(60);
        Play.Call(timer, "StopTimer");
        // Stopping a second time keeps the first end time.
        Assert.Equal(elapsed, timer.ElapsedSeconds);
        GameScene.Set(GameScene.Set(timer, "_startTime", 0f), "_endTime", 3725f);
        // 3725 s is 62 minutes and 5 seconds, so minutes are not wrapped at 60.
        Assert.Equal("62:05", timer.GetFormattedTime());
    }

    [Fact]
    public void GeneratorLetsTheLastPassingLayerWinAndReusesBrokenBlocks()
    {
        Host.Start(1);
        var scene = GameScene.Current;
        var (ore, crystal) = (Play.Resource(scene, 0), Play.Resource(scene, 1));
        // These fields are replaced after Host.Start but before the first frame, so the first rock
        // is generated from them.
        GameScene.Set(scene.Generator, "_hardnessLayers", new[]
        {
            new HardnessLayerData { Hp = 2, Threshold = -1f }, new HardnessLayerData { Hp = 3, Threshold = -1f }, new HardnessLayerData { Hp = 9, Threshold = 2f }
        });
        GameScene.Set(scene.Generator, "_resourceLayers", new[]
        {
            new ResourceLayerData { Resource = ore, Threshold = -1f }, new ResourceLayerData { Resource = crystal, Threshold = -1f },
            new ResourceLayerData { Resource = ore, Threshold = 2f }
        });
        Host.Frames(1);
        // Every block takes the second of the two layers with threshold −1: HP 3 gives red 0.82² =
        // 0.6724, and the resource is crystal.
        Assert.All(Play.Blocks(), b => Assert.Equal((0.6724f, crystal), ((float)Math.Round(b.GetComponent<SpriteRenderer>().color.r, 4), b.Resource)));
        var block = Play.Blocks()[0];
        int made = block.transform.parent.GetComponentsInChildren<Block>(true).Length;
        block.TakeDamage(9, Vector2.zero, Vector2.down);
        Assert.False(block.gameObject.activeSelf);
        scene.Drill.transform.position = new Vector3(0f, -10f);
        Host.Frames(1);
        Assert.True(block.gameObject.activeSelf && block.transform.position.y < -19f);
        // Generating the next four rows of 31 needs 124 blocks; one of them is the broken block
        // reused, so only 123 new objects appear.
        Assert.Equal(made + 31 * 4 - 1, block.transform.parent.GetComponentsInChildren<Block>(true).Length);
    }

    [Fact]
    public void DrillHitsOnlyHeadOnAndGripsOnlyHeadingDown()
    {
        var scene = Play.Begin();
        var block = Play.PlaceBlock(scene, new Vector3(500f, 998f), 3);
        // The drill is placed off to one side above the block, so contact is not head-on.
        scene.Drill.transform.position = new Vector3(500.85f, 998.9f);
        Host.Frames(30);
        Assert.DoesNotContain("BlockHit", AudioSource.Heard);
        Assert.Equal(0.6724f, block.GetComponent<SpriteRenderer>().color.r, 3);
        // In 30 frames no hit is made, the block keeps its 3-HP colour and the drill slides down
        // past it.
        Assert.True(scene.Drill.transform.position.y < 997.5f);
        Host.Frames(3, "w", "d");
        // With w and d held together, the velocity is purely horizontal at 8.
        Assert.Equal(new Vector2(8f, 0f), Play.Velocity(scene));
        scene.Drill.SetDocked(true);
        Host.Frames(2, "d");
        // Once docked, the drill does not move even with d held.
        Assert.Equal(Vector2.zero, Play.Velocity(scene));
    }

    [Fact]
    public void BriefingIgnoresInputMidFadeAndAfterBegin()
    {
        var scene = Play.Start();
        int begun = 0;
        Action count = () => begun++;
        // OnBriefingCompleted is static, so the handler is removed at the end to keep it out of
        // later scenes and tests.
        MissionBriefingView.OnBriefingCompleted += count;
        Host.Click("BriefingButton");
        Host.Frames(20);
        Host.Press("enter");
        Host.Click("BriefingButton");
        Host.Frames(40);
        // The click and enter that came mid-fade were ignored; only one page was advanced.
        Assert.Equal(("// spark", "-> next"), (scene.BriefingHeader.text, scene.BriefingLabel.text));
        Host.Press("space");
        Host.Frames(40);
        Host.Press("enter");
        Host.Frames(5);
        Host.Press("enter");
        Host.Click("BriefingButton");
        Host.Frames(40);
        Host.Press("enter");
        Host.Frames(40);
        MissionBriefingView.OnBriefingCompleted -= count;
        // Begin was triggered once; input during the closing fade and after it raised no more
        // completions.
        Assert.Equal(1, begun);
    }

    [Fact]
    public void CardsColourTheirCostByWhatIsAffordableAndShowMax()
    {
        var scene = Play.Start();
        var cards = scene.Cards.ToDictionary(c => c.Type);
        TMP_Text Cost(UpgradeType type) => Play.Get<TextMeshProUGUI>(cards[type], "_costText");
        Button Buy(UpgradeType type) => Play.Get<Button>(cards[type], "_buyButton");
        var unaffordable = new Color(0.85f, 0.35f, 0.35f);
        // Mobility's first level costs 10. A cost that cannot be paid is shown in red, and its
        // button is disabled.
        Assert.Equal(("10", unaffordable, false), (Cost(UpgradeType.Mobility).text, Cost(UpgradeType.Mobility).color, Buy(UpgradeType.Mobility).interactable));
        scene.Resolve<CurrencyService>().AddGold(10);
        Assert.Equal((Color.white, true), (Cost(UpgradeType.Mobility).color, Buy(UpgradeType.Mobility).interactable));
        // At 10 gold, drilling power's first level is still out of reach.
        Assert.Equal((unaffordable, false), (Cost(UpgradeType.DrillingPower).color, Buy(UpgradeType.DrillingPower).interactable));
        scene.Resolve<CurrencyService>().AddGold(100);
        for (int i = 0; i < 3; i++) scene.Resolve<UpgradeService>().TryUpgrade(UpgradeType.Mobility);
        // At the maximum level the cost reads MAX in white, the button is disabled and every level
        // segment is green.
        Assert.Equal(("MAX", Color.white, false), (Cost(UpgradeType.Mobility).text, Cost(UpgradeType.Mobility).color, Buy(UpgradeType.Mobility).interactable));
        Assert.All(Play.Get<Image[]>(cards[UpgradeType.Mobility], "_levelSegments"), s => Assert.Equal(new Color(0.55f, 0.78f, 0.25f), s.color));
    }
}
