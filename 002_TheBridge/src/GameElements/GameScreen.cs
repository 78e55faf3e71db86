using TheBridge.Screens;
using Microsoft.Xna.Framework;

namespace TheBridge.GameElements
{
    /// <summary>
    ///     A base class that all screens should inherit from. It implements all the necessary fields as well as fade out functionality
    ///     which is integrated into the GameWorld. Methods must be overriden in inheriting classes.
    /// </summary>
    class GameScreen
    {
        public bool Disposed;
        public bool FadingOut;
        public bool IsPauseScreen;
        public System.Random random;

        /// <summary>
        ///     Constructor which sets up standard fields.
        /// </summary>
        public GameScreen(bool isPauseScreen)
        {
            random = new System.Random();
            Disposed = false;
            FadingOut = false;
            IsPauseScreen = isPauseScreen;
        }

        /// <summary>
        ///     Returns a value whether the current screens are topped by the instance of GameScreen (this)
        /// </summary>
        /// <returns></returns>
        public bool IsOnTop()
        {
            // With no screens on the stack, no screen is on top, so this returns false instead of
            // indexing at -1.
            if (GameWorld.screens.Count == 0) return false;

            // The last entry in GameWorld.screens is the topmost screen; the comparison uses
            // Equals, so any override of Equals decides the match.
            return GameWorld.screens[GameWorld.screens.Count - 1].Equals(this);
        }

        /// <summary>
        ///     Base method that, when overriden, is called when the screen is to be faded out.
        /// </summary>
        public virtual void BeginFadeOut()
        {
            // The base implementation skips any fade and marks the screen disposed immediately;
            // overrides that fade should set Disposed once the fade finishes.
            Disposed = true;
        }

        /// <summary>
        ///     An overriden method which is called every frame prior to game logic being resolved which
        ///     allows one to render and so on.
        /// </summary>
        public virtual void Update()
        {
        }

        /// <summary>
        ///     An overriden method which is call every frame after game logic is resolved.
        /// </summary>
        public virtual void Draw()
        {
        }
    }
}
