using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Turbine.Collections;
using Turbine.ComponentModel;
using UnityEngine;
using UnityEngine.UI;

namespace Turbine.Unity.Styling
{
	/// <summary>
	///  Behaviour that contains style sheets.
	/// </summary>
	[ExecuteInEditMode]
	[AddComponentMenu("Turbine/Styling/Style Sheets")]
	public class StyleSheets : NotificationMonoBehaviour, ISerializationCallbackReceiver
	{
		/// <summary>
		///  Initializes the style sheet.
		/// </summary>
		/// <returns>
		///  true if the style sheets haven't been initialized before; false if they have.</returns>
		public bool Initialize()
		{
			// Returns false on repeated calls. Reinitialize and deserialization clear the flag to
			// force a rebuild.
			if (this.initialized)
				return false;

			this.Logger.Trace("{0}: Initialized.", this.gameObject != null ? this.gameObject.name : "(unknown)");

			this.initialized = true;

			// Populate the NotifyList with our backing list.
			this.CreateStyleSheetsList();

			return true;
		}

		/// <summary>
		///  Forces a Reintialize to occur.
		/// </summary>
		public void Reinitialize()
		{
			this.initialized = false;
			this.Initialize();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			// Going through the setter unsubscribes from the list and unregisters the loaded
			// sheets.
			this.StyleSheetAssets = null;
		}

		private void CreateStyleSheetsList()
		{
			if (this.IsDestroyed)
				return;

			// Construct a NotifyList using our backing list.
			// This allows us to respond to changes to this list.
			this.StyleSheetAssets = new NotifyList<TextAsset>(this.serializedStyleSheetAssets);
		}

		/// <summary>
		/// Old entries are removed before new ones are inserted, so a Replace at index i leaves
		/// loadedStyleSheets aligned with the asset list.
		/// </summary>
		private void OnStyleSheetAssetsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Replace ||
				e.Action == NotifyCollectionChangedAction.Remove)
			{
				for (int i = 0; i < e.OldItems.Count; i++)
				{
					this.UnregisterStyleSheetAsset(e.OldStartingIndex + i);
				}
			}

			if (e.Action == NotifyCollectionChangedAction.Add ||
				e.Action == NotifyCollectionChangedAction.Replace)
			{
				for (int i = 0; i < e.NewItems.Count; i++)
				{
					this.RegisterStyleSheetAsset(e.NewStartingIndex + i, e.NewItems[i] as TextAsset);
				}
			}

