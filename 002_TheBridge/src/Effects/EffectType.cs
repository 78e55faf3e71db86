namespace TheBridge.Effects
{
    /// <summary>
    /// The shaders EffectStatic loads, indexing its array of exactly 9.
    /// </summary>
    internal enum EffectType
    {
        Backtrack,
        BlackHole,
        Blank,
        Bulg,
        ColorFade,
        Distortion,
        Negative,
        NegativeRegion,
        NegativeRegionForDark
    }
}
