/*
 * Each test starts a fresh scene through Play (Start, Begin or ToFirstStation), drives it with
 * Host frames, key presses and clicks, and then checks the objects that GameScene exposes. Many
 * asserts wait 40 or more frames so that fades, slides and pops can settle first. Sound checks
 * read AudioSource.Heard, which Play.Start and Play.Briefing empty, so only sounds made after
 * setup count. Private fields are read by reflection through Play.Get, so renaming such a field
 * breaks these tests. The tests share static state such as GameScene.Current and
 * AudioSource.Heard, which is why Play's assembly attribute turns off parallel runs.
 */
using System.Linq;
using _Scripts.Configs;
using _Scripts.Managers;
using Data_transfer;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>One test for each job the game does (Job01 to Job16; the tween helpers in TweenHelperTests), played through the example's scene and frame loop.</summary>
public class JobTests
{
    [Fact]
    public void Job01_StartRunsEntryPointsAndFadesTheCoverIn()
    {
        var scene = Play.Start();
        Assert.Equal("0 g", scene.GoldText.text);
        Assert.Equal(1f, scene.SparkSlider.value);
        // One frame in, the cover is still almost opaque, and 40 more frames are expected to
        // finish its fade.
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
        // Enter and space each move on one page, so after these two the third and last page is
        // showing.
        Host.Press("enter");
        Host.Frames(40);
        Assert.Equal("// spark", scene.BriefingHeader.text);
        Host.Press("space");
        Host.Frames(40);
        // The last page hides the header's parent and renames the button to begin.
        Assert.False(scene.BriefingHeader.transform.parent.gameObject.activeSelf);
        Assert.Equal("-> begin", scene.BriefingLabel.text);
        // Before begin is clicked the drill must hold still; its height is compared after 30 more
        // frames.
        float y = scene.Drill.transform.position.y;
        Host.Frames(30);
        Assert.Equal(y, scene.Drill.transform.position.y);
        Assert.True(Host.Click("BriefingButton"));
        Host.Frames(40);
        Assert.False(scene.BriefingPanel.GetComponent<CanvasGroup>().interactable);
        Assert.True(scene.Drill.transform.position.y < y);
        Assert.True(scene.Ambience.All(a => a.isPlaying));
        Host.Frames(90);
        // Ninety frames after begin, the first ambience source has reached a volume of 0.6.
        Assert.Equal(0.6f, scene.Ambience[0].volume, 3);
    }

    [Fact]
    public void Job03_SteeringTurnsTheDrillAndAHeadOnHitDamagesAndRecoils()
    {
        var scene = Play.Begin();
        // Open space keeps rock from touching the drill, so velocity comes from steering alone.
        Play.ToOpenSpace(scene);
        Host.Frames(20, "d");
        Assert.Equal(new Vector2(8f, 0f), Play.Velocity(scene));
        // Steering right gives a horizontal speed of 8 and turns the visual root to 90 degrees;
        // steering left turns it to 270.
        Assert.Equal(90f, Play.Get<Transform>(scene.Drill, "_visualRoot").localEulerAngles.z, 0);
        Host.Frames(20, "left");
        Assert.Equal(270f, Play.Get<Transform>(scene.Drill, "_visualRoot").localEulerAngles.z, 0);
        Host.Frames(3, "w");
        // With w held the expected velocity is straight down at 8 × 0.35 = 2.8.
        Assert.Equal(new Vector2(0f, -8f * 0.35f), Play.Velocity(scene));

        // A 3-HP block placed two units under the drill lies straight below it, so the hit is
        // head-on.
        var block = Play.PlaceBlock(scene, new Vector3(500f, 998f), 3);
        // Impulses are cleared so that Single below sees only the impulse from this hit.
        scene.Impulses.Impulses.Clear();
        Play.Until(() => Play.Heard("BlockHit"));
        Assert.Equal(0.2f, scene.Impulses.Impulses.Single().velocity.magnitude, 3);
        // Red goes from 0.82² at 3 HP to 0.82 at 2 HP, so one point of damage was dealt.
        Assert.Equal(0.82f, block.GetComponent<SpriteRenderer>().color.r, 3);
        Host.Frames(2);
        // Two frames after the hit the drill moves upward, which shows the recoil.
        Assert.True(Play.Velocity(scene).y > 0f);
    }

