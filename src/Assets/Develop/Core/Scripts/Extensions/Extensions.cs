using DG.Tweening;

namespace Extensions
{
    public static class Extensions
    {
        /// <summary>Kills the tween if it is still running; safe on a tween that was never made.</summary>
        public static void KillIfPlaying(this Tween tween, bool complete = false)
        {
            if (tween != null && (tween.IsActive() || tween.IsPlaying()))
                tween.Kill(complete);
        }
    }
}

namespace Extensions
{
    public static class MathExtensions
    {
        /// <summary>How long a move from one point to another takes at the given speed (units a second).</summary>
        public static float GetTimeBySpeed(UnityEngine.Vector3 from, UnityEngine.Vector3 to, float speed)
        {
            return UnityEngine.Vector3.Distance(from, to) / speed;
        }
    }
}
