// Stand-in for the Windows 7 multitouch interop library (Windows7.Multitouch, its Interop namespace
// and Win32Helper.Factory), which works only on Windows with a touch screen. Here the touches come
// from the mouse: a left-button drag that starts in the game window is one touch, with an id higher
// than every earlier one, and while the button is held each frame reports the cursor, in window
// pixels, as a TouchMove of that touch.
namespace Windows7.Multitouch
{
    using System;
    using System.Threading;
    using Microsoft.Xna.Framework.Input;

    public class TouchEventArgs : EventArgs
    {
        internal TouchEventArgs(int id, System.Drawing.Point location)
        {
            Id = id;
            Location = location;
        }

        public int Id { get; private set; }

        public System.Drawing.Point Location { get; private set; }
    }

    public class TouchHandler
    {
        private static int lastId;

        private int id;
        private bool isDragging;
        private bool wasPressed;

        public event EventHandler<TouchEventArgs> TouchMove;

        /// <summary>
        /// Takes one reading of the mouse, relative to a window of the given size.
        /// </summary>
        internal void Feed(MouseState mouse, int windowWidth, int windowHeight)
        {
            bool pressed = mouse.LeftButton == ButtonState.Pressed;
            if (pressed && !wasPressed && mouse.X >= 0 && mouse.Y >= 0 && mouse.X < windowWidth && mouse.Y < windowHeight)
            {
                isDragging = true;
                id = Interlocked.Increment(ref lastId);
            }
            isDragging &= pressed;
            wasPressed = pressed;
            if (isDragging && TouchMove != null)
            {
                TouchMove(this, new TouchEventArgs(id, new System.Drawing.Point(mouse.X, mouse.Y)));
            }
        }
    }
}

namespace Windows7.Multitouch.Interop
{
    using System;
    using System.Reflection;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Input;

    public static class Win32Helper
    {
        public static class Factory
        {
            /// <summary>
            /// A handle of the running game's window gets a handler fed by the mouse once a frame;
            /// any other handle gets a handler that nothing feeds.
            /// </summary>
            public static T CreateHandler<T>(IntPtr hWnd) where T : TouchHandler, new()
            {
                T handler = new T();
                // MonoGame keeps the running game only in an internal property.
                Game game = (Game)typeof(Game).GetProperty("Instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                if (game != null && game.Window.Handle == hWnd)
                {
                    game.Components.Add(new MouseFeeder(game, handler));
                }
                return handler;
            }
        }

        private sealed class MouseFeeder : GameComponent
        {
            private readonly TouchHandler handler;

            public MouseFeeder(Game game, TouchHandler handler)
                : base(game)
            {
                this.handler = handler;
            }

            public override void Update(GameTime gameTime)
            {
                if (Game.IsActive)
                {
                    handler.Feed(Mouse.GetState(Game.Window), Game.Window.ClientBounds.Width, Game.Window.ClientBounds.Height);
                }
            }
        }
    }
}
