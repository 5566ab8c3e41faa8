// The scenes the game names, built as the editor's scene files would hold them: the objects and
// components each scene's scripts use, their fields set, and buttons wired to the handlers.
// Objects that outlive scene loads (alerts, keyboard, league, ads, store, dice, sound) are built
// with the lobby every time it loads; the copies after the first switch themselves off, as the
// scripts' singletons do. Prefabs sit under an inactive root that is never unloaded.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Host.Ui;

namespace Host
{
    static partial class Scenes
    {
        /// <summary>
        /// The name of the first scene Program.Start loads.
        /// </summary>
        public const string Lobby = "Tables";
        /// <summary>
        /// Build accepts exactly these names.
        /// </summary>
        public static readonly string[] All = { Lobby, "GameBoard", "Menu", "Options", "Cashier", "Cashier2", "Rankings", "OnlineProfile" };

        /// <summary>
        /// The inactive root that holds every prefab. It stays null until the first Build.
        /// </summary>
        static Transform prefabs;
        static GameObject cardPrefab, chipPrefab, dicePrefab, keySpecialPrefab;
        static TextMeshProUGUI keyPrefab;

        /// <summary>
        /// Program.Start installs this as Runtime.SceneBuilder, which calls it with a scene's name.
        /// </summary>
        public static void Build(string name)
        {
            // The prefabs are built once, on the first scene build. Every later Build reuses them.
            if (!prefabs) BuildPrefabs();
            switch (name)
            {
                // The persistent objects are built before the lobby, on every lobby load.
                case Lobby: BuildPersistent(); BuildLobby(); break;
                case "GameBoard": BuildGameBoard(); break;
                case "Menu": BuildMenu(); break;
                case "Cashier": BuildCashier(false); break;
                case "Cashier2": BuildCashier(true); break;
                case "Options":
                case "Rankings":
                // These three scenes hold only a title, set to the scene's name, and a Back
                // button.
                case "OnlineProfile": BuildEmpty(name); break;
                // Any name outside All fails here with an ArgumentException.
                default: throw new ArgumentException("No scene named " + name);
            }
        }

        /// <summary>
        /// Sits at the top-left, (-250, 440), and pops the scene stack when tapped.
        /// </summary>
        static Button Back(Transform canvas) => Button("Back", canvas, "Back", -250, 440, 120, 60, SceneStack.PopTopScene);

        static void BuildEmpty(string name)
        {
            var canvas = Canvas(name);
            Text("Title", canvas, name, 0, 380, 400, 60, 40);
            Back(canvas);
        }

        // ------------------------------------------------------------------ prefabs

        static void BuildPrefabs()
        {
            var root = new GameObject("Prefabs");
            // Objects under an inactive root are inactive in the hierarchy, so the prefabs'
            // components do not run. Only their copies become live.
            root.SetActive(false);
            // Keeps the root through scene loads, so the prefab fields stay valid.
            UnityEngine.Object.DontDestroyOnLoad(root);
            prefabs = root.transform;

            cardPrefab = Sprite("Card", prefabs, Vector3.zero);
            chipPrefab = Sprite("Chip", prefabs, Vector3.zero);

            var canvas = Canvas("Key Prefabs");
            // Passing false keeps the canvas's local layout when it moves under the root.
            canvas.SetParent(prefabs, false);
            keyPrefab = Text("Key", canvas, "", 0, 0, 60, 80, 40);
            // Every keyboard key cloned from this prefab carries PointerHeldNonGUI.
            keyPrefab.gameObject.AddComponent<PointerHeldNonGUI>();
            keySpecialPrefab = Image("Special Key", canvas, 0, 0, 90, 90).gameObject;
            Image("Icon", keySpecialPrefab.transform, 0, 0, 80, 80);

            dicePrefab = new GameObject("Dice");
            dicePrefab.transform.SetParent(prefabs, false);
            var walls = Empty("Walls", dicePrefab.transform, Vector3.zero);
            // The walls start off. Both dice share this one object through their walls field.
            walls.SetActive(false);
            for (int i = 1; i <= 2; i++)
            {
                // x = i·2 - 3 places die 1 at -1 and die 2 at 1, both at z -5.
                var die = Sprite("Die " + i, dicePrefab.transform, new Vector3(i * 2 - 3, 0, -5));
                die.AddComponent<Dice>().walls = walls;
            }
        }