    [Fact]
    public void Job04_BlocksDarkenPerHpAndBreakWithEffects()
    {
        var scene = Play.Start();
        var block = Play.PlaceBlock(scene, new Vector3(500f, 998f), 3);
        var color = block.GetComponent<SpriteRenderer>();
        // A block's red channel follows 0.82^(hp−1): 3 HP gives 0.82² ≈ 0.6724, 2 HP gives 0.82
        // and 1 HP gives 1.
        Assert.Equal(0.82f * 0.82f, color.color.r, 3);
        block.TakeDamage(1, new Vector2(500f, 998.5f), Vector2.down);
        Assert.Equal(0.82f, color.color.r, 3);
        var hit = GameObject.Find("HitParticles").GetComponent<ParticleSystem>();
        // The hit particles' minimum red is expected to be 0.55 − 0.15 = 0.4.
        Assert.Equal(Mathf.Clamp01(0.55f - 0.15f), hit.startColor.colorMin.r, 2);
        // Five damage exceeds the remaining 2 HP. The block is deactivated, not destroyed, and a
        // break sound plus a 0.4 impulse follow.
        block.TakeDamage(5, Vector2.zero, Vector2.down);
        Assert.False(block.gameObject.activeSelf);
        Assert.True(Play.Heard("BlockBreak"));
        Assert.Contains(scene.Impulses.Impulses, i => System.Math.Abs(i.velocity.magnitude - 0.4f) < 1e-3f);

        var hard = ScriptableObject.CreateInstance<BlockConfig>();
        GameScene.Set(hard, "IsIndestructible", true);
        block = Play.PlaceBlock(scene, new Vector3(510f, 998f), 3);
        // With an indestructible config, damage neither breaks the block nor darkens it, even at 3
        // HP.
        block.Initialize(hard, 3);
        block.TakeDamage(5, Vector2.zero, Vector2.down);
        Assert.True(block.gameObject.activeSelf);
        Assert.Equal(1f, block.GetComponent<SpriteRenderer>().color.r);
    }

    [Fact]
    public void Job05_RockIsMadeAroundTheDrillWithStationBandsAndACoreChamber()
    {
        var scene = Play.Start();
        // The first rock is 31 columns by 20 rows, all at or below y = 0.
        Assert.Equal(31 * 20, Play.Blocks().Length);
        Assert.DoesNotContain(Play.Blocks(), b => b.transform.position.y > 0f);
        Assert.NotNull(GameObject.Find("StationModule"));
        scene.Drill.transform.position = new Vector3(0f, -40f);
        Host.Frames(2);
        // Rows −20, −21, −40 and −41 are left empty for station bands, while the rows just outside
        // them (−19, −22) hold blocks.
        Assert.DoesNotContain(Play.Blocks(), b => b.transform.position.y is -20f or -21f or -40f or -41f);
        Assert.Contains(Play.Blocks(), b => b.transform.position.y is -19f or -22f);
        Assert.NotNull(GameObject.Find("Elevator"));

        scene.Drill.transform.position = new Vector3(0f, -95f);
        Host.Frames(2);
        var core = GameObject.Find("EarthCore");
        Assert.Equal(new Vector3(0f, -121f), core.transform.position);
        // 625 is 25², so no block centre lies within 25 units of the core at (0, −121).
        Assert.DoesNotContain(Play.Blocks(), b => b.transform.position.x * b.transform.position.x + (b.transform.position.y + 121f) * (b.transform.position.y + 121f) <= 625f);
        Assert.Contains(Play.Blocks(), b => b.transform.position.y < -96f);
        scene.Drill.transform.position = new Vector3(0f, -96f);
        Host.Frames(2);
        // Moving one unit deeper and generating again must still leave exactly one EarthCore under
        // the world.
        Assert.Single(Play.Blocks()[0].transform.parent.gameObject.GetComponentsInChildren<EarthCore>());
    }

