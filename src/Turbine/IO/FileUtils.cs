using System.IO;

namespace Turbine.IO
{
	public static class FileUtils
	{
		/// <summary>
		/// Deletes the file if it exists and tells whether it did. With force, a read-only file is
		/// made writable first.
		/// </summary>
		public static bool Delete(string path, bool force)
		{
			Guard.Argument.IsNotNullOrEmpty(path, nameof(path));

			if (!File.Exists(path))
			{
				return false;
			}

			if (force)
			{
				var attributes = File.GetAttributes(path);
				if ((attributes & FileAttributes.ReadOnly) != 0)
				{
					File.SetAttributes(path, attributes & ~FileAttributes.ReadOnly);
				}
			}

			File.Delete(path);
			return true;
		}

		/// <summary>
		/// Copies a file; createDirectory makes the target's folder first when it is missing.
		/// </summary>
		public static void Copy(string sourcePath, string destinationPath, bool overwrite, bool createDirectory)
		{
			Guard.Argument.IsNotNullOrEmpty(sourcePath, nameof(sourcePath));
			Guard.Argument.IsNotNullOrEmpty(destinationPath, nameof(destinationPath));

			if (createDirectory)
			{
				var directory = Path.GetDirectoryName(destinationPath);
				if (!string.IsNullOrEmpty(directory))
				{
					Directory.CreateDirectory(directory);
				}
			}

			File.Copy(sourcePath, destinationPath, overwrite);
		}
	}
}
