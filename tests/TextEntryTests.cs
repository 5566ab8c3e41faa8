/*
 * Drives the lobby through a test harness and checks alerts (Iris) and text entry: keyboard pages,
 * caret placement, deletion and undo, accent pop-ups, emoji and input prompts. Each test starts
 * the lobby, feeds taps, pointer drags or typed strings through Harness, Host.Commands and
 * Pointer, and advances frames with Harness.Steps or time with Harness.Run so the keyboard and
 * alerts can react. Results are read back through the static Keyboard, Cursor, TextEntryBox and
 * Iris singletons, PlayerPrefs and the text dump from Harness.Look. Every test ends with
 * Harness.NoErrors.
 */
using System.Threading;
using EngineStandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Alerts (Iris) and text entry (the on-screen keyboard, the caret and its handle, the emoji panel)
// on the lobby as the host builds it, first one job each, then the rules the jobs rest on.
public class TextEntryTests
{
    static Keyboard Kb => Keyboard.singleton;
    /// <summary>
    /// The box's raw text carries Cursor.END_HACK padding at its end; stripping it lets asserts
    /// compare against plain typed text.
    /// </summary>
    static string Text => Iris.RemoveEndHack(Kb.textToEdit.text);
    static int Caret => Cursor.singleton.lastCharIndex;
    /// <summary>
    /// Picks the "Keys:" line from the harness dump, or an empty string when the keyboard is
    /// hidden, so StartsWith and Contains asserts fail cleanly instead of throwing on null.
    /// </summary>
    static string Keys => System.Array.Find(Harness.Look().Split('\n'), l => l.StartsWith("Keys:")) ?? "";

    /// <summary>The lobby with its league sign-up box tapped, so the keyboard is up.</summary>
    static void SignUpBox()
    {
        Harness.StartLobby();
        Harness.Tap("Sign Up Box");
        // Two frames let the keyboard come up before the test types.
        Harness.Steps(2);
    }

    static void Tap(params string[] names) { foreach (var n in names) Harness.Tap(n); }
    static void Type(string s) => Harness.Do(Host.Commands.Type(s));
    static Vector2 At(string name) => Host.Commands.Center(Host.Commands.Find(name));

    static void Drag(string name, Vector2 by)
    {
        Vector2 at = At(name);
        Pointer.Press(Host.Commands.Find(name), at);
        Harness.Steps(1);
        // Moves in ten equal frames, each i/10 of the offset; for (-90, 0) the pointer goes -9,
        // -18, … -90, so drag handlers see a gradual move rather than one jump.
        for (int i = 1; i <= 10; i++) { Pointer.DragTo(at + by * i / 10); Harness.Steps(1); }
        Pointer.Release(at + by);
        Harness.Steps(2);
    }

    /// <summary>
    /// Runs the alert call, then 0.3 s of game time so the alert is laid out before any assert.
    /// </summary>
    static void Show(System.Action alert) { alert(); Harness.Run(0.3f); }

    // ------------------------------------------------------------------ the jobs

    [Fact]
    public void AnAlertsButtonRunsItsAction()
    {
        Harness.StartLobby();
        PlayerPrefs.SetInt("FIRST TIME OPENING APP", 1);
        // A first-open timestamp 172800 s (2 × 24 × 60 × 60) in the past, together with the
        // first-time flag, makes tapping Cashier raise the rating prompt.
        PlayerPrefs.SetInt("INITIAL_TIMESTAMP", Util.NowInSeconds() - 2 * 24 * 60 * 60);
        Tap("Cashier");
        Harness.Run(0.3f);
        Assert.Contains("\"Do You Love This App?\"", Harness.Look());

        Tap("Yes!");
        Harness.Run(0.3f);
        Assert.Equal(1, PlayerPrefs.GetInt("LOVES_IT"));
        Assert.Contains("Glad you love the app!", Harness.Look());
        Tap("Leave a Review");
        Assert.Equal(1, PlayerPrefs.GetInt("REVIEWED"));
        Assert.Contains("market://details?id=sysarex.android.TexasHoldem", EngineStandIn.Device.OpenedUrls);
        Assert.False(Iris.alertVisible);
        Harness.NoErrors();
    }

