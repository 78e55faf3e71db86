/*
 * Plays the game's music through MediaPlayer and its sound effects through SoundEffect, as a
 * GameComponent whose Update runs every frame. Songs go into their own ContentManager, so loading
 * a new song unloads the old one; SongPlay then starts it and fades the music multiplier from 0 up
 * through a tfloat transition that Update reads each frame. Effects are asked for by SoundType,
 * mapped (sometimes at random among variants) to a SpecialSoundType slot in the sounds table, and
 * played either fire-and-forget or as tracked instances in a 64-slot pool that Update frees once
 * they stop. LoadAllSounds fills the table on a background thread and creates the
 * ReversedAudioManager, which supplies sounds for empty slots.
 */
#region

using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using TheBridge.Audio.Enums;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.Mathematics;

#endregion

namespace TheBridge.Audio
{
    internal class AudioManager : GameComponent
    {
        #region Private Fields

        /// <summary>
        /// Size of the playingSounds pool; once all slots hold live instances, a tracked request
        /// gets null back from CreateSoundInstance.
        /// </summary>
        private const int MaxSounds = 64;
        public static float DefaultAudioVolume = 0.8f;
        /// <summary>
        /// Shares LevelContent's service provider and root directory but is a separate manager, so
        /// the Unload in LoadSong drops only the song and leaves level assets loaded.
        /// </summary>
        private readonly ContentManager songContent;
        /// <summary>
        /// Last nonzero music multiplier. FadeSong overwrites it with the current multiplier before
        /// a fade, Update refreshes it whenever no fade runs and the multiplier is nonzero, and
        /// SongPlay fades back up to it.
        /// </summary>
        public float PauseMusicVolumeBackup = 0.8f;
        /// <summary>
        /// Drawn once per GetFileName call to pick among sound variants.
        /// </summary>
        private readonly Random random = new Random();
        /// <summary>
        /// Indexed by (int)SpecialSoundType; a slot stays null until LoadSound fills it, and
        /// PlaySound treats null as "try the reversed manager".
        /// </summary>
        private readonly SoundEffect[] sounds = new SoundEffect[82]; // hardcoded sound max amounts

        #endregion

        #region Public Properties

        /// <summary>
        /// Name of the loaded song; LoadSong compares against it to skip reloading the same song.
        /// </summary>
        public string CurrentSong;
        /// <summary>
        /// Base music volume; Update multiplies it by the fade, backtrack and menu factors and
        /// clamps the product to 0..1 before handing it to MediaPlayer.
        /// </summary>
        public float MusicVolume;
        /// <summary>
        /// Fade factor, copied from musicVolumeTransition by Update while a transition runs.
        /// </summary>
        public float MusicVolumeMultiplier;

        /// <summary>
        /// Entering the mode saves SoundEffect.MasterVolume and forces it to 1; leaving restores
        /// the saved value. While on, SoundVolume reads and writes the saved value and PlaySound
        /// scales each volume by it, so effects still follow the setting. Setting the same value
        /// again does nothing, so the saved volume is never overwritten with 1.
        /// </summary>
        public bool IsInBridgeMusicMode
        {
            get { return isInBridgeMusicMode; }
            set
            {
                if (value != isInBridgeMusicMode)
                {
                    if (value) { previousMasterSoundVolume = SoundEffect.MasterVolume; SoundEffect.MasterVolume = 1f; } else { SoundEffect.MasterVolume = previousMasterSoundVolume; }

                    isInBridgeMusicMode = value;
                }
            }
        }

