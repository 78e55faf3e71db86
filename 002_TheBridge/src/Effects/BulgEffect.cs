/*
 * Renders a bulge at a world position that fades out linearly over a fixed duration after Start.
 * While time runs forward, Update decays Factor from the backtrack clock and records each frame in
 * a BulgEffectBacktrackStateManager. While time is rewound, it replays that history instead.
 * SetPreRenderState maps the position to normalized screen coordinates and corrects for
 * letterboxing.
 */
using TheBridge.Cameras;
using TheBridge.Clock;
using TheBridge.GameElements;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TheBridge.Effects
{
    internal class BulgEffect : CustomEffect
    {
        private readonly Camera camera;
        private readonly float duration;
        private readonly BulgEffectBacktrackStateManager previousStates;
        public Vector2 position;
        public float radiusFactor;
        /// <summary>
        /// long.MaxValue means the effect has not been started, so the decay in Update is skipped
        /// until Start stores a real time.
        /// </summary>
        public long startTime = long.MaxValue;

        public BulgEffect(Camera camera, float radiusFactor, float duration)
            : base(EffectType.Bulg)
        {
            this.camera = camera;
            this.radiusFactor = radiusFactor;
            this.duration = duration;

            position = new Vector2(0, 0);

            previousStates = new BulgEffectBacktrackStateManager(this);
        }

        public void Start()
        {
            Factor = 1;
            startTime = GameClock.BacktrackNow;
        }

        public void SetPosition(Vector2 position)
        {
            this.position = position;
        }

        public override bool IsActive()
        {
            return (Factor != 0);
        }

        public override void Update()
        {
            // A clock at zero means a fresh timeline, so the recorded history is dropped before
            // anything new is pushed.
            if (GameClock.Now == 0) previousStates.Clear();

            base.Update();

            if (!TimeBacktracker.IsActive())
            {
                if (Factor > 0 && startTime != long.MaxValue)
                    Factor = MathHelper.Clamp(1.0f - (GameClock.BacktrackNow - startTime)/duration, 0, 1);

                previousStates.Push();
            }
            else previousStates.PopAndSet();

            // Applied after any restore, so the effect is off whenever the game is not running
            // smoothly.
            if (!GameWorld.IsRunningSmoothly()) Factor = 0;
        }

        public override void SetPreRenderState()
        {
            base.SetPreRenderState();
            // Returning here leaves the shader with whatever parameter values it last received.
            if (GameWorld.player.level == null || GameWorld.player.level.camera == null) return;
            float xOffset = 0;
            float yOffset = 0;
            int screenWidth = GameWorld.graphics.PresentationParameters.BackBufferWidth;
            int screenHeight = GameWorld.graphics.PresentationParameters.BackBufferHeight;

            // 0.5625 is 9/16. A display wider than 16:9 gets a horizontal offset of half its width
            // minus 16/9 of half its height, e.g. 2560x1080 gives 1280 - 960 = 320. A taller
            // display gets a vertical offset instead, e.g. 1920x1200 gives 600 - 540 = 60.
            if (screenWidth*.5625f > screenHeight)
                xOffset = screenWidth*.5f - .8888889f*screenHeight;
            else if (screenWidth*.5625f < screenHeight)
                yOffset = screenHeight*.5f - .28125f*screenWidth;

            // The position goes through the camera passed to the constructor, while radiusFactor
            // below is scaled by the player's level camera.
            Vector2 position = camera.GetTransformedPosition(ref this.position);
            position.X = (position.X + xOffset)/1920;
            position.Y = (position.Y + yOffset)/1080;

            // Squared, so the visible strength falls faster than the linear Factor: 0.5 gives
            // 0.25.
            ActiveEffect.Parameters["fCoeff"].SetValue(Factor*Factor);
            ActiveEffect.Parameters["position"].SetValue(position);
            ActiveEffect.Parameters["radiusFactor"].SetValue(GameWorld.player.level.camera.GetTransformedScale(radiusFactor));
            ActiveEffect.Parameters["screenRatio"].SetValue((float) TheBridge.Rendering.Drawer.screenDisplay.Width/TheBridge.Rendering.Drawer.screenDisplay.Height);
        }
    }
}
