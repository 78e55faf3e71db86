namespace TheBridge.LevelObjects.Mechanics.Enums
{
    /// <summary>
    /// What the player is doing; doors, rewinding and the camera check it.
    /// </summary>
    internal enum PlayerState
    {
        Unknown,
        Beginning,
        WaitingToBeDrawn,
        BeingDrawn,
        Starting,
        Sleeping,
        WakingUp,
        Idle,
        Walking,
        Trudging,
        Waiting,
        Sliding,
        Falling,
        BracingForImpact,
        Dying,
        FallingOffMap,
        EnteringDoorway,
        Inactive
    }
}
