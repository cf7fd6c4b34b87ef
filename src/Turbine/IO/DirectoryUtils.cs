/*
 * File-system helpers: removing emptied directory chains, ensuring or emptying directories,
 * setting or clearing file attributes across a tree, and filtered recursive copying.
 * RemoveDirectory and EnsureCleanDirectory rely on ClearAttributes to remove read-only flags
 * before a recursive delete.
 */
using System;
using System.IO;
using System.Linq;

namespace Turbine.IO
{
	public class DirectoryUtils
	{
		/// <summary>
		/// If startPath exists and is empty, it is deleted, and the loop then climbs to each parent
		/// while that parent has become empty. Nothing happens if the path is missing or not empty.
		/// </summary>
		public static void RemoveEmptyTree(string startPath)
		{
			var di = new DirectoryInfo(startPath);
			var isEmpty = di.Exists && !di.GetFileSystemInfos().Any();
			while (isEmpty)
			{
				var parentDir = di.Parent;
				// The file named after the directory's full path plus ".meta" is deleted together
				// with the directory.
				var metaPath = di.FullName + ".meta";
				if (File.Exists(metaPath))
				{
					File.Delete(metaPath);
				}
				di.Delete();
				di = parentDir;
				// The parent is checked again after its child is removed, so climbing stops at the
				// first ancestor that still has entries.
				isEmpty = !di.GetFileSystemInfos().Any();
			}
		}

		public static void EnsureDirectory(string path)
		{
			// The path is cleaned with PathUtils.Clean before both the existence check and the
			// creation.
			var cleanPath = PathUtils.Clean(path);
			if (!Directory.Exists(cleanPath))
			{
				Directory.CreateDirectory(cleanPath);
			}
		}

		/// <summary>
		/// A missing path is a no-op. With force, read-only flags are cleared from every file in
		/// the tree first, because Directory.Delete can fail on read-only files.
		/// </summary>
		public static void RemoveDirectory(string path, bool force = false)
		{
			if (!Directory.Exists(path))
			{
				return;
			}
			if (force)
			{
				ClearAttributes(path, FileAttributes.ReadOnly);
			}
			Directory.Delete(path, true);
		}

		/// <summary>
		/// Any existing content, including read-only files, is deleted before the directory is
		/// recreated empty.
		/// </summary>
		public static void EnsureCleanDirectory(string path)
		{
			RemoveDirectory(path, true);
			Directory.CreateDirectory(path);
		}

		public static void SetAttributes(string path, FileAttributes fileAttribute)
		{
			SetAttributes(new DirectoryInfo(path), fileAttribute);
		}

		/// <summary>
		/// Attributes are added only to files at every depth; the directories themselves are left
		/// unchanged.
		/// </summary>
		public static void SetAttributes(DirectoryInfo directoryInfo, FileAttributes fileAttribute)
		{
			foreach (var fsInfo in directoryInfo.GetFiles())
			{
				fsInfo.Attributes |= fileAttribute;
			}
			
			// Recursively scan all child directories
			foreach (var subDirInfo in directoryInfo.GetDirectories())
			{
				SetAttributes(subDirInfo, fileAttribute);
			}
		}

		public static void ClearAttributes(string path, FileAttributes fileAttribute)
		{
			ClearAttributes(new DirectoryInfo(path), fileAttribute);
		}

		public static void ClearAttributes(DirectoryInfo directoryInfo, FileAttributes fileAttribute)
		{
			foreach (var fsInfo in directoryInfo.GetFiles())
			{
				// Only the given attribute bits are removed; all other attributes on each file are
				// kept.
				fsInfo.Attributes &= ~fileAttribute;
			}

			// Recursively scan all child directories
			foreach (var subDirInfo in directoryInfo.GetDirectories())
			{
				ClearAttributes(subDirInfo, fileAttribute);
			}
		}

		/// <summary>
		/// Files in source that pass fileFilter are copied into destination, which is created if
		/// needed. preCopyAction receives each destination file path before that file is copied,
		/// and its return value is ignored. When recursive, subdirectories that pass
		/// directoryFilter are copied the same way, with both filters applied at every level.
		/// Without overwrite, CopyTo throws if the target file exists.
		/// </summary>
		public static void Copy(string source, string destination, bool recursive = true, bool overwrite = false, Func<FileInfo, bool> fileFilter = null, Func<DirectoryInfo, bool> directoryFilter = null, Func<string, bool> preCopyAction = null)
		{
			var sourceDirInfo = new DirectoryInfo(source);
			var subDirs = sourceDirInfo.GetDirectories();

			if (!sourceDirInfo.Exists)
			{
				throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + source);
			}

			EnsureDirectory(destination);
			foreach (var fsInfo in sourceDirInfo.GetFiles().Where(f => fileFilter == null || fileFilter(f)))
			{
				string destinationFileName = Path.Combine(destination, fsInfo.Name);
				if (preCopyAction != null)
				{
					preCopyAction(destinationFileName);
				}
				var destinationFileInfo = new FileInfo(destinationFileName);
				// Before overwriting, a read-only flag on the existing target is cleared, because
				// CopyTo cannot overwrite a read-only file.
				if (overwrite && destinationFileInfo.Exists && ((destinationFileInfo.Attributes & FileAttributes.ReadOnly) != 0))
				{
					File.SetAttributes(destinationFileName, destinationFileInfo.Attributes & ~FileAttributes.ReadOnly);
					destinationFileInfo.Refresh();
				}
				fsInfo.CopyTo(destinationFileName, overwrite);
			}

			if (recursive)
			{
				foreach (var subDirInfo in subDirs.Where(d => directoryFilter == null || directoryFilter(d)))
				{
					var destinationDirectory = Path.Combine(destination, subDirInfo.Name);
					Copy(subDirInfo.FullName, destinationDirectory, recursive, overwrite, fileFilter, directoryFilter, preCopyAction);
				}
			}
		}
	}
}
