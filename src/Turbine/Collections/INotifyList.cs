using System.Collections.Generic;
using System.Collections.Specialized;

namespace Turbine.Collections
{
	/// <summary>
	/// A list that reports its changes, and a coming Clear, to listeners.
	/// </summary>
	public interface INotifyList<T> : IList<T>, INotifyCollectionChanged, INotifyCollectionClearing
	{
	}
}
