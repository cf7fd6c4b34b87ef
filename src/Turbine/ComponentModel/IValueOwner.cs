/*
 * Pairs a read-write Value owner with a provider exposing a read-only Value.
 */
namespace Turbine.ComponentModel
{
	public interface IValueOwner<T>
	{
		IValueProvider<T> Provider { get; }
		T Value { get; set; }
	}

	public interface IValueProvider<T>
	{
		T Value { get; }
	}
}
