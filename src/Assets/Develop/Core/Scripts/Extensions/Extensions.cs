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
