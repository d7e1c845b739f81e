// The Unity player's part: loads build scene 0, runs the frames at 60 a second with the keys the
// player holds, sends pointer events to buttons the way the EventSystem would, and describes what
// the screen shows and what was heard.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using _Scripts.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public static class Host
{
    /// <summary>
    /// A seed puts UnityEngine.Random in a known state so that a run can be repeated. The loader
    /// must be registered before scene 0 is loaded.
    /// </summary>
    public static void Start(int? seed = null)
    {
        if (seed.HasValue) UnityEngine.Random.InitState(seed.Value);
        GameScene.Register();
        SceneManager.LoadScene(0);
    }

    /// <summary>Runs frames with the named keys held down (a, d, w, left, right, up, enter, space, r).</summary>
    public static void Frames(int count, params string[] keys)
    {
        // Names are lowercased and deduplicated, so "A" and "a" hold one key.
        var down = keys.Select(k => k.ToLowerInvariant()).ToHashSet();
        for (int i = 0; i < count; i++)
        {
            // Keys are set again before every frame. After the loop none are held, so later frames
            // see them released. A count of 0 runs no frame and only releases them.
            Keyboard.current.SetKeysDown(down);
            PlayerLoop.Tick();
        }
        Keyboard.current.SetKeysDown(Array.Empty<string>());
    }

    public static void Press(string key)
    {
        // One frame with the key down, then one with it up, so the press and the release land on
        // separate frames.
        Frames(1, key);
        Frames(1);
    }

    /// <summary>Enter, down, up, click and exit on the named button, when active and no canvas group above it blocks.</summary>
    public static bool Click(string name)
    {
        // GameObject.Find returns only active objects, so a hidden button cannot be clicked.
        var go = GameObject.Find(name);
        if (go == null) return false;
        // Checks the button's own object and every ancestor. Any CanvasGroup there that does not
        // block raycasts or is not interactable stops the click.
        for (var t = go.transform; t != null; t = t.parent)
            if (t.gameObject.TryGetComponent(out CanvasGroup group) && (!group.blocksRaycasts || !group.interactable))
                return false;
        // Handlers get the calls in the order a real click produces, all sharing one event data
        // object.
        var data = new PointerEventData();
        foreach (var h in go.GetComponents<IPointerEnterHandler>()) h.OnPointerEnter(data);
        foreach (var h in go.GetComponents<IPointerDownHandler>()) h.OnPointerDown(data);
        foreach (var h in go.GetComponents<IPointerUpHandler>()) h.OnPointerUp(data);
        foreach (var h in go.GetComponents<IPointerClickHandler>()) h.OnPointerClick(data);
        foreach (var h in go.GetComponents<IPointerExitHandler>()) h.OnPointerExit(data);
        return true;
    }

    /// <summary>
    /// A panel still fading counts as shown while its alpha is above 0.
    /// </summary>
    public static bool Shown(SlidingPanelView panel) =>
        panel.gameObject.activeInHierarchy && panel.GetComponent<CanvasGroup>().alpha > 0f;

    /// <summary>
    /// Groups repeated entries in first-seen order: BlockHit, BlockHit, GoldAdd gives "BlockHit x2,
    /// GoldAdd".
    /// </summary>
    static string Counted(IEnumerable<string> items) =>
        string.Join(", ", items.GroupBy(n => n).Select(g => g.Count() > 1 ? $"{g.Key} x{g.Count()}" : g.Key));

    public static string Describe()
    {
        var s = GameScene.Current;
        var text = new StringBuilder();
        var drill = s.Drill.transform.position;
        text.AppendLine($"time {Time.time:0.00}s  drill ({drill.x:0.00}, {drill.y:0.00})  depth \"{s.DepthText.text}\"  gold \"{s.GoldText.text}\"  " +
                        $"depth bar {s.DepthSlider.value:0.00}  spark bar {s.SparkSlider.value:0.00}  cover {s.Cover.alpha:0.00}  flash {s.Flash.alpha:0.00}");
        text.AppendLine($"background {s.Camera.backgroundColor}");
        if (Shown(s.BriefingPanel))
            text.AppendLine(s.BriefingHeader.transform.parent.gameObject.activeSelf
                ? $"[briefing] \"{s.BriefingHeader.text}\" {s.BriefingHeader.color} \"{s.BriefingBody.text}\"  button \"{s.BriefingLabel.text}\""
                : $"[briefing] (controls diagram)  button \"{s.BriefingLabel.text}\"");
        if (Shown(s.StationPanel))
            text.AppendLine($"[upgrade station] gold {s.StationGold.text}  " + string.Join("  ", s.Cards.Select(c =>
            {
                // Takes the card's first text and first button. The level is the count of Images
                // under the card whose green is above 0.5.
                var cost = c.GetComponentsInChildren<TMPro.TextMeshProUGUI>()[0];
                var buy = c.GetComponentsInChildren<UnityEngine.UI.Button>()[0];
                int level = c.GetComponentsInChildren<UnityEngine.UI.Image>().Count(i => i.color.g > 0.5f);
                return $"{c.Type}: level {level} cost {cost.text} {(buy.interactable ? "buyable" : "locked")}";
            })));
        if (Shown(s.DefeatPanel)) text.AppendLine("[defeat] the spark went out  button DefeatRestart");
        if (Shown(s.VictoryPanel)) text.AppendLine($"[victory] {s.VictoryTime.text}  {s.VictoryBlocks.text}  button VictoryRestart");
        if (AudioSource.Heard.Count > 0)
            text.AppendLine("heard: " + Counted(AudioSource.Heard));
        // Cleared on every call, so each description lists only what was heard since the last one.
        AudioSource.Heard.Clear();
        if (s.Impulses.Impulses.Count > 0)
            text.AppendLine("impulses: " + Counted(s.Impulses.Impulses.Select(i => $"{i.velocity.magnitude:0.00} for {i.duration:0.00}s")));
        s.Impulses.Impulses.Clear();
        return text.ToString().TrimEnd();
    }
}
