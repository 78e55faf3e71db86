/*
 * Fades in the colour-fade shader over a cubic transition while fading out OverlayDisplay by the
 * same amount. Start launches the transition once, and ResetFactor rearms it.
 */
using TheBridge.Mathematics;
using TheBridge.Rendering;

namespace TheBridge.Effects
{
    internal class ColorFadeEffect : CustomEffect
    {
        /// <summary>
        /// Set from outside. IsActive reports only this flag, so calling Start does not by itself
        /// make the effect count as active.
        /// </summary>
        public bool HasBeenActivated;
        private bool hasStarted;

        private tfloat tfactor;

        public ColorFadeEffect()
            : base(EffectType.ColorFade)
        {
            ResetFactor();
        }

        public override void ResetFactor()
        {
            base.ResetFactor();
            hasStarted = false;
            tfactor = new tfloat(0);
            HasBeenActivated = false;
        }

        public void Start()
        {
            // Repeated calls before ResetFactor do nothing, so a running transition is never
            // restarted.
            if (!hasStarted)
            {
                hasStarted = true;
                tfactor.GoTo(1, 4, true, TransitionType.Cubic);
            }
        }

        public override bool IsActive()
        {
            return HasBeenActivated;
        }

        public override void Update()
        {
            tfactor.Update();
            Factor = tfactor.Value;
            // The overlay mirrors the effect: halfway through, both sit at 0.5.
            OverlayDisplay.Transparency = 1 - tfactor.Value;
        }

        public override void SetPreRenderState()
        {
            base.SetPreRenderState();
            ActiveEffect.Parameters["fCoeff"].SetValue(Factor);
        }
    }
}
