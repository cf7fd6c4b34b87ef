/*
 * Extension Add on WebHeaderCollection that throws on a null collection before passing key and
 * value on to Add.
 */
using System.Net;

namespace Turbine.Net
{
	public static class WebHeaderCollectionExtensions
	{
		public static void Add(this WebHeaderCollection webHeaderCollection, string key, string value)
		{
			Guard.Argument.IsNotNull(webHeaderCollection, nameof(webHeaderCollection));

			webHeaderCollection.Add(key, value);
		} 
	}
}
