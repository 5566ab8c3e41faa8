// The menu and the cashier scenes.
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Host.Ui;

namespace Host
{
    static partial class Scenes
    {
        /// <summary>
        /// Each string becomes one button in the Cards row: it is the button's name, its label and
        /// the argument passed to Bonus.buttonPressed.
        /// </summary>
        static readonly string[] bonusCards = { "As", "9c", "Qs", "1Js", "1Ts", "24h", "33c", "44c", "53c" };

        static void BuildMenu()
        {
            var canvas = Canvas("Menu");
            Text("Title", canvas, "Menu", 0, 380, 400, 60, 40);
            Back(canvas);
            var menu = canvas.gameObject.AddComponent<Menu>();
            Button("Change League Name", canvas, "Change League Name", 0, 200, 400, 70, menu.ChangeLeagueName);
            // A dim image the same size and position as the button, laid over it. Menu keeps a
            // reference to it.
            menu.dimChangeLeagueName = Image("Change League Name Dim", canvas, 0, 200, 400, 70).gameObject;
            // With raycastTarget off, the dim takes no pointer hits, so taps still reach the
            // button beneath it.
            menu.dimChangeLeagueName.GetComponent<Image>().raycastTarget = false;

            // The text starts blank and sits near the bottom-right corner; ConfigString is the
            // only component added to it.
            Text("Config", canvas, "", 250, -440, 100, 30, 18).gameObject.AddComponent<ConfigString>();
            var bonus = Rect("Cards", canvas, 0, -100, 600, 200).gameObject.AddComponent<Bonus>();
            for (int i = 0; i < bonusCards.Length; i++)
            {
                // Copied to a local so each lambda captures its own card rather than the loop's
                // shared index.
                string card = bonusCards[i];
                // x = -240 + 60·i puts the first card at -240 and the ninth at 240. The 56-wide
                // buttons are 60 apart, which leaves 4-pixel gaps and keeps them inside the
                // 600-wide row.
                Button(card, bonus.transform, card, -240 + 60 * i, 0, 56, 80, () => bonus.buttonPressed(card));
            }
        }

        static readonly string[] packs = { "10000_chips", "50000_chips", "100000_chips", "500000_chips", "1000000_chips" };
        static readonly string[] packs2 = { "15k_chips", "150k_chips", "500k_chips", "1.5m_chips", "5m_chips", "15m_chips" };

        static void BuildCashier(bool variation1)
        {
            // variation1 picks both the Cashier2 scene name and the packs2 list; everything else
            // is laid out the same.
            var canvas = Canvas(variation1 ? "Cashier2" : "Cashier");
            Text("Title", canvas, "Cashier", 0, 430, 400, 60, 40);
            Back(canvas);
            var bankroll = Text("Bankroll", canvas, "", 0, 370, 500, 50, 30).gameObject.AddComponent<Bankroll>();

            var cashierGo = Rect("Cashier Panel", canvas, 0, 0, 640, 960).gameObject;
            var cashier = cashierGo.AddComponent<Cashier>();
            var survey = cashierGo.AddComponent<SurveyNetworking>();
            survey.waitingIndicator = Spinner("Survey Wait", canvas);
            var purchaseWait = Spinner("Purchase Wait", canvas);

            var ids = variation1 ? packs2 : packs;
            for (int i = 0; i < ids.Length; i++)
            {
                string id = ids[i];
                // "10000_chips" gives "Buy 10000 chips". y = 280 - 70·i stacks the buttons
                // downward, so the sixth packs2 button lands at -70. Each button gets the
                // spinner's AddWaiter and the purchase of its own id.
                Button("Buy " + id.Replace("_chips", "") + " chips", cashierGo.transform, "Buy " + id.Replace("_chips", "") + " chips",
                    0, 280 - 70 * i, 400, 60, purchaseWait.AddWaiter, () => bankroll.Purchase(id));
            }

            var ad = Button("Watch Ad", cashierGo.transform, "Watch an ad for free chips", 0, -170, 440, 60, cashier.ViewAd).transform;
            // This overlay and the next cover the whole ad button and are created switched off.
            cashier.dimAds = Image("Ads Dim", ad, 0, 0, 440, 60, false).gameObject;
            cashier.blockAds = Image("Ads Blocked", ad, 0, 0, 440, 60, false).gameObject;
            // Sits 260 to the right of the ad button's centre.
            var timer = Rect("Ad Timer", ad, 260, 0, 100, 40).gameObject.AddComponent<AdViewTimer>();
            timer.timerText = Text("Ad Timer Text", timer.transform, "", 0, 0, 100, 40, 22);

            var surveyButton = Button("Survey", cashierGo.transform, "Take a survey for free chips", 0, -240, 440, 60, cashier.SurveyAction).transform;
            cashier.blockSurveys = Image("Surveys Blocked", surveyButton, 0, 0, 440, 60, false).gameObject;
            Button("Rate The App", cashierGo.transform, "Rate the app", 0, -310, 300, 60, cashier.RateAction);

            // The panel's text is discarded and its close button reads "Later"; the roll button
            // goes inside the panel.
            cashier.diceIntro = Panel(canvas, "Dice Intro", "Roll the dice: every pip is worth chips!", out _, "Later");
            Button("Roll The Dice", cashier.diceIntro.transform, "Roll the dice", 0, -30, 300, 60, cashier.RollTheDice);
        }
    }
}
