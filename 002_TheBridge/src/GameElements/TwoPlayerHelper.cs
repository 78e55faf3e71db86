/*
 * Runs a second, mirrored player alongside GameWorld.player and enforces the rules that bind the
 * two. Each frame, Update sends the mirrored player through the level's gravity regions, death
 * balls, fall regions, buttons, keys and goals. It does this by pointing each object's
 * targetPlayer at mirroredPlayer, calling its Update, and pointing it back. Keys and doors only
 * work when both players act together, and the players touching ends the level; as they get closer
 * they also cause a growl, rumble and camera shake. Frame states are pushed for time backtracking
 * and popped while it runs. CreateMirroredPlayer must run before Reset or Update, since both
 * dereference mirroredPlayer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using System.Collections.Generic;
using TheBridge.Audio;
using TheBridge.Audio.Enums;
using TheBridge.Cameras;
using TheBridge.Clock;
using TheBridge.LevelObjects.Gravity;
using TheBridge.LevelObjects.Mechanics;
using TheBridge.LevelObjects.Mechanics.Enums;
using TheBridge.LevelObjects.PhysicalObjects;
using TheBridge.LevelObjects.Platforms.Death;
using TheBridge.Levels;
using TheBridge.Mathematics;
using TheBridge.Screens;
using FarseerPhysics.Dynamics;

namespace TheBridge.GameElements
{
    internal class TwoPlayerHelper
    {
        public static bool HasEverShowedTwoKeyPopup = false;
        /// <summary>
        /// Set by the constructor to the most recently constructed helper.
        /// </summary>
        public static TwoPlayerHelper Instance;

        /// <summary>
        /// These level-object lists are public and filled outside this class; each frame their
        /// updates are run again against mirroredPlayer.
        /// </summary>
        public List<DeathBall> balls;
        public List<Button> buttons;
        public List<FallToInfinityRegion> f2is;
        public List<GravityInverterRegion> girs;
        public List<Goal> goals;
        /// <summary>
        /// Latches once both doors open together, so the level transition runs only once per
        /// attempt.
        /// </summary>
        public bool hasSimultaneouslyEnteredDoor;
        public List<Key> keys;
        /// <summary>
        /// Throttling timestamps for popups and sounds, all zeroed by Reset.
        /// </summary>
        public long lastNoSingleEntryPopupTime;
        public long lastNoSingleKeyPickupTime;
        public long lastSingleKeyPickupTime;
        public Player mirroredPlayer;
        public long nextDoorErrorSoundTime;
        /// <summary>
        /// Counts Reset calls. While the count is exactly 1, drawing the mirrored player waits for
        /// the cinematics threshold.
        /// </summary>
        public int numberOfMirroredWorldResets;
        public List<Player> players;

        //Cinematics
        private readonly float drawCinematicsPercentageDone;
        private SoundEffectInstance growlingSound;
        private long nextGrowlSoundPlayTime;
        private readonly bool detectPlayerTouch;
        /// <summary>
        /// Recorded frame states, pushed during normal play and popped while TimeBacktracker is
        /// active.
        /// </summary>
        private readonly TwoPlayerBacktrackStateManager previousStates;
        private float mirroredPlayerInitialLayerDepth;
        /// <summary>
        /// Spawn pose recorded by CreateMirroredPlayer and restored by every Reset.
        /// </summary>
        private Vector2 mirroredPlayerInitialPosition;
        private float mirroredPlayerInitialRotation;

        public TwoPlayerHelper(Level level, float drawCinematicsPercentageDone, bool detectPlayerTouch)
        {
            this.detectPlayerTouch = detectPlayerTouch;
            this.drawCinematicsPercentageDone = drawCinematicsPercentageDone;

            girs = new List<GravityInverterRegion>();
            players = new List<Player>();
            keys = new List<Key>();
            balls = new List<DeathBall>();
            goals = new List<Goal>();
            f2is = new List<FallToInfinityRegion>();
            buttons = new List<Button>();

            numberOfMirroredWorldResets = 0;

            previousStates = new TwoPlayerBacktrackStateManager(level.camera);
            Instance = this;
        }

        /// <summary>
        /// Restores per-attempt state and returns the mirrored player to its recorded spawn pose.
        /// </summary>
        public void Reset(Level level)
        {
            level.IgnorePlayerInversionForCamera = true;

            lastNoSingleEntryPopupTime = 0;
            nextDoorErrorSoundTime = 0;
            hasSimultaneouslyEnteredDoor = false;

            lastNoSingleKeyPickupTime = 0;
            lastSingleKeyPickupTime = 0;

            numberOfMirroredWorldResets++;

            mirroredPlayer.Reset(level, mirroredPlayerInitialLayerDepth, mirroredPlayerInitialRotation, mirroredPlayerInitialPosition, GravityPlane.Normal);
            mirroredPlayer.LayerDepth = mirroredPlayerInitialLayerDepth; //Brute force, there must be a trick or something to avoid this...

            nextGrowlSoundPlayTime = 0;
            growlingSound = null;

            previousStates.Clear();

            // From the second reset on, the mirrored player is drawn at once instead of waiting
            // for cinematics.
            if (numberOfMirroredWorldResets > 1)
            {
                mirroredPlayer.StartDrawing();
            }
        }

        /// <summary>
        /// Fills players with the main player at index 0 and the mirrored one at index 1;
        /// ManageTwoKeyPickup depends on that order.
        /// </summary>
        public void CreateMirroredPlayer(Level level, float layerDepth, float rotation,
                              Vector2 position)
        {
            mirroredPlayerInitialPosition = position;
            mirroredPlayerInitialRotation = rotation;
            mirroredPlayerInitialLayerDepth = layerDepth;

            level.DynamicBodies.Add(mirroredPlayer = new Player());
            mirroredPlayer.Reset(level, layerDepth, rotation, position, GravityPlane.Normal);

            players.Add(GameWorld.player);
            players.Add(mirroredPlayer);
        }

        /// <summary>
        /// Key rules run before the keys update, so CanBePickedUp is current. Goals update with the
        /// mirrored player before ManageDoorEntry reads HasBeenOpened.
        /// </summary>
        public void Update(Level level, bool playerInvertedBefore)
        {
            ManageSpecialPlayerDrawingAndMovement();

            LetAllGIRsCheckForMirroredPlayer(level, playerInvertedBefore);

            UpdateBallsUsingSpecialPlayer();
            UpdateF2IsUsingSpecialPlayer();
            MaintainButtonHacksForSpecialPlayer();

            if (detectPlayerTouch)
            {
                MakeSureTwoPlayersCantTouch();
                TryPlayCloseSound();
            }

            ManageTwoKeyPickup();
            UpdateKeysUsingSpecialPlayer();
            EnableDoorsToAcceptSpecialPlayer();
            ManageDoorEntry(level);

            // While time runs backwards, recorded states are popped and applied; otherwise the
            // current frame is pushed.
            if (TimeBacktracker.IsActive())
            {
                previousStates.PopAndSet();
            }
            else
            {
                previousStates.Push();
            }
        }

        public void TryPlayCloseSound()
        {
            var growlVolume = 0f;
            if (!TimeBacktracker.IsActive() && GameWorld.player.body.Inverted == mirroredPlayer.body.Inverted &&
                GameWorld.player.state != PlayerState.Dying && mirroredPlayer.state != PlayerState.Dying)
            {
                var distance =
                 (GameWorld.player.body.Position - mirroredPlayer.body.Position).LengthSquared();

                // Volume falls linearly with squared distance. For example, a squared distance of
                // 15000 gives (30000-15000)/30000 = 0.5, times 0.75 = 0.375, and 30000 or more
                // (about 173 units) gives 0.
                growlVolume = MathHelper.Clamp((30000 - distance) / 30000f, 0, 1) * 0.75f;

                if (growlVolume > 0
                 && GameClock.Now >= nextGrowlSoundPlayTime)
                {
                    var midPoint = (GameWorld.player.body.Position + mirroredPlayer.body.Position) / 2f;

                    var soundInfo = GameWorld.audioManager
                     .PlaySound(true, SoundType.MenaceGrowl,
                            growlVolume * mirroredPlayer.level.camera.GetRelativeVolume(ref midPoint),
                            0.5f, mirroredPlayer.level.camera.GetHorizontalPan(ref midPoint));

                    if (soundInfo.HasValue)
                    {
                        // GameClock.Now is counted in the same ticks as Duration.Ticks. The next
                        // growl is due after 47.5% of the clip, so growls overlap.
                        nextGrowlSoundPlayTime = GameClock.Now
                         + (long)(soundInfo.Value.SoundEffect.Duration.Ticks * 0.5f * 0.95f);
                        growlingSound = soundInfo.Value.SoundEffectInstance;
                    }
                    else
                    {
                        // If no sound played, the next attempt waits 10000000 ticks, one second.
                        nextGrowlSoundPlayTime = GameClock.Now + 10000000;
                    }
                }
            }

            // Runs every frame, so an existing growl follows the midpoint. It drops to zero volume
            // once the conditions above fail, for example when the players separate or switch
            // gravity sides.
            if (growlingSound != null && !growlingSound.IsDisposed)
            {
                var midPoint = (GameWorld.player.body.Position + mirroredPlayer.body.Position) / 2f;

                growlingSound.Volume = growlVolume * mirroredPlayer.level.camera.GetRelativeVolume(ref midPoint);
                growlingSound.Pan = mirroredPlayer.level.camera.GetHorizontalPan(ref midPoint);
            }
        }

        public void MaintainButtonHacksForSpecialPlayer()
        {
            for (var i = 0; i < buttons.Count; i++)
            {
                var button = buttons[i];

                var wasStatic = button.body.IsStatic;
                // The button's Update runs only when the mirrored player changed its static state,
                // so the change takes effect.
                button.SetButtonStaticIfPlayerIsNearAndAngled(mirroredPlayer);
                if (wasStatic != button.body.IsStatic)
                {
                    button.Update();
                }
            }
        }

        public void ManageDoorEntry(Level level)
        {
            // Reads goals 0 and 1, so the level needs at least two goals.
            var numberHasOpened = (goals[0].HasBeenOpened ? 1 : 0) + (goals[1].HasBeenOpened ? 1 : 0);
            // When only one door opened, both are closed again. The error sound plays at most once
            // a second and the popup at most once per 150000000 DTNow units. The timestamp
            // advances even while backtracking, so a skipped popup is not shown later.
            if (numberHasOpened == 1)
            {
                goals[0].HasBeenOpened = false;
                goals[1].HasBeenOpened = false;

                if (GameClock.Now >= nextDoorErrorSoundTime)
                {
                    GameWorld.audioManager.PlaySound(false, SoundType.DoorError, 0.75f, -1f, 0f);
                    nextDoorErrorSoundTime = GameClock.Now + 10000000;
                }

                if (GameClock.DTNow > lastNoSingleEntryPopupTime + 150000000)
                {
                    lastNoSingleEntryPopupTime = GameClock.DTNow;
                    if (!TimeBacktracker.IsActive())
                    {
                        var phrases = new List<Phrase>();
                        var positions = new List<Vector2>();

                        phrases.Add(Phrase.EnterDoorErrorSimultaneous);
                        positions.Add(new Vector2(960, 930));

                        GameWorld.screens.Play(new TextOverlayScreen(TextOverlayScreen.ConvertPhraseListToStringList(phrases), positions, 100000000, false));
                    }
                }
            }
            else if (numberHasOpened == 2)
            { //Enter Door, player 2

                // Runs once: both players stop and enter at the same time, and both doors share
                // one enter time.
                if (!hasSimultaneouslyEnteredDoor)
                {
                    hasSimultaneouslyEnteredDoor = true;

                    goals[0].nextLevel = LevelManager.GetNextLevel(level.levelTitle);
                    LevelManager.NextLevel = LevelManager.GetNextLevel(level.levelTitle);

                    GaussianSmoothing.SetFadeOut(0.75f);
                    LevelManager.TryFadeMusic(level.levelTitle);

                    GameWorld.player.state = PlayerState.EnteringDoorway;
                    GameWorld.player.body.LinearVelocity = Vector2.Zero;

                    mirroredPlayer.state = PlayerState.EnteringDoorway;
                    mirroredPlayer.body.LinearVelocity = Vector2.Zero;

                    goals[0].enterDoorTime = GameClock.DTNow;
                    goals[1].enterDoorTime = GameClock.DTNow;

                    GameWorld.audioManager.PlaySound(false, SoundType.DoorEnter, 1f);
                }
            }
        }

        public void EnableDoorsToAcceptSpecialPlayer()
        {
            for (var i = 0; i < goals.Count; i++)
            {
                var goal = goals[i];

                // The goal sees the mirrored player for one Update, then goes back to
                // GameWorld.player. The same swap is used for keys, balls, fall regions and
                // gravity regions below.
                goal.targetPlayer = mirroredPlayer;
                goal.Update();
                goal.targetPlayer = GameWorld.player;
            }
        }

        public void UpdateKeysUsingSpecialPlayer()
        {
            for (var i = 0; i < keys.Count; i++)
            {
                var key = keys[i];

                key.targetPlayer = mirroredPlayer;
                key.Update();
                key.targetPlayer = GameWorld.player;
            }
        }

        public void UpdateBallsUsingSpecialPlayer()
        {
            for (var i = 0; i < balls.Count; i++)
            {
                var deathBall = balls[i];

                deathBall.targetPlayer = mirroredPlayer;
                deathBall.Update();
                deathBall.targetPlayer = GameWorld.player;
            }
        }

        public void UpdateF2IsUsingSpecialPlayer()
        {
            for (var i = 0; i < f2is.Count; i++)
            {
                var f2i = f2is[i];

                f2i.targetPlayer = mirroredPlayer;
                f2i.Update();
                f2i.targetPlayer = GameWorld.player;
            }
        }

        public void LetAllGIRsCheckForMirroredPlayer(Level level, bool playerInvertedBefore)
        {
            // Captured before the GIR updates so the loop can tell whether they flipped the
            // mirrored player; the caller passes the main player's earlier state.
            var mirroredPlayerInvertedBefore = mirroredPlayer.body.Inverted;
            for (var i = 0; i < girs.Count; i++)
            {
                var gir = girs[i];

                gir.targetPlayer = mirroredPlayer;
                gir.Update();
                gir.targetPlayer = GameWorld.player;
            }

            // The GIR updates always run, but the camera logic is skipped while backtracking.
            if (!TimeBacktracker.IsActive())
            {
                var mirroredPlayerInverted = !(mirroredPlayerInvertedBefore == mirroredPlayer.body.Inverted);
                var playerInverted = !(playerInvertedBefore == GameWorld.player.body.Inverted);

                // Toggles the camera when both players flipped, or when they now differ and
                // exactly one flipped. For example, both start normal and only the main player
                // inverts, so the camera toggles.
                if ((mirroredPlayerInverted && playerInverted) ||
                    ((GameWorld.player.body.Inverted != mirroredPlayer.body.Inverted) &&
                     (mirroredPlayerInverted ^ playerInverted)))
                {
                    level.camera.FlipCameraRotation = !level.camera.FlipCameraRotation;
                }

                // When both share a side, the flip is forced to match that side, overriding the
                // toggle.
                if (GameWorld.player.body.Inverted == mirroredPlayer.body.Inverted)
                {
                    level.camera.FlipCameraRotation = GameWorld.player.body.Inverted;
                }
            }
        }
        public void ManageSpecialPlayerDrawingAndMovement()
        {
            // The mirrored player may move only while the main player can.
            mirroredPlayer.AllowMovement = GameWorld.player.CanMove();

            if (!mirroredPlayer.canBeginDrawingPlayer)
            {
                if (numberOfMirroredWorldResets != 1 || mirroredPlayer.level.camera.cinematics.GetPercentageDone() > drawCinematicsPercentageDone)
                {
                    mirroredPlayer.StartDrawing();
                }
            }
        }

        public void MakeSureTwoPlayersCantTouch()
        {
            // Only players on the same gravity side can touch or shake the camera.
            if (mirroredPlayer.body.Inverted == GameWorld.player.body.Inverted)
            {
                var distance =
                 (mirroredPlayer.body.Position - GameWorld.player.body.Position).LengthSquared();

                // Being closer than 65 units ends the level with PlayerTouchPlayer, unless
                // backtracking.
                if (distance < 65f * 65f)
                {
                    if (!TimeBacktracker.IsActive())
                    {
                        LevelOverScreen.Scenerio = LevelResetScenerio.PlayerTouchPlayer;
                        GameWorld.screens.Add(new LevelOverScreen());
                    }
                }
                else
                {
                    // Intensity rises linearly from 0 at 240 units to 0.6 at 65. For example, a
                    // distance of 150 gives (57600-22500)/(57600-4225) ≈ 0.658, times 0.6 ≈ 0.39.
                    var intensity = MathHelper.Clamp((240f * 240f - distance) / (240f * 240f - 65f * 65f), 0, 1) * 0.6f;
                    if (intensity > 0)
                    {
                        if (!TimeBacktracker.IsActive())
                        {
                            GameWorld.controller.Rumble(intensity * 0.3f, intensity * 0.3f, 2500000);
                        }

                        var rotationStrength = intensity * MathHelper.PiOver4 * 0.006f;
                        intensity *= 5f;

                        // Each axis gets a uniform random offset in [-5·intensity, 5·intensity),
                        // and rotation is treated the same way with rotationStrength.
                        CameraShaker.PositionDisplacement.X =
                         (float)(mirroredPlayer.level.random.NextDouble() * 2 * intensity - intensity);
                        CameraShaker.PositionDisplacement.Y =
                         (float)(mirroredPlayer.level.random.NextDouble() * 2 * intensity - intensity);

                        CameraShaker.RotationDisplacement =
                         (float)(mirroredPlayer.level.random.NextDouble() * 2 * rotationStrength - rotationStrength);
                    }
                    else
                    {
                        // Beyond 240 units the shake values are cleared.
                        CameraShaker.ResetValues();
                    }
                }
            }
        }

        public void ManageTwoKeyPickup()
        {
            var countOfKeysInVicinity = 0;
            bool player1InVicinity = false, player2InVicinity = false;

            for (var i = 0; i < keys.Count; i++)
            {
                var key = keys[i];

                var anyPlayerClose = false;
                for (var playerIndex = 0; playerIndex < players.Count; playerIndex++)
                {
                    var player = players[playerIndex];

                    // A key counts once if it is enabled and some player on its gravity side is
                    // within √8500 ≈ 92 units of it, measured between drawn positions. Only the
                    // first close player is credited, index 0 before index 1.
                    if (key.body.Inverted == player.body.Inverted &&
                        ((player.body.Position + player.GetDrawOffset() - (key.body.Position + key.drawOffset)).LengthSquared() < 8500f &&
                        key.body.Enabled))
                    {

                        if (playerIndex == 0)
                        {
                            player1InVicinity = true;
                        }
                        else if (playerIndex == 1)
                        {
                            player2InVicinity = true;
                        }

                        anyPlayerClose = true;
                        break;
                    }
                }

                if (anyPlayerClose)
                {
                    countOfKeysInVicinity++;
                }
            }

            // A count of exactly one means one player is at a key, or both players share a single
            // key.
            if (countOfKeysInVicinity == 1)
            {
                //Show the error
                if (!HasEverShowedTwoKeyPopup ||
                 (GameClock.DTNow > lastNoSingleKeyPickupTime + 200000000
               && GameClock.DTNow > lastSingleKeyPickupTime + 30000000))
                {
                    // The first popup shows at once. Later ones need 200000000 DTNow units since
                    // the last popup and the count held at exactly one for 30000000 units, because
                    // any frame with a different count refreshes lastSingleKeyPickupTime.
                    lastNoSingleKeyPickupTime = GameClock.DTNow;
                    if (!TimeBacktracker.IsActive())
                    {
                        HasEverShowedTwoKeyPopup = true;
                        var phrases = new List<Phrase>();
                        var positions = new List<Vector2>();

                        phrases.Add(Phrase.PickUpKeyErrorSimultaneous);
                        positions.Add(new Vector2(960, 930));

                        GameWorld.screens.Play(new TextOverlayScreen(TextOverlayScreen.ConvertPhraseListToStringList(phrases), positions, 70000000, false));
                    }
                }
            }
            else
            {
                lastSingleKeyPickupTime = GameClock.DTNow;
            }

            // Pickup needs exactly two keys near, with each player credited. Two players at the
            // same key credit only player 0, so pickup stays off.
            if (countOfKeysInVicinity == 2 && player1InVicinity && player2InVicinity)
            {
                // Text overlays begin fading while the first key has not been picked up yet.
                if (keys.Count > 0 && !keys[0].HasBeenPickedUp)
                {
                    for (var i = 0; i < GameWorld.screens.Count; i++)
                    {
                        var screen = GameWorld.screens[i];
                        if (screen is TextOverlayScreen)
                        {
                            screen.BeginFadeOut();
                        }
                    }
                }

                for (var i = 0; i < keys.Count; i++)
                {
                    var key = keys[i];
                    key.CanBePickedUp = true;
                    key.ForceCloseDistance = true;
                }
            }
            else
            {
                // In every other case all keys are locked again, so pickup is decided anew each
                // frame.
                for (var i = 0; i < keys.Count; i++)
                {
                    var key = keys[i];
                    key.CanBePickedUp = false;
                    key.ForceCloseDistance = false;
                }
            }
        }
    }
}
