/*
 * Wrapper for the Negative shader effect type; before each render it passes its current Factor to
 * the shader's factor parameter.
 */
using Microsoft.Xna.Framework;

namespace TheBridge.Effects
{
    class NegativeEffect : CustomEffect
    {
        public NegativeEffect()
            : base(EffectType.Negative)
        {
        }

        public override void SetPreRenderState()
        {
            base.SetPreRenderState();
            
            ActiveEffect.Parameters["factor"].SetValue(Factor);
        }
    }
}
