/*
 * Reads and writes Type values through binary streams and exposes its list of types.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Turbine.IO
{
	public interface IBinaryTypeSerializer
	{
		IList<Type> TypeList { get; }

		Type ReadType( BinaryReader reader );
		void WriteType( BinaryWriter writer, Type type );
	}
}
