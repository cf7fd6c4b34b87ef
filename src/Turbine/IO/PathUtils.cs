using System.IO;
using System.Linq;
using System.Text;

namespace Turbine.IO
{
	/// <summary>
	/// Paths with '/' as the separator, as Unity writes them on every platform.
	/// </summary>
	public static class PathUtils
	{
		public const char Separator = '/';

		/// <summary>
		/// Joins the parts with one separator between them; an empty part is skipped and a rooted
		/// part starts the path again, as <see cref="Path.Combine(string[])"/> does.
		/// </summary>
		public static string Combine(params string[] paths)
		{
			Guard.Argument.IsNotNull(paths, nameof(paths));

			return Clean(Path.Combine(paths.Where(p => !string.IsNullOrEmpty(p)).ToArray()));
		}

		/// <summary>
		/// Turns '\' into '/', folds repeated separators into one (keeping a leading "//" of a
		/// network path) and drops a trailing separator. Null stays null.
		/// </summary>
		public static string Clean(string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				return path;
			}

			var builder = new StringBuilder(path.Length);
			for (int i = 0; i < path.Length; i++)
			{
				var c = path[i] == '\\' ? Separator : path[i];
				if (c == Separator && builder.Length > 1 && builder[builder.Length - 1] == Separator)
				{
					continue;
				}

				builder.Append(c);
			}

			if (builder.Length > 1 && builder[builder.Length - 1] == Separator && !(builder.Length == 3 && builder[1] == ':'))
			{
				builder.Length--;
			}

			return builder.ToString();
		}
	}
}
