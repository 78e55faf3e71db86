/*
 * Keeps a rewindable, newest-first history of the camera's FlipCameraRotation flag. Push records a
 * node only when the flag differs from the head. PopAndSet drops nodes stamped after BacktrackNow
 * and sets the flag from the chosen one.
 */
using TheBridge.Cameras;

namespace TheBridge.Clock
{
    internal class TwoPlayerBacktrackStateManager
        : IBacktrackStateManager
    {
        public TwoPlayerBacktrackState States;
        public TwoPlayerBacktrackState Trash;
        public Camera camera;

        public TwoPlayerBacktrackStateManager(Camera camera)
        {
            this.camera = camera;
            // Preloads 30 free nodes; once they run out, Push allocates new ones.
            for (int i = 0; i < 30; ++i)
            {
                TwoPlayerBacktrackState swap = new TwoPlayerBacktrackState();
                swap.Next = Trash;
                Trash = swap;
            }
        }

        public void Clear()
        {
            while (States != null)
            {
                TwoPlayerBacktrackState swap = Trash;
                Trash = States;
                States = States.Next;
                Trash.Next = swap;
            }
        }

        public void Push()
        {
            // Since only changes are recorded, the list holds alternating flag values, one node
            // per flip.
            if (States == null || !States.Equals(camera))
            {
                TwoPlayerBacktrackState backtrackState = null;
                if (Trash != null)
                {
                    backtrackState = Trash;
                    Trash = Trash.Next;
                    backtrackState.Next = null;
                }
                else backtrackState = new TwoPlayerBacktrackState();

                backtrackState.Reset(camera.FlipCameraRotation);

                TwoPlayerBacktrackState swap = States;
                States = backtrackState;
                States.Next = swap;
            }
        }

        public void PopAndSet()
        {
            bool hasStateToRestore = false;
            TwoPlayerBacktrackState backtrackState = null;

            // Example: flips stamped 20 (true) and 12 (false) with BacktrackNow at 15 drop the 20
            // node, and the flag returns to false from the 12 node.
            while (States != null && States.TimeStamp > GameClock.BacktrackNow)
            {
                hasStateToRestore = true;
                backtrackState = States;
                States = States.Next;
                backtrackState.Next = Trash;
                Trash = backtrackState;
            }

            // A snapshot not newer than BacktrackNow takes precedence over the last one dropped.
            if (States != null && States.TimeStamp <= GameClock.BacktrackNow)
            {
                hasStateToRestore = true;
                backtrackState = States;
            }

            // With an empty list and nothing dropped, the flag is left alone.
            if (hasStateToRestore) camera.FlipCameraRotation = backtrackState.CameraForcedFlipped;
        }
    }
}