        /// <summary>
        /// Cubic transition driven by FadeSong's GoTo and advanced once per Update.
        /// </summary>
        private readonly tfloat musicVolumeTransition = new tfloat(-1f);
        /// <summary>
        /// Tracked instances; a null slot is free.
        /// </summary>
        private readonly SoundEffectInstance[] playingSounds = new SoundEffectInstance[MaxSounds];
        private float previousMasterSoundVolume;
        private bool isInBridgeMusicMode;
        private float menuMusicVolumeMultiplier = 1f;
        /// <summary>
        /// Starts at -1 so the first Update always differs and writes MediaPlayer.Volume, since the
        /// clamped volume is never negative.
        /// </summary>
        private float previousMusicVolume = -1;
        private Song currentSong;
        /// <summary>
        /// Cleared by SongPlay, StopSong, and by Update when MediaPlayer reports Stopped.
        /// </summary>
        private bool isMusicPaused;
        /// <summary>
        /// While true, SongPlay ignores calls; LoadSong and StopSong reset it so the next SongPlay
        /// starts the song.
        /// </summary>
        public bool isPlayingLoadedSong;
        /// <summary>
        /// Null until the loading thread creates it; until then PlaySound cannot fall back and
        /// Update skips it.
        /// </summary>
        public ReversedAudioManager reversedAudioManager;
        /// <summary>
        /// Guards PauseSounds and UnpauseSounds so repeated calls do nothing.
        /// </summary>
        private bool soundsArePaused;
        /// <summary>
        /// Ramped by 0.05 per Update toward 0 while time backtracking is active and no menu pauses
        /// time, and toward 1 otherwise.
        /// </summary>
        public float TimeBacktrackMusicVolumeMulitplier = 1f;

        #endregion

        #region Constructors

        public AudioManager(Game game) : base(game)
        {
            songContent = new ContentManager(GameWorld.LevelContent.ServiceProvider, GameWorld.LevelContent.RootDirectory);
            isPlayingLoadedSong = false;
            MusicVolumeMultiplier = 1f;
            // The field already starts false, so this setter call does not touch
            // SoundEffect.MasterVolume.
            IsInBridgeMusicMode = false;
        }

        #endregion

        #region Prop

        #region Public Properties

        /// <summary>
        /// In bridge mode the real MasterVolume is pinned at 1, so this property reads and writes
        /// the saved value instead; either way the stored value is clamped to 0..1.
        /// </summary>
        public float SoundVolume
        {
            get { return IsInBridgeMusicMode ? previousMasterSoundVolume : SoundEffect.MasterVolume; }
            set
            {
                if (IsInBridgeMusicMode) { previousMasterSoundVolume = MathHelper.Clamp(value, 0, 1); } else { SoundEffect.MasterVolume = MathHelper.Clamp(value, 0, 1); }
            }
        }

        #endregion

        #endregion

        #region Public Methods

        /// <summary>
        /// Reloads only when the name differs from CurrentSong; a null name always reloads. The old
        /// song is unloaded first so only one song is held, and a null or empty path leaves
        /// currentSong null. Any exception is swallowed; if Load throws, the old song is already
        /// unloaded while CurrentSong and isPlayingLoadedSong keep their old values.
        /// </summary>
        public void LoadSong(string songName, string songPath)
        {
            try
            {
                if (songName == null || !songName.Equals(CurrentSong))
                {
                    //Try unloading music
                    songContent.Unload();

                    GC.Collect();

                    if (string.IsNullOrEmpty(songPath)) { currentSong = null; } else { currentSong = songContent.Load<Song>(songPath); }

                    // More music unloading
                    GC.Collect();
                    CurrentSong = songName;

                    // Lets the next SongPlay start the newly loaded song.
                    isPlayingLoadedSong = false;
                }
            } catch { }
        }

        /// <summary>
        /// Replaces whatever the slot held; loads from SharedContent, so LoadSong's Unload does not
        /// drop effects.
        /// </summary>
        public void LoadSound(SpecialSoundType soundName, string soundPath)
        {
            sounds[(int) soundName] = GameWorld.SharedContent.Load<SoundEffect>(soundPath);
        }

