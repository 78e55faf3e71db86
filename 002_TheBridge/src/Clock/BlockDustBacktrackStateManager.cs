/*
 * Records the smash-dust events of one block on a newest-first linked list and replays one when
 * the backtrack clock moves back. Nodes move between States and the Trash free list. Push with
 * arguments stamps a node and links it at the head. PopAndSet moves nodes stamped after
 * BacktrackNow to Trash, then passes the chosen snapshot to the block.
 */
using TheBridge.LevelObjects.Platforms.Standard;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace TheBridge.Clock
{
    internal class BlockDustBacktrackStateManager : IBacktrackStateManager
    {
        public BlockDustBacktrackState States;
        public BlockDustBacktrackState Trash;
        public Block block;

        public BlockDustBacktrackStateManager(Block block)
        {
            this.block = block;
            // Preloads 200 free nodes; once they run out, Push allocates new ones.
            for (int i = 0; i < 200; ++i)
            {
                BlockDustBacktrackState swap = new BlockDustBacktrackState();
                swap.Next = Trash;
                Trash = swap;
            }
        }

        public void Clear()
        {
            // Moves each recorded node onto Trash, so the pool keeps them for reuse.
            while (States != null)
            {
                BlockDustBacktrackState swap = Trash;
                Trash = States;
                States = States.Next;
                Trash.Next = swap;
            }
        }

        /// <summary>
        /// Records nothing; dust snapshots enter only through the overload with arguments.
        /// </summary>
        public void Push()
        { }

        public void PopAndSet()
        {
            bool hasStateToRestore = false;
            BlockDustBacktrackState backtrackState = null;

            while (States != null && States.TimeStamp > GameClock.BacktrackNow)
            {
                hasStateToRestore = true;
                backtrackState = States;
                States = States.Next;
                backtrackState.Next = Trash;
                Trash = backtrackState;
            }

            // A head stamped at or before BacktrackNow is used but stays in the list, so each
            // later call passes it to the block again until a newer one is pushed.
            if (States != null && States.TimeStamp <= GameClock.BacktrackNow)
            {
                hasStateToRestore = true;
                backtrackState = States;
            }

            if (hasStateToRestore) block.LaunchSmashDustParticles(backtrackState.Position, backtrackState.BodyPosition, backtrackState.Normal, backtrackState.SmashForce, backtrackState.TimeStamp);
        }

        public void Push(Vector2 position, Vector2 bodyPosition, Vector2 normal, float smashForce)
        {
            BlockDustBacktrackState backtrackState = null;
            if (Trash != null)
            {
                backtrackState = Trash;
                Trash = Trash.Next;
                backtrackState.Next = null;
            }
            else backtrackState = new BlockDustBacktrackState();

            backtrackState.Reset(position, bodyPosition, normal, smashForce);

            BlockDustBacktrackState swap = States;
            States = backtrackState;
            States.Next = swap;
        }
    }
}
