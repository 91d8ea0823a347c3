using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Host.Build;

namespace Host
{
    public static partial class SceneBuilders
    {
        /// <summary>Circus find: the tornado, the pool of hidden packages ("circus_package_N"), the box with its lid, and the counter.</summary>
        static void CircusFind()
        {
            Camera();
            Sprite(Obj("Circus"), "circus_background", 17.8f, 10f, "Background");
            var controller = Obj("CircusFindController").AddComponent<CircusFindController>();

            var tornado = Obj("Tornado", null, 0, 0);
            Sprite(tornado, "tornado", 3f, 6f, order: 50);
            var tornadoAnimator = Animator(tornado, new RuntimeAnimatorController().State("tornado_move", 2f, loop: true));
            tornadoAnimator.enabled = false;

            var pool = Obj("circus_packages");
            int n = 0;
            for (int row = 0; row < 4; row++)
                for (int col = 0; col < 6; col++)
                {
                    var package = Obj("circus_package_" + (++n), pool.transform, -5.5f + col * 2.2f + (row % 2) * 0.6f, 2.6f - row * 1.6f);
                    Sprite(package, "circus_package", 0.6f, 0.6f, order: 5);
                    package.AddComponent<CircleCollider2D>().radius = 0.3f;
                    package.SetActive(false);
                }

            var box = Obj("Box", null, -4.3f, -7f);
            Sprite(box, "package_box", 2f, 1.4f, order: 20);
            Sprite(Obj("box_back", box.transform), "package_box_back", 2f, 1.4f, order: 4);
            Sprite(Obj("box_front", box.transform), "package_box_front", 2f, 0.8f, order: 30);
            Sprite(Obj("lid", box.transform, 0, 1.37f), "package_box_lid", 2f, 0.3f, order: 31);

            var panel = Obj("AllObjectsToFind", null, 7f, 5.4f);
            Sprite(panel, "objects_panel", 2f, 1.2f, order: 40);
            var logo = Obj("circus_package_logo", panel.transform);
            Sprite(logo, "circus_package_logo", 0.8f, 0.8f, order: 41);
            var canvas = Canvas("LogoCanvas", 10);
            var count = UI("count", canvas.transform, 0, 0, 80, 60);
            count.gameObject.AddComponent<Text>();
            count.SetParent(logo.transform, false);
            count.localPosition = new Vector3(0.5f, -0.3f);
            count.localScale = Vector3.one * 0.01f;
            Object.DestroyImmediate(canvas.gameObject);

            Set(controller, "_packagePool", pool);
            Set(controller, "_targetPoint", box);
            Set(controller, "_tornado", tornado);
            Set(controller, "_allObjectsToFind", panel);
        }
    }
}
