/*
 * Extracts the file entries of a zip archive into a destination folder with SharpZipLib, then
 * reports the result through one of two callbacks. All work runs synchronously inside one try
 * block. Any exception, including an entry whose path would land outside the destination, stops
 * extraction and leads to a FailCode.Unzipping call that carries the exception message. Files
 * written before the failure stay on disk.
 */
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using System;

namespace TorroLor.RENRIREN.Utils
{
    internal static class Unzipper
    {
        /// <summary>
        /// Decompress archive
        /// </summary>
        /// <param name="archivePath">Path to the archive</param>
        /// <param name="destinationPath">Destination of the decompression</param>
        /// <param name="password">Archive password</param>
        /// <param name="onSuccess">On success block</param>
        /// <param name="onFail">On fail block</param>
        internal static void UnzipArchive(string archivePath, string destinationPath, string password, Block onSuccess, FailBlock onFail)
        {
            // This sets a process-wide SharpZipLib default, so it affects every ZipFile opened
            // afterwards, not just this one.
            ZipConstants.DefaultCodePage = 0;

            bool working = false;
            string failMessage = null;
            ZipFile zipFile = null;

            try
            {
                FileStream fs = File.OpenRead(archivePath);

                zipFile = new ZipFile(fs);
                if (!string.IsNullOrEmpty(password))
                {
                    zipFile.Password = password;
                }

                foreach (ZipEntry zipEntry in zipFile)
                {
                    if (!zipEntry.IsFile)
                    {
                        continue;
                    }

                    String entryFileName = zipEntry.Name;
                    byte[] buffer = new byte[4096];
                    Stream zipStream = zipFile.GetInputStream(zipEntry);
                    String fullZipToPath = Path.Combine(destinationPath, entryFileName);
                    // Rejects entries such as "../x.txt" whose resolved path leaves the
                    // destination; the exception thrown here aborts the whole extraction.
                    if (!IsInsideFolder(destinationPath, fullZipToPath))
                    {
                        throw new InvalidDataException("Archive entry is outside of the destination folder: " + entryFileName);
                    }
                    string directoryName = Path.GetDirectoryName(fullZipToPath);
                    if (directoryName.Length > 0)
                    {
                        Directory.CreateDirectory(directoryName);
                    }
                    using (FileStream streamWriter = File.Create(fullZipToPath))
                    {
                        StreamUtils.Copy(zipStream, streamWriter, buffer);
                    }
                }
                working = true;
            }
            catch (System.Exception e)
            {
                working = false;
                failMessage = e.Message;
            }
            finally
            {
                if (zipFile != null)
                {
                    // Making the ZipFile the stream owner means Close also closes the FileStream
                    // opened above, which is not disposed anywhere else.
                    zipFile.IsStreamOwner = true;
                    zipFile.Close();
                }
            }

            if (working)
            {
                DelegateUtils.SafeInvoke(onSuccess);
            }
            else
            {
                onFail.SafeInvoke(FailCode.Unzipping, failMessage);
            }
        }

        /// <summary>
        /// Both paths are resolved to absolute form, and the folder is given a trailing separator
        /// before the ordinal, case-sensitive prefix check. Without that separator a sibling such
        /// as "/data/out2/a" would match the folder "/data/out". An empty folder path stands for
        /// the current directory.
        /// </summary>
        private static bool IsInsideFolder(string folderPath, string filePath)
        {
            string fullFolder = Path.GetFullPath(string.IsNullOrEmpty(folderPath) ? "." : folderPath);
            if (!fullFolder.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                fullFolder += Path.DirectorySeparatorChar;
            }
            string fullFile = Path.GetFullPath(filePath);
            return fullFile.StartsWith(fullFolder, StringComparison.Ordinal);
        }
    }
}
