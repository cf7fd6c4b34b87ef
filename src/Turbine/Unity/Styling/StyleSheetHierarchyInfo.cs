using UnityEngine;

namespace Turbine.Unity.Styling
{
	/// <summary>
	/// Information about a style sheet located in some style sheet hierarchy.
	/// </summary>
	public struct StyleSheetHierarchyInfo
	{
		/// <summary>
		/// Gets the associated <see cref="GameObject"/>.
		/// If the style sheet does not have one, then it is <c>null</c>.
		/// </summary>
		public GameObject Source { get; }

		/// <summary>
		/// Gets the style sheet.
		/// </summary>
		public IStyleSheet StyleSheet { get; }

		/// <summary>
		/// Representes an empty <see cref="StyleSheetHierarchyInfo"/> instance.
		/// </summary>
		public static StyleSheetHierarchyInfo Empty;

		/// <summary>
		/// Initializes a new instance of the <see cref="StyleSheetHierarchyInfo"/> type.
		/// </summary>
		/// <param name="source">The source object.</param>
		/// <param name="styleSheet">The style sheet.</param>
		public StyleSheetHierarchyInfo(GameObject source, IStyleSheet styleSheet)
		{
			// Both arguments must be non-null; only the default value, as in Empty, has a null
			// Source and StyleSheet, which Styles skips.
			Guard.Argument.IsNotNull(source, nameof(source));
			Guard.Argument.IsNotNull(styleSheet, nameof(styleSheet));

			Source = source;
			StyleSheet = styleSheet;
		}
	}
}
