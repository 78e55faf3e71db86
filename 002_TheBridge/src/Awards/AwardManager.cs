using System;
using System.Collections.Generic;
using TheBridge.GameElements;
using TheBridge.Storage;

namespace TheBridge.Awards
{
    /// <summary>
    /// The awards, Awards[k - 1] being AwardType k. Earn wins an award and shows it once as a
    /// notification at the top of the screen; awards read from the save or kept in step with it
    /// are won silently, so a past award never shows again.
    /// </summary>
    internal static class AwardManager
    {
        public static Award[] Awards;
        private static readonly Queue<AwardType> pending = new Queue<AwardType>();
        private static AwardNotification notification;
        public static bool IsShowingNotification;

        public static void Initiallize()
        {
            Awards = new Award[Enum.GetValues(typeof(AwardType)).Length - 1];
            for (int i = 0; i < Awards.Length; i++)
            {
                Awards[i] = new Award();
            }
            notification = new AwardNotification();
            IsShowingNotification = false;
            lock (pending)
            {
                pending.Clear();
            }
        }

        /// <summary>
        /// Save slot i holds Awards[i]: the array keeps the save's order, new awards go last.
        /// </summary>
        public static int GetAwardIndexForGameSaveFile(int slot)
        {
            return slot;
        }

        public static void ResetAllAwards()
        {
            for (int i = 0; i < Awards.Length; i++)
            {
                Awards[i].hasWonAward = false;
            }
            lock (pending)
            {
                pending.Clear();
            }
        }

        public static bool HasWon(AwardType awardType)
        {
            return Awards[(int)awardType - 1].hasWonAward;
        }

        /// <summary>
        /// Wins the award; only a first win is saved and notified. May run on the loader thread.
        /// </summary>
        public static void Earn(AwardType awardType)
        {
            if (HasWon(awardType))
                return;
            Awards[(int)awardType - 1].WinAward();
            lock (pending)
            {
                pending.Enqueue(awardType);
            }
            GameWorld.gameSaver.WriteCustom(GameWorld.GameTitle, LevelTimesManager.ToString());
        }

        /// <summary>
        /// Wins the award without a notification, for progress already in the save.
        /// </summary>
        public static void Keep(AwardType awardType)
        {
            Awards[(int)awardType - 1].WinAward();
        }

        public static void Update()
        {
            if (!IsShowingNotification)
            {
                lock (pending)
                {
                    if (pending.Count == 0)
                        return;
                    notification.Reset();
                    notification.Start(pending.Dequeue());
                }
                IsShowingNotification = true;
            }
            IsShowingNotification = notification.Update();
        }

        public static void Draw()
        {
            if (IsShowingNotification)
                notification.Draw();
        }
    }
}
