using System.IO;
using UnityEngine;

namespace TorroLor.RENRIREN
{
    /// <summary>
    /// Holds the folder where RENRIREN keeps its state file and downloaded files.
    /// </summary>
    internal sealed class Core
    {
        private static Core instance;

        private Core()
        {
            StorageDirectory = Path.Combine(Application.persistentDataPath, "RENRIREN");
            Directory.CreateDirectory(StorageDirectory);
        }

        internal static Core Instance => instance ?? (instance = new Core());

        internal string StorageDirectory { get; }
    }
}
