/*
 * Gives Unity code a single way to reach files: user-chosen files and images through platform
 * hooks that subclasses supply, and known paths through synchronous System.IO calls. Each result
 * comes back as a promise, so callers handle outcomes in one way whether the work finished at once
 * or later. Init must supply the localization source before any localized text is read. Image
 * decoding failures are also raised through an event.
 */
using System;
using System.IO;
using IxvoNo.Common;
using IxvoNo.Common.Extensions;
using IxvoNo.Common.Promises;
using IxvoNo.DTS.Exceptions;
using IxvoNo.DTS.Localization;
using IxvoNo.Interfaces;
using IxvoNo.Interfaces.Legacy;
using UnityEngine;
using Object = UnityEngine.Object;
using ILocalization = IxvoNo.Interfaces.Legacy.ILocalization;

namespace IxvoNo.FileSystemIO.Implementation
{
	/// <summary>
	/// Opens the file, hashes the whole stream and disposes both the stream and the hasher, even
	/// when reading throws.
	/// </summary>
	public static class MD5Helper
	{
		public static byte[] ComputeHash(string filePath)
		{
			using (var md5 = System.Security.Cryptography.MD5.Create())
			using (var stream = File.OpenRead(filePath))
				return md5.ComputeHash(stream);
		}
	}

	public abstract class FileSystemIO : MonoBehaviour, IFileSystemIO
	{
		/// <summary>
		/// Stays null until Init runs, so reading any localized property or calling Localize before
		/// that throws NullReferenceException.
		/// </summary>
		ILocalization localization;

		protected string ImageFileUploaderWelcomeText => localization.Localize(LocalizationKey.ImageFileUploaderWelcomeText);
		protected string ImageFileUploaderWrongFormatHeader => localization.Localize(LocalizationKey.ImageFileUploaderWrongFormatHeader);
		protected string ImageFileUploaderWrongFormatText => localization.Localize(LocalizationKey.ImageFileUploaderWrongFormatText);
		protected string OpenFileDialogTitle => localization.Localize(LocalizationKey.OpenFileDialogTitle);
		protected string SaveFileDialogMessage => localization.Localize(LocalizationKey.SaveFileDialogMessage);
		protected string SaveFileDialogTitle => localization.Localize(LocalizationKey.SaveFileDialogTitle);

		/// <summary>
		/// Starts with a no-op handler, so it can be raised without checking for subscribers.
		/// </summary>
		public event Action<FailToReadImageException> OnFailToReadImage = _ => { };

		public void Init(ILocalization localization)
		{
			this.localization = localization;
		}

		public IPromise<FileWrapper> LoadUserFile(string[] expectedExtensions)
		{
			return PlatformSpecificOpenUserFile(expectedExtensions);
		}

		public IPromise<Texture2D> LoadUserImage()
		{
			var promise = PlatformSpecificOpenUserImage();
			// Only FailToReadImageException raises the event; any other failure still reaches
			// callers through the returned promise.
			promise.Fail(ex =>
			{
				if (ex is FailToReadImageException te)
					OnFailToReadImage(te);
			});
			return promise;
		}

		public IPromise SaveUserFile(byte[] fileBody, string defaultFileName, string fileExtension)
		{
			return PlatformSpecificSaveUserFile(defaultFileName, fileExtension, fileBody);
		}

		public IPromise SaveUserFile(string fileBody, string defaultFileName, string fileExtension)
		{
			return SaveUserFile(fileBody.ToBytes(), defaultFileName, fileExtension);
		}

		public IPromise<FileWrapper> LoadFile(string filePath)
		{
			var deferred = Deferred<FileWrapper>.GetFromPool();

			// A missing file rejects with a bare FileNotFoundException, while a read failure is
			// wrapped in an IOException that keeps the original as its inner exception.
			if (!File.Exists(filePath))
				deferred.Reject(new FileNotFoundException());
			else
			{
				try
				{
					var bytes = File.ReadAllBytes(filePath);
					deferred.Resolve(FileWrapper.FromFullPath(filePath, bytes));
				}
				catch (Exception ex)
				{
					deferred.Reject(new IOException($"can't read file: {filePath}", ex));
				}
			}
			return deferred;
		}

		public IPromise SaveFile(byte[] fileBody, string filePath, bool allowOverwrite)
		{
			try
			{
				// When overwriting is allowed, an existing file is deleted before writing;
				// otherwise the call rejects and the file is left untouched. Errors from the
				// delete or the write become a rejected promise whose message includes the cause
				// and its stack trace.
				if (File.Exists(filePath))
				{
					if (allowOverwrite)
						File.Delete(filePath);
					else
						return Deferred.Rejected(new IOException($"file already exists: {filePath}"));
				}

				File.WriteAllBytes(filePath, fileBody);

				return Deferred.Resolved();
			}
			catch (Exception ex)
			{
				return Deferred.Rejected(new IOException($"file can't be saved: {filePath}{Environment.NewLine}{ex.Message}{Environment.NewLine}{ex.StackTrace}", ex));
			}
		}

		public IPromise SaveFile(string fileBody, string filePath, bool allowOverwrite)
		{
			return SaveFile(fileBody.ToBytes(), filePath, allowOverwrite);
		}

		public IPromise DeleteFile(string filePath)
		{
			// A missing file still resolves; exceptions from File.Delete are not caught and reach
			// the caller directly.
			if (File.Exists(filePath))
				File.Delete(filePath);

			return Deferred.Resolved();
		}

		public IPromise DeleteDirectory(string fullPath)
		{
			// Deletes the directory with all of its contents; a missing directory still resolves.
			if (Directory.Exists(fullPath))
				Directory.Delete(fullPath, recursive: true);

			return Deferred.Resolved();
		}

		public IPromise<byte[]> ComputeHashMD5(string filePath)
		{
			if (!File.Exists(filePath))
				return Deferred<byte[]>.Rejected(new FileNotFoundException($"file not found: {filePath}"));

			try
			{
				// An MD5 hash is always 16 bytes, whatever the file size.
				var hash = MD5Helper.ComputeHash(filePath);
				return Deferred<byte[]>.Resolved(hash);
			}
			catch (Exception ex)
			{
				return Deferred<byte[]>.Rejected(new IOException($"can't read file: {filePath}", ex));
			}
		}

		protected string Localize(LocalizationKey key)
		{
			return localization.Localize(key);
		}

		protected abstract IPromise<FileWrapper> PlatformSpecificOpenUserFile(string[] expectedExtensions);
		protected abstract IPromise PlatformSpecificSaveUserFile(string defaultFileName, string extension, byte[] body);

		protected virtual IPromise<Texture2D> PlatformSpecificOpenUserImage()
		{
			var result = Deferred<Texture2D>.GetFromPool();
			// Subclasses can override this hook; by default it asks for jpg, png or jpeg files and
			// decodes the chosen file's bytes.
			PlatformSpecificOpenUserFile(new[] { "jpg", "png", "jpeg" })
				.Done(file =>
				{
					var path = file.FullPath;
					try
					{
						// The 2x2 size is only a starting size; LoadImage resizes the texture to
						// the decoded image.
						var texture = new Texture2D(2, 2);
						texture.LoadImage(file.Body);
						texture.name = Path.GetFileName(path);
						result.Resolve(texture);
					}
					catch (Exception ex)
					{
						// Carries the path and raw bytes, so handlers of OnFailToReadImage can see
						// what failed to decode.
						result.Reject(new FailToReadImageException(path, file.Body, ex));
					}
				})
				.Fail(ex => result.Reject(ex));
			return result;
		}
	}
}