    [Fact]
    public void TypingGoesIntoTheActiveBox()
    {
        SignUpBox();
        Assert.Equal("Sign Up Box", TextEntryBox.activeBox.name);
        // Key taps and typed commands reach the same active box; the caret ends after the fifth
        // character.
        Tap("h", "i");
        Type(" yo");
        Assert.Equal("hi yo", Text);
        Assert.Equal(5, Caret);
        Assert.Contains("\"hi yo\"", Harness.Look());
        Harness.NoErrors();
    }

    [Fact]
    public void DeleteWordThenUndo()
    {
        SignUpBox();
        Type("hi there\b");
        Type("\uF702\uF702\uF702\uF702\uF702\uF702");
        Assert.Equal(1, Caret);
        // With the caret inside "hi", the whole word goes and the space after it stays.
        Tap("Delete Word");
        Assert.Equal(" ther", Text);
        Tap("Undo Delete");
        Assert.Equal("hi ther", Text);
        Harness.NoErrors();
    }

    [Fact]
    public void TheEmojiPanelAddsAGlyph()
    {
        SignUpBox();
        Tap("emoji");
        Assert.StartsWith("Keys: emoji1 emoji2", Keys);
        Tap("emoji3", "ABC");
        Assert.Equal("\uE002", Text);
        Assert.StartsWith("Keys: q w e", Keys);
        Tap("a");
        Assert.Equal("\uE002a", Text);
        Harness.NoErrors();
    }

    // ------------------------------------------------------------------ the keyboard's rules

    [Fact]
    public void EachPageLaysOutItsKeysAndShiftChangesTheCase()
    {
        SignUpBox();
        Assert.Equal("Keys: q w e r t y u i o p a s d f g h j k l shift z x c v b n m delete emoji numbers space . return", Keys);
        // Key names follow the case: after shift the key is found as "A", after a second shift as
        // "b".
        Tap("shift", "A", "shift", "b");
        Assert.Equal("Ab", Text);
        Tap("numbers");
        Assert.Equal("Keys: 1 2 3 4 5 6 7 8 9 0 > < \\ / ( ) - _ ^ , ' \" : ; * ? ! delete letters symbols space @ return", Keys);
        Tap("7", "space", "symbols");
        Assert.Equal("Keys: # = & + | $ % [ ] ~ { } ´ ` » « · ø ° £ ¥ ¢ ¿ ¡ ß © ® delete letters ¯ ¬ § æ ¶ ¨ ³ return", Keys);
        // "Ab7 £" becomes "Ab7 ": return adds nothing to this box, and delete after switching back
        // to letters removes the £.
        Tap("£", "return", "letters", "delete");
        Assert.Equal("Ab7 ", Text);
        Assert.StartsWith("Keys: q w e", Keys);
        Harness.NoErrors();
    }

    [Fact]
    public void ATapBetweenKeysTakesTheLetterThePredictionFavours()
    {
        SignUpBox();
        // The shipped table, counted over the game's messages: after 'a' the nearer 'g' is likely
        // ("league"), after 't' the farther 'h' is far likelier ("the").
        Vector2 between = At("g") * 0.6f + At("h") * 0.4f;
        foreach (var before in new[] { "a", "t" })
        {
            Tap(before);
            // Pressing the keyboard object itself at a point 60 % of the way from h to g lands
            // between keys, so the choice is left to the prediction.
            Pointer.Press(Kb.gameObject, between);
            Harness.Steps(1);
            Pointer.Release(between);
            Harness.Steps(2);
        }
        Assert.Equal("agth", Text);
        Harness.NoErrors();
    }

