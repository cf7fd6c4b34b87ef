/*
 * String casing options and string match modes, with Unchanged and Equals as the zero values.
 */
namespace Turbine
{
	public enum StringCase
	{
		Unchanged,
		Upper,
		Lower,
		Title,
		Sentence,
	}

	public enum StringMatch
	{
		Equals,
		StartsWith,
		EndsWith,
		Contains
	}
}
