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

        /// <summary>The numbers 0 .. count-1.</summary>
        public static List<int> ToListOfIntegers(this int count)
        {
            var list = new List<int>();
            for (int i = 0; i < count; i++)
                list.Add(i);
            return list;
        }

        /// <summary>Fades every sprite of the hierarchy to alpha over the duration.</summary>
        public static Tween FadeToActiveRecursively(this Transform root, float alpha, float duration)
        {
            Sequence sequence = DOTween.Sequence();
            foreach (var sprite in root.GetComponentsInChildren<SpriteRenderer>())
                sequence.Join(sprite.DOFade(alpha, duration));
            return sequence;
        }

        /// <summary>Moves every sprite of the hierarchy delta places in its sorting order.</summary>
        public static void ChangeOrder(this Transform root, int delta)
        {
            foreach (var sprite in root.GetComponentsInChildren<SpriteRenderer>(true))
                sprite.sortingOrder += delta;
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

    /// <summary>The value kept within min and max.</summary>
    public static float Normalize(this float value, float min, float max)
    {
        return Mathf.Clamp(value, min, max);
    }
}

public static class ListExtensions
{
    /// <summary>Takes the last element out of the list and answers it; default when the list is empty.</summary>
    public static T GetLastAndRemove<T>(this List<T> list)
    {
        if (list.Count == 0)
            return default(T);
        T last = list[list.Count - 1];
        list.RemoveAt(list.Count - 1);
        return last;
    }
}
