using System;
using TheBridge.GameElements;
using TheBridge.Screens;
using TheBridge.Storage;

namespace TheBridge.WispManagement
{
    /// <summary>
    /// Which wisps have been picked up, one flag per WispType; kept in the wisps part of the save.
    /// </summary>
    internal static class WispManager
    {
        public static bool[] PickedUpWisps;
        /// <summary>
        /// Hub-world fade of each secret portrait piece; rebuilt only when it is null.
        /// </summary>
        public static float[] SecretPortraitPieceHubWorldTransparencies;

        public static void Initiallize()
        {
            PickedUpWisps = new bool[Enum.GetValues(typeof(WispType)).Length];
        }

        public static bool HasPickedUpWisp(WispType wispType)
        {
            return PickedUpWisps[(int)wispType];
        }

        /// <summary>
        /// A new wisp is saved at once and its portrait piece is shown.
        /// </summary>
        public static void SetWispPickUp(WispType wispType)
        {
            if (PickedUpWisps[(int)wispType])
                return;
            PickedUpWisps[(int)wispType] = true;
            GameWorld.gameSaver.WriteCustom(GameWorld.GameTitle, LevelTimesManager.ToString());
            GameWorld.screens.Play(new SecretPortraitPickupScreen());
        }

        public static int GetNumberOfPickedUpWisps()
        {
            int count = 0;
            for (int i = 0; i < PickedUpWisps.Length; i++)
            {
                if (PickedUpWisps[i]) count++;
            }
            return count;
        }

        public static void ClearWisps()
        {
            for (int i = 0; i < PickedUpWisps.Length; i++)
            {
                PickedUpWisps[i] = false;
            }
        }

        /// <summary>
        /// Pieces already collected show fully; the rest start hidden and fade in at the hub.
        /// </summary>
        public static void InitiallizeSecretPortraitPieceHubWorldTransparencies()
        {
            if (SecretPortraitPieceHubWorldTransparencies != null)
                return;
            SecretPortraitPieceHubWorldTransparencies = new float[PickedUpWisps.Length];
            int count = GetNumberOfPickedUpWisps();
            for (int i = 0; i < count; i++)
            {
                SecretPortraitPieceHubWorldTransparencies[i] = 1f;
            }
        }
    }
}
