using System.Collections.Generic;
using UnityEngine;
using VelbeLia.Objects;
using VelbeLia.Spawners;
using static Host.Build;

namespace Host
{
    public static partial class SceneBuilders
    {
        const int CafeLostThings = 18;

        /// <summary>The tutorial helper every cafe scene holds: the pulsing hints and the hand.</summary>
        static void CafeTutorials() => Obj("TutorialController").AddComponent<VelbeLia.Tutorials.TutorialController>();

        /// <summary>A cafe client's cloud: the "helper_cloud/cloud_wish_char/cloud_base/staff_сontainer" chain (the с is Cyrillic), shown and hidden by triggers.</summary>
        static Transform CafeCloud(Transform client, float x, float y)
        {
            var helper = Obj("helper_cloud", client, x, y);
            var cloud = Obj("cloud_wish_char", helper.transform);
            Animator(cloud, new RuntimeAnimatorController().State("hidden", 1f, loop: true).State("shown", 1f, loop: true)
                .State("cloud_hide", 0.5f, next: "hidden").On("cloud_wish_show", "shown").On("cloud_wish_hide", "cloud_hide"));
            var cloudBase = Obj("cloud_base", cloud.transform);
            Sprite(cloudBase, "cloud_wish", 2.4f, 1.6f, "Characters", 20);
            helper.SetActive(false);
            return Obj("staff_\u0441ontainer", cloudBase.transform).transform;
        }

        /// <summary>Cafe find: the door at the left, the table of lost things at the right, the clients who come for two things each.</summary>
        static void CafeFind()
        {
            Camera(6f);
            CafeTutorials();
            // Made first, so it starts before the spawner sends the first client (as the scripts' execution order had it).
            Obj("CafeFindController").AddComponent<VelbeLia.Controllers.CafeFindController>();
            var root = Obj("cafe_find").transform;
            Sprite(Obj("background", root, 9.85f, 0), "cafe_find_background", 32f, 12f, "Background");
            Obj("win_menu", root);

            var available = Obj("available_things", root).transform;
            for (int set = 0; set < 2; set++)
            {
                var things = Obj("things_set_" + set, available);
                for (int k = 1; k <= CafeLostThings; k++)
                {
                    var thing = Obj("thing_" + k, things.transform, 11f + 1.2f * ((k - 1) % 6), -4.6f + 1.2f * ((k - 1) / 6));
                    Sprite(thing, "lost_images_" + k, 0.9f, 0.9f, order: 0);
                    Box(thing, 0.9f, 0.9f);
                }
                things.SetActive(false);
            }
            var forCloud = Obj("things_for_cloud", root, 0, -20f);
            for (int k = 1; k <= CafeLostThings; k++)
            {
                var item = Obj("thing_" + k, forCloud.transform);
                item.transform.localScale = Vector3.one * 0.6f;
                Sprite(item, "lost_images_" + k, 0.9f, 0.9f, "Characters", 21);
                var tick = Obj("tick", item.transform);
                Sprite(tick, "galochka", 0.5f, 0.5f, "Characters", 22);
                tick.SetActive(false);
                item.SetActive(false);
            }
            var used = Obj("used_things", root, 0, -20f);

            var pool = Obj("clients_pool", root);
            foreach (var name in new[] { "char_cat", "char_dog", "char_bear" })
            {
                var client = Obj(name, pool.transform, -1.69f, -1.25f);
                var character = Obj("character", client.transform);
                Sprite(character, name, 1.6f, 2.6f, "Characters", 10);
                Animator(character, new RuntimeAnimatorController().State("idle", 1f, loop: true).State("walk", 1f, loop: true)
                    .State("find_idle", 1f, loop: true).State("joy", 1.5f, next: "find_idle").State("sad", 1.5f, next: "find_idle")
                    .On("Char_walk_out", "walk").On("Char_find_idle", "find_idle").On("Char_joy", "joy").On("Char_sad", "sad"));
                Sprite(Obj("given_thing", Obj("Ruka_2", Obj("Telo", character.transform).transform, 0.6f, 0).transform), "given_thing", 0.9f, 0.9f, "Characters", 12).sprite = null;
                Obj("lost_things", CafeCloud(client.transform, 1.4f, 2.2f));
                var patience = Obj("patience_bar", client.transform);
                Sprite(Obj("frame", patience.transform), "patience_frame", 2f, 0.3f, "Characters", 22);
                Sprite(Obj("progress", patience.transform), "patience_progress", 2f, 0.25f, "Characters", 23);
                patience.transform.localScale = Vector3.zero;
                client.AddComponent<AnimalCafeFindBehavior>();
                client.SetActive(false);
            }
            var spawner = pool.AddComponent<CafeFindClientsSpawner>();
            Set(spawner, "_thingsForCloud", forCloud);
            Set(spawner, "_usedThings", used);
        }
    }
}
