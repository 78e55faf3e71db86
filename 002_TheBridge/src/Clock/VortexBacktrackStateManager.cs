using System;
using Microsoft.Xna.Framework;
using TheBridge.LevelObjects.PhysicalObjects;
using TheBridge.LevelObjects.Gravity;

namespace TheBridge.Clock
{
    /// <summary>
    /// One vortex snapshot: whether it is on, its effect factor, and the BacktrackNow stamp taken
    /// when it was recorded.
    /// </summary>
    class VortexState
    {
        public float EffectFactor;
        public bool IsOn;
        public VortexState Next;
        public long TimeStamp;

        public void Reset(bool isOn, float factor)
        {
            TimeStamp = GameClock.BacktrackNow;
            IsOn = isOn;
            EffectFactor = factor;
        }

        public bool Equals(Vortex vortex)
        {
            // Factors within 0.02 count as equal, except that a live factor of exactly 0 only
            // matches a stored 0. This makes sure the moment the vortex fully stops is always
            // recorded.
            return vortex.IsOn == IsOn && Math.Abs(vortex.effect.Factor - EffectFactor) < 0.02f &&
                (vortex.effect.Factor != 0f || EffectFactor == 0f);
        }
    }

    /// <summary>
    /// Same newest-first stack and trash-pool scheme as the key manager, for a single vortex.
    /// </summary>
    class VortexBacktrackStateManager : IBacktrackStateManager
    {
        public VortexState States = null;
        public VortexState Trash = null;

        public Vortex vortex;

        public VortexBacktrackStateManager(Vortex vortex)
            : base()
        {
            this.vortex = vortex;

            for (int i = 0; i < 100; i++)
            {
                VortexState obj = new VortexState();
                obj.Next = Trash;
                Trash = obj;
            }
        }
        /// <summary>
        /// Discards everything.
        /// <para>Warning: is very slow. Do not call often.</para>
        /// </summary>
        public void Clear()
        {
            while (States != null)
            {
                VortexState obj = Trash;
                Trash = States;
                States = States.Next;
                Trash.Next = obj;
            }
        }
        /// <summary>
        /// Pushes a state if the last pushed state is not equal to the current
        /// one.
        /// </summary>
        public void Push()
        {
            // No vortex history is recorded while the player is being drawn or waiting to be
            // drawn.
            if (GameElements.GameWorld.player.state != LevelObjects.Mechanics.Enums.PlayerState.BeingDrawn &&
                GameElements.GameWorld.player.state != LevelObjects.Mechanics.Enums.PlayerState.WaitingToBeDrawn)
            {
                if (States == null || !States.Equals(vortex))
                {
                    VortexState obj = null;

                    if (Trash != null)
                    {
                        obj = Trash;
                        Trash = Trash.Next;
                        obj.Next = null;
                    }
                    else
                    {
                        obj = new VortexState();
                    }

                    obj.Reset(vortex.IsOn, vortex.effect.Factor);

                    VortexState oldHead = States;

                    States = obj;
                    States.Next = oldHead;
                }
            }
        }
        /// <summary>
        /// Use this instead of applying all states and popping absolute states.
        /// <para>
        /// Rather than consecutively applying all states (which is wasteful), or popping each one. popAndSet 
        /// searches for the last state right before the current game time, discards all others, and sets the 
        /// current state to the found state.
        /// </para>
        /// </summary>
        public void PopAndSet()
        {
            bool setVortexFromStackState = false;
            VortexState vortexStateToClone = null;

            while (States != null && States.TimeStamp > GameClock.BacktrackNow)
            {
                setVortexFromStackState = true;
                vortexStateToClone = States;
                States = States.Next;
                vortexStateToClone.Next = Trash;
                Trash = vortexStateToClone;
            }
            // Same selection rule as the other managers: records after BacktrackNow are dropped,
            // and the newest record not after it is applied.
            if (States != null && States.TimeStamp <= GameClock.BacktrackNow)
            {
                setVortexFromStackState = true;
                vortexStateToClone = States;
            }
            if (setVortexFromStackState)
            {
                vortex.effect.Factor = vortexStateToClone.EffectFactor;
                vortex.IsOn = vortexStateToClone.IsOn;
            }
        }
    }
}
