/*
 * Holds EffectBank, the stored post-processing effects, and builds the Effects queue from the
 * active ones in ApplyEffectBank. Initiallize must run before any other member, since it creates
 * both collections and BlankEffect. The other helpers sweep the bank by type, or set or reset
 * Factor on every stored effect.
 */
using System.Collections.Generic;
namespace TheBridge.Effects
{
    static class EffectManager
    {
        public static Queue<CustomEffect> Effects;
        public static List<CustomEffect> EffectBank; //Used only as a storage unit. Not to be used in the shader itself.
        public static CustomEffect BlankEffect;

        /// <summary>
        /// Preparation for when changing into sequence, when the effect has to reset.
        /// </summary>
        public static void ClearNonSharedEffects()
        {
            // Walks backwards so that RemoveAt does not skip entries. Every BacktrackEffect is
            // kept, stopped and with zero blur, and every other effect is removed.
            for (int i = EffectBank.Count - 1; i >= 0; i--)
            {
                BacktrackEffect effect = EffectBank[i] as BacktrackEffect;

                if (effect != null)
                {
                    effect.Stop();
                    effect.blurFactor = 0;
                }
                else
                    EffectBank.RemoveAt(i);
            }
        }

        public static void SetAllFactorsToOne()
        {
            for (int i = 0; i < EffectBank.Count; i++)
            {
                EffectBank[i].Factor = 1; 
            }
        }

        public static void ResetAllFactors()
        {
            for (int i = 0; i < EffectBank.Count; i++)
            {
                EffectBank[i].ResetFactor();
            }
        }

        public static void StopBacktrackEffect()
        {
            for (int i = EffectBank.Count - 1; i >= 0; i--)
            {
                BacktrackEffect effect = EffectBank[i] as BacktrackEffect;

                if (effect != null)
                {
                    effect.Stop();
                    effect.blurFactor = 0;
                }
            }
        }

        /// <summary>
        /// Zeroes the Factor of each BulgEffect but leaves it in the bank.
        /// </summary>
        public static void StopAllBulgEffects()
        {
            for (int i = EffectBank.Count - 1; i >= 0; i--)
            {
                BulgEffect effect = EffectBank[i] as BulgEffect;

                if (effect != null)
                    effect.Factor = 0;
            }
        }

        public static void Initiallize()
        {
            BlankEffect = new CustomEffect(EffectType.Blank);
            Effects = new Queue<CustomEffect>();
            EffectBank = new List<CustomEffect>();
        }

        public static void Update()
        {
            for (int i = 0; i < EffectBank.Count; i++)
            {
                EffectBank[i].Update();
            }
        }

        public static void ApplyEffectBank()
        {
            // The queue is rebuilt from scratch on each call.
            Effects.Clear();

            bool negativeEnqueued = false;
            bool negativeSeen = false;

            // Looks for an active NegativeRegion or NegativeRegionForDark that comes after an
            // active Negative in bank order. If one is found, the queue is built in reverse. For
            // example, an active bank [Negative, Blur, NegativeRegion] is queued as
            // NegativeRegion, Blur, Negative.
            for (int i = 0; i < EffectBank.Count; i++)
            {
                CustomEffect effect = EffectBank[i];

                if (effect.IsActive())
                {
                    if (effect.EffectType == EffectType.Negative)
                        negativeSeen = true;
                    else if (negativeSeen)
                    {
                        if (effect.EffectType == EffectType.NegativeRegion || effect.EffectType == EffectType.NegativeRegionForDark) //Handle the check for negative region in a special way.
                        {
                            negativeEnqueued = true;
                            break;
                        }
                    }
                }
            }

            if (!negativeEnqueued)
            {
                for (int i = 0; i < EffectBank.Count; i++)
                {
                    CustomEffect effect = EffectBank[i];

                    if (effect.IsActive())
                        Effects.Enqueue(effect);
                }
            }
            else //Reverse order.
            {
                for (int i = EffectBank.Count - 1; i >= 0; i--)
                {
                    if (EffectBank[i].IsActive())
                        Effects.Enqueue(EffectBank[i]);
                }
            }
            
            // The queue is never left empty: if no effect is active, only BlankEffect is queued.
            if (Effects.Count == 0)
                Effects.Enqueue(BlankEffect);
        }
    }
}
