/*
 * Player driven entirely by the Controller base: it only forwards construction arguments and
 * per-frame updates.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using TheBridge.Rendering;
using TheBridge.Input;
#endregion

namespace TheBridge.GameElements
{
    class HumanPlayer : Controller
    {        
        public HumanPlayer(IntPtr windowHandle, PlayerIndex playerIndex)
            : base(playerIndex, windowHandle)
        {
        }

        public override void Update()
        {
            base.Update();
        }      
    }
}
