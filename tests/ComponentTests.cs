using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EngineStandIn;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

// The components that scenes attach (layout, lifecycle, lists, input, sound, pictures, data), each
// built on objects as a scene holds them and stepped by the frame loop, then the rules they rest on.
public class ComponentTests : IDisposable
{
    /// <summary>
    /// One frame is 1/30 s. Frames passes it to Runtime.Step, and each Runtime.Run call here uses
    /// it as its step.
    /// </summary>
    const float Frame = 1 / 30f;

    public ComponentTests()
    {
        // Every call below touches static state that all tests share, so the runtime is reset
        // before anything else is set up.
        Runtime.Reset();
        // Each test instance gets a folder named with a new Guid ("N" gives 32 hex digits, no
        // dashes). Data saved by one test is not read by another;
        // PersistentListSavesAndLoadsItsStrings expects an empty list at its start.
        Device.UseDataFolder(Path.Combine(Path.GetTempPath(), "holdem-components-" + Guid.NewGuid().ToString("N")));
        AudioSource.Played.Clear();
        GUI.Drawn.Clear();
        Sounds.noSound = false;
    }

    /// <summary>Puts the device back and fails the test if a script threw inside the frame loop.</summary>
    public void Dispose()
    {
        // ToList takes a copy of the errors before Runtime.Reset below, so the final assert sees
        // what this test's frames recorded.
        var errors = Runtime.Errors.ToList();
        // Puts back the 640 x 960 screen that the Canvas arithmetic in these tests assumes, after
        // tests that set 1080 x 1920 or 1280 x 1920.
        Device.ScreenWidth = 640; Device.ScreenHeight = 960; Device.SafeArea = null;
        Device.MousePosition = Vector3.zero; Device.MouseDown = false; Device.Touches = new Touch[0];
        // Clears flags that a test may have set, such as the alert that
        // BasicButtonClicksOnAReleaseNearThePress shows.
        Sounds.noSound = false; Iris.alertVisible = false;
        Runtime.Reset();
        // The assert comes last so the device is restored even when it fails. Its message is the
        // first recorded error.
        Assert.True(errors.Count == 0, errors.Count == 0 ? "" : errors[0].ToString());
    }

    /// <summary>
    /// Frames(3) advances the loop by three steps of 1/30 s each.
    /// </summary>
    static void Frames(int n) { for (int i = 0; i < n; i++) Runtime.Step(Frame); }

    /// <summary>Objects made inside get Awake at the end, after their fields are set, as a scene load does.</summary>
    static T Scene<T>(Func<T> build)
    {
        Runtime.BeginBuild();
        // The finally makes EndBuild, and with it the deferred Awake calls, run even if build
        // throws.
        try { return build(); } finally { Runtime.EndBuild(); }
    }

    /// <summary>A root canvas of the screen's size: world positions on it are screen pixels.</summary>
    static RectTransform Canvas()
    {
        var rt = new GameObject("Canvas").AddComponent<RectTransform>();
        // On the 640 x 960 screen the canvas centre sits at (320, 480). A child at anchored (x, y)
        // therefore lands at world (320 + x, 480 + y).
        rt.sizeDelta = new Vector2(Screen.width, Screen.height);
        rt.anchoredPosition = new Vector2(Screen.width / 2f, Screen.height / 2f);
        return rt;
    }

    /// <summary>An element centred at (x, y) from its parent's centre.</summary>
    static RectTransform Rect(string name, Transform parent, float x, float y, float w, float h)
    {
        var rt = new GameObject(name).AddComponent<RectTransform>();
        // SetParent with false keeps the local values set below. A null parent gives a root
        // element whose anchored position is its world centre.
        rt.SetParent(parent, false);
        rt.sizeDelta = new Vector2(w, h);
        rt.anchoredPosition = new Vector2(x, y);
        return rt;
    }

    /// <summary>
    /// Near compares with an absolute tolerance, 0.01 by default; the Drawing test widens it to 0.5
    /// for transformed points.
    /// </summary>
    static void Near(float expected, float actual, float tolerance = 0.01f) =>
        Assert.True(Math.Abs(expected - actual) <= tolerance, "expected " + expected + ", got " + actual);

    /// <summary>
    /// Mouse sets position and button together; the next frame reads both.
    /// </summary>
    static void Mouse(float x, float y, bool down) { Device.MousePosition = new Vector3(x, y, 0); Device.MouseDown = down; }

    static Touch TouchAt(float x, float y) => new Touch { position = new Vector2(x, y) };

    // ------------------------------------------------------------------ layout

    [Fact]
    public void AlignHorizontalFollowsItsTargetAcross()
    {
        var canvas = Canvas();
        var target = Rect("Target", canvas, -100, 200, 50, 50);
        var follower = Rect("Follower", canvas, 0, -300, 80, 40);
        follower.gameObject.AddComponent<AlignHorizontal>().transformToAlignTo = target;
        Frames(1);
        // The target sits at world (320 - 100, 480 + 200) = (220, 680) and the follower at (320,
        // 180). After one frame the follower takes the target's x and keeps its own y.
        Assert.Equal(new Vector3(220, 180, 0), follower.position);
        target.anchoredPosition = new Vector2(150, 200);
        Frames(1);
        // Anchored x 150 puts the target at world 470, and the follower follows it there.
        Assert.Equal(new Vector3(470, 180, 0), follower.position);
    }

