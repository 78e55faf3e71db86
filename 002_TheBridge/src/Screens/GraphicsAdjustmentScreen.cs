/*
 * Shows the display-settings menu under a fading title and closes it on GoBack or Pause. While the
 * screen is open, the menu handles its own input. On exit, settings are written, each menu item
 * fades out, and the screen is marked Disposed once the first item's fade reaches zero.
 */
using TheBridge.Audio.Enums;
using TheBridge.GameElements;
using TheBridge.Input;
using TheBridge.Input.Enums;
using TheBridge.Mathematics;
using TheBridge.Menus;
using MenuDelegates = TheBridge.Menus.MenuDelegates;
using TheBridge.Particles;
using TheBridge.Rendering;
using TheBridge.Storage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.Clock;

namespace TheBridge.Screens
{
    class GraphicsAdjustmentScreen : GameScreen
    {
        private const float Scale = 0.36f;
        private const float FogScale = 0.54545456f;
        readonly TextFogParticleContainer particles;
        readonly tfloat transparency;
        public GraphicsControlMenu frameMenu;

        public GraphicsAdjustmentScreen()
            : base(true)
        {
            frameMenu = new GraphicsControlMenu(Drawer.Center * 0.5f - new Vector2(0, 120), new MenuAction[]{}, 
                new MenuDelegates.PauseToOptionsMenuDelegate());

            // Title fog text, scaled by FogScale and drawn at the depth values given.
            particles = new TextFogParticleContainer(FogScale, 0.99995f, 0.99994f);
            particles.AddText(StringManager.GetString(Phrase.DisplaySettings), new Vector2(960, 150), Scale);

            transparency = new tfloat(0f);
            transparency.GoTo(1f, 1f, true, TransitionType.Cubic);
        }

        public override void Update()
        {
            base.Update();

            // The game clock is paused on every update while this screen is active.
            GameClock.Pause();

            if (!FadingOut)
            {
                if (GameWorld.controller.ContainsAsBool(ActionType.GoBack) || GameWorld.controller.ContainsAsBool(ActionType.Pause))
                {
                    BeginFadeOut();
                }
            }

            if (!FadingOut)
            {
                frameMenu.Update();     
            }
            else
            {
                // While fading, only the items' fades advance, so the menu handles no more input.
                for (int i = 0; i < frameMenu.Count; i++)
                {
                    frameMenu[i].transparency.Update();
                }
            }

            // Disposal waits on item 0, whose fade ends at the same time as the others because all
            // start together.
            if (FadingOut && frameMenu[0].transparency.Value == 0)
            {
                Disposed = true;
            }

            transparency.Update();
        }

        public override void BeginFadeOut()
        {
            FadingOut = true;
            transparency.GoTo(0f, 0.7f, true, TransitionType.Cubic);
            GameWorld.audioManager.PlaySound(false, SoundType.MenuExit, 0.5f);
            // Settings are written as the exit begins.
            SettingsManager.WriteFile();
            for (int i = 0; i < frameMenu.Count; i++)
            {
                frameMenu[i].transparency.GoTo(0f, 0.7f, true, TransitionType.Cubic);
            }
            // GoBack also opens PauseOptionsScreen, while Pause just closes this screen.
            if (GameWorld.controller.ContainsAsBool(ActionType.GoBack))
            {
                GameWorld.screens.Play(new PauseOptionsScreen());
            }
        }

        public override void Draw()
        {
            base.Draw();

            frameMenu.Draw();
            
            particles.Draw(transparency.Value);
        }
    }
}