        // ------------------------------------------------------------------ persistent objects

        static void BuildPersistent()
        {
            // Alerts and the keyboard come first, then the league.
            BuildAlertsAndKeyboard();
            BuildLeague();

            new GameObject("AdManager").AddComponent<AdManager>();
            new GameObject("AdmobManager").AddComponent<AdmobManager>();
            new GameObject("FANManager").AddComponent<FANManager>();
            new GameObject("ApplovinManager").AddComponent<ApplovinManager>();
            new GameObject("IAP").AddComponent<IAP>();
            // DiceManager gets the dice prefab built under the prefab root.
            new GameObject("DiceManager").AddComponent<DiceManager>().dicePrefab = dicePrefab;
            new GameObject("BackgroundIdler").AddComponent<BackgroundIdler>();
            new GameObject("PushManager").AddComponent<PushManager>();

            var sound = new GameObject("PersistentSound");
            var ps = sound.AddComponent<PersistentSound>();
            // Each clip is looked up by name and attached to the same sound object.
            ps.clickPress = Audio(sound, "click_press");
            ps.clickRelease = Audio(sound, "click_release");
            ps.openScene = Audio(sound, "open_scene");
        }

        /// <summary>A text box: a scroll view over a content that sizes itself to the text.</summary>
        static TextEntryBox TextBox(string name, Transform parent, float x, float y, float w, float h, out TextMeshProUGUI text)
        {
            // The box holds a Scroll that fills it. The Scroll holds a Content that fills it, and
            // the Content holds the Text.
            var box = Rect(name, parent, x, y, w, h).gameObject;
            var entry = box.AddComponent<TextEntryBox>();
            var scroll = Fill("Scroll", box.transform);
            // The Scroll's Image gives the scroll area a graphic that pointer hits can land on.
            scroll.gameObject.AddComponent<Image>();
            var scrollRect = scroll.gameObject.AddComponent<ScrollRect>();
            // The box scrolls vertically only.
            scrollRect.horizontal = false;
            var content = Fill("Content", scroll);
            // With the pivot at the top edge, the content grows downward when ResizeToText changes
            // its height.
            content.pivot = new Vector2(0.5f, 1);
            content.gameObject.AddComponent<ResizeToText>();
            scrollRect.content = content;
            text = Fill("Text", content).gameObject.AddComponent<TextMeshProUGUI>();
            text.fontSize = 30;
            // The text takes no raycasts, so a tap lands on the graphics under it. The
            // PointerClick trigger on the box then gives the entry focus.
            text.raycastTarget = false;
            On(box, EventTriggerType.PointerClick, entry.GainFocus);
            return entry;
        }

