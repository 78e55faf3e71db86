/*
 * Applies the Distortion shader at the screen centre, with a strength set from outside through
 * SetFactor and no per-frame animation.
 */
using Microsoft.Xna.Framework;
using TheBridge.Rendering;

namespace TheBridge.Effects
{
    internal class DistortionEffect : CustomEffect
    {
        public DistortionEffect()
            : base(EffectType.Distortion)
        {
        }

        public void SetFactor(float factor)
        {
            Factor = factor;
        }

        public override bool IsActive()
        {
            return (Factor != 0);
        }

        public override void SetPreRenderState()
        {
            base.SetPreRenderState();
            // Squaring loses the sign of the factor: -0.5 and 0.5 both give 0.25.
            ActiveEffect.Parameters["fAngle"].SetValue(Factor*Factor);
            ActiveEffect.Parameters["position"].SetValue(Vector2.One*.5f*Drawer.ScreenRatio);
        }
    }
}
