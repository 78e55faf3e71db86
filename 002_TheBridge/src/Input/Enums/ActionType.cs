namespace TheBridge.Input.Enums
{
    /// <summary>
    /// The controls the game reads from the controller.
    /// </summary>
    internal enum ActionType
    {
        Select,
        GoBack,
        Pause,
        Backtrack,
        DoorOrInvert,
        MoveHorizontal,
        LeftTrigger,
        RightTrigger,
        SelectionLeft,
        SelectionRight,
        SelectionUp,
        SelectionDown
    }
}
