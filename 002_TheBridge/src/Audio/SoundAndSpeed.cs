/*
 * Pairs a special sound type with a speed value; the constructor sets both fields together.
 */
using TheBridge.Audio.Enums;

namespace TheBridge.Audio
{
    struct SoundAndSpeed
    {
        public SpecialSoundType SpecialSoundType;
        public float Speed;

        public SoundAndSpeed(SpecialSoundType specialSoundType, float speed)
        {
            SpecialSoundType = specialSoundType;
            Speed = speed;
        }
    }
}
