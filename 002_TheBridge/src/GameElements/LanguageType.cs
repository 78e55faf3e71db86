namespace TheBridge.GameElements
{
    /// <summary>
    /// The interface languages, equal to StringManager's language constants (English = 0 ... Arabic = 16).
    /// </summary>
    internal enum LanguageType
    {
        English = 0,
        Spanish = 1,
        French = 2,
        German = 3,
        Italian = 4,
        Dutch = 5,
        Portuguese = 6,
        Turkish = 7,
        Hungarian = 8,
        Russian = 9,
        Romanian = 10,
        Polish = 11,
        Japanese = 12,
        SimplifiedChinese = 13,
        Korean = 14,
        Thai = 15,
        Arabic = 16
    }
}