        static void BuildAlertsAndKeyboard()
        {
            var meta = Canvas("Alerts");
            meta.GetComponent<Canvas>().sortingOrder = 1; // drawn over the scenes' canvases

            // Keyboard, caret and caret handle (Iris hides "typing" when an alert closes).
            var kbRect = Rect("Keyboard", meta, 0, 0, 0, 360);
            // Anchors stretched along the bottom edge with a width of 0 make the keyboard span the
            // full width. With the bottom pivot, its 360 height rises from the screen's bottom
            // edge.
            kbRect.anchorMin = new Vector2(0, 0);
            kbRect.anchorMax = new Vector2(1, 0);
            kbRect.pivot = new Vector2(0.5f, 0);
            kbRect.anchoredPosition = Vector2.zero;
            var kbGo = kbRect.gameObject;
            kbGo.AddComponent<Image>(); // the keys' background; its alpha tells whether the letters show
            var keyboard = kbGo.AddComponent<Keyboard>();
            // Commands.Key treats a key whose centre has y below 0 as slid off the screen.
            var slide = kbGo.AddComponent<SlidableDown>();
            slide.disabled = false;
            // Both events start empty; nothing here listens to them.
            slide.eventWhenHidden = new UnityEngine.Events.UnityEvent();
            slide.eventWhenShown = new UnityEngine.Events.UnityEvent();
            kbGo.AddComponent<HideOnStart>();
            // Presses and releases anywhere on the keyboard go to the keyboard's own handlers.
            On(kbGo, EventTriggerType.PointerDown, keyboard.PointerDown);
            On(kbGo, EventTriggerType.PointerUp, keyboard.PointerUp);
            keyboard.keyHeight = 90;
            keyboard.keyPrefab = keyPrefab;
            keyboard.keySpecialPrefab = keySpecialPrefab;
            // Delete Word sits 200 left of centre and Undo Delete 200 right, both at the
            // keyboard's base.
            keyboard.deleteWordButton = Button("Delete Word", kbRect, "Delete Word", -200, 0, 180, 60, keyboard.DeleteWordAction).gameObject;
            keyboard.undoDeleteButton = Button("Undo Delete", kbRect, "Undo", 200, 0, 180, 60, keyboard.UndeleteAction).gameObject;
            foreach (var b in new[] { keyboard.deleteWordButton, keyboard.undoDeleteButton })
            {
                var rt = (RectTransform)b.transform;
                // Anchored and pivoted at the bottom centre, each button rests on the keyboard's
                // bottom edge. Each starts switched off.
                rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0);
                rt.pivot = new Vector2(0.5f, 0);
                b.SetActive(false);
            }
            // A child of Delete Word, 70 above it, so it shows and hides along with that button.
            var sentence = Button("Delete Sentence", keyboard.deleteWordButton.transform, "Delete Sentence", 0, 70, 180, 60, keyboard.DeleteSentenceAction);
            // The accents images start off, as the false argument gives them.
            keyboard.accentsBackground = Image("Accents", kbRect, 0, 0, 60, 60, false).rectTransform;
            keyboard.accentsSelection = Image("Accent Selection", kbRect, 0, 0, 60, 60, false).rectTransform;

            // Created off. Its anchors and pivot are copied from the keyboard, so it sits in the
            // same place at the bottom.
            var emojiRect = Rect("Emoji Keyboard", meta, 0, 0, 0, 360, false);
            emojiRect.anchorMin = kbRect.anchorMin;
            emojiRect.anchorMax = kbRect.anchorMax;
            emojiRect.pivot = kbRect.pivot;
            // This background's alpha is what Commands.Key checks to decide whether this keyboard
            // is put away.
            emojiRect.gameObject.AddComponent<Image>();
            var emoji = emojiRect.gameObject.AddComponent<EmojiKeyboard>();
            emoji.keyPrefab = keyPrefab;
            var emojiSlide = emojiRect.gameObject.AddComponent<SlidableDown>();
            emojiSlide.disabled = false;
            emojiSlide.eventWhenHidden = new UnityEngine.Events.UnityEvent();
            emojiSlide.eventWhenShown = new UnityEngine.Events.UnityEvent();
            keyboard.emojiKeyboard = emoji;

            // The caret handle is a child of the caret, so it follows the caret's position.
            var cursor = Image("Caret", meta, 0, 0, 4, 36).gameObject.AddComponent<Cursor>();
            var dropletImage = Image("Caret Handle", cursor.transform, 0, 0, 40, 40);
            var droplet = dropletImage.gameObject.AddComponent<Droplet>();
            droplet.keyboard = keyboard;
            // The begin, drag and end events are routed to the handle through EventTrigger
            // entries.
            On(droplet.gameObject, EventTriggerType.BeginDrag, droplet.BeginDrag);
            On(droplet.gameObject, EventTriggerType.Drag, droplet.Drag);
            On(droplet.gameObject, EventTriggerType.EndDrag, droplet.EndDrag);
            // Keyboard, caret and handle all refer to one another; each reference is set here
            // after the three objects exist.
            cursor.keyboard = keyboard;
            cursor.droplet = droplet;
            keyboard.cursor = cursor;