    [Fact]
    public void Job06_DepthOnlyRisesAndMovesTheBarAndBackground()
    {
        var scene = Play.Start();
        scene.Drill.transform.position = new Vector3(0f, -40f);
        Host.Frames(1);
        // At y = −40 the depth reads 41, and the bar shows 41 / 100 = 0.41.
        Assert.Equal(41, scene.Depth.CurrentDepth);
        Assert.Equal(0.41f, scene.DepthSlider.value, 3);
        Assert.Equal("41", scene.DepthText.text);
        Host.Frames(150);
        // After 150 frames the background has eased to the colour 0.82 of the way between the two
        // shown colours.
        var expected = Color.Lerp(new Color(0.35f, 0.25f, 0.15f), new Color(0.45f, 0.15f, 0.05f), 0.82f);
        Assert.Equal(expected.r, scene.Camera.backgroundColor.r, 2);
        scene.Drill.transform.position = new Vector3(0f, -10f);
        Host.Frames(2);
        // Going back up to y = −10 leaves the depth at 41, because depth only rises.
        Assert.Equal(41, scene.Depth.CurrentDepth);
    }

    [Fact]
    public void Job07_OreAddsGoldWithSoundAndPop()
    {
        var scene = Play.Start();
        // Resource layer 0 is ore; breaking a 1-HP ore block adds 5 gold.
        Play.PlaceBlock(scene, new Vector3(500f, 998f), 1, Play.Resource(scene, 0)).TakeDamage(1, Vector2.zero, Vector2.down);
        Assert.Equal("5 g", scene.GoldText.text);
        Assert.True(Play.Heard("GoldAdd"));
        Host.Frames(4);
        // Four frames in the gold text is popped above 1.1 scale, and 40 frames later it is back
        // at 1.
        Assert.True(scene.GoldText.transform.localScale.x > 1.1f);
        Host.Frames(40);
        Assert.Equal(1f, scene.GoldText.transform.localScale.x, 3);
    }

    [Fact]
    public void Job08_SparkDrainsFillsFromCrystalsAndGoingOutEndsTheRun()
    {
        var scene = Play.Begin();
        Play.ToOpenSpace(scene);
        float before = scene.SparkSlider.value;
        Host.Frames(60);
        // Sixty frames in open space drain 0.04 of the bar.
        Assert.Equal(before - 0.04f, scene.SparkSlider.value, 2);
        scene.Spark.Consume(50f);
        // Resource layer 1 is the crystal; breaking it refills charge that the 50 consumed above
        // made room for.
        Play.PlaceBlock(scene, new Vector3(600f, 998f), 1, Play.Resource(scene, 1)).TakeDamage(1, Vector2.zero, Vector2.down);
        Assert.True(Play.Heard("SparkAdd"));
        Host.Frames(2);
        // Two frames after the gain, the bar still trails the target by more than 0.05; within 60
        // more frames it catches up.
        Assert.True(scene.SparkSlider.value < Play.Get<float>(scene.Spark, "_targetCharge") / 100f - 0.05f);
        Host.Frames(60);
        Assert.Equal(Play.Get<float>(scene.Spark, "_targetCharge") / 100f, scene.SparkSlider.value, 3);

        AudioSource.Heard.Clear();
        scene.Spark.Consume(1000f);
        Host.Frames(40);
        Assert.True(Host.Shown(scene.DefeatPanel));
        var parked = scene.Drill.transform.position;
        Host.Frames(30, "d");
        // After defeat the drill stays put even with d held.
        Assert.Equal(parked, scene.Drill.transform.position);
        scene.Spark.RestoreFullCharge();
        scene.Spark.Consume(1000f);
        Host.Frames(40);
        // Heard was emptied before the first defeat, so a single WindowOpen means the second time
        // the spark went out did not open the window again.
        Assert.Single(AudioSource.Heard, "WindowOpen");
    }

