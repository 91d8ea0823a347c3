using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Host.Build;

namespace Host
{
    public static partial class SceneBuilders
    {
        static readonly string[] FairItems = { "hippyCake", "lollipop", "hippoSurprise", "hippoBar", "hippoChocolate", "lemonSoda", "mojitoSoda" };

        /// <summary>A passer-by of the fair: an animator and the sprite order controller on its root, its body below.</summary>
        static Transform Passerby(string name, Transform parent)
        {
            var walker = Obj(name, parent, 0, -2.2f);
            Sprite(Obj("body", walker.transform), name, 1.4f, 2.6f, "Characters", 1);
            Animator(walker, new RuntimeAnimatorController().State("walk_footOUT", 1f, loop: true).State("idle", 1f, loop: true)
                .On("walking", "walk_footOUT").On("idle", "idle"));
            Set(walker.AddComponent<SpriteOrderAndLayerController>(), "_ignoredParts", new List<Transform>());
            return walker.transform;
        }

        /// <summary>Fair find: seven pools of hidden sweets and drinks ("fair_lemonsoda_1"...), their logos, and the passers-by.</summary>
        static void FairFind()
        {
            Camera();
            Sprite(Obj("Fair"), "fair_background", 17.8f, 10f, "Background");
            var controller = Obj("FairFindController").AddComponent<FairFindController>();

            var walkers = Obj("Customers");
            for (int i = 1; i <= 8; i++) Passerby("Passerby_" + i, walkers.transform);
            var path = Obj("Positions");
            for (int i = 0; i < 5; i++) Obj("Point_" + i, path.transform, -9f + 4.5f * i, -2.2f + (i % 2) * 0.2f);
            Set(controller, "_customersParent", walkers.transform);
            Set(controller, "_positionsPoolParent", path.transform);

            for (int t = 0; t < FairItems.Length; t++)
            {
                var type = "fair_" + FairItems[t].ToLower();
                var pool = Obj(type + "_pool");
                for (int k = 0; k < 3; k++)
                {
                    int spot = (t + 2 * k) % 7;
                    var item = Obj(type + "_" + (k + 1), pool.transform, -4.5f + spot * 1.5f, 2.2f - k * 1.7f + (t % 2) * 0.3f);
                    Sprite(item, type, 0.6f, 0.6f, "Closest", 5);
                    item.AddComponent<CircleCollider2D>().radius = 0.3f;
                    item.SetActive(false);
                }
                Set(controller, "_" + FairItems[t] + "Pool", pool);
            }

            var canvas = Canvas("ObjectsCanvas", 10);
            var panel = UI("AllObjectsToFind", canvas.transform, 0, 0, FairItems.Length * 110, 120);
            panel.anchorMin = panel.anchorMax = panel.pivot = new Vector2(1, 1);
            panel.anchoredPosition = new Vector2(-55, 130);
            panel.gameObject.AddComponent<Image>().sprite = Blank("objects_panel");
            for (int t = 0; t < FairItems.Length; t++)
            {
                var logo = UI("fair_" + FairItems[t].ToLower() + "_logo", panel, 0, 0, 100, 100);
                logo.localPosition = new Vector3(-55 - 110 * (FairItems.Length - 1 - t), -60);
                logo.gameObject.AddComponent<Image>().sprite = Blank("fair_" + FairItems[t].ToLower() + "_logo");
                UI("frame", logo, 0, 0, 100, 100).localPosition = Vector3.zero;
                var check = UI("check", logo, 0, 0, 60, 60);
                check.localPosition = Vector3.zero;
                check.gameObject.AddComponent<Image>().sprite = Blank("galochka");
                check.gameObject.SetActive(false);
                Set(controller, "_" + FairItems[t] + "Logo", logo);
            }
            OnCamera(canvas);
            Set(controller, "_allObjectsToFind", panel);
        }
    }
}