        /// <summary>
        /// songName only gates the call: a null name does nothing and an empty name just stops the
        /// music, while any other name plays currentSong, the song LoadSong loaded. Once started,
        /// later calls are ignored until LoadSong or StopSong reset isPlayingLoadedSong.
        /// </summary>
        public void SongPlay(string songName, bool loop)
        {
            if (songName != null && !isPlayingLoadedSong)
            {
                isPlayingLoadedSong = true;
                if (currentSong != null || string.IsNullOrEmpty(songName))
                {
                    try { MediaPlayer.Stop(); } catch { }
                }

                isMusicPaused = false;

                if (!string.IsNullOrEmpty(songName)) { try { MediaPlayer.IsRepeating = loop; MediaPlayer.Play(currentSong); } catch { } }

                // Fade to default
                MusicVolumeMultiplier = 0f;
                // Example: with a backup of 0.8, the multiplier drops to 0 and FadeSong(0.8, 4)
                // stores 0 as the backup, then fades up to 0.8 over 4 seconds; Update then sets
                // the backup back from the rising multiplier.
                FadeSong(PauseMusicVolumeBackup, 4);
            }
        }

        public void StopSong()
        {
            // Does nothing when no song is loaded; otherwise stops playback if it is running and
            // clears both flags so SongPlay can start again.
            if (currentSong != null) { try { if (MediaPlayer.State != MediaState.Stopped) { MediaPlayer.Stop(); } } catch { } isMusicPaused = false; isPlayingLoadedSong = false; }
        }

        public void FadeSong(float targetVolume, float seconds)
        {
            // Captures the multiplier before the fade so a later fade can return to it.
            PauseMusicVolumeBackup = MusicVolumeMultiplier;
            musicVolumeTransition.GoTo(targetVolume, seconds, true, TransitionType.Cubic);
        }

        /// <summary>
        /// Shorthand overloads: volume 1, pitch 0, pan 0, no loop.
        /// </summary>
        public SoundInformation? PlaySound(bool returnObject, SoundType soundType) { return PlaySound(returnObject, soundType, 1f, 0f, 0f); }

        public SoundInformation? PlaySound(bool returnObject, SoundType soundType, float volume)
        {
            return PlaySound(returnObject, soundType, volume, 0f, 0f);
        }

        public SoundInformation? PlaySound(bool returnObject, SoundType soundName, float volume, float pitch, float pan)
        {
            return PlaySound(returnObject, soundName, volume, pitch, pan, false);
        }

        /// <summary>
        /// Resolves the SoundType to a table slot, falls back to the reversed manager when the slot
        /// is empty, and registers each fallback sound with its duration and parameters. Returns
        /// null whenever no sound is found or nothing is tracked.
        /// </summary>
        public SoundInformation? PlaySound(bool returnObject, SoundType soundName, float volume, float pitch, float pan, bool loop)
        {
            // Example: saved master volume 0.5 and requested volume 0.6 give 0.3, while
            // MasterVolume itself stays at 1.
            if (IsInBridgeMusicMode) { volume *= previousMasterSoundVolume; }

            // Near-silent fire-and-forget sounds are skipped; tracked requests still go through so
            // the caller gets an instance it may raise later.
            if (!returnObject && volume < 0.001f) { return null; }
            
            var actualName = GetFileName(soundName);
            var sound = sounds[(int)actualName];

            var fallbackSound = false;
            if (sound == null)
            {

                if (reversedAudioManager == null) { return null; }

                sound = reversedAudioManager.TryGetValue(actualName);
                if (sound == null) { return null; }

                fallbackSound = true;

            }


            if (reversedAudioManager != null && fallbackSound)
            {

                reversedAudioManager.RegisterSound(actualName, sound.Duration.Ticks, volume, pitch, pan);

            }


            return CreateSoundInstance(returnObject, sound, volume, pitch, pan, loop);
        }

        public SoundInformation? CreateSoundInstance(bool returnObject, SoundEffect sound, float volume, float pitch, float pan)
        {
            return CreateSoundInstance(returnObject, sound, volume, pitch, pan, false);
        }