            // The alert.
            var alert = Rect("Alert", meta, 0, 0, 640, 960).gameObject;
            var iris = alert.AddComponent<Iris>();
            iris.metaUI = meta.gameObject;
            // Commands.Visible treats anything under a CanvasGroup with alpha below 0.01 as
            // unseen. This group's alpha therefore decides whether look lists the alert.
            iris.canvasGroup = alert.AddComponent<CanvasGroup>();
            iris.typing = kbGo;
            var body = Image("Alert Body", alert.transform, 0, 100, 560, 300).transform;
            iris.body = body.gameObject;
            iris.title = Text("Alert Title", body, "", 0, 110, 520, 50, 34);
            iris.message = Text("Alert Message", body, "", 0, 20, 520, 120, 28);
            // The X closes the alert with Hide(false).
            iris.closebox = Button("Close Alert", body, "X", 250, 130, 50, 50, () => iris.Hide(false)).gameObject;

            // The single-field and login groups are created off.
            var single = Rect("Single Field", body, 0, -40, 520, 100, false);
            iris.singleField = single.gameObject;
            iris.singleInputLabel = Text("Single Label", single, "", 0, 30, 520, 40, 26);
            // The out argument fills the alert's text field directly.
            iris.defaultSingleTextBox = TextBox("Single Box", single, 0, -20, 520, 50, out iris.singleText);

            var login = Rect("Login Fields", body, 0, -60, 520, 200, false);
            iris.loginFields = login.gameObject;
            iris.loginLabel1 = Text("Login Label 1", login, "", 0, 80, 520, 40, 26);
            iris.defaultLoginTextBox = TextBox("Login Box 1", login, 0, 35, 520, 50, out iris.loginText1);
            iris.loginLabel2 = Text("Login Label 2", login, "", 0, -10, 520, 40, 26);
            // The second login box's TextEntryBox is not kept; only its text goes to loginText2.
            TextBox("Login Box 2", login, 0, -55, 520, 50, out iris.loginText2);

            iris.buttons = new GameObject[4];
            for (int i = 0; i < 4; i++)
            {
                // n copies i so each lambda reports its own button index.
                int n = i;
                // y = -100 - 90·i gives -100, -190, -280 and -370. Each button is given
                // Hide(true), then ButtonPressed(n), in that order.
                iris.buttons[i] = Button("Alert Button " + (i + 1), body, "", 0, -100 - 90 * i, 400, 80, () => iris.Hide(true), () => iris.ButtonPressed(n)).gameObject;
                iris.buttons[i].SetActive(false);
            }

            // The status alert starts off. It is a child of the Alerts canvas, not of the alert.
            var status = Image("Status", meta, 0, 300, 560, 120, false).transform;
            iris.statusAlert = status.gameObject;
            iris.statusAlertMessage = Text("Status Message", status, "", 0, 0, 520, 100, 28);
        }

