/*
 * Provides the standalone-platform file operations for the shared FileSystemIO base, using a
 * native file browser panel to pick files to open and places to save. Each operation takes a
 * pooled deferred, returns it at once and settles it later from the panel callback. Cancelling
 * rejects with OperationCanceledException; otherwise the base class's LoadFile or SaveFile does
 * the disk work and its outcome is forwarded. Image opening builds on file opening and decodes the
 * bytes into a texture.
 */
#region Namespaces

using System;

using UnityEngine;
using PygmyMonkey.FileBrowser;
using BitMiracle.Jpeg;

using IxvoNo.Common;
using IxvoNo.Common.Promises;
using IxvoNo.DTS.Exceptions;
using IxvoNo.FileSystemIO.Implementation;

#endregion

namespace IxvoNo.FileSystemIO.StandaloneIO
{
    public class FileSystemIOStandalone : Implementation.FileSystemIO
    {
        #region Platform Specific Core

        /// <summary>
        /// The panel starts in the user's Desktop folder and filters by the given extensions; the
        /// loaded file is rewrapped from its full path and body.
        /// </summary>
        protected override IPromise<FileWrapper> PlatformSpecificOpenUserFile(string[] expectedExtensions)
        {
            Deferred<FileWrapper> deferred = Deferred<FileWrapper>.GetFromPool();

            FileBrowser.OpenFilePanel(
                OpenFileDialogTitle,
                Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                expectedExtensions,
                null,
                (bool canceled, string filePath) => {
                    if (canceled)
                    {
                        deferred.Reject(new OperationCanceledException());
                        return;
                    }

                    LoadFile(filePath).Done(file => {
                        deferred.Resolve(FileWrapper.FromFullPath(file.FullPath, file.Body));
                    }).Fail(ex => {
                        deferred.Reject(ex);
                    });
                }
            );

            return deferred;
        }
        protected override IPromise<Texture2D> PlatformSpecificOpenUserImage()
        {
            Deferred<Texture2D> deferred = Deferred<Texture2D>.GetFromPool();

            PlatformSpecificOpenUserFile(new string[] { "jpg", "png", "jpeg" }).Done(file => {
                string filePath = file.FullPath;
                byte[] bytes = file.Body;

                try
                {
                    // The 2x2 size is only a placeholder, since LoadImage resizes the texture to
                    // the decoded image.
                    Texture2D texture = new Texture2D(2, 2);
                    bool loaded = texture.LoadImage(bytes);

                    // use BitMiracle
                    if (texture.width == 8 && texture.height == 8)
                    {
                        // Only paths ending in .jpg or .jpeg (case-insensitive) take the decoder
                        // fallback; an 8x8 result for other files is kept as loaded.
                        if (filePath.ToLower().EndsWith(".jpg") || filePath.ToLower().EndsWith(".jpeg"))
                        {
                            int width, height;
                            // From here on bytes holds the decoded pixels, so any later failure
                            // reports these rather than the file contents.
                            bytes = Program.Decompress(bytes, out width, out height);

                            // An RGB24 texture needs exactly width*height*3 raw bytes, e.g. 12
                            // bytes for a 2x2 image.
                            texture = new Texture2D(width, height, TextureFormat.RGB24, false);
                            texture.LoadRawTextureData(bytes);
                            texture.Apply();
                            loaded = true;
                        }
                    }

                    if (loaded)
                    {
                        texture.name = System.IO.Path.GetFileName(filePath);
                        deferred.Resolve(texture);
                    }
                    else
                    {
                        // Thrown inside the try so the catch below wraps it like any other decode
                        // failure.
                        throw new Exception("Both Unity native decompress method and BitMiracle failed");
                    }
                }
                catch (Exception ex)
                {
                    deferred.Reject(new FailToReadImageException(filePath, bytes, ex));
                }
            }).Fail(ex => {
                // Open failures, including cancellation, pass through unwrapped.
                deferred.Reject(ex);
            });


            return deferred;
        }

        protected override IPromise PlatformSpecificSaveUserFile(string defaultFileName, string extension, byte[] body)
        {
            Deferred deferred = Deferred.GetFromPool();

            // Only the single given extension is offered as a filter.
            FileBrowser.SaveFilePanel(
                SaveFileDialogTitle,
                SaveFileDialogMessage,
                Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                defaultFileName,
                new string[] { extension },
                null,
                (bool canceled, string filePath) => {
                    if (canceled)
                    {
                        deferred.Reject(new OperationCanceledException());
                        return;
                    }

                    SaveFile(body, filePath, true).Done(() => {
                        deferred.Resolve();
                    }).Fail(ex => {
                        deferred.Reject(ex);
                    });
                }
            );

            return deferred;
        }
        #endregion
    }
}
