/*
 * Holds one float that counts as valid only between a Set call and the next Update call. Get
 * returns NaN outside that window, so callers can tell whether anything was cached since the last
 * update.
 */
using Microsoft.Xna.Framework;
using TheBridge.Clock;

namespace TheBridge.Mathematics
{
    internal class ValueCache
    {
        private bool CachedBeforeUpdate;
        private float Value;

        public ValueCache()
        {
            CachedBeforeUpdate = false;
            Value = 0f;
        }

        public float Set(float value)
        {
            Value = value;
            CachedBeforeUpdate = true;
            return value;
        }

        public float Get()
        {
            if (CachedBeforeUpdate)
                return Value;
            return float.NaN;
        }

        public void Update()
        {
            CachedBeforeUpdate = false;
        }   
    }
}
