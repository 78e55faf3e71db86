using Microsoft.Xna.Framework;

namespace TheBridge.Input
{
    /// <summary>
    /// One touch point: where it was on the screen and in the world, and when (GameClock ticks;
    /// 0 means unset).
    /// </summary>
    internal struct TouchTime
    {
        public Vector2 ScreenPoint;
        public Vector2 WorldPoint;
        public long Time;
    }
}
