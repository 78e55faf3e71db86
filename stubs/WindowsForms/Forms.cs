// Stand-in for the few System.Windows.Forms members the game uses (Form.FromHandle,
// Form.ActiveForm, Form.Activate, Form.FormBorderStyle, Screen.FromHandle, Screen.Bounds,
// Screen.DeviceName); Windows Forms does not exist for .NET on Linux. The game's one window is
// MonoGame's: its form sets the border through GameWindow.IsBorderless, and its screen answers
// from the default graphics adapter's current display mode.
namespace System.Windows.Forms
{
    using System.Reflection;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public enum FormBorderStyle
    {
        None = 0,
        FixedSingle = 1,
    }

    public class Form
    {
        private readonly GameWindow window;

        private Form(GameWindow window)
        {
            this.window = window;
        }

        /// <summary>
        /// The running game's window, or null before a game exists.
        /// </summary>
        public static Form ActiveForm
        {
            get
            {
                // MonoGame keeps the running game only in an internal property.
                Game game = (Game)typeof(Game).GetProperty("Instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                return game == null ? null : new Form(game.Window);
            }
        }

        public FormBorderStyle FormBorderStyle
        {
            get { return window.IsBorderless ? FormBorderStyle.None : FormBorderStyle.FixedSingle; }
            set { window.IsBorderless = value == FormBorderStyle.None; }
        }

        /// <summary>
        /// The form of the game window with this handle, or null for any other handle.
        /// </summary>
        public static Form FromHandle(IntPtr handle)
        {
            Form form = ActiveForm;
            return form != null && form.window.Handle == handle ? form : null;
        }

        /// <summary>
        /// MonoGame has no call that raises a window; the game calls this when its window has just
        /// been activated, so there is nothing left to do.
        /// </summary>
        public void Activate()
        {
        }
    }

    public class Screen
    {
        public System.Drawing.Rectangle Bounds { get; private set; }

        public string DeviceName { get; private set; }

        /// <summary>
        /// MonoGame shows one screen, the default adapter's, whatever the handle; its name is the
        /// adapter's description.
        /// </summary>
        public static Screen FromHandle(IntPtr handle)
        {
            GraphicsAdapter adapter = GraphicsAdapter.DefaultAdapter;
            DisplayMode mode = adapter.CurrentDisplayMode;
            return new Screen { Bounds = new System.Drawing.Rectangle(0, 0, mode.Width, mode.Height), DeviceName = adapter.Description };
        }
    }
}
