/*
 * Base for screen effects that pair a shader from EffectStatic with a Factor intensity. Subclasses
 * override IsActive, Update and SetPreRenderState to animate Factor and push shader parameters.
 */
using TheBridge.Rendering;
using Microsoft.Xna.Framework.Graphics;

namespace TheBridge.Effects
{
    internal class CustomEffect
    {
        public Effect ActiveEffect;
        public EffectType EffectType;
        public float Factor;

        public CustomEffect(EffectType activeEffect)
        {
            EffectType = activeEffect;
            // EffectStatic.Load must already have run, since Get indexes its table. A disposed
            // shader gives null here.
            ActiveEffect = EffectStatic.Get(activeEffect);
            Factor = 0;
        }

        public virtual void ResetFactor()
        {
            Factor = 0;
        }

        public virtual bool IsActive()
        {
            return (Factor != 0);
        }

        public virtual void Update() {}

        public virtual void SetPreRenderState() {}
    }
}
