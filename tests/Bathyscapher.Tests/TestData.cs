/*
 * Finds the repository's data folder once, by climbing from the test binaries' folder, and reads
 * text files relative to it.
 */
using System;
using System.IO;

namespace Bathyscapher.Tests
{
    /// <summary>
    /// The repository's data/ folder, found above the test binaries.
    /// </summary>
    internal static class TestData
    {
        internal static readonly string Folder = Find();

        private static string Find()
        {
            // Moves one parent up at a time until the root, whose Parent is null; a folder counts
            // only if it holds GCConfig.json.
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                var data = Path.Combine(dir.FullName, "data");
                if (File.Exists(Path.Combine(data, "GCConfig.json")))
                {
                    return data;
                }
            }
            throw new DirectoryNotFoundException("data/ not found");
        }

        internal static string Text(string relativePath) => File.ReadAllText(Path.Combine(Folder, relativePath));
    }
}