			this.RefreshChildren();
		}

		private void OnStyleSheetsAssetsCleared(object sender, EventArgs e)
		{
			this.UnregisterStyleSheets();
			this.RefreshChildren();
		}

		public void Refresh()
		{
			this.ForceUnregisterStyleSheets();
			this.CreateStyleSheetsList();
			// Drops the cached read-only wrapper so the next LoadedStyleSheets read wraps the
			// current list again.
			this.readOnlyLoadedStyleSheets = null;
		}

		/// <summary>
		///  Registers a style sheet.
		/// </summary>
		protected void RegisterStyleSheetAsset(int index, TextAsset styleSheetAsset)
		{
			// While disabled, nothing is inserted, so loadedStyleSheets can be shorter than the
			// asset list. UnregisterStyleSheetAsset guards its index for this reason.
			if (!this.IsEnabled)
				return;

			this.Logger.Debug("{0}: Registering style sheet: {1}",
				this.gameObject != null ? this.gameObject.name : "(unknown)",
				styleSheetAsset != null ? styleSheetAsset.name : "(null)");

			IStyleSheet styleSheet = StyleSystem.Current.StyleSheetManager.GetStyleSheet(styleSheetAsset);
			// A null sheet is still inserted so that indexes stay aligned with StyleSheetAssets.
			this.loadedStyleSheets.Insert(index, styleSheet);

			if (styleSheet != null)
			{
				styleSheet.Reloaded += this.OnStyleSheetReloaded;

				INotifyChanged notifyChanged = styleSheet as INotifyChanged;
				if (notifyChanged != null)
				{
					notifyChanged.Changed += this.OnStyleSheetChanged;
				}
			}
		}

		/// <summary>
		///  Unregisters a style sheet.
		/// </summary>
		private void UnregisterStyleSheetAsset(int index)
		{
			// Check to see if this is a valid index. If a style sheet failed to be 
			// loaded initially (e.g. invalid syntax), it might not be present in the
			// list of loaded style sheets - so protect against removing items from 
			// the list if that's the case.
			if (index < this.loadedStyleSheets.Count)
			{
				IStyleSheet styleSheet = this.loadedStyleSheets[index];
				this.loadedStyleSheets.RemoveAt(index);

				// If there was a valid style sheet, unsubscribe from it.
				if (styleSheet != null)
				{
					this.Logger.Debug("{0}: Unregistering style sheet: {1}",
						this.gameObject != null ? this.gameObject.name : "(unknown)",
						styleSheet.Name);

					styleSheet.Reloaded -= this.OnStyleSheetReloaded;

					INotifyChanged notifyChanged = styleSheet as INotifyChanged;
					if (notifyChanged != null)
					{
						notifyChanged.Changed -= this.OnStyleSheetChanged;
					}

					// This component disposes of the sheets it obtained when it unregisters them.
					styleSheet.Dispose();
				}
			}
		}

		private void OnStyleSheetChanged(object sender, EventArgs e)
		{
		}

		private void RegisterStyleSheets()
		{
			if (!this.IsEnabled)
				return;

			for (int i = 0; i < this.StyleSheetAssets.Count; i++)
			{
				this.RegisterStyleSheetAsset(i, this.StyleSheetAssets[i]);
			}
		}

		private void UnregisterStyleSheets()
		{
			// Walks in reverse so that RemoveAt does not shift the indexes still to be removed.
			for (int i = this.StyleSheetAssets.Count - 1; i >= 0; i--)
			{
				this.UnregisterStyleSheetAsset(i);
			}
		}

		private void ForceUnregisterStyleSheets()
		{
			// Bounded by the loaded sheets rather than the assets, so every registered sheet is
			// released even when the two lists differ in length.
			for (int i = this.loadedStyleSheets.Count - 1; i >= 0; i--)
			{
				this.UnregisterStyleSheetAsset(i);
			}
		}

		private void OnStyleSheetReloaded(object sender, EventArgs e)
		{
			this.RefreshChildren();
		}

		private void RefreshChildren()
		{
			if (this.IsDestroyed)
				return;

			StyleSystem.Current.StyleUpdater.Refresh(this.gameObject);
		}

		void ISerializationCallbackReceiver.OnAfterDeserialize()
		{
			// Unity replaced the serialized list, so the next Initialize must wrap it again.
			this.initialized = false;
		}

		void ISerializationCallbackReceiver.OnBeforeSerialize()
		{
		}

		private void Start()
		{
			this.Initialize();
		}

		private void OnIsEnabledChanged(bool oldValue, bool newValue)
		{
			if (newValue)
			{
				this.RegisterStyleSheets();
			}
			else
			{
				this.UnregisterStyleSheets();
			}

			this.RefreshChildren();
		}

		[SerializeField]
		private bool isEnabled = true;

		public bool IsEnabled
		{
			get { return this.isEnabled; }
			set { this.SetProperty(ref this.isEnabled, value, "IsEnabled", this.OnIsEnabledChanged); }
		}

		public IList<TextAsset> StyleSheetAssets
		{
			get
			{
				if (this.styleSheetAssets == null)
					this.CreateStyleSheetsList();

				return this.styleSheetAssets;
			}
			private set
			{
				if (this.styleSheetAssets == value)
					return;

				if (this.styleSheetAssets != null)
				{
					this.styleSheetAssets.CollectionChanged -= this.OnStyleSheetAssetsChanged;
					this.styleSheetAssets.CollectionClearing -= this.OnStyleSheetsAssetsCleared;

					// Runs before the new list is set, while StyleSheetAssets still reports the
					// old count.
					this.UnregisterStyleSheets();
				}

				// Any IList that is not a NotifyList becomes null. The getter then rebuilds the
				// list from the serialized backing list.
				this.styleSheetAssets = value as NotifyList<TextAsset>;

				if (this.styleSheetAssets != null)
				{
					this.styleSheetAssets.CollectionChanged += this.OnStyleSheetAssetsChanged;
					this.styleSheetAssets.CollectionClearing += this.OnStyleSheetsAssetsCleared;

					this.RegisterStyleSheets();
				}

				this.RefreshChildren();
			}
		}

		public IList<IStyleSheet> LoadedStyleSheets
		{
			get
			{
				if (this.readOnlyLoadedStyleSheets == null)
					this.readOnlyLoadedStyleSheets = ReadOnlyCollectionUtils.Create(this.loadedStyleSheets);

				return this.readOnlyLoadedStyleSheets;
			}
		}

		/// <summary>
		///  Flag that determines if we've been intialized.
		/// </summary>
		private bool initialized;

		/// <summary>
		///  A serializable list of styleSheets.
		/// </summary>
		/// <remarks>
		///  Unity cannot serialize a NotifyList (there's no default constructor), so we 
		///  include a normal mutable list that is the backing list for an immutable NotifyList.
		/// </remarks>
		[SerializeField]
		private List<TextAsset> serializedStyleSheetAssets = new List<TextAsset>();

		/// <summary>
		///  A list of style sheets that have actually been loaded.
		/// </summary>
		private IList<IStyleSheet> loadedStyleSheets = new List<IStyleSheet>();

		/// <summary>
		///  A list of style sheets.
		/// </summary>
		private NotifyList<TextAsset> styleSheetAssets;

		/// <summary>
		///  A read-only list of style sheets that have actually been loaded.
		/// </summary>
		private IList<IStyleSheet> readOnlyLoadedStyleSheets;
	}
}
