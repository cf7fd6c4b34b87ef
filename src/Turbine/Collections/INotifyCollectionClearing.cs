/*
 * Contract for raising a CollectionClearing event, carrying plain EventArgs, to subscribers.
 */
using System;

namespace Turbine.Collections
{
	public interface INotifyCollectionClearing
	{
		event EventHandler<EventArgs> CollectionClearing;
	}
}