    [Fact]
    public void ApplySafeAreaFitsThePanelToTheSafeArea()
    {
        Device.ScreenWidth = 1280; Device.ScreenHeight = 1920;
        // The canvas below is half the screen's size, so each safe-area pixel maps to half a
        // canvas unit.
        Device.SafeArea = new UnityEngine.Rect(40, 100, 1180, 1640); // insets: left 40, right 60, bottom 100, top 180
        var canvas = Rect("Canvas", null, 320, 480, 640, 960);
        var panel = Rect("Panel", canvas, 0, 0, 0, 0);
        panel.anchorMin = Vector2.zero; panel.anchorMax = Vector2.one;
        panel.gameObject.AddComponent<ApplySafeArea>();
        Frames(1);
        Vector3 min = panel.TransformPoint(panel.rect.x, panel.rect.y, 0), max = panel.TransformPoint(panel.rect.xMax, panel.rect.yMax, 0);
        // The safe area starts at (40, 100) on screen, which halves to (20, 50) on the canvas.
        Assert.Equal(new Vector3(20, 50, 0), min);
        // The safe area ends at (40 + 1180, 100 + 1640) = (1220, 1740) on screen, which halves to
        // (610, 870).
        Assert.Equal(new Vector3(610, 870, 0), max);
    }

    [Fact]
    public void BodySizerKeepsItsShapeAcrossTheParentWidthWithinItsHeight()
    {
        var parent = Rect("Parent", null, 320, 480, 640, 960);
        var body = Rect("Body", parent, 0, 0, 300, 150);
        body.gameObject.AddComponent<BodySizer>().widthMarginNormalized = 0.05f;
        // After two frames the size is still 300 x 150, as set.
        Frames(2);
        Assert.Equal(new Vector2(300, 150), body.sizeDelta); // the shape (1:2) is taken on the first frame
        body.sizeDelta = new Vector2(200, 100); // a layout resizes it
        Frames(1);
        // A margin of 0.05 on each side leaves 640 × 0.9 = 576 of width. Keeping the 300:150 shape
        // makes the height 576 / 2 = 288.
        Assert.Equal(new Vector2(576, 288), body.sizeDelta);
        parent.sizeDelta = new Vector2(640, 200);
        body.sizeDelta = new Vector2(10, 5);
        Frames(1);
        Assert.Equal(new Vector2(400, 200), body.sizeDelta); // 576 x 288 shrunk to the parent's height
    }

    [Fact]
    public void FixedPositionMovesInOnNarrowerScreensOnly()
    {
        Device.ScreenWidth = 1080; Device.ScreenHeight = 1920;
        var canvas = Canvas();
        var moved = Scene(() => { var rt = Rect("Moved", canvas, 100, 200, 10, 10); rt.gameObject.AddComponent<FixedPosition>(); return rt; });
        // Both coordinates are scaled by the same factor, 84.375 / 100 = 168.75 / 200 = 0.84375,
        // on the 1080 x 1920 screen.
        Near(84.375f, moved.localPosition.x); Near(168.75f, moved.localPosition.y);
        Device.ScreenWidth = 1280; Device.ScreenHeight = 960;
        var kept = Scene(() => { var rt = Rect("Kept", canvas, 100, 200, 10, 10); rt.gameObject.AddComponent<FixedPosition>(); return rt; });
        // On the 1280 x 960 screen the position is left as it was.
        Assert.Equal(new Vector3(100, 200, 0), kept.localPosition);
    }

    [Fact]
    public void FixedScaleShrinksOnNarrowerScreens()
    {
        Device.ScreenWidth = 1080; Device.ScreenHeight = 1920;
        var go = Scene(() => { var g = new GameObject("Scaled"); g.transform.localScale = new Vector3(2, 2, 1); g.AddComponent<FixedScale>(); return g; });
        // 2 × 0.84375 = 1.6875 on x and y, the same factor FixedPosition used on this screen; z
        // keeps 1.
        Near(1.6875f, go.transform.localScale.x); Near(1.6875f, go.transform.localScale.y); Near(1, go.transform.localScale.z);
    }

    [Fact]
    public void GridLayoutAdjusterSizesCellsToTheGridWhenItResizes()
    {
        var parent = Rect("Parent", null, 320, 480, 640, 960);
        var grid = Rect("Grid", parent, 0, 0, 600, 400);
        var layout = grid.gameObject.AddComponent<GridLayoutGroup>();
        layout.spacing = new Vector2(10, 10);
        var adjuster = grid.gameObject.AddComponent<GridLayoutAdjuster>();
        adjuster.numX = 4; adjuster.numY = 2; adjuster.margin = 20;
        Frames(1);
        // The sizes fit (size − margin − count × spacing) / count: (600 − 20 − 40) / 4 = 135
        // across and (400 − 20 − 20) / 2 = 180 down.
        Assert.Equal(new Vector2(135, 180), layout.cellSize);
        grid.sizeDelta = new Vector2(440, 240);
        Frames(1);
        // The same rule on the new size gives (440 − 60) / 4 = 95 and (240 − 40) / 2 = 100, taken
        // on the frame after the resize.
        Assert.Equal(new Vector2(95, 100), layout.cellSize);
    }

