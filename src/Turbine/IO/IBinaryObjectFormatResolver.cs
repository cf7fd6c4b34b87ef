/*
 * Looks up a binary object format for a given source Type.
 */
using System;

namespace Turbine.IO
{
	public interface IBinaryObjectFormatResolver
	{
		IBinaryObjectFormat GetBinaryObjectFormat( Type sourceType );
	}
}
