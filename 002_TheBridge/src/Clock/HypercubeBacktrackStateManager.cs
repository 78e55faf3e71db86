/*
 * Saves and rolls back the dark-levels unlocker's state, including two global flags,
 * Drawer.MirrorScreen and GameWorld.EnableDarkWorlds, which PopAndSet overwrites directly. Push
 * records a snapshot only when backtracking is not disabled and the live state differs from the
 * newest snapshot, and it draws nodes from a free list of 150. PopAndSet trims the newest-first
 * stack down to GameClock.BacktrackNow. It then rebuilds each interpolation from its stored
 * previous value, target and fraction done, and calls Update on each.
 */
namespace TheBridge.Clock
{
    using System;
    using TheBridge.LevelObjects.Mechanics;
    using TheBridge.Rendering;
    using TheBridge.GameElements;

    internal class HypercubeBacktrackStateManager : IBacktrackStateManager
    {
        public DarkLevelsUnlocker Hypercube;
        public HypercubeBacktrackState States;
        public HypercubeBacktrackState Trash;

        public HypercubeBacktrackStateManager(DarkLevelsUnlocker hypercube)
        {
            Hypercube = hypercube;
            // Pre-builds 150 nodes for the free list; Push allocates only after they are all on
            // the stack.
            for (int k = 0; k < 150; k++)
            {
                HypercubeBacktrackState s = new HypercubeBacktrackState();
                s.Next = Trash;
                Trash = s;
            }
        }

        public void Clear()
        {
            while (States != null)
            {
                // Relinks the top history node onto Trash; repeated until States is null.
                HypercubeBacktrackState state = Trash;
                Trash = States;
                States = States.Next;
                Trash.Next = state;
            }
        }

        public void Push()
        {
            // Unlike the other managers here, this one records nothing while TimeBacktracker
            // reports that backtracking is disabled.
            if (TimeBacktracker.IsDisabled())
                return;
            if ((States == null) || !States.Equals(Hypercube))
            {
                HypercubeBacktrackState newElem = null;
                if (Trash != null)
                {
                    newElem = Trash;
                    Trash = Trash.Next;
                    newElem.Next = null;
                }
                else newElem = new HypercubeBacktrackState();

                // The fraction done is stored instead of LaunchTime, so the restore can rebase it
                // on the clock value current at restore time.
                newElem.Reset(Drawer.MirrorScreen, GameWorld.EnableDarkWorlds, Hypercube.effectFactor.Previous, Hypercube.effectFactor.Target,
                    Hypercube.effectFactor.GetPercentageDone(), Hypercube.transparency.Previous, Hypercube.transparency.Target,
                    Hypercube.transparency.GetPercentageDone());
                HypercubeBacktrackState ref2 = States;
                States = newElem;
                States.Next = ref2;
            }
        }

        /// <summary>
        /// Drops every snapshot newer than BacktrackNow and restores the newest one that is not
        /// newer.
        /// </summary>
        public void PopAndSet()
        {
            bool changed = false;
            HypercubeBacktrackState trashElements = null;
            while ((States != null) && (States.TimeStamp > GameClock.BacktrackNow))
            {
                changed = true;
                trashElements = States;
                States = States.Next;
                trashElements.Next = Trash;
                Trash = trashElements;
            }
            // If nothing was popped but the top snapshot is not newer than now, it stays on the stack
            // and is only re-applied. If everything was popped, trashElements is the oldest
            // dropped node, now on the free list, and its values are still applied.
            if ((States != null) && (States.TimeStamp <= GameClock.BacktrackNow))
            {
                changed = true;
                trashElements = States;
            }
            if (changed)
            {
                // These are static flags read through their types, so restoring them affects
                // everything else that reads Drawer.MirrorScreen or GameWorld.EnableDarkWorlds.
                Drawer.MirrorScreen = trashElements.MirrorScreen;
                GameWorld.EnableDarkWorlds = trashElements.DarkModeEnabled;
                Hypercube.effectFactor.Previous = trashElements.EffectPrevious;
                Hypercube.effectFactor.Target = trashElements.EffectTarget;
                // Backdates LaunchTime by the fraction done times 4.0E+07 clock units: a stored
                // 0.25 puts LaunchTime 1.0E+07 before GameClock.Now.
                Hypercube.effectFactor.LaunchTime = GameClock.Now - (long)(4.0E+07f * trashElements.EffectPercentageDone);
                Hypercube.effectFactor.Update();
                Hypercube.transparency.Previous = trashElements.TransparencyPrevious;
                Hypercube.transparency.Target = trashElements.TransparencyTarget;
                // Uses the same backdating for transparency, with a multiplier of 20000000 when
                // the target is 0 and 10000000 otherwise: a target of 0 with 0.5 done gives Now
                // minus 10000000.
                Hypercube.transparency.LaunchTime = GameClock.Now - (long)((float)(trashElements.TransparencyTarget == 0f ? 20000000 : 10000000) * trashElements.TransparencyPercentageDone);
                Hypercube.transparency.Update();
            }
        }
    }
}
