/*
 * Joins values into a comma separated string using each value's ToString, e.g. 1, 2, 3 gives
 * "1,2,3"; an empty sequence gives an empty string.
 */
using System.Collections.Generic;
using System.Text;

namespace ServiceClients.Utils
{
	public class ParamUtils
	{
		public static string AsCommaSeparatedList<T>(IEnumerable<T> list)
		{
			StringBuilder sb = new StringBuilder();
			foreach (T t in list)
			{
				sb.AppendFormat("{0},", t.ToString());
			}

			//remove final , if we added one
			if (sb.Length > 0)
			{
				sb.Remove(sb.Length - 1, 1);
			}
			return sb.ToString();
		}
	}
}
