/*
 * Writes each type as the string from GetQualifiedNameAndAssemblyName and reads it back with
 * Type.GetType. No type table is kept, so TypeList is null.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Turbine.IO
{
	public class BinaryTypeSerializer : IBinaryTypeSerializer
	{
		#region Properties

		public IList<Type> TypeList => null;

		#endregion

		#region Methods

		public virtual Type ReadType(BinaryReader reader)
		{
			return Type.GetType(reader.ReadString());
		}

		public void WriteType(BinaryWriter writer, Type type)
		{
			writer.Write(type.GetQualifiedNameAndAssemblyName());
		}

		#endregion
	}
}