    [Fact]
    public void Job09_TheDrillDocksAtAStationAndProceedReleasesIt()
    {
        var scene = Play.ToFirstStation();
        var elevator = GameObject.Find("Elevator");
        Host.Frames(60);
        // A docked drill sits 0.6 above the elevator, and docking refills the spark to 1.
        Assert.Equal(elevator.transform.position + new Vector3(0f, 0.6f), scene.Drill.transform.position);
        Assert.Equal(1f, scene.SparkSlider.value);
        Assert.Equal(scene.GoldText.text, scene.StationGold.text + " g");
        // The elevator line's second point ends at the elevator's own height.
        Assert.Equal(elevator.transform.position.y, elevator.GetComponent<LineRenderer>().positions[1].y);
        Assert.True(Host.Click("ProceedButton"));
        Host.Frames(40);
        Assert.False(Host.Shown(scene.StationPanel));
        // Proceed hides the panel and turns off the elevator's collider, so the drill drops past
        // it.
        Assert.False(elevator.GetComponent<BoxCollider2D>().enabled);
        Assert.True(scene.Drill.transform.position.y < elevator.transform.position.y + 0.5f);
    }

    [Fact]
    public void Job10_UpgradesBoughtAtAStationApply()
    {
        var scene = Play.ToFirstStation();
        // 200 gold is enough for the three Mobility levels (10 + 25 + 50) plus one level each of
        // drilling power and spark capacity.
        scene.Resolve<CurrencyService>().AddGold(200);
        var mobility = scene.Cards.Single(c => c.Type == UpgradeType.Mobility);
        for (int i = 0; i < 3; i++) Assert.True(Host.Click("BuyMobility"));
        Assert.Equal("MAX", Play.Get<TMPro.TextMeshProUGUI>(mobility, "_costText").text);
        // A fourth Mobility buy must either fail or leave the buy button not interactable.
        Assert.False(Host.Click("BuyMobility") && mobility.GetComponentsInChildren<Button>()[0].interactable);
        Assert.True(Host.Click("BuyDrillingPower"));
        Assert.True(Host.Click("BuySparkCapacity"));
        // Spark capacity has risen from 100 to 125.
        Assert.Equal(125f, Play.Get<float>(scene.Spark, "_targetCharge"));
        Assert.True(Host.Click("ProceedButton"));
        Host.Frames(40);
        Play.ToOpenSpace(scene);
        Host.Frames(2);
        // The expected 13 equals the base speed of 8 seen in Job03 plus the level-3 Mobility bonus
        // of 5 that RuleTests checks.
        Assert.Equal(new Vector2(0f, -13f), Play.Velocity(scene));
        var block = Play.PlaceBlock(scene, new Vector3(500f, 997f), 3);
        AudioSource.Heard.Clear();
        Play.Until(() => Play.Heard("BlockHit"));
        // With the upgraded drill, one hit leaves the 3-HP block at red 1, which by the
        // 0.82^(hp−1) rule is its last HP.
        Assert.Equal(1f, block.GetComponent<SpriteRenderer>().color.r, 3);
    }

