namespace TheBridge.Menus.MenuDelegates
{
    /// <summary>
    /// What a menu entry does when its action is taken.
    /// </summary>
    internal interface IMenuDelegate
    {
        void Run();
    }
}