    [Fact]
    public void HorizontalMarginLeavesTheMarginOnEachSide()
    {
        var parent = Rect("Parent", null, 320, 480, 640, 960);
        var child = Rect("Child", parent, 0, 0, 100, 70);
        child.gameObject.AddComponent<HorizontalMargin>().normalizedMargin = 0.1f;
        Frames(1);
        // A margin of 0.1 on each side leaves 640 × 0.8 = 512 of width; the height of 70 is
        // untouched.
        Assert.Equal(new Vector2(512, 70), child.sizeDelta);
        parent.sizeDelta = new Vector2(400, 960);
        Frames(1);
        Assert.Equal(new Vector2(320, 70), child.sizeDelta);
    }

    // ------------------------------------------------------------------ lifecycle

    [Fact]
    public void HideOnStartHidesAfterTheFirstFrame()
    {
        var panel = new GameObject("Intro");
        panel.AddComponent<HideOnStart>();
        // The object stays active until a frame has run.
        Assert.True(panel.activeSelf);
        Frames(1);
        Assert.False(panel.activeSelf);
    }

    [Fact]
    public void ActivateOnAwakeShowsItsObjectWhenTheSceneLoads()
    {
        var hidden = new GameObject("Hidden");
        hidden.SetActive(false);
        // The field is assigned inside Scene, before EndBuild runs Awake, so Awake already sees
        // which object to show.
        Scene(() => new GameObject("Activator").AddComponent<ActivateOnAwake>().objectToActivate = hidden);
        Assert.True(hidden.activeSelf);
    }

    [Fact]
    public void BackgroundIdlerLowersTheFrameRateWithoutFocus()
    {
        new GameObject("BackgroundIdler").AddComponent<BackgroundIdler>();
        Frames(1);
        Assert.Equal(60, Application.targetFrameRate);
        Runtime.SetFocus(false);
        // The rate changes as soon as focus changes, with no frame stepped in between.
        Assert.Equal(5, Application.targetFrameRate);
        Runtime.SetFocus(true);
        Assert.Equal(60, Application.targetFrameRate);
    }

    // ------------------------------------------------------------------ lists

    /// <summary>A scroll view of 640 x 250 over a content pinned to its top (or left), with the
    /// default content (ten cells: cell 1 is 50 long, the others 100, a 1-unit divider before each).</summary>
    static (CustomScroller scroller, RectTransform content, GameObject view) Scroller(bool horizontal = false)
    {
        // The canvas is made outside Scene; the scroller parts are made inside it so their Awake
        // runs after the links below are set.
        var canvas = Canvas();
        return Scene(() =>
        {
            var view = Rect("Scroller", canvas, 0, 0, 640, 250);
            view.gameObject.AddComponent<Image>();
            var content = Rect("Content", view, 0, 0, 0, 0);
            // A vertical list's content is stretched across the top of the view; a horizontal
            // one's is stretched down its left side. The pivot is at the top-left in both cases,
            // so cell offsets grow downward or rightward from zero.
            content.anchorMin = new Vector2(0, horizontal ? 0 : 1); content.anchorMax = new Vector2(horizontal ? 0 : 1, 1); content.pivot = new Vector2(0, 1);
            content.anchoredPosition = Vector2.zero;
            var scrollRect = view.gameObject.AddComponent<ScrollRect>();
            scrollRect.content = content;
            scrollRect.horizontal = horizontal; scrollRect.vertical = !horizontal;
            view.gameObject.AddComponent<CustomScrollerContent>();
            var scroller = view.gameObject.AddComponent<CustomScroller>();
            scroller.scrollContent = content;
            scroller.scrollsHorizontally = horizontal;
            // ScrollRect movement reaches the scroller only through this listener. Without it,
            // dragging would not show or hide cells.
            scrollRect.onValueChanged.AddListener(_ => scroller.ScrollerMoved());
            return (scroller, content, view.gameObject);
        });
    }

