/*
 * Tests for the UI tween and state extension methods. Each test builds a fresh probe object under
 * the scene object named Canvas, calls an extension, then advances frames with Host.Frames. It
 * checks the starting, midway and end values that the extensions promise.
 */
using _Scripts.UI;
using _Scripts.Utility.Extensions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Job 17: each public call of the Utility/Extensions classes does what its comments say.</summary>
public class TweenHelperTests
{
    /// <summary>
    /// Play.Start is called before the Canvas lookup. The 800 by 600 size gives the half-extents of
    /// 400 and 300 that the hidden-position expectations add.
    /// </summary>
    static GameObject UiObject()
    {
        Play.Start();
        var go = new GameObject("Probe", typeof(RectTransform));
        // Passing false keeps the local position, rotation and scale instead of preserving the
        // world transform.
        go.transform.SetParent(GameObject.Find("Canvas").transform, false);
        ((RectTransform)go.transform).sizeDelta = new Vector2(800f, 600f);
        return go;
    }

    [Fact]
    public void CanvasGroupAndImageStatesChangeTogether()
    {
        var group = UiObject().AddComponent<CanvasGroup>();
        group.Hide();
        // Hide must clear alpha, raycast blocking and interactability together, and
        // SetState(false) must give the same triple.
        Assert.Equal((0f, false, false), (group.alpha, group.blocksRaycasts, group.interactable));
        group.Show();
        Assert.Equal((1f, true, true), (group.alpha, group.blocksRaycasts, group.interactable));
        group.SetState(false);
        Assert.Equal((0f, false, false), (group.alpha, group.blocksRaycasts, group.interactable));

        var image = group.gameObject.AddComponent<Image>();
        image.color = new Color(0.2f, 0.4f, 0.6f, 0.5f);
        image.SetVisible(false);
        // Hiding an Image changes only alpha; RGB stays 0.2, 0.4, 0.6.
        Assert.Equal(new Color(0.2f, 0.4f, 0.6f, 0f), image.color);
        image.SetVisible(true);
        // Showing sets alpha to 1, not back to the earlier 0.5.
        Assert.Equal(1f, image.color.a);
    }

    [Fact]
    public void ImageFadesStartFromZeroOrFromTheCurrentAlpha()
    {
        var image = UiObject().AddComponent<Image>();
        image.DoFadeIn(0.8f, 0.5f);
        // The fade-in snaps alpha to 0 at once, before any frame runs.
        Assert.Equal(0f, image.color.a);
        Host.Frames(31);
        Assert.Equal(0.8f, image.color.a, 3);
        image.DoFadeOut(0.2f, 0.5f);
        Host.Frames(1);
        // The fade-out starts from the current 0.8, so one frame in alpha sits between 0.8 and
        // 0.6.
        Assert.True(image.color.a is < 0.8f and > 0.6f);
        Host.Frames(30);
        Assert.Equal(0.2f, image.color.a, 3);
    }

    [Fact]
    public void HiddenPositionIsJustPastTheCanvasEdge()
    {
        var rect = (RectTransform)UiObject().transform;
        rect.anchoredPosition = new Vector2(10f, 0f);
        // Each offset is half the canvas extent plus half the probe size; for Right that is 960 +
        // 400 = 1360. The anchored x of 10 is ignored and left unchanged.
        Assert.Equal(new Vector2(960f + 400f, 0f), rect.GetHiddenPosition(SlideDirection.Right, Vector2.zero));
        Assert.Equal(new Vector2(-960f - 400f, 0f), rect.GetHiddenPosition(SlideDirection.Left, Vector2.zero));
        Assert.Equal(new Vector2(0f, 540f + 300f), rect.GetHiddenPosition(SlideDirection.Top, Vector2.zero));
        Assert.Equal(new Vector2(0f, -540f - 300f), rect.GetHiddenPosition(SlideDirection.Bottom, Vector2.zero));
        Assert.Equal(new Vector2(10f, 0f), rect.anchoredPosition);
        rect.SetParent(new GameObject("Holder", typeof(RectTransform)).transform, false);
        rect.parent.SetParent(GameObject.Find("Canvas").transform, false);
        rect.parent.localScale = new Vector3(0.5f, 0.5f, 1f);
        // With the holder scaled by 0.5, the probe's half-width on the canvas is 200. That gives
        // 960 + 200 = 1160 canvas units, which divided by 0.5 is 2320 local units.
        Assert.Equal(new Vector2(2f * (960f + 200f), 0f), rect.GetHiddenPosition(SlideDirection.Right, Vector2.zero));
    }

    [Fact]
    public void ScalePopsPeakAndReturnToTheFirstScale()
    {
        var t = UiObject().transform;
        t.DoScalePop();
        Host.Frames(5);
        Assert.Equal(1.3f, t.localScale.x, 2);
        t.DoScalePop();
        // A second pop started mid-pop restarts from the first scale of 1, not from about 1.3.
        Assert.Equal(1f, t.localScale.x);
        Host.Frames(40);
        Assert.Equal(Vector3.one, t.localScale);

        t.DoScaleIn(0.5f);
        Assert.Equal(Vector3.zero, t.localScale);
        Host.Frames(31);
        Assert.Equal(Vector3.one, t.localScale);
        t.DoScaleOut(0.5f);
        Host.Frames(31);
        Assert.Equal(Vector3.zero, t.localScale);
    }

    [Fact]
    public void FlipsFoldsAndRotationPopsEndWhereTheySay()
    {
        var t = UiObject().transform;
        t.localScale = new Vector3(1f, 2f, 1f);
        bool halfway = false;
        // The callback records whether x is exactly 0 when it runs; y of 2 must survive the flip.
        t.DoFlipX(() => halfway = t.localScale.x == 0f, 0.4f);
        Host.Frames(26);
        Assert.True(halfway);
        Assert.Equal(new Vector3(1f, 2f, 1f), t.localScale);

        t.DoFoldX(0.3f);
        Host.Frames(20);
        Assert.Equal(new Vector3(0f, 2f, 1f), t.localScale);
        t.DoUnfoldX(0.8f, 0.4f);
        Host.Frames(26);
        Assert.Equal(new Vector3(0.8f, 2f, 1f), t.localScale);

        t.localRotation = Quaternion.Euler(0f, 0f, 30f);
        t.DoRotationPop();
        Host.Frames(5);
        // Five frames in, the z angle has moved away from 30.
        Assert.NotEqual(30f, t.localEulerAngles.z, 1);
        Host.Frames(15);
        Assert.Equal(30f, t.localEulerAngles.z, 2);
    }
}