        static void BuildLeague()
        {
            // The ranking bar.
            var barCanvas = Canvas("League Canvas");
            // The bar sits near the bottom of its own canvas.
            var barRect = Rect("League Bar", barCanvas, 0, -400, 600, 130);
            var bar = barRect.gameObject;
            var league = bar.AddComponent<LeagueRanking>();
            bar.AddComponent<CustomAnimator>();
            bar.AddComponent<Image>();
            // The whole bar is a button that opens the league summary.
            bar.AddComponent<Button>().onClick.AddListener(league.ShowLeagueSummary);
            league.leagueRankingCanvas = barCanvas.GetComponent<Canvas>();

            // Starts hidden and fills the bar's centre.
            league.callToAction = Button("Join the League", barRect, "Join the weekly League!", 0, 0, 560, 100).gameObject.Hide();
            var infoBar = Rect("League Info Bar", barRect, 0, 0, 600, 130).transform;
            league.leagueInfoBar = infoBar.gameObject;
            var info = Rect("League Info", infoBar, 0, 0, 600, 130).transform;
            league.leagueInfo = info.gameObject;
            // The title and time sit on the left, rank and points in the middle, and the two
            // rivals on the right at y 35 and -35.
            league.leagueTitle = Text("League Title", info, "", -200, 30, 200, 70, 24);
            league.remainingTime = Text("Remaining Time", info, "", -200, -40, 200, 40, 22);
            league.rankText = Text("Rank", info, "", 0, 30, 120, 50, 36);
            league.heroPoints = Text("Points", info, "", 0, -30, 160, 40, 24);
            league.opponentAbove = Rect("Rival Above", info, 200, 35, 200, 60).gameObject;
            league.circleAbove = Image("Rival Above Circle", league.opponentAbove.transform, -80, 0, 40, 40).gameObject;
            league.initialAbove = Text("Rival Above Initial", league.circleAbove.transform, "", 0, 0, 40, 40, 24);
            league.nameAbove = Text("Rival Above Name", league.opponentAbove.transform, "", 20, 10, 160, 30, 22);
            league.pointsAbove = Text("Rival Above Points", league.opponentAbove.transform, "", 20, -15, 160, 30, 20);
            league.opponentBelow = Rect("Rival Below", info, 200, -35, 200, 60).gameObject;
            league.circleBelow = Image("Rival Below Circle", league.opponentBelow.transform, -80, 0, 40, 40).gameObject;
            league.initialBelow = Text("Rival Below Initial", league.circleBelow.transform, "", 0, 0, 40, 40, 24);
            league.nameBelow = Text("Rival Below Name", league.opponentBelow.transform, "", 20, 10, 160, 30, 22);
            league.pointsBelow = Text("Rival Below Points", league.opponentBelow.transform, "", 20, -15, 160, 30, 20);
            // Each hint sits on one rival's spot: the first at -35 where the rival below is, the
            // second at 35 where the rival above is. Both start hidden.
            league.tapToSeeRankings1 = Text("Tap To See Rankings 1", info, "tap to see rankings", 200, -35, 200, 30, 18).gameObject.Hide();
            league.tapToSeeRankings2 = Text("Tap To See Rankings 2", info, "tap to see rankings", 200, 35, 200, 30, 18).gameObject.Hide();
            league.waitIndicator = Spinner("League Wait", infoBar);
            // Starts hidden over the bar.
            league.offlineMessage = Text("League Offline", barRect, "League offline: no connection to the server", 0, 0, 560, 80, 24).gameObject.Hide();

            // Sign-up.
            // The onboarding is its own canvas: signing up hides the canvas, and the league table
            // opens only while the onboarding is not showing.
            var onboardingCanvas = Canvas("League Onboarding");
            // The onboarding canvas starts off.
            onboardingCanvas.gameObject.SetActive(false);
            league.leagueOnboardingCanvas = onboardingCanvas.gameObject.GetComponent<Canvas>();
            league.leagueOnboarding = onboardingCanvas.gameObject;
            var onboarding = Image("League Onboarding Panel", onboardingCanvas, 0, 0, 640, 960).transform;
            Text("Onboarding Title", onboarding, "Join the weekly League: win chips as you climb the ranks.\nPick a name:", 0, 380, 600, 120, 28);
            BuildSignup(onboarding, "Sign Up", "Accept Name", signup => signup.AcceptName());
            // "Not now" closes the onboarding, shows the call to action and hides the info bar, in
            // that order.
            Button("Not Now", onboarding, "Not now", 200, 150, 180, 60,
                () => league.leagueOnboarding.SetActive(false), () => league.callToAction.SetActive(true), () => league.leagueInfoBar.SetActive(false));
            // The call to action reopens the onboarding, so the player can come back to signing
            // up.
            league.callToAction.GetComponent<Button>().onClick.AddListener(() => league.leagueOnboarding.SetActive(true));

            // Renaming.
            var renameCanvas = Canvas("Change League Name Canvas");
            // The rename canvas starts off.
            renameCanvas.gameObject.SetActive(false);
            league.changeLeagueNameCanvas = renameCanvas.gameObject;
            Image("Change League Name", renameCanvas, 0, 0, 640, 960);
            Text("Change Name Title", renameCanvas, "Change your League name:", 0, 380, 600, 60, 30);
            league.changeLeagueNameSignup = BuildSignup(renameCanvas, "Rename", "Change Name", signup => signup.ChangeName());
            // Found by walking up from the signup's text to the TextEntryBox that TextBox built
            // above it.
            league.changeLeagueNameTextbox = league.changeLeagueNameSignup.enteredUsername.GetComponentInParentBox();
            league.leagueNameField = league.changeLeagueNameSignup.enteredUsername;
            Button("Close Rename", renameCanvas, "Done", 200, 150, 180, 60, () => league.changeLeagueNameCanvas.SetActive(false));

            // The league table.
            var summaryCanvas = Canvas("League Summary Canvas");
            // The summary canvas starts off.
            summaryCanvas.gameObject.SetActive(false);
            league.leagueSummaryCanvas = summaryCanvas.gameObject;
            Image("League Summary", summaryCanvas, 0, 0, 640, 960);
            league.leagueSummaryTitle = Text("League Summary Title", summaryCanvas, "", 0, 430, 500, 50, 30);
            league.promotion = Text("Promotion", summaryCanvas, "Top 5 move up", -150, 390, 250, 30, 20).gameObject;
            league.demotion = Text("Demotion", summaryCanvas, "Bottom 5 move down", 150, 390, 250, 30, 20).gameObject;
            // The array length and the loop count both must be 25, one row per ranked place.
            league.leagueSummaries = new LeagueSummary[25];
            for (int i = 0; i < 25; i++)
            {
                // y = 350 - 30·i puts row 1 at 350 and row 25 at -370. Rows are 28 high, 30 apart.
                var row = Image("Ranking Row " + (i + 1), summaryCanvas, 0, 350 - i * 30, 600, 28);
                var s = row.gameObject.AddComponent<LeagueSummary>();
                s.background = row.gameObject;
                s.place = Text("Place", row.transform, "", -250, 0, 80, 28, 20);
                s.user = Text("User", row.transform, "", -70, 0, 280, 28, 20);
                s.points = Text("League Points", row.transform, "", 130, 0, 120, 28, 20);
                s.reward = Text("Reward", row.transform, "", 250, 0, 100, 28, 20);
                league.leagueSummaries[i] = s;
            }
            // Close sits at -430, below the last row.
            Button("Close Rankings", summaryCanvas, "Close", 0, -430, 200, 60, () => league.leagueSummaryCanvas.SetActive(false));

            // The end of a league.
            var endedCanvas = Canvas("League Ended Canvas");
            // The league-ended canvas starts off.
            endedCanvas.gameObject.SetActive(false);
            league.leagueEndedCanvas = endedCanvas.gameObject;
            Image("League Ended", endedCanvas, 0, 0, 600, 500);
            league.leagueEndedInfo1 = Text("League Ended 1", endedCanvas, "", 0, 150, 560, 60, 28);
            league.leagueEndedInfo2 = Text("League Ended 2", endedCanvas, "", 0, 70, 560, 60, 28);
            league.leagueEndedInfo3 = Text("League Ended 3", endedCanvas, "", 0, -30, 560, 100, 28);
            var ok = Button("League Ended OK", endedCanvas, "", 0, -180, 240, 70);
            // The OK button's label is looked up so the league can set its text.
            league.leagueEndedOKButton = ok.GetComponentInChildren<TextMeshProUGUI>();
            // The LeagueSummary lives on the OK button itself and is not one of the 25 rows.
            var ender = ok.gameObject.AddComponent<LeagueSummary>();
            // A click hides the canvas, then checks whether the league has ended.
            ok.onClick.AddListener(() => league.leagueEndedCanvas.SetActive(false));
            ok.onClick.AddListener(ender.LeagueHasPossiblyEnded);
            // The falling chips start off.
            league.fallingChips = Image("Falling Chips", endedCanvas, 0, 300, 600, 200, false).gameObject;

            // The ranking bar's RectTransform is given to the league as its main rect.
            league.mainRT = barRect;
        }

