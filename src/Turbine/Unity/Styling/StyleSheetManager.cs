/*
 * Hands out shared, reference-counted style sheets keyed by the name of the text asset they were
 * parsed from. GetStyleSheet either returns the cached wrapper for a name and adds one reference
 * to it, or parses the asset's text, attaches a reloader, wraps the result and caches it, all
 * while holding loadedStyleSheetsLock. Callers are expected to Dispose the wrapper once per
 * GetStyleSheet call. When the count reaches zero the wrapper raises Disposed, and the manager
 * removes the entry under the same lock. The wrapper forwards sheet members to the parsed sheet
 * and re-raises its change notifications with itself as sender.
 */
namespace Turbine.Unity.Styling
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using Turbine.ComponentModel;
    using UnityEngine;
    
    public class StyleSheetManager
        : IStyleSheetManager
    {
        /// <summary>
        /// Process-wide instance, so its cache is shared by every caller that uses Default.
        /// </summary>
        public static readonly IStyleSheetManager Default = new StyleSheetManager();

        /// <summary>
        /// Adds a use count on top of a parsed sheet so several consumers can share one instance.
        /// Reads, reloads and saves go straight to BaseStyleSheet. Only Changed and PropertyChanged
        /// are re-raised, so their listeners see the wrapper as sender.
        /// </summary>
        protected class ReferenceCountedStyleSheet
            : INotifyDisposable, IStyleSheet
        {
            #region Properites

            public IStyleSheet BaseStyleSheet
            {
                get;
                set;
            }

            #endregion //Properties

            #region IDisposable

            public event EventHandler<EventArgs> Disposed;

            /// <summary>
            /// Starts at one because the wrapper is created for the caller that triggered the load;
            /// every later cache hit calls AddReference.
            /// </summary>
            private int references = 1;

            #endregion //Fields

            #region Constructors
            
            /// <summary>
            /// Subscribes to the base sheet's change events only if it implements them; Dispose
            /// removes exactly these subscriptions when the last reference goes away.
            /// </summary>
            public ReferenceCountedStyleSheet(IStyleSheet styleSheet
                )
            {
                this.BaseStyleSheet = styleSheet;

                INotifyChanged notifyChanged = this.BaseStyleSheet as INotifyChanged;
                if (notifyChanged != null)
                {
                    notifyChanged.Changed += OnStyleSheetChanged;
                }

                INotifyPropertyChanged notifyPropertyChanged = this.BaseStyleSheet as INotifyPropertyChanged;
                if (notifyPropertyChanged != null)
                {
                    notifyPropertyChanged.PropertyChanged += OnStyleSheetPropertyChanged;
                }
            }

            #endregion //Constructors

            public string Name
            {
                get
                {
                    return this.BaseStyleSheet.Name;
                }
            }

            #region IStyleSheet

            #region BaseStyleSheet

            public bool IsDirty
            {
                get
                {
                    return this.BaseStyleSheet.IsDirty;
                }
            }

            #endregion //BaseStyleSheet

            #region Rules

            public System.Collections.Generic.IList<StyleRule> Rules
            {
                get
                {
                    return this.BaseStyleSheet.Rules;
                }
            }

            #endregion //Rules

            #region Reloader

            public Func<IStyleSheet, bool> Reloader
            {
                get
                {
                    return this.BaseStyleSheet.Reloader;
                }

                set
                {
                    this.BaseStyleSheet.Reloader = value;
                }
            }

            #endregion //Reloader

            #region Reload

            public void Reload()
            {
                this.BaseStyleSheet.Reload();    
            }

            #endregion //Reload

            #region Reloaded

            /// <summary>
            /// Handlers are attached to the base sheet rather than kept on this wrapper, and
            /// Dispose does not detach them.
            /// </summary>
            public event EventHandler<EventArgs> Reloaded
            {
                add
                {
                    this.BaseStyleSheet.Reloaded += value;
                }

                remove
                {
                    this.BaseStyleSheet.Reloaded -= value;
                }
            }

            #endregion //Reloaded

            #region Save

            public void Save(string file
                , StyleSheetWriterSettings settings
                )
            {
                this.BaseStyleSheet.Save(file
                    , settings);
            }

            #endregion //Save

            #region Changed

            private void OnStyleSheetChanged(object sender, EventArgs e)
            {
                this.OnChanged();
            }

            #endregion //Changed

            #region PropertyChanged

            private void OnStyleSheetPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                this.OnPropertyChanged(e);
            }

            #endregion //PropertyChanged

            #endregion //IStyleSheet

            #region Other Methods

            public void AddReference()
            {
                this.references++;
            }

            #endregion //Other Methods

            #region IDisposable
            
            /// <summary>
            /// Decrements the use count, and only the call that brings it to zero detaches from the
            /// base sheet and raises Disposed, which the manager uses to drop the cache entry.
            /// Example: one load plus two cache hits gives a count of 3, so the third Dispose does
            /// the cleanup. The base sheet itself is not disposed here.
            /// </summary>
            public void Dispose()
            {
                if (--this.references == 0)
                {
                    INotifyChanged notifyChanged = this.BaseStyleSheet as INotifyChanged;
                    if (notifyChanged != null)
                    {
                        notifyChanged.Changed -= OnStyleSheetChanged;
                    }

                    INotifyPropertyChanged notifyPropertyChanged = this.BaseStyleSheet as INotifyPropertyChanged;
                    if (notifyPropertyChanged != null)
                    {
                        notifyPropertyChanged.PropertyChanged -= OnStyleSheetPropertyChanged;
                    }

                    if (this.Disposed != null)
                    {
                        this.Disposed(this, System.EventArgs.Empty);
                    }

                    GC.SuppressFinalize(this);
                }
            }

            #endregion //IDisposable

            #region INotifyChanged

            public event EventHandler<EventArgs> Changed;

            private void OnChanged()
            {
                if (this.Changed != null)
                {
                    this.Changed(this, EventArgs.Empty);
                }
            }

            #endregion //INotifyChanged

            #region INotifyPropertyChanged

            public event PropertyChangedEventHandler PropertyChanged;

            private void OnPropertyChanged(PropertyChangedEventArgs e
                )
            {
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, e);
                }
            }

            #endregion //INotifyPropertyChanged
        }

        #region Properties

        protected Turbine.Logging.ILogger Logger
        {
            get;
            set;
        }

        #endregion //Properties

        /// <summary>
        /// Guards loadedStyleSheets; the lookup and insert in GetStyleSheet and the removal after
        /// the last Dispose both take it.
        /// </summary>
        protected object loadedStyleSheetsLock = new object();
        /// <summary>
        /// Maps an asset name to the ReferenceCountedStyleSheet created for it; GetStyleSheet casts
        /// every entry it finds back to that wrapper type.
        /// </summary>
        protected System.Collections.Generic.IDictionary<string, IStyleSheet> loadedStyleSheets = new System.Collections.Generic.Dictionary<string, IStyleSheet>();

        #region Constructors
   
        /// <summary>
        /// The logger is requested for the runtime type, so a subclass logs under its own name.
        /// </summary>
        public StyleSheetManager()
        {
            this.Logger = Turbine.Logging.ILogManagerExtensions.GetLogger(
                Turbine.Logging.LogManager.Current
                , this.GetType());
        }
        
        #endregion //Constructors

        #region IStyleSheetManager
        
        /// <summary>
        /// Returns null when textAsset is null, since nothing is loaded for it. A cache hit adds a
        /// reference and returns the same wrapper instance, so repeated calls for one asset share
        /// its rules and reload state.
        /// </summary>
        public virtual IStyleSheet GetStyleSheet(TextAsset textAsset)
        {
            string assetName = this.GetAssetName(textAsset);

            IStyleSheet styleSheet;
            // The lock is held through parsing too, so a second caller asking for the same name
            // waits and then gets the cached wrapper instead of parsing again.
            lock(this.loadedStyleSheetsLock)
            {
                if (this.loadedStyleSheets.TryGetValue(assetName, out styleSheet))
                {
                    ReferenceCountedStyleSheet existing = styleSheet as ReferenceCountedStyleSheet;

                    existing.AddReference();

                    return styleSheet;
                }

                if (textAsset != null)
                {
                    styleSheet = this.LoadStyleSheet(assetName, textAsset.text);

                    // The reloader captures this asset, so a later Reload re-parses the same
                    // asset's text.
                    styleSheet.Reloader = this.CreateReloader(textAsset);

                    ReferenceCountedStyleSheet refCounted = new ReferenceCountedStyleSheet(styleSheet);
                    // This handler is the only path that removes the entry from the cache.
                    refCounted.Disposed += OnStyleSheetDisposed;

                    styleSheet = refCounted;

                    this.loadedStyleSheets.Add(assetName, styleSheet);
                }
            }

            return styleSheet;
        }
      
        #endregion //IStyleSheetManager

        /// <summary>
        /// A null or unnamed asset gets a fresh path from Path.GetTempFileName, which also creates
        /// an empty file on disk. Each such asset therefore gets its own cache key instead of
        /// sharing an empty name.
        /// </summary>
        protected virtual string GetAssetName(TextAsset textAsset
            )
        {
            String assetName = textAsset != null ? textAsset.name : null;

            if (String.IsNullOrEmpty(assetName))
            {
                assetName = System.IO.Path.GetTempFileName();
            }

            return assetName;
        }

        /// <summary>
        /// StyleSystem.Current is read each time the reloader runs, not when it is created; the
        /// reloader always returns true.
        /// </summary>
        protected virtual Func<IStyleSheet, bool> CreateReloader(TextAsset textAsset
            )
        {
            return (ss) => 
            {
                StyleSystem.Current.StyleSheetParser.PopulateFromTextAsset(ss, textAsset);

                return true;
            };
        }

        #region LoadStyleSheet

        protected virtual IStyleSheet LoadStyleSheet(string sourcePath
            , string text
            )
        {
            return StyleSheet.FromString(text
                , sourcePath);
        }

        #endregion //LoadStyleSheet

        #region StyleSheetDisposed

        /// <summary>
        /// Runs on whichever thread performs the final Dispose; taking the lock keeps the removal
        /// from interleaving with GetStyleSheet.
        /// </summary>
        private void OnStyleSheetDisposed(object sender, EventArgs e)
        {
            IStyleSheet styleSheet = sender as IStyleSheet;

            lock(this.loadedStyleSheetsLock)
            {
                this.OnStyleSheetDisposed(styleSheet);    
            }
        }

        /// <summary>
        /// Removes the entry by the sheet's Name, so it is found only when that Name equals the
        /// asset name the sheet was cached under.
        /// </summary>
        protected virtual void OnStyleSheetDisposed(IStyleSheet styleSheet
            )
        {
            this.loadedStyleSheets.Remove(styleSheet.Name);
        }

        #endregion //StyleSheetDisposed
    }
}