        /// <summary>
        /// With returnObject, takes a free pool slot, configures and plays a new instance, and
        /// returns it; with the pool full it returns null. Without it, plays through
        /// SoundEffect.Play and returns null. Any exception also yields null.
        /// </summary>
        public SoundInformation? CreateSoundInstance(bool returnObject, SoundEffect sound, float volume, float pitch, float pan, bool loop)
        {

            try
            {
                if (returnObject)
                {
                    var target = GetAvailableSoundIndex();

                    if (target != -1)
                    {
                        playingSounds[target] = sound.CreateInstance();
                        playingSounds[target].Volume = volume;
                        playingSounds[target].Pitch = pitch;
                        playingSounds[target].Pan = pan;

                        // Left unlooped by default, so Update disposes the instance once it
                        // finishes.
                        if (loop) { playingSounds[target].IsLooped = true; }

                        playingSounds[target].Play();

                        if (returnObject) { return new SoundInformation { SoundEffect = sound, SoundEffectInstance = playingSounds[target] }; }
                    }
                }
                else
                {
                    sound.Play(volume, pitch, pan);
                }
            } catch { }

            return null;
        }

        /// <summary>
        /// Stops, disposes and frees every tracked instance; fire-and-forget sounds are not
        /// reached.
        /// </summary>
        public void StopAllSounds()
        {
            for (var i = 0; i < playingSounds.Length; i++)
            {
                if (playingSounds[i] != null && !playingSounds[i].IsDisposed) { playingSounds[i].Stop(); playingSounds[i].Dispose(); playingSounds[i] = null; }
            }
        }

        /// <summary>
        /// In bridge mode returns the saved master volume so callers can scale by hand; otherwise
        /// 1, since MasterVolume already applies.
        /// </summary>
        public float OnBridgeDynamicSoundMuliplier()
        {
            if (!IsInBridgeMusicMode) { return 1f; }

            return previousMasterSoundVolume;
        }

        /// <summary>
        /// Skipped in bridge mode. Only Playing instances are paused, so stopped or already paused
        /// ones are left as they are.
        /// </summary>
        public void PauseSounds()
        {
            if (soundsArePaused || IsInBridgeMusicMode) { return; }

            soundsArePaused = true;

            for (var i = 0; i < playingSounds.Length; i++)
            {
                if (playingSounds[i] != null && !playingSounds[i].IsDisposed)
                {
                    if (playingSounds[i].State == SoundState.Playing) { playingSounds[i].Pause(); }
                }
            }
        }

        /// <summary>
        /// Resumes every Paused instance, including any paused by other code after PauseSounds.
        /// </summary>
        public void UnpauseSounds()
        {
            if (!soundsArePaused) { return; }

            soundsArePaused = false;

            for (var i = 0; i < playingSounds.Length; i++)
            {
                if (playingSounds[i] != null && !playingSounds[i].IsDisposed)
                {
                    if (playingSounds[i].State == SoundState.Paused) { playingSounds[i].Resume(); }
                }
            }
        }


        public override void Update(GameTime gameTime)
        {
            if (reversedAudioManager != null) { reversedAudioManager.Update(); }

            // While fading, the multiplier follows the transition; otherwise a nonzero multiplier
            // is kept as the backup for the next fade.
            if (musicVolumeTransition.IsTransitioning) { MusicVolumeMultiplier = musicVolumeTransition.Value; } else if (MusicVolumeMultiplier != 0f) { PauseMusicVolumeBackup = MusicVolumeMultiplier; }

            musicVolumeTransition.Update();

            // Kill idle sounds
            try
            {
                // Disposes instances that finished so GetAvailableSoundIndex can reuse their
                // slots.
                int i;
                for (i = 0; i < playingSounds.Length; i++)
                {
                    if (playingSounds[i] != null && !playingSounds[i].IsDisposed && playingSounds[i].State == SoundState.Stopped) { playingSounds[i].Dispose(); playingSounds[i] = null; }
                }
            } catch { }

            // Clears the paused flag once MediaPlayer reports the song stopped.
            if (isMusicPaused && currentSong != null) { try { if (MediaPlayer.State == MediaState.Stopped) { isMusicPaused = false; } } catch { } }

            // Music Volume Multiplier
            var timeShouldBePaused = GameWorld.screens.ContainsNonLevelOverMenu(false);
            TimeBacktrackMusicVolumeMulitplier += (TimeBacktracker.IsActive() && !timeShouldBePaused ? -1f : 1f) * 0.05f;
            TimeBacktrackMusicVolumeMulitplier = MathHelper.Clamp(TimeBacktrackMusicVolumeMulitplier, 0f, 1f);

            menuMusicVolumeMultiplier += (timeShouldBePaused ? -1f : 1f) * 0.05f;
            menuMusicVolumeMultiplier = MathHelper.Clamp(menuMusicVolumeMultiplier, 0f, 1f);

            // Each ramp goes 0..1 in 20 updates. Backtracking scales music to between 0.25 and 1,
            // an open menu to between 0.5 and 1. Example: MusicVolume 0.8 with both ramps at 0 and
            // multiplier 1 gives 0.8 × 0.25 × 0.5 = 0.1.
            var volumeMultiplier = (TimeBacktrackMusicVolumeMulitplier * 0.75f + 0.25f) * (menuMusicVolumeMultiplier * 0.5f + 0.5f);
            var volume = MusicVolume * volumeMultiplier * MusicVolumeMultiplier;
            volume = MathHelper.Clamp(volume, 0f, 1f);

            // MediaPlayer.Volume is written only when the value changes.
            if (volume != previousMusicVolume) { try { MediaPlayer.Volume = volume; } catch { } previousMusicVolume = volume; }

            base.Update(gameTime);
        }

