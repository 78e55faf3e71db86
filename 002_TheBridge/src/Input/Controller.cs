using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SensorInput;
using TheBridge.Input.Enums;

namespace TheBridge.Input
{
    /// <summary>
    /// Reads the keyboard, the gamepad of playerIndex, touch and tilt once a frame and answers the
    /// game's questions about actions. Rumble goes through a RumblePack, touch through a
    /// TouchManager and tilt through a SensorProxy.
    /// </summary>
    class Controller
    {
        /// <summary>True once any key, button or touch has been seen.</summary>
        public static bool HasMadeInput = false;
        public static bool EnableRumbling = true;
        public static bool EnableTilt = true;
        public static bool InvertTilt = false;

        // The keyboard bindings; the controls screen resets them to these defaults.
        public static Keys CustomWalkLeft = Keys.A;
        public static Keys CustomWalkRight = Keys.D;
        public static Keys CustomRotateCounterClockwise = Keys.Left;
        public static Keys CustomRotateClockwise = Keys.Right;
        public static Keys CustomOpenDoorAndInvert = Keys.W;
        public static Keys CustomBacktrack = Keys.Space;

        /// <summary>Roll in degrees below which tilt is ignored, and at which it is a full press.</summary>
        const float TiltDeadZone = 5f, FullTilt = 30f;
        const float StickDeadZone = .3f;

        public PlayerIndex playerIndex;
        public TouchManager TouchManager;
        readonly RumblePack rumblePack;
        readonly SensorProxy sensor;
        KeyboardState keyboard, previousKeyboard;
        GamePadState pad, previousPad;
        float roll;
        int konamiIndex;
        bool konamiDone;

        /// <summary>
        /// Touches nothing but its own parts: the game's textures, drawer and settings do not exist
        /// yet when GameWorld creates the controller.
        /// </summary>
        public Controller(PlayerIndex playerIndex, IntPtr windowHandle)
        {
            this.playerIndex = playerIndex;
            TouchManager = new TouchManager(windowHandle);
            rumblePack = new RumblePack(playerIndex);
            sensor = new SensorProxy();
        }

        public bool IsUsingController
        {
            get { return pad.IsConnected; }
        }

        /// <summary>
        /// Reads the devices. A second call in the same frame makes every "pressed this frame"
        /// answer false, which is how a menu delegate consumes the press that ran it.
        /// </summary>
        public virtual void Update()
        {
            previousKeyboard = keyboard;
            previousPad = pad;
            keyboard = Keyboard.GetState();
            pad = GamePad.GetState(playerIndex);
            rumblePack.Update();
            TouchManager.Update();
            try
            {
                roll = sensor.GetRoll();
            }
            catch (Exception)
            {
                roll = 0;
            }
            if (Math.Abs(roll) > TiltDeadZone)
            {
                PCIntegrator.HasEverTilted = true;
            }
            if (ContainsAnyKey())
            {
                HasMadeInput = true;
            }
            UpdateKonami();
        }

        /// <summary>
        /// Analog value of an action: triggers 0..1, MoveHorizontal -1 (left) to 1 (right); other
        /// actions give 1 or 0 as ContainsAsBool does.
        /// </summary>
        public float Contains(ActionType action)
        {
            switch (action)
            {
                case ActionType.LeftTrigger:
                    return Math.Max(Math.Max(Held(CustomRotateCounterClockwise) ? 1f : 0f, pad.Triggers.Left),
                        Math.Max(pad.IsButtonDown(Buttons.LeftShoulder) ? 1f : 0f, Math.Max(-GetTilt(), -TouchManager.GetRotatingGestureAmount())));
                case ActionType.RightTrigger:
                    return Math.Max(Math.Max(Held(CustomRotateClockwise) ? 1f : 0f, pad.Triggers.Right),
                        Math.Max(pad.IsButtonDown(Buttons.RightShoulder) ? 1f : 0f, Math.Max(GetTilt(), TouchManager.GetRotatingGestureAmount())));
                case ActionType.MoveHorizontal:
                    float move = (Held(CustomWalkRight) ? 1f : 0f) - (Held(CustomWalkLeft) ? 1f : 0f);
                    if (move == 0 && Math.Abs(pad.ThumbSticks.Left.X) > StickDeadZone)
                        move = pad.ThumbSticks.Left.X;
                    if (move == 0)
                        move = (pad.IsButtonDown(Buttons.DPadRight) ? 1f : 0f) - (pad.IsButtonDown(Buttons.DPadLeft) ? 1f : 0f);
                    return move;
                default:
                    return ContainsAsBool(action) ? 1f : 0f;
            }
        }

        /// <summary>
        /// Backtrack and DoorOrInvert answer while held (callers debounce them); the menu actions
        /// answer only on the frame they are pressed.
        /// </summary>
        public bool ContainsAsBool(ActionType action)
        {
            switch (action)
            {
                case ActionType.Backtrack:
                    return Held(CustomBacktrack) || pad.IsButtonDown(Buttons.B) || TouchManager.HasBacktrackGesture();
                case ActionType.DoorOrInvert:
                    return Held(CustomOpenDoorAndInvert) || pad.IsButtonDown(Buttons.A);
                case ActionType.Select:
                    return Pressed(Keys.Enter) || Pressed(Buttons.A);
                case ActionType.GoBack:
                    return Pressed(Keys.Escape) || Pressed(Buttons.B) || TouchManager.ContainsLeftSwipeGesture();
                case ActionType.Pause:
                    return Pressed(Keys.Escape) || Pressed(Buttons.Start) || TouchManager.ContainsDoubleTap();
                case ActionType.SelectionLeft:
                    return Pressed(Keys.Left) || Pressed(CustomWalkLeft) || Pressed(Buttons.DPadLeft) || Pressed(Buttons.LeftThumbstickLeft);
                case ActionType.SelectionRight:
                    return Pressed(Keys.Right) || Pressed(CustomWalkRight) || Pressed(Buttons.DPadRight) || Pressed(Buttons.LeftThumbstickRight);
                case ActionType.SelectionUp:
                    return Pressed(Keys.Up) || Pressed(Buttons.DPadUp) || Pressed(Buttons.LeftThumbstickUp);
                case ActionType.SelectionDown:
                    return Pressed(Keys.Down) || Pressed(Buttons.DPadDown) || Pressed(Buttons.LeftThumbstickDown);
                default:
                    return Contains(action) != 0;
            }
        }

