/*
 * Builds four prefabs in code, each a small hierarchy whose root carries the game script, and
 * registers each builder under the Resources path it is loaded from. Every builder lays out
 * objects with the Obj, UI, Canvas and Sprite helpers, adds the script component and fills its
 * members by name through Set before returning the root. Register has to run before a scene asks
 * for any of these paths, and GameHost.Prepare makes that call.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Host.Build;

namespace Host
{
    /// <summary>The prefabs the scripts load from Resources, built in code and registered by path.</summary>
    public static class Prefabs
    {
        public static void Register()
        {
            Resources.RegisterPrefab("Game/Prefabs/handTutorial", HandTutorial);
            Resources.RegisterPrefab("Game/Prefabs/Canvas_Pop_Up", PopUp);
            Resources.RegisterPrefab("Game/Prefabs/Canvas_Wallet1", Wallet);
            Resources.RegisterPrefab("Game/Prefabs/Canvas_Timer", Timer);
        }

        /// <summary>The result pop-up: a panel with the scene's picture and three stars, on a canvas that PopUpController sets up.</summary>
        static GameObject PopUp()
        {
            var canvas = Canvas("Canvas_Pop_Up", 9999).transform;
            // UI positions and sizes are in a 1920 by 1080 layout centred at (960, 540). The fade
            // covers all of it and is a child of the menu, so it is active only while the menu is.
            var menu = UI("PopUpMenu", canvas, 960, 540, 900, 700);
            var fade = UI("FadeBackground", menu, 960, 540, 1920, 1080).gameObject.AddComponent<Image>();
            fade.color = new Color(0, 0, 0, 0.5f);
            menu.gameObject.AddComponent<Image>().sprite = Blank("popup_panel");
            var shine = UI("ShineOutline", menu, 960, 560, 800, 800);
            var circle = UI("PopUpCircle", menu, 960, 560, 500, 500);
            var level = UI("LevelImage", menu, 960, 600, 420, 300).gameObject.AddComponent<Image>();
            var starsRow = UI("Stars", menu, 960, 330, 600, 160);
            var stars = new List<Image>();
            for (int i = 0; i < 3; i++)
            {
                // Stars sit at x 760, 960 and 1160, centred under the menu, and the list keeps
                // them left to right.
                var star = UI("Star" + (i + 1), starsRow, 760 + 200 * i, 330, 150, 150).gameObject.AddComponent<Image>();
                star.sprite = Blank("MenuLevelStar_1");
                stars.Add(star);
            }
            var confetti = UI("Confetti", canvas, 960, 1000, 1920, 100);
            var popUp = canvas.gameObject.AddComponent<PopUpController>();
            // Each string names the PopUpController member that receives the object next to it.
            Set(popUp, "_confetti", confetti);
            Set(popUp, "_fadeBackground", fade);
            Set(popUp, "_popUpMenu", menu);
            Set(popUp, "_shineOutline", shine);
            Set(popUp, "_popUpCircle", circle);
            Set(popUp, "Stars", stars);
            Set(popUp, "_levelImage", level);
            return canvas.gameObject;
        }

        /// <summary>The wallet: an overlay canvas with the coin icon the coins fly to and the balance text; its coin is a prefab of its own.</summary>
        static GameObject Wallet()
        {
            // The coin is a root object of its own, not under the canvas, and reaches the wallet
            // only through _coinPrefab. Its collider starts disabled.
            var coin = Obj("Coin");
            Sprite(coin, "coin", 0.5f, 0.5f, "Foreground", 15000);
            var coinCollider = coin.AddComponent<CircleCollider2D>();
            coinCollider.radius = 0.3f;
            coinCollider.enabled = false;

            var canvas = Canvas("Canvas_Wallet1", 500).transform;
            var wallet = UI("Wallet", canvas, 190, 1000, 300, 110);
            wallet.gameObject.AddComponent<Image>().sprite = Blank("wallet");
            // The icon's x of 90 lies inside the wallet, which spans 40 to 340 around its centre
            // of 190.
            var icon = UI("CoinsIcon", wallet, 90, 1000, 90, 90);
            icon.gameObject.AddComponent<Image>().sprite = Blank("coin");
            var count = UI("CoinsCount", wallet, 240, 1000, 160, 90).gameObject.AddComponent<Text>();
            var money = canvas.gameObject.AddComponent<MoneyController>();
            Set(money, "_coinsCountDisplay", count);
            Set(money, "_coinPrefab", coin);
            Set(money, "_coinsRectTransform", icon);
            return canvas.gameObject;
        }

        /// <summary>The round timer: a panel anchored to the top of the screen, with a fill image and an arrow.</summary>
        static GameObject Timer()
        {
            var canvas = Canvas("Canvas_Timer", 400).transform;
            var panel = UI("Timer", canvas, 960, 1080, 220, 220);
            // With anchors and pivot at top centre, anchoredPosition (0, 115) lifts the panel's
            // top edge 115 units above the canvas top, so only the lower 105 of its 220 height
            // lies inside.
            panel.anchorMin = panel.anchorMax = panel.pivot = new Vector2(0.5f, 1f);
            panel.anchoredPosition = new Vector2(0, 115);
            var fill = UI("Fill", panel, 960, 1080, 200, 200);
            // With the panel's pivot at its top, a local y of -110 puts the fill, and the arrow
            // below, at the middle of its 220 height.
            fill.localPosition = new Vector3(0, -110);
            var fillImage = fill.gameObject.AddComponent<Image>();
            fillImage.sprite = Blank("timer_fill");
            // A Filled image can be shortened through fillAmount, which Look prints as fill.
            fillImage.type = Image.Type.Filled;
            var arrow = UI("Arrow", panel, 960, 1080, 20, 90);
            arrow.localPosition = new Vector3(0, -110);
            arrow.gameObject.AddComponent<Image>().sprite = Blank("timer_arrow");
            var timer = canvas.gameObject.AddComponent<TimeController>();
            // The TimeController member named transform receives the fill rect, not the canvas.
            Set(timer, "transform", fill);
            Set(timer, "arrow", arrow);
            Set(timer, "_mainObject", panel);
            return canvas.gameObject;
        }

        /// <summary>The tutorial hand: child 0 holds the finger's Animator and SpriteRenderer.</summary>
        static GameObject HandTutorial()
        {
            // The bare root holds only the hand, so the hand is child 0.
            var root = Obj("handTutorial");
            var hand = Obj("hand", root.transform);
            Sprite(hand, "hand", 1f, 1.2f, "Foreground", 500);
            // The tap clip repeats every 0.6 seconds.
            Animator(hand, new RuntimeAnimatorController().State("tap", 0.6f, loop: true));
            return root;
        }
    }
}
