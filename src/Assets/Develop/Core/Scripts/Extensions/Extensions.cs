using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace Extensions
{
    public static class Extensions
    {
        /// <summary>The index that lies delta steps from index, wrapping round the list both ways.</summary>
        public static int GetCyclicIndexByDelta<T>(this List<T> list, int index, int delta)
        {
            int count = list.Count;
            return ((index + delta) % count + count) % count;
        }

        /// <summary>The length in seconds of the animator's clip of that name; 0 when it has none.</summary>
        public static float GetCurrentClipLength(this Animator animator, string clipName)
        {
            foreach (var clip in animator.runtimeAnimatorController.animationClips)
            {
                if (clip.name == clipName)
                    return clip.length;
            }

            return 0f;
        }

        /// <summary>Kills the tween if it is still running; safe on a tween that was never made.</summary>
        public static void KillIfPlaying(this Tween tween, bool complete = false)
        {
            if (tween != null && (tween.IsActive() || tween.IsPlaying()))
                tween.Kill(complete);
        }
    }
}

/// <summary>Small number helpers; global, since some callers import no project namespace.</summary>
public static class MathExtensions
{
    /// <summary>How long a move from one point to another takes at the given speed (units a second).</summary>
    public static float GetTimeBySpeed(Vector3 from, Vector3 to, float speed)
    {
        return Vector3.Distance(from, to) / speed;
    }

    /// <summary>The value kept within min and max.</summary>
    public static int Normalize(this int value, int min, int max)
    {
        return Mathf.Clamp(value, min, max);
    }
}