    /// <summary>
    /// Each entry is a visible child's name, a colon, and the text of its first TMP label, or
    /// nothing when there is none. A cell labelled " 3" reads "3: 3", and an explicit cell with no
    /// label reads "1:".
    /// </summary>
    static List<string> Shown(RectTransform content) =>
        content.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name + ":" + (t.GetComponentInChildren<TextMeshProUGUI>()?.text ?? "")).ToList();

    static void Drag(GameObject target, float dy, float dx = 0)
    {
        // The view is centred on the canvas, so (320, 480) is its middle. A positive dy moves the
        // content up, toward the end of a vertical list.
        Pointer.Press(target, new Vector2(320, 480));
        Pointer.DragTo(new Vector2(320 + dx, 480 + dy));
        Pointer.Release(new Vector2(320 + dx, 480 + dy));
        Frames(1);
    }

    /// <summary>
    /// Reused cells keep their place among the siblings, so entries are ordered by the number in
    /// the name rather than by child order.
    /// </summary>
    static IEnumerable<string> Sorted(RectTransform content) => Shown(content).OrderBy(s => int.Parse(s.Split(':')[0]));

    [Fact]
    public void CustomScrollerShowsOnlyTheCellsInViewAndReusesTheOthers()
    {
        var (scroller, content, view) = Scroller();
        scroller.GetComponent<CustomScrollerContent>().UpdateScrollerContent();
        Frames(1);
        // The ten cells need 50 + 9 × 100 + 10 one-unit dividers = 960.
        Assert.Equal(960, content.rect.height);
        Assert.Equal(new[] { "0: 0", "1: 1", "2: 2" }, Shown(content));
        // Cell k starts below its divider and all the space before it. Cell 0 starts at −1, cell 1
        // at −102, cell 2 at −153 and cell 3 at −254, which is past the 250-unit view, so three
        // cells show.
        Assert.Equal(-153, content.GetChild(2).localPosition.y);

        // With the content 120 up, the view spans 120 to 370. Cell 0 ends at 101, and cell 4
        // starts at 355.
        Drag(view, 120); // cell 0 leaves at the top, 3 and 4 come in below
        Assert.Equal(new[] { "1: 1", "2: 2", "3: 3", "4: 4" }, Shown(content));
        Assert.Equal(-355, content.Cast<Transform>().First(t => t.name == "4").localPosition.y);

        var pooled = content.GetChild(0).gameObject;
        Drag(view, 200);
        // At 320 the view spans 320 to 570. Cells 3 (to 354), 4, 5 and 6 (from 557) overlap it.
        Assert.Equal(new[] { "3: 3", "4: 4", "5: 5", "6: 6" }, Sorted(content));
        Assert.Equal("5", pooled.name); // the cell that left first came back as cell 5
        Assert.Equal(" 5", pooled.GetComponentInChildren<TextMeshProUGUI>().text);

        Drag(view, -320); // back to the top: the cells above come back in order
        Assert.Equal(new[] { "0: 0", "1: 1", "2: 2" }, Sorted(content));
        Assert.Equal(-102, content.Cast<Transform>().First(t => t.name == "1").localPosition.y);
        Assert.True(content.childCount <= 7, "cells are reused, not made anew: " + content.childCount);
    }

    [Fact]
    public void CustomScrollerScrollsSideways()
    {
        var (scroller, content, view) = Scroller(horizontal: true);
        scroller.GetComponent<CustomScrollerContent>().UpdateScrollerContent();
        Frames(1);
        Assert.Equal(960, content.rect.width);
        // Across the 640-wide view, cell 6 starts at 557 and cell 7 at 658, so cells 0 to 6 show.
        Assert.Equal(Enumerable.Range(0, 7).Select(i => i + ": " + i), Sorted(content));
        Drag(view, 0, -300);
        // At −300 the view spans 300 to 940. Cell 2 ends at 252, cell 3 starts at 254 and cell 9
        // fills the end.
        Assert.Equal(Enumerable.Range(3, 7).Select(i => i + ": " + i), Sorted(content));
        Drag(view, 0, 300);
        Assert.Equal(Enumerable.Range(0, 7).Select(i => i + ": " + i), Sorted(content));
        Assert.Equal(102, content.Cast<Transform>().First(t => t.name == "1" && t.gameObject.activeSelf).localPosition.x);
        // Ten children exist after scrolling both ways.
        Assert.Equal(10, content.childCount);
    }

    [Fact]
    public void CustomScrollerShowsExplicitCellsAsGivenAndRefreshesItsContent()
    {
        var (scroller, content, view) = Scroller();
        var banner = new GameObject("Banner").AddComponent<RectTransform>();
        scroller.AddExplicitCell(1, banner);
        scroller.GetComponent<CustomScrollerContent>().UpdateScrollerContent();
        Frames(1);
        // The banner takes the place of cell 1 and carries no label, so it reads "1:".
        Assert.Equal(new[] { "0: 0", "1:", "2: 2" }, Shown(content));
        Assert.Same(banner, content.GetChild(1));
        // The banner is given cell 1's length of 50.
        Assert.Equal(50, banner.rect.height);

        scroller.RefreshScrollerContent(); // refreshed while it shows, the banner stays at its own index
        Frames(1);
        Assert.Equal(new[] { "0: 0", "1:", "2: 2" }, Sorted(content));

        // At 160 the view starts below the banner's end at 152.
        Drag(view, 160); // the banner leaves the view and is not reused for another cell
        Assert.False(banner.gameObject.activeSelf);
        Assert.Equal("1", banner.name);
        Assert.DoesNotContain(content.Cast<Transform>(), t => t != banner && t.name == "1" && t.gameObject.activeSelf);

        scroller.RefreshScrollerContent(); // new data: the next frame builds the cells from the top again
        Frames(1);
        Assert.Equal(0, content.anchoredPosition.y);
        Assert.Contains("0: 0", Shown(content));
        scroller.ResetCells();
        Frames(1);
        // ResetCells empties the content once the next frame has run.
        Assert.Equal(0, content.childCount);
    }

    [Fact]
    public void ScrollListenerFiresWhileItsObjectHasMoved()
    {
        var canvas = Canvas();
        var content = Rect("Content", canvas, 0, 0, 640, 2000);
        int fired = 0;
        var listener = content.gameObject.AddComponent<ScrollListener>();
        listener.action = new UnityEvent();
        listener.action.AddListener(() => fired++);
        Frames(2);
        // Two frames without movement fire nothing.
        Assert.Equal(0, fired);
        content.anchoredPosition = new Vector2(0, 30);
        Frames(2);
        // After one move of 30 the listener fires on both of the following frames, not only on the
        // first.
        Assert.Equal(2, fired);
    }

    // ------------------------------------------------------------------ input

    [Fact]
    public void OneFingerGesturesDragsTheObjectUnlessAnAbsorberTakesThePress()
    {
        var canvas = Canvas();
        var picture = Rect("Picture", canvas, 0, 0, 400, 400);
        picture.gameObject.AddComponent<OneFingerGestures>();
        // The absorber is centred at world (320, 80) with size 200 x 100, so it covers x 220 to
        // 420 and y 30 to 130.
        Rect("Absorber", canvas, 0, -400, 200, 100).gameObject.AddComponent<InputAbsorber>();
        Frames(1);
        Mouse(300, 500, true); Frames(1);
        Mouse(360, 450, true); Frames(1);
        // The mouse moved by (60, −50), and the picture moved by the same amount from (320, 480).
        Assert.Equal(new Vector3(380, 430, 0), picture.position); // the point pressed stays under the finger
        Mouse(360, 450, false); Frames(1);

        Mouse(320, 80, true); Frames(1); // on the absorber: no drag
        Mouse(320, 100, true); Frames(1);
        Assert.Equal(new Vector3(380, 430, 0), picture.position);
        // y 140 lies above the absorber's top at 130, so the drag starts counting here.
        Mouse(320, 140, true); Frames(1);
        Mouse(320, 170, true); Frames(1);
        Assert.Equal(new Vector3(380, 460, 0), picture.position); // dragged only from where it left the absorber
        Mouse(320, 170, false); Frames(2);
        picture.GetComponent<OneFingerGestures>().Reset();
        Assert.Equal(new Vector3(320, 480, 0), picture.position); // back where it started, at its parent's centre
    }

    [Fact]
    public void TwoFingerGesturesPinchesRotatesAndResets()
    {
        var canvas = Canvas();
        var picture = Rect("Picture", canvas, 0, 0, 200, 200);
        var gestures = picture.gameObject.AddComponent<TwoFingerGestures>();
        gestures.canRotate = true;
        Frames(1);
        Device.Touches = new[] { TouchAt(270, 480), TouchAt(370, 480) }; Frames(1);
        Device.Touches = new[] { TouchAt(320, 405), TouchAt(320, 555) }; Frames(1); // 150 apart, turned a quarter
        // The fingers went from 100 apart to 150 apart. The scale follows the square of that
        // ratio, 1.5² = 2.25.
        Near(2.25f, picture.localScale.x);
        Near(2.25f, picture.localScale.y);
        // The line between the fingers turned from horizontal to vertical.
        Near(90, picture.localEulerAngles.z);
        // Both pairs of touches share the midpoint (320, 480), so the centre stays put.
        Near(320, picture.position.x); Near(480, picture.position.y);
        Device.Touches = new Touch[0]; Frames(1);
        Device.Touches = new[] { TouchAt(300, 480), TouchAt(340, 480) }; Frames(1);
        Device.Touches = new[] { TouchAt(310, 480), TouchAt(330, 480) }; Frames(1); // half as far: from 2.25 to its quarter, above the minimum
        // 40 apart to 20 apart gives 0.5² = 0.25 times the 2.25 held when the touches began, which
        // is 0.5625.
        Near(0.5625f, Math.Abs(picture.localScale.x));
        Device.Touches = new Touch[0]; Frames(1);
        gestures.Reset();
        Assert.Equal(Vector3.one, picture.localScale);
        Assert.Equal(new Vector3(320, 480, 0), picture.position);
    }

    [Fact]
    public void TwoFingerGesturesClampsTheZoomAndKeepsMirroring()
    {
        var picture = Rect("Picture", Canvas(), 0, 0, 200, 200);
        picture.localScale = new Vector3(-1, -1, 1);
        picture.gameObject.AddComponent<TwoFingerGestures>().maxZoom = 2;
        Frames(1);
        Device.Touches = new[] { TouchAt(300, 480), TouchAt(340, 480) }; Frames(1);
        Device.Touches = new[] { TouchAt(290, 480), TouchAt(350, 480) }; Frames(1);
        // 40 to 60 apart would give 1.5² = 2.25; maxZoom holds it at 2. The negative x and y stay
        // negative, and z takes the size too.
        Assert.Equal(new Vector3(-2, -2, 2), picture.localScale);
        Device.Touches = new[] { TouchAt(295, 480), TouchAt(345, 480) }; Frames(1);
        // 50 against the gesture's starting 40 gives 1.25² = 1.5625. It is measured from the start
        // of the gesture, not from the clamped 2.
        Assert.Equal(new Vector3(-1.5625f, -1.5625f, 1.5625f), picture.localScale);
    }

    [Fact]
    public void PointerHeldGUIRepeatsWhileHeld()
    {
        var button = Rect("Plus", Canvas(), 0, 0, 100, 100);
        button.gameObject.AddComponent<Image>();
        var held = button.gameObject.AddComponent<PointerHeldGUI>();
        // The pauses below are made with Thread.Sleep rather than Frames. Sleeps of 150, 450 and
        // 600 ms in total land before the 400 delay, after it, and one 100 step later.
        held.holdDelay1 = 400; held.holdDelay2 = 100;
        held.action = new UnityEvent();
        int fired = 0;
        held.action.AddListener(() => fired++);
        Pointer.Press(button.gameObject, new Vector2(320, 480));
        Frames(1);
        Assert.Equal(1, fired); // at once on the press
        System.Threading.Thread.Sleep(150); Frames(1);
        Assert.Equal(1, fired); // not before the first delay
        System.Threading.Thread.Sleep(300); Frames(1);
        Assert.Equal(2, fired);
        System.Threading.Thread.Sleep(150); Frames(1);
        Assert.Equal(3, fired); // then every second delay
        Pointer.Release(new Vector2(320, 480));
        System.Threading.Thread.Sleep(150); Frames(1);
        Assert.Equal(3, fired);
    }

    [Fact]
    public void BasicButtonClicksOnAReleaseNearThePress()
    {
        var button = Rect("Basic", Canvas(), 0, 0, 200, 100);
        var basic = button.gameObject.AddComponent<BasicButton>();
        basic.action = new UnityEvent();
        int clicks = 0;
        basic.action.AddListener(() => clicks++);
        Mouse(300, 480, true); Frames(1);
        // The button covers x 220 to 420. The press and release are 10 apart inside it, which
        // counts as a click.
        Mouse(310, 485, false); Frames(1);
        Assert.Equal(1, clicks);
        Mouse(250, 480, true); Frames(1);
        // A release 140 units from the press does not click.
        Mouse(390, 480, false); Frames(1); // dragged across
        Assert.Equal(1, clicks);
        // While the alert flag is set, a press and release at the same point give no click.
        Iris.alertVisible = true;
        Mouse(300, 480, true); Frames(1);
        Mouse(300, 480, false); Frames(1);
        Assert.Equal(1, clicks);
    }

    class ClickReceiver : MonoBehaviour
    {
        /// <summary>
        /// Clicked is private and nothing here calls it directly. The list records whatever index
        /// the messenger delivers to it through clickDelegate.
        /// </summary>
        public readonly List<int> clicked = new List<int>();
        void Clicked(int index) => clicked.Add(index);
    }

    [Fact]
    public void ClickMessengerTellsItsDelegateWhichWasClicked()
    {
        var canvas = Canvas();
        var receiver = new GameObject("List").AddComponent<ClickReceiver>();
        var button = Rect("Row 3", canvas, 0, 0, 200, 80).gameObject;
        button.AddComponent<Image>();
        var messenger = button.AddComponent<ClickMessenger>();
        messenger.clickDelegate = receiver.gameObject;
        messenger.index = 3;
        button.AddComponent<Button>().onClick.AddListener(messenger.Click);
        Pointer.Press(button, new Vector2(320, 480));
        Pointer.Release(new Vector2(320, 480));
        Frames(1);
        Assert.Equal(new[] { 3 }, receiver.clicked);
    }

    // ------------------------------------------------------------------ sound

    [Fact]
    public void SoundsPlaysTheClipOfEachEventAfterItsDelay()
    {
        // Both statics are changed below and restored in the finally, so other tests see their old
        // values.
        int tableNum = Game.tableNum, cookies = AppConfig.grandmaUsesCookies;
        try
        {
            var table = new GameObject("Sounds");
            var sounds = table.AddComponent<Sounds>();
            // Each public AudioClip field gets a clip named after the field, so AudioSource.Played
            // shows which field was played.
            foreach (var f in typeof(Sounds).GetFields().Where(f => f.FieldType == typeof(AudioClip)))
                f.SetValue(sounds, new AudioClip { name = f.Name });
            var animator = table.AddComponent<CustomAnimator>();
            Frames(1);
            Game.tableNum = 1; AppConfig.grandmaUsesCookies = 2;
            Sounds.PlaySound("chip1_player");
            Runtime.Run(0.2f, Frame);
            // Nothing plays within 0.2 s, and the clip is heard by 0.3 s.
            Assert.Empty(AudioSource.Played);
            Runtime.Run(0.1f, Frame);
            Game.tableNum = 0;
            Sounds.ChipSound(4, animator, true); // a middle stack of chips at the cookie table
            Sounds.ChipSound(9, animator, false);
            Runtime.Run(0.5f, Frame);
            Sounds.PlaySound("deal_hero");
            Sounds.PlaySound("deal_opponent");
            Frames(1);
            var played = AudioSource.Played.Select(c => c.name).ToList();
            Assert.Equal(new[] { "chip1", "coin2", "coin3" }, played.Take(3));
            Assert.All(played.Skip(3), name => Assert.StartsWith("deal", name));
            // The first three entries are the delayed chip and the two chip-count clips, in order.
            // The rest come from the two deals.
            Assert.NotEqual(played[3], played[4]); // consecutive deals never repeat a clip
            Sounds.noSound = true;
            Sounds.PlaySound("fold_hero");
            Sounds.ChipSound(1, animator, true);
            Runtime.Run(0.5f, Frame);
            // With noSound set, the fold and chip calls add nothing to the five played.
            Assert.Equal(5, AudioSource.Played.Count);
        }
        finally { Game.tableNum = tableNum; AppConfig.grandmaUsesCookies = cookies; }
    }

    [Fact]
    public void PersistentSoundPlaysClicksAndTheSceneSound()
    {
        var go = new GameObject("PersistentSound");
        var sound = go.AddComponent<PersistentSound>();
        // Each clip gets its own AudioSource on the same object.
        AudioSource Source(string clip) { var a = go.AddComponent<AudioSource>(); a.clip = new AudioClip { name = clip }; return a; }
        sound.clickPress = Source("press"); sound.clickRelease = Source("release"); sound.openScene = Source("open");
        var duplicate = new GameObject("PersistentSound").AddComponent<PersistentSound>();
        Frames(1);
        // A second PersistentSound is deactivated on the first frame.
        Assert.False(duplicate.gameObject.activeSelf);
        PersistentSound.ClickPress();
        PersistentSound.ClickRelease();
        PersistentSound.OpenScene();
        // Press and release play at once; the scene sound is not played yet.
        Assert.Equal(new[] { "press", "release" }, AudioSource.Played.Select(c => c.name));
        Runtime.Run(0.3f, Frame);
        Assert.Equal("open", AudioSource.Played.Last().name);
        PlayerPrefs.SetInt("prefs_sound", 1); // sound off in the options
        PersistentSound.ClickPress();
        // With prefs_sound at 1 the click is not played, so the count stays at three.
        Assert.Equal(3, AudioSource.Played.Count);
    }

    // ------------------------------------------------------------------ pictures

    class LineGraph : MonoBehaviour
    {
        /// <summary>
        /// The rect is read as a start point (10, 20) plus an offset (30, 40), so the line ends at
        /// (40, 60).
        /// </summary>
        void OnGUI() => Drawing.DrawLine(new UnityEngine.Rect(10, 20, 30, 40), Color.black, 3);
    }

    [Fact]
    public void DrawingDrawsAStretchedTurnedPixelFromAToB()
    {
        new GameObject("Graph").AddComponent<LineGraph>();
        Frames(1);
        var line = Assert.Single(GUI.Drawn);
        Assert.Equal(Color.black, line.color);
        // GUI.color is white again after the black line is drawn.
        Assert.Equal(Color.white, GUI.color);
        Assert.Equal(new UnityEngine.Rect(10, 20, 1, 1), line.rect);
        // One pixel is drawn, and its matrix stretches the pixel's centre line from (10, 20) to
        // the line's end at (40, 60).
        Vector3 start = line.matrix.MultiplyPoint(new Vector3(10, 20.5f, 0)), end = line.matrix.MultiplyPoint(new Vector3(11, 20.5f, 0));
        Near(10, start.x, 0.5f); Near(20, start.y, 0.5f);
        Near(40, end.x, 0.5f); Near(60, end.y, 0.5f);
        Vector3 across = line.matrix.MultiplyPoint(new Vector3(10, 21, 0)) - line.matrix.MultiplyPoint(new Vector3(10, 20, 0));
        // Across the line, one pixel becomes 3 units, the width passed in.
        Near(3, across.magnitude);
    }

    static Texture2D Checker(int w, int h)
    {
        var t = new Texture2D(w, h);
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++) t.SetPixel(x, y, new Color(x * 17 / 255f, y * 17 / 255f, (x + y) % 2, 1));
        return t;
    }

    [Fact]
    public void GraphicsUtilTurnsAPngIntoARenderTextureAndBack()
    {
        var size = new Vector2(8, 6);
        var original = Checker(8, 6);
        var rt = GraphicsUtil.CreateRenderTextureFromPNG(size, original.EncodeToPNG());
        // The render texture made from the PNG has a depth of 16.
        Assert.Equal(16, rt.depth);
        byte[] png = GraphicsUtil.CreatePNGFromRenderTexture(size, rt);
        var back = new Texture2D(2, 2);
        Assert.True(back.LoadImage(png));
        Assert.Equal(original.GetPixels(), back.GetPixels());
        Pools.PutBackRenderTexture(rt);
        // A texture put back into the pool is handed out again by the call with true; the call
        // with false returns a different one.
        Assert.Same(rt, Pools.GetRenderTexture(size, true));
        Assert.NotSame(rt, Pools.GetRenderTexture(size, false));
    }

    [Fact]
    public void DownsampleAveragesEachFourByFourBlock()
    {
        var source = new Texture2D(8, 4);
        for (int y = 0; y < 4; y++)
            for (int x = 0; x < 8; x++) source.SetPixel(x, y, x < 4 ? new Color(y / 3f, 0, 1, 1) : new Color(0, x == 7 ? 1 : 0, 0, 0));
        var dest = new Texture2D(2, 1);
        GraphicsUtil.DownsampleTexture4X(source, dest);
        // Each destination pixel averages a 4 x 4 block. The left block's red is (0 + 1/3 + 2/3 +
        // 1) / 4 = 0.5.
        Near(0.5f, dest.GetPixel(0, 0).r); Near(1, dest.GetPixel(0, 0).b); Near(1, dest.GetPixel(0, 0).a);
        // In the right block only the column at x = 7 is green, 4 of 16 pixels, so green averages
        // 0.25. Alpha is 0 throughout.
        Near(0.25f, dest.GetPixel(1, 0).g); Near(0, dest.GetPixel(1, 0).a);
    }

    [Fact]
    public void StreamVideoShowsTheVideoOnceItIsPrepared()
    {
        Harness.StartLobby();
        var canvas = Canvas();
        var video = Scene(() =>
        {
            var go = Rect("Video", canvas, 0, 0, 320, 180).gameObject;
            var stream = go.AddComponent<StreamVideo>();
            stream.image = go.AddComponent<RawImage>();
            stream.videoPlayer = go.AddComponent<VideoPlayer>();
            return stream;
        });
        Frames(1);
        // After one frame the image is still transparent.
        Assert.Equal(0, video.image.color.a);
        Frames(2);
        Assert.True(video.videoPlayer.isPlaying);
        Assert.Same(video.videoPlayer.texture, video.image.texture);
        Runtime.Run(1.2f, Frame);
        // 1.2 s after playback starts, the image is fully opaque.
        Assert.Equal(1, video.image.color.a);
        video.StopVideo();
        Assert.False(video.videoPlayer.isPlaying);
    }

    // ------------------------------------------------------------------ data

    [Fact]
    public void OrigamiUnfoldsWhatItFolded()
    {
        // Seed 7 gives the same noise on every run.
        var random = new System.Random(7);
        var noise = new byte[3001];
        random.NextBytes(noise);
        // 60 copies of a 44-character phrase, 2640 bytes in all.
        var text = System.Text.Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("the river card, the turn card and the flop; ", 60)));
        foreach (var data in new[] { noise, text, new byte[] { 5 }, new byte[0] })
        {
            byte[] folded = Origami.fold(data);
            Assert.Equal(data, Origami.unfold(folded));
        }
        // The repeated text must fold to fewer than 2640 × 3 / 5 = 1584 bytes.
        Assert.True(Origami.fold(text).Length < text.Length * 3 / 5);
    }

    [Fact]
    public void PersistentListSavesAndLoadsItsStrings()
    {
        Assert.Empty(PersistentList.ReturnList("friends"));
        PersistentList.SaveList("friends", new List<string> { "Ann", "", "Zoë ♠" });
        PersistentList.SaveList("friends", new List<string> { "Bob", "Zoë ♠" });
        // A second save replaces the whole list: "Ann" and the empty string are gone, and the
        // non-ASCII name comes back unchanged.
        Assert.Equal(new[] { "Bob", "Zoë ♠" }, PersistentList.ReturnList("friends"));
    }

    [Fact]
    public void FileUtilReplacesFilesKeepingABackupAndListsNames()
    {
        string dir = Path.Combine(Application.persistentDataPath, "saves");
        FileUtil.EnsureDirectory(dir);
        string file = dir + "/hand";
        // Reading a file that does not exist returns null.
        Assert.Null(FileUtil.ReadFileBytes(file));
        FileUtil.WriteFileBytes(file, new byte[] { 1 });
        FileUtil.WriteFileBytes(file, new byte[] { 2, 3 });
        Assert.Equal(new byte[] { 2, 3 }, FileUtil.ReadFileBytes(file));
        // The second write leaves the first contents in a file with ".bak" added to its name.
        Assert.Equal(new byte[] { 1 }, FileUtil.ReadFileBytes(file + ".bak"));
        FileUtil.EnsureDirectory(dir + "/old");
        FileUtil.WriteFileBytes(dir + "/old/hand", new byte[] { 4 });
        FileUtil.CopyDirectory(dir, dir + "2", true);
        // With true, the copy includes the "old" subfolder. Both listings give bare names, not
        // paths.
        Assert.Equal(new[] { "hand", "hand.bak" }, FileUtil.FilesInPath(dir + "2").OrderBy(s => s));
        Assert.Equal(new[] { "old" }, FileUtil.DirectoriesInPath(dir + "2"));
        Assert.Equal(new byte[] { 4 }, FileUtil.ReadFileBytes(dir + "2/old/hand"));
    }

    [Fact]
    public void StringUtilsRanksAbbreviatesSplitsAndDecodes()
    {
        // 11, 12 and 112 take "th" because of their last two digits; 121 takes "st"; 0 has no
        // suffix.
        Assert.Equal(new[] { "1st", "2nd", "3rd", "4th", "11th", "12th", "112th", "121st", "0" },
            new[] { 1, 2, 3, 4, 11, 12, 112, 121, 0 }.Select(StringUtils.RankString));
        // Up to 9999 the number is printed as it is. Above that, 12345 gives "12.3k", 123456 gives
        // "123k" and 1234567 gives "1.2M".
        Assert.Equal(new[] { "9999", "12.3k", "123k", "1.2M", "-5" },
            new long[] { 9999, 12345, 123456, 1234567, -5 }.Select(StringUtils.NumericAbbreviation));
        // Spaces go around operators and numbers, ">=" stays one token, "3.14" stays one number
        // and "A" comes back as "a".
        Assert.Equal(new[] { "a", ">=", "3.14", "+", "2" }, StringUtils.splitBySpace(StringUtils.addCodeSpaces("A>=3.14+2")));
        // "2 . 5" splits into pieces that are joined back into "2.5".
        Assert.Equal(new[] { "x", "1", "2.5" }, StringUtils.splitBySpace("x 1 2 . 5"));
        Assert.Equal(new[] { "1", "2.5" }, StringUtils.splitByChar("1;2;.;5", ';'));
        Assert.Equal("é♠😀", StringUtils.DecodeUTF16(StringUtils.DecodeUTF8("\\u00e9\\u2660\\U0001F600")));
        // Escaped surrogate halves decode into one character.
        Assert.Equal("😀", StringUtils.DecodeUTF8("\\ud83d\\ude00"));
        Assert.Equal("a♠b", StringUtils.RemoveUnicodeEscapes("a\\u2660b"));
        // The third tag has no closing tag, so it yields nothing.
        Assert.Equal(new[] { "1", "2" }, StringUtils.FindStrings("<b>1</b> <b>2</b> <b>3", "<b>", "</b>"));
    }
}
