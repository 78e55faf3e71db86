/*
 * Checks that LevelTimesManager's string form carries each level's visited and beaten state under
 * both values of the bool flag, and that an unreadable slot leaves earlier state alone. Each test
 * runs the award and wisp initializers and then Load before it touches the shared static manager.
 */
using TheBridge.Awards;
using TheBridge.Levels.Enums;
using TheBridge.Storage;
using TheBridge.WispManagement;
using Xunit;

namespace TheBridge.Tests
{
    [Collection("GameWorld")]
    public class LevelTimesTests
    {
        [Fact]
        public void SavedTimesReadBackToTheSameBeatenAndVisitedState()
        {
            AwardManager.Initiallize();
            WispManager.Initiallize();
            LevelTimesManager.Load();
            // World2Level3 without the flag gets a start and an end time, so it counts as beaten;
            // World1Level1 with the flag gets only a start, so it is visited but not beaten.
            LevelTimesManager.SetStartTimeAsNow(LevelTitle.World2Level3, false);
            LevelTimesManager.SetEndTimeAsNow(LevelTitle.World2Level3, false);
            LevelTimesManager.SetStartTimeAsNow(LevelTitle.World1Level1, true);
            string saved = LevelTimesManager.ToString();

            // Reset comes first, so the checks below prove that MakeFromString brought the state
            // back.
            LevelTimesManager.Reset();
            Assert.False(LevelTimesManager.HasVisitedLevel(LevelTitle.World2Level3, false));
            LevelTimesManager.MakeFromString(saved);

            Assert.True(LevelTimesManager.HasBeatenLevel(LevelTitle.World2Level3, false));
            Assert.True(LevelTimesManager.HasVisitedLevel(LevelTitle.World2Level3, false));
            Assert.False(LevelTimesManager.HasVisitedLevel(LevelTitle.World2Level3, true));
            Assert.True(LevelTimesManager.HasVisitedLevel(LevelTitle.World1Level1, true));
            Assert.False(LevelTimesManager.HasBeatenLevel(LevelTitle.World1Level1, true));
            // Writing the state out again gives the identical string, so nothing is lost in the
            // round trip.
            Assert.Equal(saved, LevelTimesManager.ToString());
        }

        [Fact]
        public void AGarbledSlotKeepsWhatTheLevelHad()
        {
            AwardManager.Initiallize();
            WispManager.Initiallize();
            LevelTimesManager.Load();
            LevelTimesManager.MakeFromString("1,1,1;1,1,1");
            // The second string has a slot that cannot be read; the asserts check that
            // LevelTitle.Null still counts as beaten under both flags.
            LevelTimesManager.MakeFromString("x;");

            Assert.True(LevelTimesManager.HasBeatenLevel(LevelTitle.Null, true));
            Assert.True(LevelTimesManager.HasBeatenLevel(LevelTitle.Null, false));
        }
    }
}
