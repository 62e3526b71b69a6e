/*
 * Loads, saves and deletes files, either by path or through the platform's open and save dialogs,
 * and answers each call with a promise. FailToReadImageException values come through an event, and
 * Init hands over a localizer.
 */
using System;
using IxvoNo.Common;
using IxvoNo.Common.Promises;
using IxvoNo.DTS.Exceptions;
using UnityEngine;

namespace IxvoNo.Interfaces
{
    /// <summary>
    /// files on the user's disk: by path, or picked in the platform's open and save dialogs
    /// </summary>
    public interface IFileSystemIO
    {
        event Action<FailToReadImageException> OnFailToReadImage;

        /// <summary>
        /// This is the UI's Legacy localizer, not the server's language packs.
        /// </summary>
        void Init(Legacy.ILocalization localization);

        IPromise<FileWrapper> LoadUserFile(string[] expectedExtensions);
        IPromise<Texture2D> LoadUserImage();
        /// <summary>
        /// Both kinds of save have one overload for bytes and one for a string.
        /// </summary>
        IPromise SaveUserFile(byte[] fileBody, string defaultFileName, string fileExtension);
        IPromise SaveUserFile(string fileBody, string defaultFileName, string fileExtension);

        IPromise<FileWrapper> LoadFile(string filePath);
        IPromise SaveFile(byte[] fileBody, string filePath, bool allowOverwrite);
        IPromise SaveFile(string fileBody, string filePath, bool allowOverwrite);
        IPromise DeleteFile(string filePath);
        IPromise DeleteDirectory(string fullPath);
        /// <summary>
        /// The MD5 digest comes back as its 16 raw bytes, not as text.
        /// </summary>
        IPromise<byte[]> ComputeHashMD5(string filePath);
    }
}
