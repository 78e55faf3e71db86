/*
 * Starts a game restart from a menu. It flags VerifyClearDataScreen for restart, fades out the top
 * screen, requests a 2 s global fade and plays the exit sound.
 */
using AudioEnums = TheBridge.Audio.Enums;
using GameWorld = TheBridge.GameElements.GameWorld;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Serialization;
using TheBridge.Mathematics;
using TheBridge.Screens;

namespace TheBridge.Menus.MenuDelegates
{
    internal class ClearGameSaveDelegate : IMenuDelegate
    {
        public void Run()
        {
            VerifyClearDataScreen.RestartGame = true;

            if (GameWorld.screens.Count > 0)
                GameWorld.screens[GameWorld.screens.Count - 1].BeginFadeOut();
            // This has no effect if a fade is already running.
            GaussianSmoothing.SetFadeOut(2f);
            GameWorld.audioManager.PlaySound(false, AudioEnums.SoundType.MenuExit, .5f);
        }
    }
}
