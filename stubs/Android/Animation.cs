// Stand-in for Android: Android.Animation's ObjectAnimator (used as a busy sign; it keeps its
// target and values and its running state, nothing moves).
namespace Android.Animation
{
    public class ObjectAnimator : Java.Lang.Object
    {
        private ObjectAnimator(Java.Lang.Object target, string propertyName, int[] values)
        {
            Target = target;
            PropertyName = propertyName;
            Values = values;
        }

        internal Java.Lang.Object Target { get; }

        internal string PropertyName { get; }

        internal int[] Values { get; }

        internal bool IsRunning { get; private set; }

        public static ObjectAnimator OfInt(Java.Lang.Object target, string propertyName, params int[] values)
        {
            return new ObjectAnimator(target, propertyName, values);
        }

        public void Start()
        {
            IsRunning = true;
        }

        public void Pause()
        {
            IsRunning = false;
        }
    }
}
