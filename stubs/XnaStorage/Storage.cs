// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Storage (StorageDevice, StorageContainer), which
// MonoGame leaves out. The device is always there; a container is a real folder named after its
// display name under the user's data folder (SavedGames under LocalApplicationData), or under the
// folder that the XNA_STORAGE_ROOT environment variable names; its files are real files. The
// asynchronous calls finish at once: they complete their IAsyncResult and run the callback before
// they return.
namespace Microsoft.Xna.Framework.Storage
{
    using System;
    using System.IO;
    using System.Threading;

    public sealed class StorageDevice
    {
        public bool IsConnected
        {
            get { return true; }
        }

        public static IAsyncResult BeginShowSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            return Completed.Run(new StorageDevice(), callback, state);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return (StorageDevice)((Completed)result).Value;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            string root = Environment.GetEnvironmentVariable("XNA_STORAGE_ROOT");
            if (string.IsNullOrEmpty(root))
            {
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "SavedGames");
            }
            return Completed.Run(new StorageContainer(Directory.CreateDirectory(Path.Combine(root, displayName)).FullName), callback, state);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return (StorageContainer)((Completed)result).Value;
        }

        /// <summary>
        /// A finished call: holds its value and runs the callback before Begin* returns.
        /// </summary>
        private sealed class Completed : IAsyncResult
        {
            public object Value;

            public object AsyncState { get; private set; }

            public WaitHandle AsyncWaitHandle
            {
                get { return new ManualResetEvent(true); }
            }

            public bool CompletedSynchronously
            {
                get { return true; }
            }

            public bool IsCompleted
            {
                get { return true; }
            }

            public static IAsyncResult Run(object value, AsyncCallback callback, object state)
            {
                Completed result = new Completed { Value = value, AsyncState = state };
                if (callback != null)
                {
                    callback(result);
                }
                return result;
            }
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        private readonly string folder;

        internal StorageContainer(string folder)
        {
            this.folder = folder;
        }

        public bool FileExists(string file)
        {
            return File.Exists(Path.Combine(folder, file));
        }

        public Stream OpenFile(string file, FileMode mode)
        {
            return File.Open(Path.Combine(folder, file), mode);
        }

        public Stream CreateFile(string file)
        {
            return File.Create(Path.Combine(folder, file));
        }

        public void DeleteFile(string file)
        {
            File.Delete(Path.Combine(folder, file));
        }

        public void Dispose()
        {
        }
    }
}
