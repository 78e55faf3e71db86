/*
 * Lists the kinds of event that can reset a level.
 */
namespace TheBridge.Screens
{
    enum LevelResetScenerio
    {
        DeathBallKill,
        DeathBallFallOff,
        PlayerFallOff,
        KeyFallOff,
        PlayerTouchPlayer,
        PlayerTalkToPlayer,
    }
}