        /// <summary>
        /// Returns the first free slot, first clearing any slot whose instance was disposed
        /// elsewhere; -1 when all 64 are live.
        /// </summary>
        private int GetAvailableSoundIndex()
        {
            for (var i = 0; i < playingSounds.Length; i++)
            {
                if (playingSounds[i] != null && playingSounds[i].IsDisposed) { playingSounds[i] = null; }

                if (playingSounds[i] == null) { return i; }
            }

            return -1;
        }

        /// <summary>
        /// Loads all sounds necessary for the game to play
        /// </summary>
        public void LoadAllSounds()
        {
            // Loading runs in the background, so until a slot is filled PlaySound finds it null
            // and falls back or returns null.
            new Thread(LoadingThread).Start();
        }

        private void LoadingThread()
        {


            LoadSound(SpecialSoundType.Snore, @"Sounds\default\Snore");
            LoadSound(SpecialSoundType.WakeUp, @"Sounds\default\WakeUp1");
            LoadSound(SpecialSoundType.BeingDrawn, @"Sounds\default\BeingDrawn");
            LoadSound(SpecialSoundType.DoorError, @"Sounds\default\DoorError");

            // From here PlaySound can fall back to the reversed manager for unfilled slots.
            reversedAudioManager = new ReversedAudioManager(this);
            LoadSound(SpecialSoundType.Backtracking, @"Sounds\default\Backtracking");
            LoadSound(SpecialSoundType.MenuExit, @"Sounds\default\MenuExit");
            LoadSound(SpecialSoundType.MenuSelect, @"Sounds\default\MenuSelect");
            LoadSound(SpecialSoundType.MenuVolume, @"Sounds\default\MenuVolume");
            LoadSound(SpecialSoundType.MenuScroll, @"Sounds\default\MenuScroll");
            LoadSound(SpecialSoundType.CircularGravityField, @"Sounds\default\CircularGravityField");
            LoadSound(SpecialSoundType.InVeil, @"Sounds\default\InVeil");
            LoadSound(SpecialSoundType.InversionLoop, @"Sounds\default\InversionRegionLoop");
            LoadSound(SpecialSoundType.WispPickUp, @"Sounds\default\wispPickUp");
            LoadSound(SpecialSoundType.WingFlap, @"Sounds\default\WingFlap");
            // \Music\Comfortable Mystery 3
            LoadSound(SpecialSoundType.FinaleMusic, @"Music\Comfortable Mystery 3");
            LoadSound(SpecialSoundType.Explosion, @"Sounds\default\Explosion");
            LoadSound(SpecialSoundType.BigFallLand, @"Sounds\default\BigFallLand");
            LoadSound(SpecialSoundType.SitDown, @"Sounds\default\SitDown");
            LoadSound(SpecialSoundType.EndNoise, @"Sounds\default\EndNoise");
        }

