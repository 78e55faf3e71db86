/*
 * Snapshot node for the dark-levels unlocker. It holds the global mirror-screen and dark-world
 * flags and two interpolated values, the effect factor and the transparency, each kept as a
 * previous value, a target and a fraction done. Reset stamps it with GameClock.BacktrackNow and
 * copies all eight values, and Equals tests them against the live state.
 */
namespace TheBridge.Clock
{
    using TheBridge.LevelObjects.Mechanics;
    using TheBridge.Rendering;
    using TheBridge.GameElements;

    internal class HypercubeBacktrackState
    {
        public bool DarkModeEnabled;
        /// <summary>
        /// Fraction done of the effect factor's transition as returned by GetPercentageDone;
        /// PopAndSet turns it back into a launch time.
        /// </summary>
        public float EffectPercentageDone;
        public float EffectPrevious;
        public float EffectTarget;
        public bool MirrorScreen;
        public HypercubeBacktrackState Next;
        public long TimeStamp;
        /// <summary>
        /// Transparency's fraction done; together with TransparencyTarget, it decides how far
        /// PopAndSet backdates the launch time.
        /// </summary>
        public float TransparencyPercentageDone;
        public float TransparencyPrevious;
        public float TransparencyTarget;

        public void Reset(bool mirrorScreen, bool darkModeEnabled, float effectPrevious, float effectTarget, float effectPercentageDone, float transparencyPrevious, float transparencyTarget, float transparencyPercentageDone)
        {
            TimeStamp = GameClock.BacktrackNow;
            MirrorScreen = mirrorScreen;
            DarkModeEnabled = darkModeEnabled;
            EffectPrevious = effectPrevious;
            EffectTarget = effectTarget;
            EffectPercentageDone = effectPercentageDone;
            TransparencyPrevious = transparencyPrevious;
            TransparencyTarget = transparencyTarget;
            TransparencyPercentageDone = transparencyPercentageDone;
        }

        public bool Equals(DarkLevelsUnlocker Hypercube)
        {
            // Every comparison is exact with no tolerance, so any change in either fraction done,
            // however small, makes Push record a new node.
            return (((((this.MirrorScreen == Drawer.MirrorScreen) && (this.DarkModeEnabled == GameWorld.EnableDarkWorlds)) && ((this.EffectPrevious == Hypercube.effectFactor.Previous) && (this.EffectTarget == Hypercube.effectFactor.Target))) && (((this.EffectPercentageDone == Hypercube.effectFactor.GetPercentageDone()) && (this.TransparencyPrevious == Hypercube.transparency.Previous)) && (this.TransparencyTarget == Hypercube.transparency.Target))) && (this.TransparencyPercentageDone == Hypercube.transparency.GetPercentageDone()));
        }
    }
}
