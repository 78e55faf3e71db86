/*
 * A hub object, a spinning hypercube, that toggles GameWorld.EnableDarkWorlds when the player is
 * close and presses the door or invert action or taps near it. On the bridge it ends the mirrored
 * sequence instead. Activation fades the cube out, runs a negative screen effect from 1 down to 0,
 * and flips Drawer.MirrorScreen once that effect reaches 0.5. A button hint fades in after the
 * player lingers near the cube, and a looping hum grows louder with nearness. Each frame pushes
 * the object's state, or during time backtracking pops it back.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.Audio;
using TheBridge.Audio.Enums;
using TheBridge.Clock;
using TheBridge.Effects;
using TheBridge.GameElements;
using TheBridge.Input;
using TheBridge.Input.Enums;
using TheBridge.Levels;
using TheBridge.Levels.Hub;
using TheBridge.Mathematics;
using TheBridge.Rendering;
using TheBridge.Storage;
using TheBridge.LevelObjects.SceneryObjects;

namespace TheBridge.LevelObjects.Mechanics {
  internal class DarkLevelsUnlocker : LevelObject {
    /// <summary>
    /// Static, so it is shared by all instances and kept across Reset. Each activation lengthens
    /// the linger time before the hint shows.
    /// </summary>
    private static int TimesActivated;
    /// <summary>
    /// Squared radius of about 84.9 units within which the player counts as being at the cube.
    /// </summary>
    private const float TriggerDistSq = 7200f;
    private const float DSqForRespawn = 0f;
    private readonly Animation animation;
    private readonly Aura aura;
    private readonly Vector2 buttonImageOffest;
    private readonly NegativeEffect negativeEffect;
    /// <summary>
    /// Records this object's state every frame and replays it while TimeBacktracker is active.
    /// </summary>
    private readonly HypercubeBacktrackStateManager previousStates;
    /// <summary>
    /// Opacity of the button hint, kept separate from transparency, which fades the cube itself.
    /// </summary>
    private readonly tfloat tTransparency;
    public tfloat transparency;
    public tfloat effectFactor;
    private long lastPlayerCloseTime;
    private long nextSoundPlayTime;
    private bool previouslyAtCube;
    private float smoothSoundVolumeMultiplier;
    private SoundEffectInstance sound;
    public DarkLevelsUnlocker(Level level, float layerDepth, Vector2 position) : base(level, layerDepth) {
      this.previousStates = new HypercubeBacktrackStateManager(this);
      this.animation = new Animation(position, 0f, 800000L, ImageType.Hypercube, TextureStatic.GetFrames(ImageType.Hypercube), 2147483647);
      this.animation.Start();
      this.transparency = new tfloat(1f);
      this.effectFactor = new tfloat(0f);
      this.negativeEffect = new NegativeEffect();
      EffectManager.EffectBank.Add(this.negativeEffect);
      this.nextSoundPlayTime = 0L;
      // A far-future start, so the hint wait cannot run out before the player first comes near.
      this.lastPlayerCloseTime = 9223372036794775807L;
      this.tTransparency = new tfloat(0f);
      this.previouslyAtCube = false;
      this.buttonImageOffest = new Vector2(0f, -65f);
      this.aura = new Aura(this.level, 0.309f, position);
      this.Reset();
    }

    public override void Reset() {
      base.Reset();
      this.animation.Start();
      this.nextSoundPlayTime = 0L;
      this.smoothSoundVolumeMultiplier = 0f;
      if (this.sound != null && !this.sound.IsDisposed) this.sound.Volume = 0f;
      this.previousStates.Clear();
    }

    public override void Update() {
      base.Update();
      float dist = (GameWorld.player.body.Position - this.animation.Position).LengthSquared();
      if (dist < TriggerDistSq) {
        // The linger timer starts only when the player arrives. Standing still does not reset it.
        if (!this.previouslyAtCube) this.lastPlayerCloseTime = GameClock.Now;
        this.previouslyAtCube = true;
        // Activation needs the cube fully visible and settled and no backtracking. That visibility
        // requirement also blocks a second toggle until the cube has faded back in.
        if (this.transparency.Value == 1f && !this.transparency.IsTransitioning && !TimeBacktracker.IsActive() && (GameWorld.controller.ContainsAsBool(ActionType.DoorOrInvert) || HubWorld.IsPlayerOnTheBridge() || GameWorld.controller.TouchManager.TapWithinRange(this.animation.Position, 900f))) {
          // On the bridge, reaching the cube ends the mirrored sequence and returns early. The
          // rest of Update, including the state push, is skipped for that frame.
          if (HubWorld.IsPlayerOnTheBridge()) {
            (this.level as HubWorld).theBridge.MirroredVersionEnd();
            return;
          }
          GameWorld.EnableDarkWorlds = !GameWorld.EnableDarkWorlds;
          this.transparency.GoTo(0f, 0.5f, false, TransitionType.Cubic);
          // Set jumps the effect to full strength before the fade, so every activation starts the
          // negative effect from 1.
          this.effectFactor.Set(1f); this.effectFactor.GoTo(0f, 4f, false, TransitionType.Cubic);
          this.lastPlayerCloseTime = GameClock.Now;
          DarkLevelsUnlocker.TimesActivated++;
          // Turning dark worlds on before world 1 is completed clears HasShownTopDoorOpening.
          if (GameWorld.EnableDarkWorlds && !LevelTimesManager.HasCompletedWorld(1)) HubWorld.HasShownTopDoorOpening = false;
          this.level.camera.PlaySpatialSound(true, this.animation.Position, SoundType.HypercubeActivate, 0.4f, 0f);
        }
      } else {
        this.previouslyAtCube = false;
      }
      // Fades the hint out when the player is away, when the linger time has not passed, or when
      // the hint has fully reached 1. With TryShowXButton fading it back in, a player who stays
      // near sees the hint pulse.
      if ((this.tTransparency.Value == 1f && this.previouslyAtCube) || !this.previouslyAtCube || this.lastPlayerCloseTime + 30000000 * (DarkLevelsUnlocker.TimesActivated + 1) >= GameClock.Now)
        if (!this.tTransparency.IsTransitioning)
          this.tTransparency.GoTo(0f, 1f, false, TransitionType.Cubic);
      // Grows from 250,000 at twice the trigger radius to 500,000 at three times, clamped at both
      // ends. Backtracking makes it negative.
      this.animation.Speed = ((TimeBacktracker.IsActive() ? -1 : 1) * (long)MathHelper.Clamp(250000f * (dist - TriggerDistSq) / TriggerDistSq, 250000f, 500000f));
      if (!TimeBacktracker.IsActive()) {
        // Squared distance is never negative, so a cube that has settled at 0 starts fading back
        // in right away.
        if (dist >= DSqForRespawn && this.transparency.Value == 0f && !this.transparency.IsTransitioning) this.transparency.GoTo(1f, 0.5f, false, TransitionType.Cubic);
        this.transparency.Update();
      }
      this.animation.Update();
      TryShowXButton();
      this.effectFactor.Update();
      this.negativeEffect.Factor = this.effectFactor.Value;
      this.UpdateSound();
      // The mirror flip waits until the effect has fallen to 0.5, midway through the fade, and
      // follows the new EnableDarkWorlds value.
      if (GameWorld.EnableDarkWorlds) {
        if (this.effectFactor.Value != 0f && (this.effectFactor.Value <= .5f) && !Drawer.MirrorScreen) Drawer.MirrorScreen = true;
      } else {
        if (this.effectFactor.Value != 0f && (this.effectFactor.Value <= .5f) && Drawer.MirrorScreen) Drawer.MirrorScreen = false;
      }
      if (!TimeBacktracker.IsActive()) {
        this.previousStates.Push();
      } else {
        this.previousStates.PopAndSet();
      }
    }

    private void UpdateSound() {
      float volume = 0f;
      // Ramps up by 0.01 per update after Reset, reaching full after 100 updates, so the hum fades
      // in.
      if (this.smoothSoundVolumeMultiplier < 1f) {
        this.smoothSoundVolumeMultiplier += .01f;
        this.smoothSoundVolumeMultiplier = Math.Min(this.smoothSoundVolumeMultiplier, 1f);
      }
      if (!TimeBacktracker.IsActive() && !HubWorld.IsPlayerOnTheBridge()) {
        float dist = (this.animation.Position - GameWorld.player.body.Position).LengthSquared();
        // Audible inside a squared distance of 24000, about 155 units, and capped at 0.85.
        volume = MathHelper.Clamp((24000f - dist) / 24000f, 0f, 1f) * .85f * this.smoothSoundVolumeMultiplier;
        if (volume > 0f && GameClock.Now >= this.nextSoundPlayTime) {
          Vector2 position = this.animation.Position;
          float overallVolume = volume * this.level.camera.GetRelativeVolume(ref position);
          AudioManager.SoundInformation? temp = null;
          if (overallVolume > 0f) {
            temp = GameWorld.audioManager.PlaySound(true, SoundType.Hypercube, overallVolume, 0f, this.level.camera.GetHorizontalPan(ref position));
          }
          if (temp.HasValue) {
            // The next copy is queued at 94% of the clip's TimeSpan ticks, so playbacks overlap
            // slightly. If nothing played, it retries after 10,000,000.
            this.nextSoundPlayTime = GameClock.Now + (long)(temp.Value.SoundEffect.Duration.Ticks * 0.94f);
            this.sound = temp.Value.SoundEffectInstance;
          } else {
            this.nextSoundPlayTime = GameClock.Now + 10000000L;
          }
        }
      }
      // Backtracking, the bridge, or a faded cube leaves volume at 0. The newest instance still
      // playing is then silenced, not stopped.
      volume *= this.transparency.Value;
      if (this.sound != null && !this.sound.IsDisposed) {
        Vector2 position2 = this.animation.Position;
        this.sound.Volume = volume * this.level.camera.GetRelativeVolume(ref position2);
        this.sound.Pan = this.level.camera.GetHorizontalPan(ref position2);
      }
    }

    public void TryShowXButton() {
      // The wait is 30,000,000 times the activation count plus one. After two activations that is
      // 90,000,000.
      if (this.lastPlayerCloseTime + 30000000 * (DarkLevelsUnlocker.TimesActivated + 1) < GameClock.Now)
        if (this.previouslyAtCube && !this.tTransparency.IsTransitioning && this.tTransparency.Value != 1f)
          this.tTransparency.GoTo(1f, 2f, false, TransitionType.Cubic);
      this.tTransparency.Update();
    }

    public override void Draw() {
      base.Draw();
      if (!HubWorld.IsPlayerOnTheBridge()) {
        // Drawn just above the cube's depth and faded by both the hint and the cube opacity.
        PCIntegrator.DrawAOrW(this.animation.Position + this.buttonImageOffest, this.tTransparency.Value * this.transparency.Value, 0f, 0.7f, this.LayerDepth + 0.0001f);
      }
      this.animation.Draw(this.transparency.Value, 0.5f, this.LayerDepth);
      this.aura.Draw(Vector2.Zero, this.transparency.Value);
      if (!HubWorld.IsPlayerOnTheBridge()) {
        HubWorld hubWorld = level as HubWorld;
        // With the fake tree enabled, a second cube and aura are drawn shifted by −Warp1Offset.
        if (hubWorld != null && hubWorld.enableFakeTree) {
          this.animation.Draw(-HubWorld.Warp1Offset, this.transparency.Value, 0.5f, this.LayerDepth);
          this.aura.Draw(-HubWorld.Warp1Offset, this.transparency.Value);
        }
      }
      else {
        if (this.animation.Position.Y > 0f) {
          if (this.level != null && this.level.camera != null && this.level.camera.IsInRange(ref this.animation.Position)) {
            for (int i = 0; i < 25; i++) {
              // Twenty-five rubble pieces turn in alternating directions, at 1.05 up to 2.25 times
              // the backtrack clock rate. Pieces with i % 4 of 0 or 1 are drawn at depth 0.4 and
              // the rest just behind the cube.
              Drawer.Draw(TextureStatic.Get(ImageType.FinaleHypercubeRubble, i), this.animation.Position, TextureStatic.GetClipRectangle(ImageType.FinaleHypercubeRubble, i), Color.White * this.transparency.Value, (i % 2 == 0 ? 1 : -1) * (1f + (i + 1) * .05f) * (GameClock.BacktrackNow / 19345678f), TextureStatic.GetOrigin(ImageType.FinaleHypercubeRubble, i), 0.5f, SpriteEffects.None, i % 4 <= 1 ? .4f + i * 0.00001f : LayerDepth + 0.00001f * i);
            }
          }
        }
      }
    }
  }
}
