/*
 * Shows a fading tutorial prompt beside the player in the hub intro level: first the prompt for
 * the two trigger or tilt controls while the player sleeps, then the walk prompt once that is
 * gone. Draw must run every frame because it also updates the timers and the two tfloat alphas.
 * The drawn art depends on the input in use: touch or tilt, gamepad, or keyboard. Reset clears the
 * static state, and NoLongerNeedsToBeLoaded reports when the player has walked or won and both
 * prompts have faded out.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.Input;
using TheBridge.Input.Enums;
using TheBridge.LevelObjects.Mechanics.Enums;
using TheBridge.Levels.Enums;
using TheBridge.Levels.Hub;
using TheBridge.Mathematics;
using TheBridge.Rendering;

namespace TheBridge.LevelObjects.Mechanics {
  internal static class BumperAndThumbstickDisplay {
    /// <summary>
    /// The Inverse constants divide GameClock.Now to turn the clock into a cosine phase, so a
    /// larger value gives a slower cycle.
    /// </summary>
    private const float InverseBumberSpeed = 1000000f;
    private const float InverseTabletRotateSpeed = 3000000f;
    private const float InverseHandTouchingGroundSpeed = 5000000f;
    /// <summary>
    /// How long the walk prompt may stay eligible after the first walk. The constant below is both
    /// the idle wait before the trigger prompt and the wait after sleeping before the walk prompt.
    /// </summary>
    private const long DelayAfterWalkingShowTime = 5000000L;
    private const long DelayBeforeWalkingShowTime = 50000000L;
    private static readonly Vector2 leftOffset = new Vector2(-260f, -50f);
    private static readonly Vector2 rightOffset = new Vector2(100f, -50f);
    /// <summary>
    /// Eight entries run 0 to 4 and back through 3 to 1, so cycling the index gives a
    /// back-and-forth thumbstick motion with no jump.
    /// </summary>
    private static readonly ImageType[] thumbstickImages = new ImageType[] {
      ImageType.Thumbstick0, ImageType.Thumbstick1,
      ImageType.Thumbstick2, ImageType.Thumbstick3,
      ImageType.Thumbstick4, ImageType.Thumbstick3,
      ImageType.Thumbstick2, ImageType.Thumbstick1
    };
    /// <summary>
    /// Updated whenever a trigger is held or the camera is above Y 250, so the trigger prompt waits
    /// DelayBeforeWalkingShowTime from the latest of these.
    /// </summary>
    private static long lastBumperPressTime;
    private static readonly tfloat bumperAlpha = new tfloat(0f);
    private static long lastWalkShowingTime;
    /// <summary>
    /// Opacity of the walk prompt. It only fades in while bumperAlpha is fully 0, so the two
    /// prompts never overlap.
    /// </summary>
    private static readonly tfloat walkButtonsAlpha = new tfloat(0f);
    private static long lastSleepingTime;
    /// <summary>
    /// Set by movement, sliding or falling once the player is awake, and cleared only by Reset.
    /// </summary>
    private static bool hasWalked;

    public static void Reset() {
      BumperAndThumbstickDisplay.lastBumperPressTime = 0L;
      BumperAndThumbstickDisplay.lastWalkShowingTime = 0L;
      BumperAndThumbstickDisplay.lastSleepingTime = 0L;
      BumperAndThumbstickDisplay.hasWalked = false;
      BumperAndThumbstickDisplay.bumperAlpha.Set(0f);
      BumperAndThumbstickDisplay.walkButtonsAlpha.Set(0f);
    }

    /// <summary>
    /// Draw calls this every frame the trigger prompt is not wanted. The guard makes sure a fade
    /// already heading to 0, or an alpha already at 0, is not restarted. Set pins the tween at its
    /// current value so the fade starts from there.
    /// </summary>
    public static void ClearBumbers() {
      if (BumperAndThumbstickDisplay.bumperAlpha.Target != 0f && BumperAndThumbstickDisplay.bumperAlpha.Value != 0f) {
        BumperAndThumbstickDisplay.bumperAlpha.Set(BumperAndThumbstickDisplay.bumperAlpha.Value);
        BumperAndThumbstickDisplay.bumperAlpha.GoTo(0f, BumperAndThumbstickDisplay.bumperAlpha.Value, false, TransitionType.Cubic);
      }
    }

    public static void ClearWalkButtons() {
      if (BumperAndThumbstickDisplay.walkButtonsAlpha.Target != 0f && BumperAndThumbstickDisplay.walkButtonsAlpha.Value != 0f) {
        BumperAndThumbstickDisplay.walkButtonsAlpha.Set(BumperAndThumbstickDisplay.walkButtonsAlpha.Value);
        BumperAndThumbstickDisplay.walkButtonsAlpha.GoTo(0f, BumperAndThumbstickDisplay.walkButtonsAlpha.Value, false, TransitionType.Cubic);
      }
    }

    /// <summary>
    /// True once the player has walked or won and both alphas have reached exactly 0. Until then
    /// Draw must keep being called so the fades can finish.
    /// </summary>
    public static bool NoLongerNeedsToBeLoaded() {
      return (BumperAndThumbstickDisplay.hasWalked || GameWorld.HasWonGame) && BumperAndThumbstickDisplay.bumperAlpha.Value == 0f && BumperAndThumbstickDisplay.walkButtonsAlpha.Value == 0f;
    }

    public static void Draw() {
      // Only the HubWorld instance with the configuration intro title shows these prompts. In any
      // other case nothing is updated or drawn.
      if (GameWorld.player == null || GameWorld.player.level == null || !(GameWorld.player.level is HubWorld) || GameWorld.player.level.levelTitle != LevelTitle.HubWorldConfigurationIntro) return;
      if (0f != GameWorld.controller.Contains(ActionType.RightTrigger) || 0f != GameWorld.controller.Contains(ActionType.LeftTrigger) || GameWorld.player.level.camera.Position.Y < 250f) BumperAndThumbstickDisplay.lastBumperPressTime = GameClock.Now;
      if (GameWorld.player.state == PlayerState.Sleeping || GameWorld.player.state == PlayerState.WakingUp) {
        BumperAndThumbstickDisplay.lastSleepingTime = GameClock.Now;
      } else if (0f != GameWorld.controller.Contains(ActionType.MoveHorizontal) || GameWorld.player.state == PlayerState.Sliding || GameWorld.player.state == PlayerState.Falling) {
        BumperAndThumbstickDisplay.hasWalked = true;
      }
      // Until the first walk this window is pushed forward every frame. After it the window
      // freezes, so the walk prompt stays eligible for only DelayAfterWalkingShowTime more.
      if (!BumperAndThumbstickDisplay.hasWalked) BumperAndThumbstickDisplay.lastWalkShowingTime = GameClock.Now + DelayAfterWalkingShowTime;
      // The trigger prompt needs the player asleep, the hub loaded, the game unwon, pausing
      // allowed, and no trigger press for DelayBeforeWalkingShowTime. Any failed condition fades
      // it out.
      if (GameWorld.player.state == PlayerState.Sleeping && HubContentManager.ContainsHubWorld() && !GameWorld.HasWonGame && GameWorld.screens.AllowPause && GameClock.Now >= BumperAndThumbstickDisplay.lastBumperPressTime + DelayBeforeWalkingShowTime) {
        if (!BumperAndThumbstickDisplay.bumperAlpha.IsTransitioning && BumperAndThumbstickDisplay.bumperAlpha.Value != 1f) {
          // An extra check against the absolute clock value. It waits until 190,000,000, or until
          // 250,000,000 when a gamepad is connected.
          long hasMousePressWait = 190000000L;
          if (PCIntegrator.IsGamePadConnected()) hasMousePressWait = 250000000L;
          if (GameClock.Now >= hasMousePressWait) BumperAndThumbstickDisplay.bumperAlpha.GoTo(1f, 1f, false, TransitionType.Cubic);
        }
      } else {
        BumperAndThumbstickDisplay.ClearBumbers();
      }
      // The walk prompt needs the trigger prompt fully gone, the player inside the walk window,
      // and DelayBeforeWalkingShowTime since the player was last sleeping or waking.
      if (BumperAndThumbstickDisplay.bumperAlpha.Value <= 0f && GameClock.Now < BumperAndThumbstickDisplay.lastWalkShowingTime && GameClock.Now >= BumperAndThumbstickDisplay.lastSleepingTime + DelayBeforeWalkingShowTime && HubContentManager.ContainsHubWorld() && !GameWorld.HasWonGame && GameWorld.screens.AllowPause) {
        if (BumperAndThumbstickDisplay.walkButtonsAlpha.Value == 0f && !BumperAndThumbstickDisplay.walkButtonsAlpha.IsTransitioning) BumperAndThumbstickDisplay.walkButtonsAlpha.GoTo(1f, 1f, false, TransitionType.Cubic);
      } else {
        BumperAndThumbstickDisplay.ClearWalkButtons();
      }
      // The alphas advance after the decisions above, so a fade started this frame already moves
      // before drawing.
      BumperAndThumbstickDisplay.bumperAlpha.Update();
      BumperAndThumbstickDisplay.walkButtonsAlpha.Update();
      // Nothing to draw when both prompts are invisible. This also skips the texture lookups
      // below.
      if (BumperAndThumbstickDisplay.bumperAlpha.Value == 0f && BumperAndThumbstickDisplay.walkButtonsAlpha.Value == 0f) return;
      if (PCIntegrator.IsUsingTouch() || (Controller.EnableTilt && PCIntegrator.HasEverTilted)) {
        if (BumperAndThumbstickDisplay.bumperAlpha.Value > 0f) {
          if (Controller.EnableTilt && PCIntegrator.HasEverTilted) {
            // tilt swings between -1 and 1. Each arrow's alpha is clamp((±tilt+1)·0.75−0.5). At
            // tilt 1 clockwise is 1 and counterclockwise is 0. Clockwise starts to show once tilt
            // passes −1/3.
            float tilt = (float)Math.Cos((double)(GameClock.Now / BumperAndThumbstickDisplay.InverseTabletRotateSpeed));
            float clockwiseAlpha = MathHelper.Clamp((tilt + 1f) * 0.5f * 1.5f - 0.5f, 0f, 1f);
            float counterClockwiseAlpha = MathHelper.Clamp((-tilt + 1f) * 0.5f * 1.5f - 0.5f, 0f, 1f);
            // The tablet rocks by up to 0.15 radians. The arrows then use 2.5 times that, up to
            // 0.375 radians, so they swing further than the tablet.
            tilt *= 0.15f;
            Vector2 tabletPosition = GameWorld.player.body.Position + BumperAndThumbstickDisplay.leftOffset * 1.25f;
            Drawer.Draw(TextureStatic.Get(ImageType.Tablet, 0), tabletPosition, TextureStatic.GetClipRectangle(ImageType.Tablet, 0), Color.White * BumperAndThumbstickDisplay.bumperAlpha.Value, tilt, TextureStatic.GetOrigin(ImageType.Tablet, 0), 0.5f, SpriteEffects.None, 0.89f);
            tilt *= 2.5f;
            Drawer.Draw(TextureStatic.Get(ImageType.ClockwiseArrows, 0), tabletPosition, TextureStatic.GetClipRectangle(ImageType.ClockwiseArrows, 0), Color.White * BumperAndThumbstickDisplay.bumperAlpha.Value * clockwiseAlpha, tilt, TextureStatic.GetOrigin(ImageType.ClockwiseArrows, 0), 0.5f, SpriteEffects.None, 0.89f);
            Drawer.Draw(TextureStatic.Get(ImageType.CounterClockwiseArrows, 0), tabletPosition, TextureStatic.GetClipRectangle(ImageType.CounterClockwiseArrows, 0), Color.White * BumperAndThumbstickDisplay.bumperAlpha.Value * counterClockwiseAlpha, tilt, TextureStatic.GetOrigin(ImageType.CounterClockwiseArrows, 0), 0.5f, SpriteEffects.None, 0.89f);
          } else {
            float handAngle = GameClock.Now / BumperAndThumbstickDisplay.InverseTabletRotateSpeed * 0.5f;
            // Maps the cosine to an angle from −π to 3π, so the hand sweeps back and forth around
            // a circle of radius 50 at a fixed offset right of the player.
            handAngle = (float)Math.Cos((double)handAngle) * 6.28318548f + 3.14159274f;
            Vector2 handPosition = GameWorld.player.body.Position + BumperAndThumbstickDisplay.rightOffset + new Vector2(120f, 80f) + RotationHelper.AngleToVector2(handAngle) * 50f;
            Drawer.Draw(TextureStatic.Get(ImageType.Hand, 0), handPosition, TextureStatic.GetClipRectangle(ImageType.Hand, 0), Color.White * BumperAndThumbstickDisplay.bumperAlpha.Value, 5.5f, TextureStatic.GetOrigin(ImageType.Hand, 0), 0.5f, SpriteEffects.None, 0.89f);
          }
        } else {
          float phase = GameClock.Now / BumperAndThumbstickDisplay.InverseHandTouchingGroundSpeed * 1.5f;
          // sin(cos²) stays between 0 and sin 1, about 0.84. The hand therefore moves from y −10
          // down to about y 70, bouncing like a tap on the ground.
          float bounce = (float)Math.Sin(Math.Cos((double)phase) * Math.Cos((double)phase));
          Vector2 handOffset = new Vector2(350f, -10f + 95f * bounce);
          Drawer.Draw(TextureStatic.Get(ImageType.Hand, 0), GameWorld.player.body.Position + BumperAndThumbstickDisplay.rightOffset + handOffset, TextureStatic.GetClipRectangle(ImageType.Hand, 0), Color.White * BumperAndThumbstickDisplay.walkButtonsAlpha.Value, 3.14159274f, TextureStatic.GetOrigin(ImageType.Hand, 0), 0.45f, SpriteEffects.None, 0.89f);
        }
      } else if (PCIntegrator.IsGamePadConnected()) {
        if (BumperAndThumbstickDisplay.bumperAlpha.Value > 0f) {
          // Gives frames 0,1,2,3 and remaps 3 to 1, so the left trigger plays 0,1,2,1.
          int triggerFrame = (int)(GameClock.Now / 1000000L % 4L);
          if (triggerFrame == 3) triggerFrame = 1;
          Drawer.Draw(TextureStatic.Get(ImageType.TriggerLeft, triggerFrame), GameWorld.player.body.Position + BumperAndThumbstickDisplay.leftOffset, TextureStatic.GetClipRectangle(ImageType.TriggerLeft, triggerFrame), Color.White * BumperAndThumbstickDisplay.bumperAlpha.Value, 0f, TextureStatic.GetOrigin(ImageType.TriggerLeft, triggerFrame), 0.5f, SpriteEffects.None, 0.89f);
          // Shifting by two gives the right trigger the opposite phase. Left 0 gives 2, left 1
          // gives 1, and left 2 gives 0.
          triggerFrame = (triggerFrame + 2) % 4;
          if (triggerFrame == 3) triggerFrame = 1;
          Drawer.Draw(TextureStatic.Get(ImageType.TriggerRight, triggerFrame), GameWorld.player.body.Position + BumperAndThumbstickDisplay.rightOffset, TextureStatic.GetClipRectangle(ImageType.TriggerRight, triggerFrame), Color.White * BumperAndThumbstickDisplay.bumperAlpha.Value, 0f, TextureStatic.GetOrigin(ImageType.TriggerRight, triggerFrame), 0.5f, SpriteEffects.None, 0.89f);
        } else {
          // Moves one thumbstick entry per 1,000,000 clock units and wraps at the array length of
          // 8.
          int thumbstickFrame = (int)(GameClock.Now / 1000000L % (long)BumperAndThumbstickDisplay.thumbstickImages.Length);
          Drawer.Draw(TextureStatic.Get(BumperAndThumbstickDisplay.thumbstickImages[thumbstickFrame]), GameWorld.player.body.Position + BumperAndThumbstickDisplay.rightOffset + new Vector2(30f, 0f), TextureStatic.GetClipRectangle(BumperAndThumbstickDisplay.thumbstickImages[thumbstickFrame], 0), Color.White * BumperAndThumbstickDisplay.walkButtonsAlpha.Value, 0f, TextureStatic.GetOrigin(BumperAndThumbstickDisplay.thumbstickImages[thumbstickFrame], 0), 0.35f, SpriteEffects.None, 0.89f);
        }
      } else if (BumperAndThumbstickDisplay.bumperAlpha.Value > 0f) {
        // The key scale pulses between 0.35 and 0.45. The right key adds π to the phase, so the
        // two keys pulse in turn.
        PCIntegrator.DrawLeftArrowKey(GameWorld.player.body.Position + BumperAndThumbstickDisplay.leftOffset, BumperAndThumbstickDisplay.bumperAlpha.Value, 0f, 0.35f + 0.05f * ((float)(Math.Cos((double)(GameClock.Now / BumperAndThumbstickDisplay.InverseBumberSpeed)) + 1.0)), SpriteEffects.None, 0.89f);
        PCIntegrator.DrawRightArrowKey(GameWorld.player.body.Position + BumperAndThumbstickDisplay.rightOffset, BumperAndThumbstickDisplay.bumperAlpha.Value, 0f, 0.35f + 0.05f * ((float)(Math.Cos((double)(3.14159274f + GameClock.Now / BumperAndThumbstickDisplay.InverseBumberSpeed)) + 1.0)), SpriteEffects.None, 0.89f);
      } else {
        // t repeats from 0 to 1 every 10,000,000 clock units. Then t·(1−t)³ peaks at t 0.25 with
        // 27/256. Multiplying by 9.481482, which is 256/27, brings that peak to 1, so the keys
        // slide out up to 20 units and ease back.
        float keyOffset = GameClock.Now / 10000000f % 1f;
        float falloff = 1f - keyOffset;
        falloff = falloff * falloff * falloff;
        keyOffset = keyOffset * falloff * 9.481482f;
        keyOffset *= 20f;
        // Half the extra width of the image for the chosen walk-left key over a small blank key,
        // scaled. This places the arrow at that key's edge.
        float arrowOffset = (TextureStatic.GetClipRectangle(PCIntegrator.GetBaseImageType(Controller.CustomWalkLeft), 0).Value.Width - TextureStatic.GetClipRectangle(ImageType.BlankKeySmall, 0).Value.Width) * 0.5f * 0.495f;
        PCIntegrator.DrawAKey(GameWorld.player.body.Position + BumperAndThumbstickDisplay.leftOffset + new Vector2(-keyOffset, 0f), BumperAndThumbstickDisplay.walkButtonsAlpha.Value, 0f, 0.45f, SpriteEffects.None, 0.89f);
        // The arrow sprites use a depth just off the key's 0.89, so they never share a depth with
        // the key they sit on.
        Drawer.Draw(TextureStatic.Get(ImageType.LeftKeyArrow), GameWorld.player.body.Position + BumperAndThumbstickDisplay.leftOffset + new Vector2(-keyOffset - arrowOffset, 0f), TextureStatic.GetClipRectangle(ImageType.LeftKeyArrow, 0), Color.White * BumperAndThumbstickDisplay.walkButtonsAlpha.Value, 0f, TextureStatic.GetOrigin(ImageType.LeftKeyArrow, 0), 0.45f, SpriteEffects.None, 0.8900001f);
        arrowOffset = (TextureStatic.GetClipRectangle(PCIntegrator.GetBaseImageType(Controller.CustomWalkRight), 0).Value.Width - TextureStatic.GetClipRectangle(ImageType.BlankKeySmall, 0).Value.Width) * 0.5f * 0.45f;
        PCIntegrator.DrawDKey(GameWorld.player.body.Position + BumperAndThumbstickDisplay.rightOffset + new Vector2(keyOffset, 0f), BumperAndThumbstickDisplay.walkButtonsAlpha.Value, 0f, 0.45f, SpriteEffects.None, 0.89f);
        Drawer.Draw(TextureStatic.Get(ImageType.RightKeyArrow), GameWorld.player.body.Position + BumperAndThumbstickDisplay.rightOffset + new Vector2(keyOffset + arrowOffset, 0f), TextureStatic.GetClipRectangle(ImageType.RightKeyArrow, 0), Color.White * BumperAndThumbstickDisplay.walkButtonsAlpha.Value, 0f, TextureStatic.GetOrigin(ImageType.RightKeyArrow, 0), 0.45f, SpriteEffects.None, 0.8900001f);
      }
    }
  }
}
