using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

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

        /// <summary>Any value of the enum, at random.</summary>
        public static T GetRandomEnum<T>()
        {
            var values = System.Enum.GetValues(typeof(T));
            return (T)values.GetValue(Random.Range(0, values.Length));
        }

        /// <summary>The colour written "RRGGBB" or "RRGGBBAA", with or without a leading '#'.</summary>
        public static Color HexToColor(this string hex)
        {
            hex = hex.TrimStart('#');
            float Channel(int i) => i + 2 <= hex.Length ? System.Convert.ToInt32(hex.Substring(i, 2), 16) / 255f : 1f;
            return new Color(Channel(0), Channel(2), Channel(4), Channel(6));
        }

        /// <summary>The first object below root whose name, in lower case, holds the given part.</summary>
        public static Transform FindByNamePartToLowerInChildren(this Transform root, string lowerPart)
        {
            foreach (var child in root.GetComponentsInChildren<Transform>(true))
            {
                if (child != root && child.name.ToLower().Contains(lowerPart))
                    return child;
            }

            return null;
        }

        /// <summary>The first object below root whose name holds the given part.</summary>
        public static Transform FindByNamePartInChildren(this Transform root, string part)
        {
            foreach (var child in root.GetComponentsInChildren<Transform>(true))
            {
                if (child != root && child.name.Contains(part))
                    return child;
            }

            return null;
        }

        /// <summary>Pushes every component of the type found below the root (not on the root itself), active or not.</summary>
        public static void GetComponentsInChildrenRecursively<T>(this Transform root, ref Stack<T> result) where T : Component
        {
            for (int i = 0; i < root.childCount; i++)
            {
                foreach (var component in root.GetChild(i).GetComponents<T>())
                    result.Push(component);
                root.GetChild(i).GetComponentsInChildrenRecursively(ref result);
            }
        }

        /// <summary>Moves every sprite of the hierarchy delta places in its sorting order, leaving out the ignored parts.</summary>
        public static void ChangeOrderRecursively(this Transform root, int delta, ref List<Transform> ignored)
        {
            if (ignored != null && ignored.Contains(root))
                return;
            var sprite = root.GetComponent<SpriteRenderer>();
            if (sprite != null)
                sprite.sortingOrder += delta;
            for (int i = 0; i < root.childCount; i++)
                root.GetChild(i).ChangeOrderRecursively(delta, ref ignored);
        }

        /// <summary>Moves every sprite of the hierarchy delta places in its sorting order.</summary>
        public static void ChangeOrderRecursively(this Transform root, int delta)
        {
            List<Transform> none = null;
            root.ChangeOrderRecursively(delta, ref none);
        }

        /// <summary>Throws the transform in an arc to the target within a fixed time, its top height above the middle of the way and
        /// shifted sideways by height.x; then calls back. Local moves it in its parent's space.</summary>
        public static IEnumerator ProjectileMotion(this Transform transform, Vector3 target, Vector2 height, bool local, Action onComplete)
        {
            const float duration = 0.6f;
            Vector3 start = local ? transform.localPosition : transform.position;
            Vector3 top = (start + target) / 2f + (Vector3)height * 2f;
            for (float t = 0f; t < 1f; t += Time.deltaTime / duration)
            {
                Vector3 point = (1 - t) * (1 - t) * start + 2 * (1 - t) * t * top + t * t * target;
                if (local) transform.localPosition = point; else transform.position = point;
                yield return null;
            }

            if (local) transform.localPosition = target; else transform.position = target;
            if (onComplete != null)
                onComplete();
        }

        /// <summary>Fades every sprite of the hierarchy to alpha; a zero duration sets it at once.</summary>
        public static Tween FadeRecursively(this Transform root, float alpha, float duration, float? delay = null)
        {
            Sequence sequence = DOTween.Sequence();
            foreach (var sprite in root.GetComponentsInChildren<SpriteRenderer>(true))
            {
                if (duration <= 0f && delay == null)
                    sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, alpha);
                else
                    sequence.Join(sprite.DOFade(alpha, duration));
            }

            if (delay != null)
                sequence.PrependInterval(delay.Value);
            return sequence;
        }

        /// <summary>The direct children of the object, in order.</summary>
        public static List<Transform> ChildrenToList(this Transform root)
        {
            var children = new List<Transform>();
            for (int i = 0; i < root.childCount; i++)
                children.Add(root.GetChild(i));
            return children;
        }

        /// <summary>The value kept within minValue and maxValue.</summary>
        public static T Normalize<T>(this T value, T minValue, T maxValue) where T : System.IComparable<T>
        {
            if (value.CompareTo(minValue) < 0)
                return minValue;
            return value.CompareTo(maxValue) > 0 ? maxValue : value;
        }

        /// <summary>
        /// Shows a thought cloud after the delay: its parts pop in from the last to the first, opaque and at their full
        /// size (recorded on the first call), whatever size and colour the last customer left them in.
        /// </summary>
        public static Sequence PopInCloud(this Transform cloud, ref List<Vector3> fullScales, float delay = 0f)
        {
            if (fullScales == null)
            {
                fullScales = new List<Vector3>();
                for (int i = 0; i < cloud.childCount; i++)
                    fullScales.Add(cloud.GetChild(i).localScale);
            }

            cloud.gameObject.SetActive(true);
            Sequence sequence = DOTween.Sequence().AppendInterval(delay);
            for (int i = cloud.childCount - 1; i >= 0; i--)
            {
                Transform part = cloud.GetChild(i);
                SpriteRenderer partSprite = part.GetComponent<SpriteRenderer>();
                partSprite.color = new Color(partSprite.color.r, partSprite.color.g, partSprite.color.b, 1f);
                part.localScale = Vector3.zero;
                sequence.Append(part.DOScale(fullScales[i], 0.2f).SetEase(Ease.OutBack));
            }

            return sequence;
        }

        /// <summary>The numbers 0 .. count-1.</summary>
        public static List<int> ToListOfIntegers(this int count)
        {
            var list = new List<int>();
            for (int i = 0; i < count; i++)
                list.Add(i);
            return list;
        }

        /// <summary>Fades every sprite of the active hierarchy to alpha over the duration; then each sprite gets its own alpha
        /// back and the object stays active only if alpha is above 0, so what faded out is seen again when it is next shown.</summary>
        public static Tween FadeToActiveRecursively(this Transform root, float alpha, float duration)
        {
            Sequence sequence = DOTween.Sequence();
            SpriteRenderer[] sprites = root.GetComponentsInChildren<SpriteRenderer>();
            float[] ownAlphas = new float[sprites.Length];
            for (int i = 0; i < sprites.Length; i++)
            {
                ownAlphas[i] = sprites[i].color.a;
                sequence.Join(sprites[i].DOFade(alpha, duration));
            }

            return sequence.OnComplete(() =>
            {
                for (int i = 0; i < sprites.Length; i++)
                    sprites[i].color = new Color(sprites[i].color.r, sprites[i].color.g, sprites[i].color.b, ownAlphas[i]);
                root.gameObject.SetActive(alpha > 0f);
            });
        }

        /// <summary>Moves every sprite of the hierarchy delta places in its sorting order.</summary>
        public static void ChangeOrder(this Transform root, int delta)
        {
            root.ChangeOrderRecursively(delta);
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
    public static float GetTimeBySpeed(this Vector3 from, Vector3 to, float speed)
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

/// <summary>The colour helper under the name the circus bar calls it by; it is Extensions.HexToColor.</summary>
public static class CustomExtensions
{
    public static Color HexToColor(string hex)
    {
        return Extensions.Extensions.HexToColor(hex);
    }
}

/// <summary>Where the screen's edges are in the world, seen by the main camera.</summary>
public static class GetScreen
{
    public static float left
    {
        get { return Camera.main.ScreenToWorldPoint(Vector3.zero).x; }
    }
}

public static class ListExtensions
{
    /// <summary>Shuffles the list in place and answers it.</summary>
    public static List<T> Shuffle<T>(this List<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            T swap = list[i];
            list[i] = list[j];
            list[j] = swap;
        }

        return list;
    }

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