        /// <summary>
        /// Walks from the text up through its parents and returns the first TextEntryBox found. It
        /// returns null if none is above.
        /// </summary>
        static TextEntryBox GetComponentInParentBox(this TextMeshProUGUI text)
        {
            for (var t = text.transform; t != null; t = t.parent)
                if (t.GetComponent<TextEntryBox>() != null) return t.GetComponent<TextEntryBox>();
            return null;
        }

        /// <summary>A name picker: a text box, suggested names, refresh and a submit button.</summary>
        static LeagueSignup BuildSignup(Transform parent, string name, string submit, Action<LeagueSignup> onSubmit)
        {
            // Each signup fills a 640x960 rect inside its parent.
            var go = Rect(name, parent, 0, 0, 640, 960).gameObject;
            var signup = go.AddComponent<LeagueSignup>();
            var box = TextBox(name + " Box", go.transform, 0, 280, 560, 60, out signup.enteredUsername);
            // The name box takes one line of at most 20 characters.
            box.isSingleLine = true;
            box.maxLength = 20;
            signup.waitIndicator = Spinner(name + " Wait", go.transform);
            signup.namesContainer = Rect("Suggested Names", go.transform, 0, 100, 600, 220).gameObject;
            signup.names = new TextMeshProUGUI[4];
            for (int i = 0; i < 4; i++)
            {
                int n = i;
                // x = -150 + 300·(i % 2) and y = 60 - 100·(i / 2) lay the four suggestions out in
                // a 2x2 grid: (-150, 60), (150, 60), (-150, -40), (150, -40).
                var b = Button("Suggestion " + (i + 1), signup.namesContainer.transform, "", -150 + 300 * (i % 2), 60 - 100 * (i / 2), 280, 80, () => signup.SelectName(n));
                signup.names[i] = b.GetComponentInChildren<TextMeshProUGUI>();
            }
            signup.refreshButton = Button(name + " Refresh", go.transform, "Suggest names", -200, 150, 220, 60, signup.RefreshNames).gameObject;
            // Submit calls the given action with this signup. The onboarding passes AcceptName;
            // renaming passes ChangeName.
            Button(submit, go.transform, submit, 0, 200, 220, 60, () => onSubmit(signup));
            return signup;
        }

