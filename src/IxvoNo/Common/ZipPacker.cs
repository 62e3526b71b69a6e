/*
 * Packs a folder tree into a zip archive and extracts one into a folder with SharpZipLib. All work
 * happens synchronously, so the returned promise is already resolved or rejected; any exception is
 * logged through the log keeper and becomes a rejection. Pack names each entry by its path
 * relative to the base folder, taken from a breadth-first walk, and Unpack skips entries whose
 * resolved path would fall outside the target folder.
 */
using IxvoNo.Common.Promises;
using IxvoNo.DTS.Localization;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace IxvoNo.Common
{
    public class ZipPacker
    {
        public static IPromise Pack(string baseFolderName, string archiveFullPath, bool compress)
        {
            // The iterator is lazy: no directory is read until the foreach in the private Pack, so
            // listing errors are thrown inside its try and end as a rejected promise.
            var paths = GetAllFilesRelativePathsRecursively(baseFolderName);
            return Pack(baseFolderName, paths, archiveFullPath, compress);
        }

        private static IPromise Pack(string baseFolderName, IEnumerable<string> relativeFilePaths, string archiveFullPath, bool compress)
        {
            var result = new Deferred();
            try
            {
                // File.Create overwrites an existing archive at that path.
                using (ZipOutputStream compressedStream = new ZipOutputStream(File.Create(archiveFullPath)))
                {
                    // Level 9 is the strongest compression and 0 stores entries uncompressed.
                    compressedStream.SetLevel(compress ? 9 : 0);

                    byte[] chunkBuffer = new byte[4096];

                    foreach (var file in relativeFilePaths)
                    {
                        ZipEntry entry = new ZipEntry(file);

                        compressedStream.PutNextEntry(entry);

                        using (FileStream sourceFile = File.OpenRead(Path.Combine(baseFolderName, file)))
                        {
                            int sourceBytes;

                            // The last pass reads 0 bytes and writes nothing, which ends the loop
                            // at end of file.
                            do
                            {
                                sourceBytes = sourceFile.Read(chunkBuffer, 0, chunkBuffer.Length);
                                compressedStream.Write(chunkBuffer, 0, sourceBytes);
                            }
                            while (sourceBytes > 0);
                        }
                    }
                    // Finish writes the zip directory after the last entry; resolving only after
                    // it means a resolved promise points at a complete archive.
                    compressedStream.Finish();
                    compressedStream.Close();
                    result.Resolve();
                }
            }
            catch (Exception ex)
            {
                Core_old.GetLogKeeper().LogError(typeof(ZipPacker), LocalizationKey._DLM_ShareDataExchange,
                    "Exception during packing {0}", ex.Message);
                result.Reject();
            }
            return result;
        }

        public static IPromise Unpack(string archiveFileName, string targetFolder)
        {
            var result = new Deferred();
            try
            {
                using (ZipInputStream inputStreamZip = new ZipInputStream(File.OpenRead(archiveFileName)))
                {
                    // Normalized absolute target with exactly one trailing separator, so the
                    // prefix test below does not accept a sibling such as "out2" when the target
                    // is "out".
                    string targetRoot = Path.GetFullPath(targetFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;

                    ZipEntry entry;
                    while ((entry = inputStreamZip.GetNextEntry()) != null)
                    {
                        string filePath = entry.Name;

                        // Entries whose combined path resolves outside the target, such as
                        // "../x.txt", are skipped without failing the whole unpack.
                        if (!Path.GetFullPath(Path.Combine(targetFolder, filePath)).StartsWith(targetRoot, StringComparison.Ordinal))
                        {
                            continue;
                        }

                        // A directory entry like "a/b/" has an empty file name, so only its
                        // folders are created and no file is written.
                        string directoryName = Path.GetDirectoryName(filePath);
                        string fileName = Path.GetFileName(filePath);

                        Debug.Log("unpacking directory: " + directoryName + " and file: " + fileName);

                        // create directory
                        if (!string.IsNullOrEmpty(directoryName))
                        {
                            Directory.CreateDirectory(Path.Combine(targetFolder, directoryName));
                        }

                        if (!string.IsNullOrEmpty(fileName))
                        {
                            // write file content
                            using (FileStream outStream = File.Create(Path.Combine(targetFolder, filePath)))
                            {
                                int size = 2048;
                                byte[] chunkBuffer = new byte[2048];
                                while (true)
                                {
                                    // Copies the current entry until the stream returns 0, which
                                    // marks the end of that entry's data rather than of the
                                    // archive.
                                    size = inputStreamZip.Read(chunkBuffer, 0, chunkBuffer.Length);
                                    if (size > 0)
                                    {
                                        outStream.Write(chunkBuffer, 0, size);
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                result.Resolve();
            }
            catch (Exception ex)
            {
                Core_old.GetLogKeeper().LogError(typeof(ZipPacker), LocalizationKey._DLM_ShareDataExchange,
                    "Exception during unpacking {0} --- {1}", ex.Message, ex.StackTrace);
                result.Reject();
            }
            return result;
        }

        /// <summary>
        /// Breadth-first walk: each folder's subfolders are queued before its files are yielded, so
        /// files of the base folder come first, then those of each subfolder in queue order.
        /// </summary>
        private static IEnumerable<string> GetAllFilesRelativePathsRecursively(string baseFolderName)
        {
            var foldersQueue = new Queue<string>();

            foldersQueue.Enqueue(baseFolderName);

            while (foldersQueue.Count > 0)
            {
                var dir = foldersQueue.Dequeue();

                string[] subDirectories = null;
                try
                {
                    subDirectories = Directory.GetDirectories(dir);
                }
                catch (Exception ex)
                {
                    // The error is written to standard error and rethrown, so the walk stops and
                    // the caller's try sees it.
                    Console.Error.WriteLine(ex);
                    throw;
                }

                if (subDirectories != null)
                {
                    foreach (var d in subDirectories)
                    {
                        foldersQueue.Enqueue(d);
                    }
                }

                string[] files = null;
                try
                {
                    files = Directory.GetFiles(dir);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    throw;
                }

                if (files != null)
                {
                    foreach (var f in files)
                    {
                        var relative = GetRelativeFilePath(baseFolderName, f);
                        yield return relative;
                    }
                }
            }
        }

        private static string GetRelativeFilePath(string fromPath, string toPath)
        {
            if (string.IsNullOrEmpty(fromPath))
                throw new ArgumentNullException("fromPath");

            if (string.IsNullOrEmpty(toPath))
                throw new ArgumentNullException("toPath");

            // The base resolves as a folder only with a trailing separator; without it the last
            // segment counts as a file name and the example above would come out as
            // "data/a/b.txt".
            Uri fromUri = new Uri(AppendDirectorySeparatorChar(fromPath));
            Uri toUri = new Uri(AppendDirectorySeparatorChar(toPath));

            // Paths that parse to different schemes share no base, so the absolute target path is
            // returned.
            if (fromUri.Scheme != toUri.Scheme)
                return toPath;

            string relativePath = Uri.UnescapeDataString(fromUri.MakeRelativeUri(toUri).ToString());

            if (string.Equals(toUri.Scheme, Uri.UriSchemeFile, StringComparison.OrdinalIgnoreCase))
            {
                relativePath = relativePath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
            }

            return relativePath;
        }

        /// <summary>
        /// Adds a separator only to existing directories, so file paths and missing folders pass
        /// through unchanged.
        /// </summary>
        private static string AppendDirectorySeparatorChar(string path)
        {
            // Append a slash only if the path is a directory and does not have a slash.
            if (Directory.Exists(path) &&
                !path.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                return path + Path.DirectorySeparatorChar;
            }
            return path;
        }
    }
}
