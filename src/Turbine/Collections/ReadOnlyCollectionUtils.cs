/*
 * Wraps lists and dictionaries in read-only forms, passing null through unchanged and returning
 * inputs that are already read-only as they are. A list that raises PropertyChanged gets a wrapper
 * that re-raises those events with itself as the sender.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Turbine.Collections
{
  public static class ReadOnlyCollectionUtils
  {
    public static System.Collections.ObjectModel.ReadOnlyCollection<T> Create<T>(IList<T> list)
    {
      if (list == null) {
        return null;
      }

      // Returning the same instance avoids wrapping a wrapper.
      if (list is System.Collections.ObjectModel.ReadOnlyCollection<T>) {
        return (System.Collections.ObjectModel.ReadOnlyCollection<T>)list;
      }

      // This test comes after the ReadOnlyCollection check, so an existing read-only collection is
      // returned as is even if it raises PropertyChanged.
      if (list is System.ComponentModel.INotifyPropertyChanged) {
        return new ReadOnlyCollectionWithINotifyPropertyChanged<T>(list);
      }

      return new System.Collections.ObjectModel.ReadOnlyCollection<T>(list);
    }

    public static IDictionary<TKey, TValue> Create<TKey, TValue>(IDictionary<TKey, TValue> dictionary)
    {
      if (dictionary == null) {
        return null;
      }

      if (dictionary is ReadOnlyDictionary<TKey, TValue>) {
        return (ReadOnlyDictionary<TKey, TValue>)dictionary;
      }

      return new ReadOnlyDictionary<TKey, TValue>(dictionary);
    }

    public class ReadOnlyCollectionWithINotifyPropertyChanged<T> : System.Collections.ObjectModel.ReadOnlyCollection<T>, System.ComponentModel.INotifyPropertyChanged
    {
      public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

      public ReadOnlyCollectionWithINotifyPropertyChanged(IList<T> list) :
          base(list)
      {
        // Items is the wrapped list. The cast throws for a list that does not raise
        // PropertyChanged, so Create calls this constructor only with one that does.
        var itemsNotify = (System.ComponentModel.INotifyPropertyChanged)Items;
        itemsNotify.PropertyChanged += HandlePropertyChanged;
      }

      private void HandlePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
      {
        OnPropertyChanged(e);
      }

      protected virtual void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
      {
        if (PropertyChanged != null) {
          // The event is re-raised with the wrapper, not the wrapped list, as the sender.
          PropertyChanged(this, args);
        }
      }

    }
  }
}
