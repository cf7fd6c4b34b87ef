using System;
using Turbine.Resources;
using Turbine.Threading.Deferrable;

namespace Turbine.Client
{
	/// <summary>
	/// Defines the methods used to load a resource database for the client bootstrapper.
	/// </summary>
	public interface IClientBootstrapperResourceDatabaseLoader
	{
		#region Functions

		/// <summary>
		/// Loads the resource database into the specified instance and, if the database does not exist, and there are
		/// embedded resources to load, then it is extracted.
		/// </summary>
		/// <param name="resourceDatabase">The <see cref="EditableResourceDatabase"/> contraining the resource
		/// database to load into, or <c>null</c>.</param>
		/// <returns>A promise that has the resource database loaded into the specified instance of
		/// the EditableResourceDatabase class.</returns>
		/// <exception cref="ArgumentNullException"><c>resourceDatabase</c> is <c>null</c>.</exception>
		IPromise LoadResourceDatabase(IEditableResourceDatabase resourceDatabase);

		#endregion
	}
}
