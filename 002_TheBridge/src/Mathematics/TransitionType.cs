namespace TheBridge.Mathematics
{
    /// <summary>
    /// How a timed value moves to its target: Linear interpolates, Cubic smooths in and out.
    /// </summary>
    internal enum TransitionType
    {
        Linear,
        Cubic
    }
}
