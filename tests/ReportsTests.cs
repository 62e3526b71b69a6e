/*
 * Round-trip checks for reporting helpers: a folder is zipped and unzipped, error and exception
 * texts are logged, a texture is encoded to PNG and read back, and artboard state goes to JSON and
 * back. Each check writes data, reads it back by another path and compares the two. The zip checks
 * work in a temp folder named with a fresh Guid and delete it in finally. This keeps runs apart
 * and leaves nothing behind, even when an assert throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using IxvoNo.Common;
using IxvoNo.DataTransfer;
using IxvoNo.DTS.Localization;
using IxvoNo.DTS.Products;
using IxvoNo.RootInterfaces;
using UnityEngine;
using Xunit;

namespace IxvoNo.Tests
{
    public class ReportsTests
    {
        [Fact]
        public void ZipPackerPacksAFolderTreeAndUnpacksItElsewhere()
        {
            string root = Path.Combine(Path.GetTempPath(), "ixvono-zip-" + Guid.NewGuid().ToString("N"));
            string source = Path.Combine(root, "source");
            string target = Path.Combine(root, "target");
            string archive = Path.Combine(root, "pack.zip");
            try
            {
                Directory.CreateDirectory(Path.Combine(source, "sub", "deeper"));
                File.WriteAllText(Path.Combine(source, "a.txt"), "first file");
                // Bytes above 127 and a file two folders deep check that binary content and nested
                // paths come back unchanged.
                File.WriteAllBytes(Path.Combine(source, "sub", "deeper", "b.bin"), new byte[] { 0, 1, 2, 250, 251 });
                Directory.CreateDirectory(target);

                bool packed = false, unpacked = false;
                // The assert right after needs Done to have run its callback by the time Pack's
                // caller goes on, so the packing has to finish within this call.
                ZipPacker.Pack(source, archive, true).Done(() => packed = true);
                Assert.True(packed);
                ZipPacker.Unpack(archive, target).Done(() => unpacked = true);
                Assert.True(unpacked);

                Assert.Equal("first file", File.ReadAllText(Path.Combine(target, "a.txt")));
                Assert.Equal(new byte[] { 0, 1, 2, 250, 251 }, File.ReadAllBytes(Path.Combine(target, "sub", "deeper", "b.bin")));
            }
            finally
            {
                if (Directory.Exists(root))
                    Directory.Delete(root, true);
            }
        }

        [Fact]
        public void ZipPackerUnpackSkipsEntriesThatLeaveTheTargetFolder()
        {
            string root = Path.Combine(Path.GetTempPath(), "ixvono-zip-" + Guid.NewGuid().ToString("N"));
            string target = Path.Combine(root, "target");
            string archive = Path.Combine(root, "evil.zip");
            try
            {
                Directory.CreateDirectory(target);
                // The archive is written by hand because it needs an entry name that climbs out of
                // the folder it is unpacked into: "../outside.txt" extracted into target would
                // land in root.
                using (var zip = new ZipOutputStream(File.Create(archive)))
                {
                    foreach (var name in new[] { "../outside.txt", "inside.txt" })
                    {
                        zip.PutNextEntry(new ZipEntry(name));
                        // Each entry holds its own name as UTF-8 bytes, so only its presence is
                        // checked, not its content.
                        var bytes = System.Text.Encoding.UTF8.GetBytes(name);
                        zip.Write(bytes, 0, bytes.Length);
                    }
                }

                bool unpacked = false;
                ZipPacker.Unpack(archive, target).Done(() => unpacked = true);
                Assert.True(unpacked);
                Assert.True(File.Exists(Path.Combine(target, "inside.txt")));
                // The entry that leaves target is skipped, while the one that stays inside is
                // still written, so Unpack goes on after a bad entry.
                Assert.False(File.Exists(Path.Combine(root, "outside.txt")));
            }
            finally
            {
                if (Directory.Exists(root))
                    Directory.Delete(root, true);
            }
        }

        [Fact]
        public void LogKeeperLogsDetailsAndExceptionTextsWithCurlyBracesAsTheyAre()
        {
            var logged = new List<string>();
            // The threaded log event can fire from other threads, so each access to the list is
            // locked.
            Application.LogCallback onLog = (text, stackTrace, type) => { lock (logged) logged.Add(text); };
            Application.logMessageReceivedThreaded += onLog;
            try
            {
                ILogKeeper keeper = new LogKeeper();
                keeper.LogError(typeof(ReportsTests), LocalizationKey._DLM_ClientError, "settings {\"grid\": 1} not read");
                keeper.LogException(typeof(ReportsTests), LocalizationKey._DLM_ClientError, new FormatException("no {0} in keeper test"));
                keeper.LogError(typeof(ReportsTests), LocalizationKey._DLM_ClientError, "form {0} in keeper test", "Document");
            }
            finally
            {
                // Unsubscribed in finally so later tests do not keep adding to this list.
                Application.logMessageReceivedThreaded -= onLog;
            }
            lock (logged)
            {
                // Braces in a message given with no arguments must come out as they are. The third
                // call shows that "{0}" is filled in only when arguments are passed.
                Assert.Contains(logged, l => l.EndsWith("--- settings {\"grid\": 1} not read"));
                Assert.Contains(logged, l => l.Contains("--- exception occured: System.FormatException: no {0} in keeper test"));
                Assert.Contains(logged, l => l.EndsWith("--- form Document in keeper test"));
            }
        }

        [Fact]
        public void EncodedPngReadsBackTheSamePixels()
        {
            // Two pixels have alpha below 255, one of them 0 with colour still set, so the
            // comparison also covers alpha and the colour kept under a fully clear pixel.
            var texture = new Texture2D(3, 2, TextureFormat.ARGB32, false);
            var pixels = new[]
            {
                new Color32(255, 0, 0, 255), new Color32(0, 255, 0, 255), new Color32(0, 0, 255, 255),
                new Color32(10, 20, 30, 40), new Color32(200, 100, 50, 0), new Color32(255, 255, 255, 255)
            };
            texture.SetPixels32(pixels);
            texture.Apply();

            // Made 2x2 on purpose: LoadImage has to resize it to the PNG's 3x2.
            var back = new Texture2D(2, 2);
            Assert.True(back.LoadImage(texture.EncodeToPNG()));
            Assert.Equal(3, back.width);
            Assert.Equal(2, back.height);
            Assert.Equal(pixels, back.GetPixels32());
        }

        [Fact]
        public void ArtboardStateGoesToJsonAndBack()
        {
            var id = Guid.NewGuid();
            ArtboardState state = new ArtboardState(new List<ArtboardElement>
            {
                new ArtboardElement { textureId = id, position = new Vector2(3, -4), rotation = 30, size = new Vector2(100, 50), layer = ArtboardElement.Layer.RightOfTop, orderInLayer = 2 }
            });

            // Both assignments go through the implicit conversions between ArtboardState and its
            // JSON string.
            string json = state;
            ArtboardState back = json;
            var element = Assert.Single(back.GetElements());
            Assert.Equal(id, (Guid)element.textureId);
            Assert.Equal(new Vector2(3, -4), element.position);
            Assert.Equal(ArtboardElement.Layer.RightOfTop, element.layer);
            Assert.Equal(2, element.orderInLayer);

            // A null string converts to a state with no elements rather than failing.
            Assert.Empty(((ArtboardState)(string)null).GetElements());
            Assert.True(((BooleanForJson)(string)new BooleanForJson(true)).GetValue());
        }
    }
}