        static WaitIndicator Spinner(string name, Transform parent)
        {
            // The spinner image starts off with its "Please wait..." label inside it, and the
            // WaitIndicator goes on the image.
            var img = Image(name, parent, 0, 0, 60, 60, false);
            Text(name + " Label", img.transform, "Please wait...", 0, 0, 200, 40, 22);
            return img.gameObject.AddComponent<WaitIndicator>();
        }

        // ------------------------------------------------------------------ lobby

        static readonly string[] tableLabels = { "Grandma's table 1/2", "Table 1  5/10", "Table 2  10/20", "Table 3  50/100", "Table 4  100/200", "Table 5  1K/2K", "Table 6  10K/20K", "Table 7  100K/200K" };

        static void BuildLobby()
        {
            var canvas = Canvas("Lobby");
            // The SceneStack lives on the lobby's canvas.
            canvas.gameObject.AddComponent<SceneStack>();
            Text("Title", canvas, "Texas Hold'em", 0, 440, 400, 60, 40);
            var bankroll = Text("Bankroll", canvas, "", 0, 380, 500, 50, 30);
            bankroll.gameObject.AddComponent<Bankroll>();

            // The Game sits on its own root object, not under the canvas.
            var gameGo = new GameObject("Game");
            var game = gameGo.AddComponent<Game>();

            var main = Rect("Table List", canvas, 0, 60, 600, 560);
            var tables = canvas.gameObject.AddComponent<Tables>();
            // Eight buttons, one per label. Button i opens table i, and y = 245 - 70·i runs from
            // 245 down to -245.
            for (int i = 0; i < 8; i++)
            {
                int n = i;
                var b = Button("Table " + i, main, tableLabels[i], 0, 245 - 70 * i, 420, 60, () => game.OpenTable(n));
                // Table 0's button image is kept as Grandma's button.
                if (i == 0) tables.grandmasButton = b.GetComponent<Image>();
            }
            tables.grandmasCookiesSprite = Art("grandmas_cookies");
            // The three cookies sit in table 0's row, at y 245, on its right, and start off.
            tables.cookie1 = Image("Cookie 1", main, 240, 245, 30, 30, false).gameObject;
            tables.cookie2 = Image("Cookie 2", main, 270, 245, 30, 30, false).gameObject;
            tables.cookie3 = Image("Cookie 3", main, 300, 245, 30, 30, false).gameObject;
            // The cookie timer sits just under the cookies and starts off.
            var timer = Rect("Cookie Timer", main, 270, 215, 120, 30, false).gameObject;
            var cookieTimer = timer.AddComponent<CookieTimer>();
            cookieTimer.timerText = Text("Cookie Timer Text", timer.transform, "", 0, 0, 120, 30, 20);
            tables.cookieTimer = timer;

            var switcher = Rect("Scene Buttons", canvas, 0, -300, 640, 80).gameObject.AddComponent<SceneSwitcher>();
            // The five scene buttons sit 128 apart, from -256 to 256.
            Button("Menu", switcher.transform, "Menu", -256, 0, 120, 60, switcher.OpenMenu);
            Button("Cashier", switcher.transform, "Cashier", -128, 0, 120, 60, switcher.OpenCashier);
            Button("Rankings", switcher.transform, "Rankings", 0, 0, 120, 60, switcher.OpenRankings);
            Button("Profile", switcher.transform, "Profile", 128, 0, 120, 60, switcher.OpenOnlineProfile);
            Button("Options", switcher.transform, "Options", 256, 0, 120, 60, switcher.OpenOptions);

            var promo = Button("Tournament", canvas, "Play in a tournament", 0, -230, 400, 50).gameObject.AddComponent<TournamentPromo>();
            // The promo's own GoToPromo is added as the tournament button's click.
            promo.GetComponent<Button>().onClick.AddListener(promo.GoToPromo);
            promo.mainRT = main;

            tables.crossPromotion = Rect("Cross Promotion", canvas, 0, 330, 600, 40).gameObject;
            Text("Cross Promotion Text", tables.crossPromotion.transform, "Try our other poker game!", -60, 0, 460, 40, 22);
            Button("Close Promotion", tables.crossPromotion.transform, "X", 270, 0, 40, 40, tables.crossPromo);

            tables.dailyBonus = Panel(canvas, "Daily Bonus", "Daily bonus: 300 chips have been added to your bankroll!", out _);
            tables.adForCookiesAlert = Panel(canvas, "Out Of Cookies", "Grandma is out of cookies. Watch an ad and she'll bake more?", out _, "No Thanks");
            Button("Watch Ad For Cookies", tables.adForCookiesAlert.transform, "Watch an ad", 0, -30, 300, 60, tables.ShowAdForCookies);
            tables.grandmasOutro = Panel(canvas, "Grandmas Outro", "Thanks for playing at Grandma's table! Come back for more cookies.", out _);
            // The double-points text starts empty and is filled through adForLeagueText.
            tables.adForLeagueObject = Panel(canvas, "Double League Points", "", out tables.adForLeagueText, "No Thanks");
            Button("Watch Ad For Points", tables.adForLeagueObject.transform, "Double them with an ad", 0, -30, 360, 60,
                tables.ViewAdForDoublePoints, () => tables.adForLeagueObject.SetActive(false));
            tables.leagueDoubledAlert = Panel(canvas, "League Points Doubled", "", out tables.leagueDoubledText);
        }

        /// <summary>An inactive panel with a message and a button that closes it.</summary>
        static GameObject Panel(Transform canvas, string name, string message, out TextMeshProUGUI text, string close = "OK")
        {
            // The panel is created off and centred on its canvas.
            var panel = Image(name, canvas, 0, 0, 560, 360, false).gameObject;
            text = Text(name + " Text", panel.transform, message, 0, 80, 520, 140, 28);
            // The close button only switches the panel off.
            Button(name + " " + close, panel.transform, close, 0, -120, 240, 60, () => panel.SetActive(false));
            return panel;
        }
    }
}
