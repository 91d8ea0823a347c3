using UnityEngine;
using static Host.Build;

namespace Host
{
    /// <summary>The prefabs the scripts load from Resources, built in code and registered by path.</summary>
    public static class Prefabs
    {
        public static void Register()
        {
            Resources.RegisterPrefab("Game/Prefabs/handTutorial", HandTutorial);
        }

        /// <summary>The tutorial hand: child 0 holds the finger's Animator and SpriteRenderer.</summary>
        static GameObject HandTutorial()
        {
            var root = Obj("handTutorial");
            var hand = Obj("hand", root.transform);
            Sprite(hand, "hand", 1f, 1.2f, "Foreground", 500);
            Animator(hand, new RuntimeAnimatorController().State("tap", 0.6f, loop: true));
            return root;
        }
    }
}