    [Fact]
    public void ALongPressOffersTheAccentsOfTheLetterAsShown()
    {
        SignUpBox();
        // Each case holds the key, how far up to drag and the accent expected: 160 up from 'a'
        // gives its second listed accent, 80 up from shifted 'E' its first.
        foreach (var (key, by, typed) in new[] { ("a", 160f, "â"), ("E", 80f, "É") })
        {
            if (key == "E") Tap("shift");
            Vector2 at = At(key);
            Pointer.Press(Host.Commands.Find(key), at);
            Harness.Steps(2);
            // The 900 ms sleep is real time between frame steps, long enough for the press to
            // count as a long press and open the accent row.
            Thread.Sleep(900);
            Harness.Steps(2);
            Assert.Contains(key == "a" ? " á â ä à ã" : " É Ê Ë È", Keys);
            for (int i = 1; i <= 10; i++) { Pointer.DragTo(at + new Vector2(0, by * i / 10)); Harness.Steps(1); }
            Pointer.Release(at + new Vector2(0, by));
            Harness.Steps(2);
            Assert.EndsWith(typed, Text);
            // Releasing on an accent closes the accent row and restores the plain keys.
            Assert.DoesNotContain(" á ", Keys);
        }
        Assert.Equal("âÉ", Text);
        Harness.NoErrors();
    }

    [Fact]
    public void HeldDeleteRepeatsAfterThirtyFramesThenEveryFive()
    {
        SignUpBox();
        Type("abcdefghij");
        Pointer.Press(Host.Commands.Find("delete"), At("delete"));
        // The press deletes one character at once; the 30th held frame deletes the next, then
        // every fifth frame one more, so ten frames later two more are gone.
        Harness.Steps(29);
        Assert.Equal("abcdefghi", Text);
        Harness.Steps(1);
        Assert.Equal("abcdefgh", Text);
        Harness.Steps(10);
        Assert.Equal("abcdef", Text);
        Pointer.Release(At("delete"));
        // After release, 40 further frames delete nothing.
        Harness.Steps(40);
        Assert.Equal("abcdef", Text);
        // One undo restores all four characters the held delete removed.
        Tap("Undo Delete");
        Assert.Equal("abcdefghij", Text);
        Harness.NoErrors();
    }

    [Fact]
    public void DeleteSentenceKeepsItsStopAndTheBoxsPadding()
    {
        SignUpBox();
        Type("Hi. Yo there. Ok\b");
        // From 15 at the end, six lefts put the caret at 9, inside "there"; the sentence " Yo
        // there." goes and the caret stays at 3, just after "Hi.".
        Type("\uF702\uF702\uF702\uF702\uF702\uF702");
        Tap("Delete Sentence");
        Assert.Equal("Hi. O", Text);
        Assert.Equal(3, Caret);
        Tap("Undo Delete");
        Assert.Equal("Hi. Yo there. O", Text);

        // The last sentence ends at the box's padding, which stays whole.
        Type("\uF703\uF703\uF703\uF703\uF703\uF703");
        Tap("Delete Sentence");
        Assert.Equal("Hi. Yo there", Text);
        Assert.Equal("Hi. Yo there" + Cursor.END_HACK, Kb.textToEdit.text);
        Tap("Undo Delete");
        Assert.Equal("Hi. Yo there. O", Text);

        // The first sentence has no stop before it: its own stays, and undo puts back its words.
        Type(new string('\uF702', 20) + "\uF703");
        Tap("Delete Sentence");
        Assert.Equal(". Yo there. O", Text);
        Tap("Undo Delete");
        Assert.Equal("Hi. Yo there. O", Text);
        Harness.NoErrors();
    }

    [Fact]
    public void TheBoxTakesWhatItsSettingsAllow()
    {
        SignUpBox();
        TextEntryBox.activeBox.isPassword = true;
        Type("a b\n\t\u0416\uE123");
        Assert.Equal("a_b\t\uE123", Text);
        Type("cdefghijklmnopqrstuvwxyz");
        // The five kept characters plus 24 more are cut to 20.
        Assert.Equal(20, Text.Length);
        Harness.NoErrors();
    }

