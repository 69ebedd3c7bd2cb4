/*
 * Wraps PCLStorage to create, read, copy and delete files and folders under a per-platform root
 * folder that is resolved once and cached in a static field. Most helpers resolve that root first
 * and work relative to it, catching exceptions to return null or false instead of throwing. The
 * Smart Rock region builds a second root beneath the device root, named by PropertyGenerator. It
 * keeps images in an "images" subfolder and reports in "reports", and the image save, load and
 * delete calls all go through the images folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PCLStorage;
using Splat;
using Core.Utility.Extentions;
using Core.Utility.Properties;
using Xamarin.Forms;
using Core.Utility.Services;

namespace Core.Utility
{
    public static class FileManager
    {
        /// <summary>
        /// Cached device root; it stays null until GetRootFolderAsync succeeds, so a failed
        /// resolution is retried on the next call.
        /// </summary>
        private static IFolder _deviceRoot;
        private static IFolder _smartRockRootFolder;
        private static IFolder _smartRockImageFolder;
        private static IFolder _smartRockReportFolder;
		/// <summary>
		/// OpenIfExists opens an existing folder rather than replacing it. If the root cannot be
		/// resolved, the resulting exception is logged and null is returned.
		/// </summary>
		public static async Task<IFolder> CreateAndOpenDirectoryInRootAsync(string directory)
		{
			try {
				var root = await GetRootFolderAsync ();
				return await root.CreateFolderAsync (directory, CreationCollisionOption.OpenIfExists);
			} catch (Exception e) {
				Logger.Debug (e);
				return null;
			} 
		}
        /// <summary>
        /// Returns the cached root when present. Otherwise it resolves the root by platform and
        /// caches it, returning null on other platforms or when Android has no RootPath yet.
        /// </summary>
        private static async Task<IFolder> GetRootFolderAsync()
        {
            if (_deviceRoot != null) return _deviceRoot;
            switch (Device.RuntimePlatform)
            {
				case Device.Android:
                if (GlobleValues.RootPath == null) return null;
                _deviceRoot = await FileSystem.Current.GetFolderFromPathAsync(GlobleValues.RootPath);
					break;
				// iOS walks up from the app's local storage path one directory at a time until the
				// path ends with "Documents", compared case-insensitively, and uses that folder.
				case Device.iOS:
                var rootFolder = FileSystem.Current.LocalStorage.Path;
                while (!rootFolder.EndsWith("Documents", StringComparison.OrdinalIgnoreCase))
                {
                    rootFolder = Path.GetDirectoryName(rootFolder);
                }
                if (rootFolder.Contains("Documents"))
                    _deviceRoot = await FileSystem.Current.GetFolderFromPathAsync(rootFolder);
                    break;
            }
            return _deviceRoot;
        }
        /// <summary>
        /// OpenIfExists means a missing folder is first created and then deleted, so the method
        /// still returns true. It returns false only when an exception was logged.
        /// </summary>
        public static async Task<bool> DeleteDirectoryAsync(string path)
        {
            try
            {
                var root = await GetRootFolderAsync();
                var folder = await root.CreateFolderAsync(path, CreationCollisionOption.OpenIfExists);
                await folder.DeleteAsync();
                return true;
            }
            catch (Exception e)
            {
                Logger.Debug(e);
                return false;
            }
        }
		/// <summary>
		/// Unlike most helpers here, this method and IsFileExistAsync do not catch exceptions, so a
		/// null root surfaces to the caller.
		/// </summary>
		public static async Task<bool> IsFolderExistAsync(string folderName)
		{
			var root = await GetRootFolderAsync ();
			if (await root.CheckExistsAsync (folderName) == ExistenceCheckResult.FolderExists) 
			{
				return true;
			}
			return false;
		}
        /// <summary>
        /// Copies the file next to itself with ".copy" appended to the full name, so "a.jpg"
        /// becomes "a.jpg.copy", then opens the copy through PCLStorage; returns null on failure.
        /// </summary>
        public static async Task<IFile> Duplicate(IFile file)
        {
            var folder = Path.GetDirectoryName(file.Path);

            var filename = $"{file.Name}.copy";
            var newPath = Path.Combine(folder, filename);

            try
            {
                ServiceLocator.GetService<IFileManagerHelper>().Copy(file.Path, newPath, true);
                var root = await FileSystem.Current.GetFolderFromPathAsync(folder);
                return await root.GetFileAsync(filename);
            }
            catch (Exception e)
            {
                Logger.Debug(e);
                return null;
            }
        }
        public static async Task<bool> IsFileExistAsync(string fileName)
        {
            var root = await GetRootFolderAsync();
            if (await root.CheckExistsAsync(fileName) == ExistenceCheckResult.FileExists)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// ReplaceExisting yields an empty file even when a file of that name already existed.
        /// </summary>
        public static async Task<IFile> RegenerateFileAsync(IFolder folder, string fileFullName)
        {
            return await folder.CreateFileAsync(fileFullName, CreationCollisionOption.ReplaceExisting);
        }
		public static async Task<IFile> GetFileAsync(string path)
		{
			try {
				var root = await GetRootFolderAsync ();
				return await root.GetFileAsync (path);
			} catch (Exception e) {
				Logger.Debug (e);
				return null;
			} 
		}
		/// <summary>
		/// The path is resolved relative to the device root, and an existing file is replaced by an
		/// empty one.
		/// </summary>
		public static async Task<IFile> CreateFileAsync(string filePathWithExtension)
		{
			var fileWithExtension = filePathWithExtension;
			try {
				var root = await GetRootFolderAsync ();
				return await root.CreateFileAsync (fileWithExtension, CreationCollisionOption.ReplaceExisting);
			} catch (Exception e) {
				Logger.Debug (e);
				return null;
			} 
		}
        /// <summary>
        /// The extension is appended without a separator, so it must carry its own dot: ("report",
        /// ".pdf") gives "report.pdf".
        /// </summary>
        public static async Task<IFile> CreateFileAsync(string filePath, string extension)
        {
			var fileWithExtension = $"{filePath}{extension}";
			try {
				var root = await GetRootFolderAsync ();
				return await root.CreateFileAsync (fileWithExtension, CreationCollisionOption.ReplaceExisting);
			} catch (Exception e) {
				Logger.Debug (e);
				return null;
			} 
        }
        public static async Task<IBitmap> GetImageBitmapFromPathAsync(string path)
        {
            Stream stream = await (await FileSystem.Current.GetFileFromPathAsync(path))
                .OpenAsync(PCLStorage.FileAccess.Read);
            var blankImage = BitmapLoader.Current.Create(512, 512);
            await blankImage.Save(CompressedBitmapFormat.Png, 0, stream);
            if(blankImage != null)
            {
                return blankImage;
            }
            return null;
        }
        #region Smart Rock

        /// <summary>
        /// The folder is cached after the first success. An empty directory name from
        /// PropertyGenerator makes the device root itself the Smart Rock root.
        /// </summary>
        private static async Task<IFolder> CreateAndOpenSmartRockRootAsync()
        {
            if (_smartRockRootFolder != null) return _smartRockRootFolder;
			try {
				var rootFolder = await GetRootFolderAsync ();

				var dir = PropertyGenerator.GetSmartRockRootDirectoryName ();
				if (dir != string.Empty) {
					_smartRockRootFolder = await rootFolder.CreateFolderAsync (dir, CreationCollisionOption.OpenIfExists);
				} else {
					_smartRockRootFolder = rootFolder;
				}
				return _smartRockRootFolder;
			} catch (Exception e) {
				Logger.Debug (e);
				return null;
			} 
		}
        /// <summary>
        /// Opens or creates a subfolder of the Smart Rock root, returning null if the root is
        /// unavailable or creation throws.
        /// </summary>
        public static async Task<IFolder> CreateAndOpenDirectoryInSmartRockRootAsync(string directoryName)
        {
			try {
				var rootFolder = await CreateAndOpenSmartRockRootAsync ();
				return await rootFolder.CreateFolderAsync (directoryName, CreationCollisionOption.OpenIfExists);
			} catch (Exception e) {
				Logger.Debug (e);
				return null;
			} 
		}

        /// <summary>
        /// Opens the "images" subfolder through CreateAndOpenDirectoryInSmartRockRootAsync whenever
        /// _smartRockImageFolder is null.
        /// </summary>
        public static async Task<IFolder> GetSmartRockImageFolderAsync()
        {
            var folder = _smartRockImageFolder ?? await CreateAndOpenDirectoryInSmartRockRootAsync("images");
            return folder;
        }
        public static async Task<IFolder> GetSmartRockReportFolderAsync()
        {
            var folder = _smartRockReportFolder ?? await CreateAndOpenDirectoryInSmartRockRootAsync("reports");
            return folder;
        }
        /// <summary>
        /// Copies from the source stream's current position into a freshly replaced file; the
        /// method does not dispose imageStream.
        /// </summary>
        public static async Task<IFile> SaveImageToSmartRockAsync(Stream imageStream, string imageName)
        {
			try {
				var imageFolder = await GetSmartRockImageFolderAsync ();
				var file = await imageFolder.CreateFileAsync (imageName, CreationCollisionOption.ReplaceExisting);
				using (Stream stream = await file.OpenAsync(PCLStorage.FileAccess.ReadAndWrite)) {
					imageStream.CopyTo (stream);
				}
				return file;
			} catch (Exception e) {
				Logger.Debug (e);
				return null;
			} 
		}

        /// <summary>
        /// Writes the whole array; a null array throws inside the try and returns null.
        /// </summary>
        public static async Task<IFile> SaveImageToSmartRockAsync(byte[] image, string imageName)
        {
			try {
				var imageFolder = await GetSmartRockImageFolderAsync ();
				var file = await imageFolder.CreateFileAsync (imageName, CreationCollisionOption.ReplaceExisting);
				using (Stream stream = await file.OpenAsync(PCLStorage.FileAccess.ReadAndWrite)) {
					stream.Write (image, 0, image.Length);
				}
				return file;
			} catch (Exception e) {
				Logger.Debug (e);
				return null;
			} 
		}

        public static async Task<bool> DeleteImageFromSmartRockAsync(string name)
        {
            try
            {
                var imageFolder = await GetSmartRockImageFolderAsync();
                var file = await imageFolder.GetFileAsync(name);
                await file.DeleteAsync();
                return true;
            }
            catch (Exception e)
            {
                Logger.Debug(e);
                return false;
            }
        }
        /// <summary>
        /// The returned stream is left open for reading, and the caller disposes it.
        /// </summary>
        public static async Task<Stream> GetImageStreamFromSmartRockAsync(string name)
        {
			try {
				var imageFolder = await GetSmartRockImageFolderAsync ();
				var file = await imageFolder.GetFileAsync (name);
				return await file.OpenAsync(PCLStorage.FileAccess.Read);
			} catch (Exception e) {
				Logger.Debug (e);
				return null;
			} 
		}

        /// <summary>
        /// The stream is opened once here, and the ImageSource factory hands back that same stream
        /// on every call.
        /// </summary>
        public static async Task<ImageSource> GetImageSourceFromSmartRockAsync(string name)
        {
            try
            {
                var imageFolder = await GetSmartRockImageFolderAsync();
                var file = await imageFolder.GetFileAsync(name);
                var fileStream = await file.OpenAsync(PCLStorage.FileAccess.Read);
                Stream imageStream = fileStream;
                return ImageSource.FromStream(() => imageStream);
            }
            catch (Exception e)
            {
                Logger.Debug(e);
                return null;
            }
        }

        /// <summary>
        /// Returns null whenever the folder lookup, file lookup or conversion throws; the stream is
        /// disposed after conversion.
        /// </summary>
        public static async Task<byte[]> GetImageByteFromSmartRockAsync(string imageName)
        {
            try
            {
                var folder = await FileManager.GetSmartRockImageFolderAsync();
                var file = await folder.GetFileAsync(imageName);
                using (Stream stream = await file.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
                {
                    return stream.ToImageBytes();
                }
            }
            catch (Exception e)
            {
                Logger.Debug(e);
            }
            return null;
        }

        /// <summary>
        /// Checks only the images folder and does not catch exceptions.
        /// </summary>
        public static async Task<bool> IsImageExistInSmartRockAsync(string fileName)
        {
            var imageRoot = await GetSmartRockImageFolderAsync();
            if (await imageRoot.CheckExistsAsync(fileName) == ExistenceCheckResult.FileExists)
            {
                return true;
            }
            return false;
        }
        #endregion
    }
}
