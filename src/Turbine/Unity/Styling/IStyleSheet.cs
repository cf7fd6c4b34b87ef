/*
 * A named, disposable list of style rules with a dirty flag, a reload callback, a Reloaded event,
 * and saving to a file.
 */
using System;
using System.Collections.Generic;

namespace Turbine.Unity.Styling
{
  public interface IStyleSheet : IDisposable
  {
    string Name { get; }
    bool IsDirty { get; }

    IList<StyleRule> Rules { get; }
    Func<IStyleSheet, bool> Reloader { get; set; }
    event EventHandler<EventArgs> Reloaded;

    void Reload();
    void Save(string file, StyleSheetWriterSettings settings);
  }
}
