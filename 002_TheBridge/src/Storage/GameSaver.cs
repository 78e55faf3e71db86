/*
 * Saves and loads one text string per title through an XNA StorageDevice that the user chooses
 * asynchronously with the device selector. Reset opens the selector and GetDevice stores the
 * chosen device. ReadCustom blocks until a device is set, opens a container and waits for
 * ReadCustomData, while WriteCustom hands its file name and data to WriteCustomData through the
 * async state. The last data read or written is cached per title, so repeated reads of the same
 * title skip storage. Each title uses a main .sav file plus a _.sav copy of its previous contents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework.Storage;
using TheBridge.GameElements;

namespace TheBridge.Storage
{
    internal class GameSaver
    {
        /// <summary>
        /// Set by GetDevice once the selector returns; ReadCustom spins until it is true, and
        /// nothing here clears it.
        /// </summary>
        public bool HasSetDeviceAsync;
        private string lastGameTitle;
        private readonly string gameTitle;

        private string customFileName;

        private string customData;
        private bool hasFinishedCustomRead;
        /// <summary>
        /// Cache of the last data read or written for lastGameTitle; when it is empty, the next
        /// read goes to storage.
        /// </summary>
        private List<string> lastCustomRead;

        public StorageDevice device;
        private object stateobj;

        public GameSaver(string gameTitle)
        {
            HasSetDeviceAsync = false;
            this.gameTitle = gameTitle;
            lastCustomRead = new List<string>();
            lastGameTitle = string.Empty;
        }

        /// <summary>
        /// Clears the device and shows the selector for the controller's player, and GetDevice
        /// receives the result. It does nothing while no controller exists, and errors from
        /// starting the selector are discarded.
        /// </summary>
        public void Reset()
        {
            try
            {
                if (GameWorld.controller == null)
                {
                    return;
                }
                device = null;
                stateobj = new object();
                StorageDevice.BeginShowSelector(GameWorld.controller.playerIndex, GetDevice, stateobj);
            }
            catch
            {
              
            }
        }

        public void WriteCustom(string gameTitle, string data)
        {
            // The cache is updated before the device check, so a later ReadCustom of this title
            // returns this data even when no device is connected and nothing was written.
            lastCustomRead.Clear();
            lastCustomRead.Add(data);
            lastGameTitle = gameTitle;
            try
            {
                if (device == null || !device.IsConnected)
                {
                    return;
                }
                // For example, the title "World 3" gives "world3save", stored as world3save.sav
                // with world3save_.sav as its copy.
                string fileName = (gameTitle + "save").ToLower().Replace(" ", string.Empty);
                // The file name and text travel with the call so later reads or writes cannot change them.
                device.BeginOpenContainer(this.gameTitle + " Save", WriteCustomData, new string[] { fileName, data });
            }
            catch {
            
            }
        }

        /// <summary>
        /// Returns the cached list itself, so a later WriteCustom or title change clears the list a
        /// caller already holds. It blocks with no time limit until a device is chosen. If the read
        /// does not finish within 30,000,000 ticks (3 s), the list stays empty and the next call
        /// tries again.
        /// </summary>
        public List<string> ReadCustom(string gameTitle)
        {
            while (!HasSetDeviceAsync)
            {
                Thread.Sleep(7);
            }
            if (!gameTitle.Equals(lastGameTitle))
            {
                lastCustomRead.Clear();
                lastGameTitle = gameTitle;
            }

            if (lastCustomRead.Count == 0)
            {
                try
                {
                    hasFinishedCustomRead = false;
                    // The name goes through a field because ReadCustomData receives stateobj, not
                    // the name.
                    customFileName = (gameTitle + "save").ToLower().Replace(" ", string.Empty);
                    device.BeginOpenContainer(this.gameTitle + " Save", ReadCustomData, stateobj);
                    long ticks = DateTime.UtcNow.Ticks + 30000000L;

                    while (DateTime.UtcNow.Ticks < ticks && !hasFinishedCustomRead)
                    {
                        Thread.Sleep(10);
                    }

                    if (hasFinishedCustomRead)
                    {
                        lastCustomRead.Add(customData);
                    }
                }
                catch
                {
                    
                }
            }
            return lastCustomRead;
        }

        /// <summary>
        /// If ending the selector throws, the selector is shown again, so HasSetDeviceAsync stays
        /// false until a device is obtained.
        /// </summary>
        private void GetDevice(IAsyncResult result)
        {
            try
            {
                device = StorageDevice.EndShowSelector(result);
                HasSetDeviceAsync = true;
            }
            catch {
                Reset();
            }
        }

        /// <summary>
        /// Container callback for reads. If the main file is missing, it is restored byte by byte
        /// from the _ copy or created empty, and then its full text goes to customData.
        /// hasFinishedCustomRead is set only when nothing throws, so a failure makes ReadCustom
        /// wait out its timeout.
        /// </summary>
        private void ReadCustomData(IAsyncResult result)
        {
            StorageContainer container = null;
            try
            {
                container = device.EndOpenContainer(result);

                if (!container.FileExists(customFileName + ".sav"))
                {
                    if (container.FileExists(customFileName + "_.sav"))
                    {
                        Stream opener = container.OpenFile(customFileName + "_.sav", FileMode.Open);
                        Stream writer = container.CreateFile(customFileName + ".sav");
                        for (int i = 0; i < opener.Length; i++)
                        {
                            writer.WriteByte((byte)opener.ReadByte());
                        }
                        writer.Close();
                        opener.Close();
                    }
                    else
                    {
                        Stream newFileStream = container.CreateFile(customFileName + ".sav");
                        newFileStream.Close();
                    }
                }

                if (container.FileExists(customFileName + ".sav"))
                {
                    using (TextReader reader = new StreamReader(container.OpenFile(customFileName + ".sav", FileMode.Open)))
                    {
                        customData = reader.ReadToEnd();
                        reader.Close();
                    }
                }

                hasFinishedCustomRead = true;
                container.Dispose();
            }
            catch {
                if (container != null)
                {
                    container.Dispose();
                }
            }
        }

        /// <summary>
        /// Keeps the previous save before writing. The main file is first restored or created if
        /// missing, then copied over a fresh _ file, then deleted and rewritten with the new data.
        /// If the rewrite fails, the _ file still holds the old contents, and a read restores from
        /// it when the main file is gone.
        /// </summary>
        private void WriteCustomData(IAsyncResult result)
        {
            StorageContainer container = null;
            try
            {
                // The name and data come from the array built in WriteCustom rather than from the
                // fields used by reads.
                string[] pending = (string[])result.AsyncState;
                string customFileName = pending[0];
                string customData = pending[1];
                container = device.EndOpenContainer(result);

                if (container == null)
                {
                    return;
                }

                if (!container.FileExists(customFileName + ".sav"))
                {
                    if (container.FileExists(customFileName + "_.sav"))
                    {
                        using (Stream opener = container.OpenFile(customFileName + "_.sav", FileMode.Open))
                        {
                            using (Stream writer = container.CreateFile(customFileName + ".sav"))
                            {
                                for (int i = 0; i < opener.Length; i++)
                                {
                                    writer.WriteByte((byte)opener.ReadByte());
                                }
                                writer.Close();
                            }
                            opener.Close();
                        }
                    }
                    else
                    {
                        using (Stream newFileStream = container.CreateFile(customFileName + ".sav"))
                        {
                            newFileStream.Close();
                        }
                    }
                }

                if (container.FileExists(customFileName + ".sav"))
                {
                    if (container.FileExists(customFileName + "_.sav"))
                    {
                        container.DeleteFile(customFileName + "_.sav");
                    }

                    using (Stream opener = container.OpenFile(customFileName + ".sav", FileMode.Open))
                    {
                        using (Stream writer = container.CreateFile(customFileName + "_.sav"))
                        {
                            for (int i = 0; i < opener.Length; i++)
                            {
                                writer.WriteByte((byte)opener.ReadByte());
                            }
                            writer.Close();
                        }
                        opener.Close();
                    }
                }

                if (container.FileExists(customFileName + ".sav"))
                {
                    container.DeleteFile(customFileName + ".sav");
                }

                using (TextWriter writer = new StreamWriter(container.CreateFile(customFileName + ".sav")))
                {
                    writer.Write(customData);
                    writer.Close();
                }

                container.Dispose();
            }
            catch {
                if (container != null)
                {
                    container.Dispose();
                }
            }
        }

        /// <summary>
        /// Opens the selector again on each call while a device is required and none is set.
        /// </summary>
        public void Update() {
            if (GameWorld.RequiresStorageDevice && device == null) {
                Reset();
            }
        }
    }
}
