/*
 * Exercises the clipboard, the file system service with its dialogs, and image loading, each taken
 * from static properties of Root inside a DataWorld built without a server. Promises are settled
 * through world.Wait, which returns the result, or world.WaitFail, which returns the exception the
 * promise failed with. Dialogs are answered by paths queued in FileDialogAnswers, and an empty
 * queue acts as a cancelled dialog. The collection attribute keeps these tests from running in
 * parallel with the other tests in that collection, which share Root and the player loop.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using IxvoNo.Common;
using IxvoNo.DTS;
using IxvoNo.DTS.Exceptions;
using IxvoNo.Interfaces;
using UnityEngine;
using Xunit;
using RootOf = IxvoNo.Root.Root;

namespace IxvoNo.Tests
{
    /// <summary>
    /// the platform services Root hands out beside the profile: clipboard, file system with its dialogs, the JPEG decoder
    /// </summary>
    [Collection(PlayerLoopCollection.Name)]
    public class ProfilePlatformTests
    {
        #region clipboard (J66)

        [Fact]
        public void ClipboardHoldsTheLastContentUntilCleared()
        {
            using (var world = new DataWorld(startServer: false))
            {
                IClipboard clipboard = RootOf.Clipboard;
                var content = default(ClipboardContent);
                // A fresh clipboard holds nothing, so TryGet reports false.
                Assert.False(clipboard.TryGet(ref content));

                clipboard.Set(new ClipboardContent { type = ClipboardContent.Type.Artboard });
                Assert.True(clipboard.TryGet(ref content));
                Assert.Equal(ClipboardContent.Type.ArtboardElements, content.type);
                Assert.True(clipboard.TryGet<ClipboardContent>(out var typed));
                Assert.Equal(ClipboardContent.Type.Artboard, typed.type);
                // The generic TryGet also checks the type: content stored as ClipboardContent is
                // not handed out as a string.
                Assert.False(clipboard.TryGet<string>(out _));

                clipboard.Clear();
                Assert.False(clipboard.TryGet(out ClipboardContent _));
            }
        }

        #endregion

        #region files by path (J64-J65)

        [Fact]
        public void FilesAreSavedLoadedHashedAndDeleted()
        {
            using (var world = new DataWorld(startServer: false))
            {
                IFileSystemIO io = RootOf.FileSystemIO;
                string folder = Path.Combine(world.Folder, "files");
                Directory.CreateDirectory(folder);
                string path = Path.Combine(folder, "note.txt");

                world.Wait(io.SaveFile("hello", path, false));
                Assert.Equal("hello", File.ReadAllText(path));
                // With the overwrite flag false, an existing file makes the save fail with
                // IOException; the true flag on the next call replaces the text with two bytes.
                Assert.IsType<IOException>(world.WaitFail(io.SaveFile("again", path, false)));
                world.Wait(io.SaveFile(new byte[] { 104, 105 }, path, true));

                FileWrapper file = world.Wait(io.LoadFile(path));
                Assert.Equal(new byte[] { 104, 105 }, file.Body);
                Assert.Equal(path, file.FullPath);
                // The hash is MD5 over the file's current bytes, here the two bytes written last,
                // so it equals MD5.HashData of the same array.
                Assert.Equal(MD5.HashData(new byte[] { 104, 105 }), world.Wait(io.ComputeHashMD5(path)));

                world.Wait(io.DeleteFile(path));
                Assert.IsType<FileNotFoundException>(world.WaitFail(io.LoadFile(path)));
                // Once the file is deleted, both loading and hashing fail with
                // FileNotFoundException.
                Assert.IsType<FileNotFoundException>(world.WaitFail(io.ComputeHashMD5(path)));
                world.Wait(io.DeleteDirectory(folder));
                Assert.False(Directory.Exists(folder));
            }
        }

        #endregion

        #region dialogs (J61-J63)

        [Fact]
        public void OpenDialogTakesTheTypedPathOrIsCancelled()
        {
            using (var world = new DataWorld(startServer: false))
            {
                // FileDialogAnswers is static, so answers left over by an earlier test are cleared
                // first.
                FileDialogAnswers.Clear();
                IFileSystemIO io = RootOf.FileSystemIO;
                string path = Path.Combine(world.Folder, "plan.csv");
                File.WriteAllText(path, "a;b");

                // No answer is queued yet, so the dialog counts as cancelled.
                Assert.IsType<OperationCanceledException>(world.WaitFail(io.LoadUserFile(new[] { "csv" })));
                FileDialogAnswers.Enqueue(path);
                Assert.Equal("a;b", System.Text.Encoding.UTF8.GetString(world.Wait(io.LoadUserFile(new[] { "csv" })).Body));
                // a file the dialog does not offer is not picked
                FileDialogAnswers.Enqueue(path);
                // The queued path ends in csv while only png is offered, so the answer is refused
                // and the load is cancelled.
                Assert.IsType<OperationCanceledException>(world.WaitFail(io.LoadUserFile(new[] { "png" })));
            }
        }

        [Fact]
        public void SaveDialogWritesWhereTheUserSays()
        {
            using (var world = new DataWorld(startServer: false))
            {
                FileDialogAnswers.Clear();
                IFileSystemIO io = RootOf.FileSystemIO;
                Assert.IsType<OperationCanceledException>(world.WaitFail(io.SaveUserFile("x", "report", "csv")));

                // The answer has no extension, so csv is appended and the text lands in
                // report.csv.
                FileDialogAnswers.Enqueue(Path.Combine(world.Folder, "report"));
                world.Wait(io.SaveUserFile("p;q", "report", "csv"));
                Assert.Equal("p;q", File.ReadAllText(Path.Combine(world.Folder, "report.csv")));

                // When the answer is a folder, the file is written inside it under the default
                // name default.bin.
                FileDialogAnswers.Enqueue(world.Folder);
                world.Wait(io.SaveUserFile(new byte[] { 1 }, "default.bin", "bin"));
                Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(Path.Combine(world.Folder, "default.bin")));
            }
        }

        [Fact]
        public void PickedImageIsDecodedAndNamedAfterItsFile()
        {
            using (var world = new DataWorld(startServer: false))
            {
                FileDialogAnswers.Clear();
                // A 4 by 2 texture with one green pixel at (1, 1) lets the test check size and
                // pixel data after the PNG round trip.
                var source = new Texture2D(4, 2);
                source.SetPixel(1, 1, Color.green);
                source.Apply();
                string path = Path.Combine(world.Folder, "logo.png");
                File.WriteAllBytes(path, source.EncodeToPNG());

                FileDialogAnswers.Enqueue(path);
                Texture2D texture = world.Wait(RootOf.FileSystemIO.LoadUserImage());
                // The loaded texture is named after the picked file, extension included.
                Assert.Equal("logo.png", texture.name);
                Assert.Equal(4, texture.width);
                Assert.Equal(Color.green, texture.GetPixel(1, 1));
            }
        }

        [Fact]
        public void UnreadableJpegIsReportedAsAFailToReadImage()
        {
            using (var world = new DataWorld(startServer: false))
            {
                FileDialogAnswers.Clear();
                string path = Path.Combine(world.Folder, "broken.jpg");
                File.WriteAllBytes(path, new byte[] { 0xFF, 0xD8, 1, 2, 3, 4 });
                FailToReadImageException reported = null;
                // The handler keeps the reported exception so that its imagePath can be compared
                // after the promise fails.
                RootOf.FileSystemIO.OnFailToReadImage += ex => reported = ex;

                FileDialogAnswers.Enqueue(path);
                Assert.IsType<FailToReadImageException>(world.WaitFail(RootOf.FileSystemIO.LoadUserImage()));
                // Besides failing the promise, the service raises OnFailToReadImage carrying the
                // path of the file it could not read.
                Assert.Equal(path, reported.imagePath);
            }
        }

        #endregion
    }
}