    // ------------------------------------------------------------------ the caret's rules

    [Fact]
    public void ATapPlacesTheCaretAndItsHandleDraggedAlongTheLineMovesIt()
    {
        SignUpBox();
        Type("abcdefghijklmnopq");
        Tap("Sign Up Box");
        Assert.Equal(16, Caret);
        Type("\uF702\uF702\uF703");
        Assert.Equal(15, Caret);

        Tap("Sign Up Box");
        float x = Cursor.singleton.transform.position.x;
        // A 90-unit leftward drag of the handle moves the caret from 16 to 11, five characters;
        // the caret's x moves by the same 90 and the droplet keeps its offset from the caret.
        Drag("Caret Handle", new Vector2(-18 * 5, 0));
        Assert.Equal(11, Caret);
        Assert.Equal(x - 18 * 5, Cursor.singleton.transform.position.x, 1);
        Assert.True(Vector3.Distance(Cursor.singleton.transform.position + Cursor.dropletOffset, Cursor.singleton.droplet.transform.position) < 0.01f);
        Type("X");
        Assert.Equal("abcdefghijkXlmnopq", Text);
        Harness.NoErrors();
    }

    [Fact]
    public void TheCaretIsKeptInViewOfAMultiLineBox()
    {
        SignUpBox();
        string entered = null;
        Show(() => Iris.ShowSingleInput("Note", "Write:", s => entered = s));
        var scroll = (RectTransform)Iris.singleton.defaultSingleTextBox.GetComponentInChildren<UnityEngine.UI.ScrollRect>().transform;
        // Converts the caret's world position into the scroll view's local space and tests it
        // against the visible rect.
        bool InView() => scroll.rect.Contains(scroll.InverseTransformPoint(Cursor.singleton.transform.position));

        Type("one\ntwo\nthree");
        Harness.Steps(2);
        Assert.Equal("one\ntwo\nthree", Text);
        Assert.True(InView());
        Type("\uF700\uF700");
        Assert.Equal(3, Caret);
        Assert.True(InView());
        Type("\uF701");
        Assert.Equal(7, Caret);
        Tap("OK");
        Assert.Equal("one\ntwo\nthree", entered);
        // Confirming the prompt hands back its text and makes the lobby's box active again.
        Assert.Equal("Sign Up Box", TextEntryBox.activeBox.name);
        Harness.NoErrors();
    }

    [Fact]
    public void AKeyboardDraggedDownPastHalfItsHeightHides()
    {
        SignUpBox();
        Drag("Sign Up Box", new Vector2(0, -500));
        Assert.StartsWith("Keys: q w e", Keys);
        // A 500-unit drag leaves the keyboard up; a 650-unit drag hides it, and tapping the box
        // shows it again.
        Drag("Sign Up Box", new Vector2(0, -650));
        Assert.DoesNotContain("Keys:", Harness.Look());
        Tap("Sign Up Box");
        Assert.StartsWith("Keys: q w e", Keys);
        Harness.NoErrors();
    }

    // ------------------------------------------------------------------ the alerts' rules

    [Fact]
    public void TheBodyFitsTheMessageButtonsAndFields()
    {
        Harness.StartLobby();
        float Body() => ((RectTransform)Iris.singleton.body.transform).rect.height;
        void Close() => Tap("Close Alert");

        Show(() => { Iris.SetMessageWithoutTitle("one\ntwo\nthree"); Iris.AddButton("A", null); Iris.AddButton("B", null); Iris.Show(); });
        // The expected heights come from each alert's own mix of message lines, buttons and
        // fields.
        Assert.Equal(383, Body());
        Close();
        Show(() => Iris.ShowMessageWithTitle("Title", ""));
        Assert.Equal(74, Body());
        Close();
        Show(() => Iris.ShowSingleInput("T", "L", _ => { }));
        Assert.Equal(286, Body());
        Close();
        Show(() => Iris.ShowSingleInputWithMessagePrompt("T", "M", "L", "", "Go", _ => { }));
        Assert.Equal(348, Body());
        Close();
        Show(() => Iris.ShowLogin((a, b) => { }));
        Assert.Equal(395, Body());
        Harness.NoErrors();
    }