        /// <summary>Any key, button, stick, trigger or touch active now.</summary>
        public bool ContainsAnyKey()
        {
            return keyboard.GetPressedKeys().Length > 0 || (pad.IsConnected &&
                (pad.Buttons != default(GamePadButtons) || pad.DPad != default(GamePadDPad) ||
                 pad.ThumbSticks.Left.Length() > StickDeadZone || pad.ThumbSticks.Right.Length() > StickDeadZone ||
                 pad.Triggers.Left > StickDeadZone || pad.Triggers.Right > StickDeadZone)) || TouchManager.HasAtLeastOnePoint();
        }

        public void Rumble(float left, float right, long duration)
        {
            rumblePack.Rumble(left, right, duration);
        }

        /// <summary>A preset rumble: strong for a death, milder otherwise.</summary>
        public void Rumble(bool strong)
        {
            if (strong)
                rumblePack.Rumble(1f, 1f, 5000000);
            else
                rumblePack.Rumble(.5f, .5f, 3000000);
        }

        public void StopRummbling()
        {
            rumblePack.ClearRumble();
        }

        /// <summary>True once for each completed code, typed, pressed on the pad or tapped.</summary>
        public bool KomaniActive()
        {
            bool active = konamiDone || TouchManager.ContainsKonami();
            konamiDone = false;
            return active;
        }

        /// <summary>
        /// Key-cap label: digits and punctuation as their character, a few long names shortened,
        /// everything else by its name.
        /// </summary>
        public static string KeyToString(Keys key)
        {
            if (key >= Keys.D0 && key <= Keys.D9)
                return (key - Keys.D0).ToString();
            if (key >= Keys.NumPad0 && key <= Keys.NumPad9)
                return "N" + (key - Keys.NumPad0);
            switch (key)
            {
                case Keys.OemPlus: return "+";
                case Keys.OemMinus: return "-";
                case Keys.OemComma: return ",";
                case Keys.OemPeriod: return ".";
                case Keys.OemQuestion: return "/";
                case Keys.OemSemicolon: return ";";
                case Keys.OemQuotes: return "'";
                case Keys.OemOpenBrackets: return "[";
                case Keys.OemCloseBrackets: return "]";
                case Keys.OemPipe: return "\\";
                case Keys.OemTilde: return "`";
                case Keys.LeftShift:
                case Keys.RightShift: return "Shift";
                case Keys.LeftControl:
                case Keys.RightControl: return "Ctrl";
                case Keys.LeftAlt:
                case Keys.RightAlt: return "Alt";
                case Keys.CapsLock: return "Caps";
                case Keys.Back: return "Back";
                default: return key.ToString();
            }
        }

        /// <summary>Tilt as a signed trigger value: clockwise positive, inverted on request.</summary>
        float GetTilt()
        {
            if (!EnableTilt || Math.Abs(roll) <= TiltDeadZone)
                return 0;
            float value = MathHelper.Clamp((Math.Abs(roll) - TiltDeadZone) / (FullTilt - TiltDeadZone), 0, 1) * Math.Sign(roll);
            return InvertTilt ? -value : value;
        }

        bool Held(Keys key)
        {
            return keyboard.IsKeyDown(key);
        }

        bool Pressed(Keys key)
        {
            return keyboard.IsKeyDown(key) && !previousKeyboard.IsKeyDown(key);
        }

        bool Pressed(Buttons button)
        {
            return pad.IsButtonDown(button) && !previousPad.IsButtonDown(button);
        }

        static readonly Keys[] konamiKeys = { Keys.Up, Keys.Up, Keys.Down, Keys.Down, Keys.Left, Keys.Right, Keys.Left, Keys.Right, Keys.B, Keys.A };
        static readonly Buttons[] konamiButtons = { Buttons.DPadUp, Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight, Buttons.DPadLeft, Buttons.DPadRight, Buttons.B, Buttons.A };

        /// <summary>
        /// Follows up, up, down, down, left, right, left, right, B, A on the keyboard or the pad;
        /// a wrong new press starts the sequence again.
        /// </summary>
        void UpdateKonami()
        {
            bool matchesNext = Pressed(konamiKeys[konamiIndex]) || Pressed(konamiButtons[konamiIndex]);
            if (matchesNext)
            {
                if (++konamiIndex == konamiKeys.Length)
                {
                    konamiIndex = 0;
                    konamiDone = true;
                }
            }
            else if (keyboard.GetPressedKeys().Length > previousKeyboard.GetPressedKeys().Length || (pad.Buttons != previousPad.Buttons && pad.Buttons != default(GamePadButtons)))
            {
                konamiIndex = Pressed(konamiKeys[0]) || Pressed(konamiButtons[0]) ? 1 : 0;
            }
        }
    }
}
