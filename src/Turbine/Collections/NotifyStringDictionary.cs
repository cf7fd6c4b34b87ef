/*
 * Wraps a string-keyed dictionary and raises PropertyChanged after each change, using the affected
 * key as the property name. Lookups and enumeration go straight to the base dictionary. Only Add,
 * Remove, Clear and the indexer setter notify, and each does so only when it actually changes the
 * contents.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Turbine.Collections
{

  public class NotifyStringDictionary<TValue> : IDictionary<string, TValue>, INotifyPropertyChanged
  {

    /// <summary>
    /// All members delegate here. When the caller supplies this dictionary it is shared rather than
    /// copied, and edits made to it directly raise nothing.
    /// </summary>
    private IDictionary<string, TValue> baseDictionary;

    public NotifyStringDictionary()
    {
      baseDictionary = new Dictionary<string, TValue>();
    }

    public NotifyStringDictionary(IDictionary<string, TValue> baseDictionary)
    {
      Guard.Argument.IsNotNull(baseDictionary, "baseDictionary");
      this.baseDictionary = baseDictionary;
    }


    // IDictionary<string, TValue>

    public void Add(string key, TValue value)
    {
      // If the base Add fails, for example on a duplicate key in a Dictionary, it throws before
      // any event is raised.
      baseDictionary.Add(key, value);
      OnPropertyChanged(key);
    }

    public bool ContainsKey(string key)
    {
      return baseDictionary.ContainsKey(key);
    }

    public bool Remove(string key)
    {
      if (baseDictionary.Remove(key)) {
        OnPropertyChanged(key);
        return true;
      }
      return false;
    }

    public bool TryGetValue(string key, out TValue value)
    {
      return baseDictionary.TryGetValue(key, out value);
    }

    public TValue this[string key] {
      get { return baseDictionary[key]; }
      set {
        TValue oldValue;
        // Overwriting a key with an equal value is skipped silently, while a new key or a
        // different value is stored and reported.
        if (baseDictionary.TryGetValue(key, out oldValue) && Equals(value, oldValue)) {
          return;
        }
        baseDictionary[key] = value;
        OnPropertyChanged(key);
      }
    }

    public ICollection<string> Keys {
      get { return baseDictionary.Keys; }
    }

    public ICollection<TValue> Values {
      get { return baseDictionary.Values; }
    }


    // ICollection<KeyValuePair<string, TValue>>

    public void Add(KeyValuePair<string, TValue> item)
    {
      Add(item.Key, item.Value);
    }

    public void Clear()
    {
      if (baseDictionary.Count > 0) {
        // The keys are copied first because Keys is a view of the base dictionary and would be
        // empty after Clear. One event is then raised for each removed key.
        var keys = Keys.ToArray();
        baseDictionary.Clear();
        foreach (var key in keys) {
          OnPropertyChanged(key);
        }
      }
    }

    public bool Contains(KeyValuePair<string, TValue> item)
    {
      return baseDictionary.Contains(item);
    }

    public void CopyTo(KeyValuePair<string, TValue>[] array, int arrayIndex)
    {
      baseDictionary.CopyTo(array, arrayIndex);
    }

    public bool Remove(KeyValuePair<string, TValue> item)
    {
      // An event is raised only when the base collection actually removed the pair, so a key whose
      // value does not match produces none.
      if (baseDictionary.Remove(item)) {
        OnPropertyChanged(item.Key);
        return true;
      }
      return false;
    }

    public int Count {
      get { return baseDictionary.Count; }
    }

    public bool IsReadOnly {
      get { return baseDictionary.IsReadOnly; }
    }


    // IEnumerable<KeyValuePair<string, TValue>>

    public IEnumerator<KeyValuePair<string, TValue>> GetEnumerator()
    {
      return baseDictionary.GetEnumerator();
    }


    // IEnumerable

    IEnumerator IEnumerable.GetEnumerator()
    {
      return baseDictionary.GetEnumerator();
    }


    // INotifyPropertyChanged

    protected virtual void OnPropertyChanged(string propertyName = "")
    {
      // The delegate is read once into a local, so the null check and the call use the same
      // handler list.
      var propertyChanged = PropertyChanged;
      if (propertyChanged != null) {
        propertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
  }
}