    [Fact]
    public void Job11_StrikingTheCoreShowsTheVictoryTexts()
    {
        var scene = Play.Begin();
        float flash = 0f;
        // Runs for up to 12000 frames, clicking proceed at every station and keeping the highest
        // flash alpha seen, until the victory panel appears.
        Play.Until(() =>
        {
            if (Host.Shown(scene.StationPanel)) Host.Click("ProceedButton");
            flash = Mathf.Max(flash, scene.Flash.alpha);
            return Host.Shown(scene.VictoryPanel);
        }, 12000);
        Assert.Matches(@"^// time: \d\d:\d\d$", scene.VictoryTime.text);
        Assert.Equal($"// blocks broken: {scene.Resolve<RunTimer>().DestroyedBlocksCount}", scene.VictoryBlocks.text);
        Assert.True(scene.Resolve<RunTimer>().DestroyedBlocksCount > 50);
        Assert.True(flash > 0.5f);
        Assert.Equal(new Color(1f, 0.85f, 0.5f), scene.Camera.backgroundColor);
        var core = GameObject.Find("EarthCore");
        Assert.Equal(4.5f, core.GetComponent<UnityEngine.Rendering.Universal.Light2D>().intensity, 3);
        Assert.Equal(20, core.GetComponentsInChildren<Unity.Cinemachine.CinemachineCamera>()[0].Priority);
        // The drill ends at y = −98.5.
        Assert.Equal(-100f + 1.5f, scene.Drill.transform.position.y, 3);
        float elapsed = scene.Resolve<RunTimer>().ElapsedSeconds;
        Host.Frames(60);
        // Victory stops the run timer, so elapsed time no longer grows.
        Assert.Equal(elapsed, scene.Resolve<RunTimer>().ElapsedSeconds);
    }

    [Fact]
    public void Job12_RestartReloadsAFreshSceneWithoutDoubledEvents()
    {
        var scene = Play.Begin();
        Host.Press("r");
        Host.Frames(10);
        // Ten frames after pressing r, the cover is already fading back in.
        Assert.True(scene.Cover.alpha > 0.2f);
        Play.Until(() => GameScene.Current != scene, 60);
        var fresh = GameScene.Current;
        Host.Frames(40);
        Assert.Equal(("0 g", 0f), (fresh.GoldText.text, fresh.Cover.alpha));
        Assert.True(Host.Shown(fresh.BriefingPanel));
        Play.Briefing();
        Host.Frames(1);
        fresh.Spark.Consume(1000f);
        Host.Frames(40);
        Assert.True(Host.Click("DefeatRestart"));
        // After a defeat, DefeatRestart reloads the scene a second time.
        Play.Until(() => GameScene.Current != fresh, 60);
        Host.Frames(1);
        AudioSource.Heard.Clear();
        for (int i = 0; i < 3; i++)
        {
            Host.Click("BriefingButton");
            Host.Frames(40);
        }
        // After three briefing clicks in the third scene, Wind must play once and two ambience
        // sources must be playing. If handlers left over from earlier scenes still listened, these
        // counts would be higher.
        Assert.Equal(1, AudioSource.Heard.Count(n => n == "Wind"));
        Assert.Equal(2, GameScene.Current.Ambience.Count(a => a.isPlaying));
    }

    [Fact]
    public void Job13_ButtonsAndPanelsGiveFeedback()
    {
        var scene = Play.Start();
        var button = GameObject.Find("BriefingButton");
        var backdrop = GameObject.Find("BriefingBackdrop").GetComponent<CanvasGroup>();
        // The briefing panel starts more than 500 below its place and slides to zero within 40
        // frames.
        Assert.True(((RectTransform)scene.BriefingPanel.transform).anchoredPosition.y < -500f);
        Host.Frames(40);
        Assert.Equal(Vector2.zero, ((RectTransform)scene.BriefingPanel.transform).anchoredPosition);
        Assert.Equal(0.75f, backdrop.alpha, 3);
        var data = new PointerEventData();
        button.GetComponent<IPointerEnterHandler>().OnPointerEnter(data);
        Host.Frames(10);
        // Hovering scales the button to 1.06 and pressing it to 0.94; a click plays ButtonClick
        // and brings the scale back to 1.
        Assert.Equal(1.06f, button.transform.localScale.x, 3);
        button.GetComponent<IPointerDownHandler>().OnPointerDown(data);
        Host.Frames(10);
        Assert.Equal(0.94f, button.transform.localScale.x, 3);
        Assert.True(Host.Click("BriefingButton"));
        Assert.True(Play.Heard("ButtonClick"));
        Host.Frames(10);
        Assert.Equal(1f, button.transform.localScale.x, 3);
    }