    [Fact]
    public void EachButtonRunsItsOwnActionButInputAlertsOnlyHandOnTheirText()
    {
        Harness.StartLobby();
        string ran = "";
        Show(() => { Iris.SetMessageWithoutTitle("Pick"); Iris.AddButton("First", () => ran += "1"); Iris.AddButton("Second", () => ran += "2"); Iris.Show(); });
        // Buttons appear in reverse of the order they were added.
        Assert.True(Harness.Look().IndexOf("\"Second\"") < Harness.Look().IndexOf("\"First\""));
        Tap("First");
        Show(() => Iris.ShowConfirmationAlert("Sure?", () => ran += "C"));
        Tap("OK");
        Assert.Equal("1C", ran);

        // A length limit holds for its own prompt only.
        Iris.SetMaxLengthForSingleInput(2);
        Show(() => Iris.ShowSingleInput("T", "L", "", "Save", s => ran += "[" + s + "]"));
        Type("abc");
        Tap("Save");
        Show(() => Iris.ShowSingleInput("T", "L", "start", "Save", s => ran += "[" + s + "]"));
        Type("!");
        Tap("Save");
        Show(() => Iris.ShowLogin((a, b) => ran += "(" + a + "," + b + ")"));
        Type("pw");
        // Typed text first goes to the first login box; after tapping the second box, "me" lands
        // there, and the callback gets them in box order.
        Tap("Login Box 2");
        Harness.Steps(2);
        Type("me");
        Tap("OK");
        Assert.Equal("1C[ab][start!](pw,me)", ran);
        Harness.NoErrors();
    }

    [Fact]
    public void AStatusMessageShowsAloneAndKeysWaitForIt()
    {
        SignUpBox();
        Iris.ShowStatusMessage("Connecting...");
        Harness.Steps(2);
        Assert.Contains("\"Connecting...\"", Harness.Look());
        // The status text shows while the alert object stays inactive, and typing is ignored until
        // it is hidden.
        Assert.False(Iris.singleton.gameObject.activeSelf);
        Type("x");
        Assert.Equal("", Text);
        Iris.HideStatusMessage();
        Type("y");
        Assert.DoesNotContain("Connecting", Harness.Look());
        Assert.Equal("y", Text);
        Harness.NoErrors();
    }

    [Fact]
    public void ClosingAnAlertCanGoBackOrReloadTheSceneOnce()
    {
        Harness.StartLobby();
        Tap("Menu");
        Harness.Steps(2);
        Iris.popSceneOnClose = true;
        Show(() => Iris.ShowMessageWithoutTitle("Back"));
        Tap("Close Alert");
        Harness.Steps(2);
        // With popSceneOnClose set, closing the alert leaves the scene opened by Menu and returns
        // to "Tables".
        Assert.Equal("Tables", SceneManager.GetActiveScene().name);

        var lobby = Harness.Find<Tables>();
        Iris.reloadSceneOnNextAlertClose = true;
        Show(() => Iris.ShowMessageWithoutTitle("Again"));
        Tap("Close Alert");
        Harness.Steps(2);
        // Unity's equality reports the destroyed old lobby as null, so a reload is proven by a
        // null old object beside a new one.
        Assert.True(lobby == null && Harness.Find<Tables>() != null);
        lobby = Harness.Find<Tables>();
        Show(() => Iris.ShowMessageWithoutTitle("Once"));
        Tap("Close Alert");
        Harness.Steps(2);
        // The reload flag is spent by one close, so this close keeps the same lobby.
        Assert.True(lobby != null);
        Harness.NoErrors();
    }
}