        // Need for sound sets
        private SpecialSoundType GetFileName(SoundType soundType)
        {
            var roll = (float) random.NextDouble();

            switch (soundType)
            {
                case SoundType.ButtonPress: return SpecialSoundType.ButtonPress;
                case SoundType.Footstep: return SpecialSoundType.Footstep;
                case SoundType.DoorEnter: return SpecialSoundType.DoorEnter;
                case SoundType.Erase: return SpecialSoundType.Erase;
                case SoundType.ClockTick: return SpecialSoundType.ClockTick;
                case SoundType.Shuffle:
                    if (roll < 0.25f) { return SpecialSoundType.Shuffle1; }

                    if (roll < 0.5f) { return SpecialSoundType.Shuffle2; }

                    if (roll < 0.75f) { return SpecialSoundType.Shuffle3; }

                    return SpecialSoundType.Shuffle4;
                case SoundType.BallRoll: return SpecialSoundType.BallRoll;
                case SoundType.BallRollGrass: return SpecialSoundType.BallRollGrass;
                case SoundType.WallMoving: return SpecialSoundType.WallMoving;
                case SoundType.WallStop:
                    if (roll < 0.33333334f) { return SpecialSoundType.WallStop1; }

                    if (roll < 0.6666667f) { return SpecialSoundType.WallStop2; }

                    return SpecialSoundType.WallStop3;
                case SoundType.ClothRustle:
                    if (roll < 0.2f) { return SpecialSoundType.ClothRustle1; }

                    if (roll < 0.4f) { return SpecialSoundType.ClothRustle2; }

                    if (roll < 0.6f) { return SpecialSoundType.ClothRustle3; }

                    if (roll < 0.8f) { return SpecialSoundType.ClothRustle4; }

                    return SpecialSoundType.ClothRustle5;
                case SoundType.TreeRustle:
                    if (roll < 0.2f) { return SpecialSoundType.TreeRustle1; }

                    if (roll < 0.4f) { return SpecialSoundType.TreeRustle2; }

                    if (roll < 0.6f) { return SpecialSoundType.TreeRustle3; }

                    if (roll < 0.8f) { return SpecialSoundType.TreeRustle4; }

                    return SpecialSoundType.TreeRustle5;
                case SoundType.AppleFall:
                    if (roll < 0.5f) { return SpecialSoundType.AppleFall1; }
                    return SpecialSoundType.AppleFall2;
                case SoundType.AppleSnap: return SpecialSoundType.AppleSnap;
                case SoundType.InversionLoop: return SpecialSoundType.InversionLoop;
                case SoundType.BeingDrawn: return SpecialSoundType.BeingDrawn;
                case SoundType.DoorError: return SpecialSoundType.DoorError;
                case SoundType.KeyPickup: return SpecialSoundType.KeyPickup;
                case SoundType.DoorLock: return SpecialSoundType.DoorLock;
                case SoundType.DoorUnlock: return SpecialSoundType.DoorUnlock;
                case SoundType.MenuExit: return SpecialSoundType.MenuExit;
                case SoundType.MenuSelect: return SpecialSoundType.MenuSelect;
                case SoundType.MenuVolume: return SpecialSoundType.MenuVolume;
                case SoundType.MenuScroll: return SpecialSoundType.MenuScroll;
                case SoundType.CircularGravityField: return SpecialSoundType.CircularGravityField;
                case SoundType.Snore: return SpecialSoundType.Snore;
                case SoundType.WakeUp: return SpecialSoundType.WakeUp;
                case SoundType.ShuffleGrass:
                    if (roll < 0.25f) { return SpecialSoundType.ShuffleGrass1; }
                    if (roll < 0.5f) { return SpecialSoundType.ShuffleGrass2; }
                    if (roll < 0.75f) { return SpecialSoundType.ShuffleGrass3; }
                    return SpecialSoundType.ShuffleGrass4;

                case SoundType.FootstepGrass:
                    if (roll < 1f / 7f) { return SpecialSoundType.FootstepGrass1; }
                    if (roll < 2f / 7f) { return SpecialSoundType.FootstepGrass2; }
                    if (roll < 3f / 7f) { return SpecialSoundType.FootstepGrass3; }
                    if (roll < 4f / 7f) { return SpecialSoundType.FootstepGrass4; }
                    if (roll < 0.7128571f) { return SpecialSoundType.FootstepGrass5; }
                    if (roll < 6f / 7f) { return SpecialSoundType.FootstepGrass6; }
                    return SpecialSoundType.FootstepGrass7;

                case SoundType.LandGrass:
                    if (roll < 0.5f) { return SpecialSoundType.LandGrass1; }
                    return SpecialSoundType.LandGrass2;

                case SoundType.Land:
                    if (roll < 0.5f) { return SpecialSoundType.Land1; }
                    return SpecialSoundType.Land2;
                case SoundType.Explosion: return SpecialSoundType.Explosion;
                case SoundType.Invert: return SpecialSoundType.Invert;
                case SoundType.KeySlide: return SpecialSoundType.KeySlide;
                case SoundType.Backtracking: return SpecialSoundType.Backtracking;
                case SoundType.EndNoise: return SpecialSoundType.EndNoise;
                case SoundType.BigFallLand: return SpecialSoundType.BigFallLand;
                case SoundType.SitDown: return SpecialSoundType.SitDown;
                case SoundType.ClockChime: return SpecialSoundType.ClockChime;
                case SoundType.MenaceGrowl: return SpecialSoundType.MenaceGrowl1;
                case SoundType.Hypercube: return SpecialSoundType.Hypercube;
                case SoundType.HypercubeActivate: return SpecialSoundType.HypercubeActivate;
                case SoundType.InVeil: return SpecialSoundType.InVeil;
                case SoundType.EnterVeil: return SpecialSoundType.EnterVeil;
                case SoundType.ExitVeil: return SpecialSoundType.ExitVeil;
                case SoundType.FinaleMusic: return SpecialSoundType.FinaleMusic;
                case SoundType.ClockSqueak1: return SpecialSoundType.ClockSqueak1;
                case SoundType.ClockSqueak2: return SpecialSoundType.ClockSqueak2;
                case SoundType.PocketReachIn: return SpecialSoundType.PocketReachIn;
                case SoundType.PocketReachOut: return SpecialSoundType.PocketReachOut;
                case SoundType.WispPickUp: return SpecialSoundType.WispPickUp;
                case SoundType.WingFlap: return SpecialSoundType.WingFlap;
                case SoundType.Chain:
                    if (roll < 0.2f) { return SpecialSoundType.Chain0; }
                    if (roll < 0.4f) { return SpecialSoundType.Chain1; }
                    if (roll < 0.6f) { return SpecialSoundType.Chain2; }
                    if (roll < 0.8f) { return SpecialSoundType.Chain3; }
                    return SpecialSoundType.Chain4;

                default: return SpecialSoundType.FootstepGrass7;
            }
        }

        #endregion

        #region Public Structs

        /// <summary>
        /// Returned for tracked sounds. The instance stays in the pool and Update disposes it once
        /// it stops, so a caller's reference may become disposed.
        /// </summary>
        public struct SoundInformation
        {
            public SoundEffect SoundEffect;
            public SoundEffectInstance SoundEffectInstance;
        }

        #endregion
    }

    #region Other Classes

    /// <summary>
    /// Pairs a moving sound and a stop sound with velocity limits; it only stores the constructor
    /// arguments.
    /// </summary>
    internal class MovementSoundData
    {
        #region Public Fields

        public float MaxVelocity;
        public float MaxVelocityChange;
        public float MinVelocityChange;
        public SoundType MovingSound;
        public SoundType StopSound;

        #endregion

        #region Constructors

        public MovementSoundData(SoundType movingSound, SoundType stopSound, float maxVelocity,
                                 float minVelocityChange, float maxVelocityChange)
        {
            MovingSound = movingSound;
            StopSound = stopSound;
            MaxVelocity = maxVelocity;
            MinVelocityChange = minVelocityChange;
            MaxVelocityChange = maxVelocityChange;
        }

        #endregion
    }

    #endregion
}
