using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Host.Build;

namespace Host
{
    public static partial class SceneBuilders
    {
        static readonly string[] BeachItems = { "ball", "bucket", "circle", "hat", "shell", "ship", "shovel" };

        /// <summary>Beach find: seven pools of hidden beach items ("beach_ball_1"...), the panel of their logos, and the dolphins.</summary>
        static void BeachFind()
        {
            Camera();
            Sprite(Obj("Beach"), "beach_background", 17.8f, 10f, "Background");

            var dolphins = new List<Transform>();
            foreach (var x in new[] { -11f, 11f })
            {
                var dolphin = Obj("Dolphin", null, x, 3.4f);
                var body = Obj("delfin", dolphin.transform);
                Sprite(body, "dolphin", 1.5f, 0.8f, "Background", 1);
                Animator(body, new RuntimeAnimatorController().State("idle", 1f, loop: true).State("delfin 0001", 2f, next: "idle"));
                dolphins.Add(dolphin.transform);
            }
            Set(Obj("Dolphins").AddComponent<DolphinsController>(), "_dolphinsOnScene", dolphins);

            var controller = Obj("BeachFindController").AddComponent<BeachFindController>();
            for (int t = 0; t < BeachItems.Length; t++)
            {
                var pool = Obj("beach_" + BeachItems[t] + "_pool");
                for (int k = 0; k < 4; k++)
                {
                    // A 7 x 4 grid of spots, mixed so that each type's spots lie apart.
                    int spot = (t + 3 * k) % 7;
                    var item = Obj("beach_" + BeachItems[t] + "_" + (k + 1), pool.transform, -7f + spot * 2.3f, 2f - k * 1.9f + (t % 2) * 0.4f);
                    Sprite(item, "beach_" + BeachItems[t], 0.8f, 0.8f, order: 5);
                    item.AddComponent<CircleCollider2D>().radius = 0.4f;
                    item.SetActive(false);
                }
                Set(controller, "_" + BeachItems[t] + "Pool", pool);
            }

            var canvas = Canvas("ObjectsCanvas", 10);
            var panel = UI("AllObjectsToFind", canvas.transform, 0, 0, BeachItems.Length * 110, 120);
            panel.anchorMin = panel.anchorMax = panel.pivot = new Vector2(0, 1);
            panel.anchoredPosition = new Vector2(153, 70);
            panel.gameObject.AddComponent<Image>().sprite = Blank("objects_panel");
            for (int t = 0; t < BeachItems.Length; t++)
            {
                var logo = UI("beach_" + BeachItems[t] + "_logo", panel, 0, 0, 100, 100);
                logo.localPosition = new Vector3(55 + 110 * t, -60);
                logo.gameObject.AddComponent<Image>().sprite = Blank("beach_" + BeachItems[t] + "_logo");
                var count = UI("count", logo, 0, 0, 40, 40);
                count.localPosition = new Vector3(35, -35);
                count.gameObject.AddComponent<Text>().text = "1";
                var check = UI("check", logo, 0, 0, 60, 60);
                check.localPosition = Vector3.zero;
                check.gameObject.AddComponent<Image>().sprite = Blank("galochka");
                check.gameObject.SetActive(false);
                Set(controller, "_" + BeachItems[t] + "Logo", logo);
            }
            OnCamera(canvas);
            Set(controller, "_allObjectsToFind", panel);
        }
    }
}
