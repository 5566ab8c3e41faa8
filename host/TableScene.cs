// The table scene (GameBoard): the board with its card and chip animators, the player's seat and
// controls, five opponent seats, the opponents roster, the raise button and the table's sounds.
using System.Collections.Generic;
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
        /// Face values of the valued chip sprites, each loaded as "chip" + value + "b". ChipSprites
        /// adds them in this order right after the shadow, so index 1 is chip1b and index 9 is
        /// chip5000b.
        /// </summary>
        static readonly int[] chipSpriteValues = { 1, 5, 10, 25, 50, 100, 500, 1000, 5000 };

        /// <summary>
        /// Lists one sprite per entry of Deck.deck, in deck order, then four extras: back, small
        /// back, shadow and small shadow. Art gives a blank placeholder for missing resources, so
        /// the list length never depends on which art exists. Each call builds a new list.
        /// </summary>
        static List<Sprite> CardSprites()
        {
            var list = new List<Sprite>();
            foreach (int card in Deck.deck) list.Add(Art(Deck.fullCardName(card)));
            foreach (var name in new[] { "back", "back_small", "card_shadow", "card_shadow_small" }) list.Add(Art(name));
            return list;
        }

        /// <summary>
        /// Index 0 is the chip shadow, 1 to 9 are the valued chips and 10 to 19 are the named ones,
        /// twenty sprites in all. Each call returns a new list, so every chip animator gets its
        /// own.
        /// </summary>
        static List<Sprite> ChipSprites()
        {
            var list = new List<Sprite> { Art("chip_shadow") };
            foreach (int v in chipSpriteValues) list.Add(Art("chip" + v + "b"));
            foreach (var name in new[] { "chip10k", "chip50k", "chip100k", "chip500k", "chip1M", "chip5M", "1c", "5c", "10c", "25c" }) list.Add(Art(name));
            return list;
        }

        /// <summary>Where the cards lie on the table, for telling whose a card is when looking.</summary>
        public static readonly List<(string owner, Vector3 spot)> CardSpots = new List<(string, Vector3)>();

        /// <summary>
        /// Builds the table in one pass. World-space anchors go under the "Sprites" root and UI
        /// goes on the "Table" canvas. Game, GameBoard, Player and the opponents are then linked to
        /// each other, and the roster and sounds come last.
        /// </summary>
        static void BuildGameBoard()
        {
            var sprites = new GameObject("Sprites").transform;
            var canvas = Canvas("Table");

            var board = Image("Board", canvas, 0, 0, 640, 960);
            // The board only draws: with raycasts off it never takes pointer events.
            board.raycastTarget = false;
            var gameBoard = board.gameObject.AddComponent<GameBoard>();
            var cards = board.gameObject.AddComponent<CardAnimator>();
            board.gameObject.AddComponent<ChipAnimator>();
            gameBoard.tableSprites = new Sprite[8];
            // Eight table sprites, "table0" to "table7".
            for (int i = 0; i < 8; i++) gameBoard.tableSprites[i] = Art("table" + i);
            gameBoard.message = Text("Table Message", canvas, "", 0, 60, 600, 90, 28);
            gameBoard.potText = Text("Pot", canvas, "", 0, 150, 200, 40, 28);
            gameBoard.potLoc = Empty("Pot Location", sprites, new Vector3(0, 1.6f, 0));
            gameBoard.dealerButton = Sprite("Dealer Button", sprites, Vector3.zero, Art("dealer"));
            // One dealer spot per seat, filled in the seat loop below, with index 0 for the
            // player.
            gameBoard.dealerButtons = new GameObject[6];

            cards.cardPrefab = cardPrefab;
            cards.sprites = sprites.gameObject;
            cards.dummyDealer = Empty("Dealer", sprites, new Vector3(0, 3, 0));
            cards.spriteBox = CardSprites();
            // Ten slots each, two cards for each of the five opponent seats, indexed (seat - 1) *
            // 2 + card.
            cards.opponentHoleCards = new GameObject[10];
            cards.opponentShowdownCards = new GameObject[10];
            cards.opponentDiscardedCards = new GameObject[10];
            // CardSpots is static, so it is cleared to keep a rebuilt board from adding its spots
            // twice. It ends with 27 entries: 5 board, 2 "You" and 20 for the opponent cards.
            CardSpots.Clear();
            for (int i = 0; i < 5; i++) CardSpots.Add(("Board", cards.CommunityCardPosition(i)));
            // The player's hole cards use indices 5 and 6, continuing after community indices 0 to
            // 4.
            for (int i = 5; i < 7; i++) CardSpots.Add(("You", cards.HoleCardPosition(i)));

            // Seats around the table, clockwise from the player at the bottom.
            var seatPositions = new[] { new Vector2(0, -3.5f), new Vector2(-2.5f, -1.5f), new Vector2(-2.5f, 2), new Vector2(0, 3.5f), new Vector2(2.5f, 2), new Vector2(2.5f, -1.5f) };
            // Canvas pixel offsets for the same six seats, in the same order as seatPositions.
            // They place the opponents' seat UI.
            var seatScreen = new[] { new Vector2(0, -250), new Vector2(-230, -120), new Vector2(-230, 200), new Vector2(0, 300), new Vector2(230, 200), new Vector2(230, -120) };
            for (int s = 0; s < 6; s++)
            {
                Vector3 p = seatPositions[s];
                // Each dealer spot is 70% of the way from table centre to its seat: seat 1 at
                // (-2.5, -1.5) gives (-1.75, -1.05).
                gameBoard.dealerButtons[s] = Empty("Dealer Spot " + s, sprites, p * 0.7f);
                // Seat 0 is the player and gets only a dealer spot.
                if (s == 0) continue;
                for (int k = 0; k < 2; k++)
                {
                    // Seat 3, card 1 gives (3 - 1) * 2 + 1 = 5.
                    int i = (s - 1) * 2 + k;
                    // Hole cards are 0.3 apart sideways. Showdown cards are 0.6 apart and 0.6
                    // lower.
                    cards.opponentHoleCards[i] = Empty("Hole Card " + i, sprites, p + new Vector3(k * 0.3f, 0, -1));
                    cards.opponentHoleCards[i].transform.localScale = new Vector3(0.1f, 0.1f, 1);
                    cards.opponentShowdownCards[i] = Empty("Showdown Card " + i, sprites, p + new Vector3(k * 0.6f, -0.6f, -2));
                    // Both cards of a seat share one discard spot, 30% of the way toward the seat.
                    cards.opponentDiscardedCards[i] = Empty("Discarded Card " + i, sprites, p * 0.3f);
                    // Records local positions under "Seat s" for both the hole and showdown anchor
                    // of each card, so each seat gets four spots.
                    CardSpots.Add(("Seat " + s, cards.opponentHoleCards[i].transform.localPosition));
                    CardSpots.Add(("Seat " + s, cards.opponentShowdownCards[i].transform.localPosition));
                }
            }

            var gameGo = new GameObject("Game");
            var game = gameGo.AddComponent<Game>();
            game.gameBoard = gameBoard;
            game.opponents = new Opponent[5];
            game.opponentNames = new TextMeshProUGUI[5];
            // The array is shared, not copied, so filling game.opponents below fills GameBoard's
            // too.
            gameBoard.opponents = game.opponents;

            // n runs 1 to 5 and indexes the seat tables directly, so opponent n sits at seat n and
            // is stored in slot n - 1.
            for (int n = 1; n <= 5; n++)
            {
                var seat = Image("Seat " + n, canvas, seatScreen[n].x, seatScreen[n].y, 140, 140);
                var o = seat.gameObject.AddComponent<Opponent>();
                var chipAnimator = seat.gameObject.AddComponent<ChipAnimator>();
                chipAnimator.spriteBox = ChipSprites();
                o.opponentNum = n;
                o.cardAnimator = cards;
                o.blackCircle = Image("Seat " + n + " Circle", seat.transform, 0, 0, 140, 60).gameObject;
                o.actionText = Text("Seat " + n + " Action", seat.transform, "", 0, 0, 160, 40, 24);
                o.stackText = Text("Seat " + n + " Stack", seat.transform, "", 0, -85, 160, 30, 22);
                o.pushText = Text("Seat " + n + " Bet", seat.transform, "", 0, -115, 160, 30, 22);
                // Names live on Game, at the same index as the opponent in game.opponents.
                game.opponentNames[n - 1] = Text("Seat " + n + " Name", seat.transform, "", 0, 85, 180, 30, 22);
                o.sprites = sprites.gameObject;
                // The stack centre is 0.8 below the seat, so seat 3 at (0, 3.5) gives (0, 2.7).
                // The bet spot is 60% of the way toward the seat, giving (0, 2.1).
                o.stackCenter = Empty("Seat " + n + " Stack Center", sprites, (Vector3)seatPositions[n] + new Vector3(0, -0.8f, 0));
                o.pushLoc = Empty("Seat " + n + " Bet Spot", sprites, (Vector3)seatPositions[n] * 0.6f);
                o.chipPrefab = chipPrefab;
                game.opponents[n - 1] = o;
            }

            // The player's seat and controls.
            var playerGo = Rect("Player", canvas, 0, -250, 400, 120).gameObject;
            var player = playerGo.AddComponent<Player>();
            // The player object gets its own chip and card animators with their own sprite lists.
            playerGo.AddComponent<ChipAnimator>().spriteBox = ChipSprites();
            playerGo.AddComponent<CardAnimator>().spriteBox = CardSprites();
            player.actionText = Text("Player Action", playerGo.transform, "", 0, 50, 300, 40, 26);
            player.stackText = Text("Player Stack", playerGo.transform, "", 0, -50, 300, 36, 26);
            player.pushText = Text("Player Bet", playerGo.transform, "", 0, 90, 200, 30, 22);
            player.chipPrefab = chipPrefab;
            player.playerStack = Empty("Player Stack Center", sprites, new Vector3(1.5f, -4, 0));
            player.pushLoc = Empty("Player Bet Spot", sprites, new Vector3(0, -2, 0));
            player.sprites = sprites.gameObject;
            // The player and every opponent share the board's card animator.
            player.cardAnimator = cards;
            player.game = game;
            // Game, Player and GameBoard reference each other both ways.
            game.player = player;
            gameBoard.player = player;

            var fold = Button("Fold", canvas, "Fold", -220, -380, 180, 70, player.FoldHand);
            // Hide returns the same object, so Player and Game hold one fold button, which starts
            // hidden.
            player.foldButton = game.foldButton = fold.gameObject.Hide();
            // The label is the button's first child, made by Ui.Button because a label was given.
            player.foldButtonText = fold.transform.GetChild(0).gameObject;
            var act = Button("Action", canvas, "Call / Check", 0, -380, 200, 70, game.TakeAction);
            game.actionButton = act.gameObject.Hide();
            game.check = Image("Check", canvas, 0, -320, 60, 40, false).gameObject;

            // Raise is a plain Image with a RaiseButton rather than a Button. Its input comes only
            // through the trigger entries below.
            var raiseRect = Image("Raise", canvas, 220, -380, 180, 70).rectTransform;
            var raise = raiseRect.gameObject.AddComponent<RaiseButton>();
            raise.buttonText = Text("Raise label", raiseRect, "SET RAISE", 0, 0, 180, 70, 26);
            // The amount box starts inactive, 60 pixels above the button.
            raise.amount = Rect("Raise Amount", raiseRect, 0, 60, 180, 40, false).gameObject;
            raise.amountText = Text("Raise Amount Text", raise.amount.transform, "", 0, 0, 180, 40, 26);
            raise.raiseHelp = Text("Raise Tip", raiseRect, "Drag up to raise", 0, 70, 200, 40, 20).gameObject;
            raise.game = game;
            // The first On call adds the EventTrigger and the later calls reuse it.
            On(raise.gameObject, EventTriggerType.PointerDown, raise.HandlePointerDown);
            On(raise.gameObject, EventTriggerType.PointerUp, raise.HandlePointerUp);
            On(raise.gameObject, EventTriggerType.BeginDrag, raise.HandleDragStart);
            On(raise.gameObject, EventTriggerType.Drag, raise.HandleDrag);
            On(raise.gameObject, EventTriggerType.EndDrag, raise.HandleDragEnd);
            player.raiseButton = game.raiseButton = raise.gameObject.Hide();
            player.raiseButtonText = raise.buttonText.gameObject;
            // The help line starts hidden.
            player.raiseHelp = Text("Raise Help", canvas, "Drag the raise button up to raise", 0, -200, 500, 40, 24).gameObject.Hide();

            game.fastFowardButton = Button("Fast Forward", canvas, "Fast forward", 220, -300, 200, 50, game.FastForward).gameObject.Hide();
            game.canvasOverlay = Rect("Table Overlay", canvas, 0, 0, 640, 960, false).gameObject;
            // Created after the controls, this full-canvas button draws over them. Its image is
            // set not to be a raycast target.
            var newHand = Button("New Hand", canvas, null, 0, 0, 640, 960, game.NewHand);
            newHand.GetComponent<Image>().raycastTarget = false;
            game.newHandButton = newHand.gameObject;
            game.tapToStart = Text("Tap To Start", newHand.transform, "Tap to deal the next hand", 0, -40, 500, 40, 26).gameObject;
            // Both this hidden overlay and the Leave button below call LeaveTable.
            var leave = Button("Leave Table Overlay", canvas, null, 0, 0, 640, 960, game.LeaveTable);
            game.leaveTableButton = leave.gameObject.Hide();
            game.leaveTableText = Text("Leave Table Text", canvas, "", 0, -40, 560, 90, 30);
            // The text starts hidden by deactivating its object.
            game.leaveTableText.gameObject.SetActive(false);
            Button("Leave", canvas, "Leave", -250, 440, 120, 60, game.LeaveTable);
            gameBoard.crossPromo = Button("Cross Promotion", canvas, "Try our other poker game!", 130, 440, 340, 60, game.crossPromo).gameObject;
            game.grandmasIntro = Panel(canvas, "Grandmas Intro", "Welcome to Grandma's table! Here you play for cookies, not chips.", out _);
            game.cardRevealAlert = Panel(canvas, "Card Reveal", "Here are the cards the others held.", out _);

            BuildRoster();

            var soundGo = new GameObject("Sounds");
            var sounds = soundGo.AddComponent<Sounds>();
            // Fills every public AudioClip field of Sounds by reflection with a clip named after
            // the field. A new clip field therefore needs no change here, and fields of other
            // types are skipped.
            foreach (var f in typeof(Sounds).GetFields())
                if (f.FieldType == typeof(AudioClip)) f.SetValue(sounds, Clip(f.Name));
        }

        /// <summary>The opponents roster: blank portraits and plain names, each pool long enough for
        /// the table rules in Opponents.RandomOpponentIndex.</summary>
        static void BuildRoster()
        {
            // The roster is its own object, separate from the table canvas.
            var roster = new GameObject("Opponents").AddComponent<Opponents>();
            // Faces are numbered from 1: "cat1" to "cat6".
            Sprite[] Faces(string pool, int n) { var a = new Sprite[n]; for (int i = 0; i < n; i++) a[i] = Art(pool + (i + 1)); return a; }
            // Names match the faces by index: "Cat 1" goes with cat1.
            string[] Names(string pool, int n) { var a = new string[n]; for (int i = 0; i < n; i++) a[i] = pool + " " + (i + 1); return a; }
            roster.cats = Faces("cat", 6); roster.catNames = Names("Cat", 6);
            roster.dogs = Faces("dog", 6); roster.dogNames = Names("Dog", 6);
            // Pool sizes differ: 21 women, 15 men, 8 presidents and 6 in each other pool.
            roster.women = Faces("woman", 21); roster.womenNames = Names("Woman", 21);
            roster.men = Faces("man", 15); roster.menNames = Names("Man", 15);
            roster.presidents = Faces("president", 8); roster.presidentNames = Names("President", 8);
            roster.humanoids = Faces("humanoid", 6); roster.humanoidNames = Names("Humanoid", 6);
            roster.aliens = Faces("alien", 6); roster.alienNames = Names("Alien", 6);
            roster.energyBeings = Faces("energy", 6); roster.energyBeingNames = Names("Energy Being", 6);
        }
    }
}
