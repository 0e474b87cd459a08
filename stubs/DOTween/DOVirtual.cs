// Stand-in for DOTween (DG.Tweening): DOVirtual, tweens of a bare value passed to a callback each frame.
namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);

    public static class DOVirtual
    {
        /// <summary>Calls onVirtualUpdate every frame with the eased value from from to to; the last call gets to.</summary>
        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
        {
            return TweenEngine.Add(new ProgressTweener(null, duration, e =>
            {
                onVirtualUpdate?.Invoke(e == 1f ? to : from + (to - from) * e);
            }));
        }
    }
}
