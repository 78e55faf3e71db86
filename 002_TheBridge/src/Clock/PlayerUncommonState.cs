/*
 * Holds a snapshot of the player's rarely changing fields: gravity inversion, layer depth,
 * PlayerState, facing, containing-region index, Enabled and the lastStateSwitch value. Each
 * snapshot is stamped with GameClock.BacktrackNow and linked newest-first through Next.
 */
using Microsoft.Xna.Framework;
using TheBridge.LevelObjects.Mechanics;
using TheBridge.LevelObjects.Mechanics.Enums;

namespace TheBridge.Clock
{
    class PlayerUncommonState
    {
        public int ContainingETRIndex;
        public bool Enabled;
        public bool FacingRight;
        public bool Inverted;
        public long LastStateSwitch;
        public float LayerDepth;
        public PlayerUncommonState Next;
        public PlayerState State;
        public long TimeStamp;

        public void Reset(bool inverted, float layerDepth, PlayerState state, bool facingRight, int containingETRIndex, bool enabled, long lastStateSwitch)
        {
            TimeStamp = GameClock.BacktrackNow;
            Inverted = inverted;
            LayerDepth = layerDepth;
            State = state;
            FacingRight = facingRight;
            ContainingETRIndex = containingETRIndex;
            Enabled = enabled;
            LastStateSwitch = lastStateSwitch;
        }

        /// <summary>
        /// Every stored field except TimeStamp must match exactly. Any change, such as turning
        /// around or a new lastStateSwitch, makes Push add a record. A player outside any region
        /// compares as -1.
        /// </summary>
        public bool Equals(Player player)
        {
            return Inverted == player.body.Inverted && LayerDepth == player.LayerDepth &&
                State == player.state && FacingRight == player.FacingRight && 
                ContainingETRIndex == (player.ContainingETR == null ? -1 : player.ContainingETR.StaticListIndex) && 
                Enabled == player.body.Enabled && LastStateSwitch == player.lastStateSwitch;
        }
    }
}