    [Fact]
    public void Job14_SoundsPlayEveryLayerInTheWorldOrFlat()
    {
        var scene = Play.Start();
        var sfx = scene.Resolve<SfxPlayer>();
        var sources = Play.Get<System.Collections.Generic.List<AudioSource>>(sfx, "_sources");
        sfx.Play("BlockHit", new Vector3(3f, -4f));
        var hit = sources.Single(s => s.clip.name == "BlockHit" && s.isPlaying);
        // A sound played at a position is fully spatial (blend 1), sits at that point and has
        // volume 0.8.
        Assert.Equal((1f, new Vector3(3f, -4f), 0.8f), (hit.spatialBlend, hit.transform.position, hit.volume));
        sfx.Play("ButtonClick", 0.5f);
        var click = sources.Single(s => s.clip.name == "ButtonClick" && s.isPlaying);
        // A flat sound has blend 0, and the 0.5 passed in becomes 0.4, that is, 0.5 × 0.8.
        Assert.Equal((0f, 0.4f), (click.spatialBlend, click.volume));
        Host.Frames(20);
        int count = sources.Count;
        sfx.Play("GoldAdd");
        // Once earlier sounds have finished, the pool reuses a source rather than adding one.
        Assert.Equal(count, sources.Count);
        AudioSource.Heard.Clear();
        sfx.Play("NoSuchSound");
        // An unknown sound name plays nothing.
        Assert.Empty(AudioSource.Heard);
    }

    [Fact]
    public void Job15_LegsStepInTurnAndGripTheRock()
    {
        var scene = Play.Begin();
        var legs = scene.Drill.GetComponentsInChildren<ProceduralLeg>();
        for (int i = 0; i < 120; i++)
        {
            Host.Frames(1);
            // In no single frame are all legs moving at once.
            Assert.False(legs.All(l => l.isMoving));
        }
        Assert.True(Play.Heard("LegStep") && Play.Heard("LegMove"));
        var foot = Play.Get<Transform>(legs[0], "_ikTarget").position;
        bool Holds(Block b, Vector2 p) => (b.GetComponent<BoxCollider2D>().ClosestPoint(p) - p).magnitude < 0.001f;
        var nudged = new[] { new Vector2(0.01f, 0f), new Vector2(-0.01f, 0f), new Vector2(0f, 0.01f), new Vector2(0f, -0.01f) }.Select(d => (Vector2)foot + d);
        Assert.Contains(Play.Blocks(), b => Holds(b, foot));
        // The foot touches some block's collider, but no block holds the foot after each of four
        // 0.01 nudges, so the foot rests on a surface rather than deep inside a block.
        Assert.DoesNotContain(Play.Blocks(), b => nudged.All(p => Holds(b, p)));
    }

    [Fact]
    public void Job16_AShakeSendsAnImpulseOfThePresetsStrength()
    {
        var scene = Play.Start();
        var preset = ScriptableObject.CreateInstance<CameraShakePreset>();
        // Set returns its target, which lets both fields be set in one chain.
        GameScene.Set(GameScene.Set(preset, "Duration", 0.3f), "Strength", 2f);
        scene.Impulses.Impulses.Clear();
        scene.Resolve<CameraShaker>().DoShake(preset);
        var impulse = scene.Impulses.Impulses.Single();
        // The impulse's magnitude equals the preset's Strength of 2, and its duration equals the
        // preset's Duration of 0.3.
        Assert.Equal((2f, 0.3f), ((float)System.Math.Round(impulse.velocity.magnitude, 3), impulse.duration));
    }
}
