using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Turbine.Collections;
using Turbine.ComponentModel;
using UnityEngine;

namespace Turbine.Unity.Styling
{
	/// <summary>
	/// Represents a set of style rules.
	/// These are key/value styles that can be applied to components.
	/// </summary>
	public class StyleSheet : DisposableNotificationObject, IStyleSheet
	{
		/// <summary>
		/// Whether or not object has been modified.
		/// </summary>
		private bool isDirty;

		/// <summary>
		/// Gets the name of the style sheet.
		/// </summary>
		/// <value>The name (or null).</value>
		public string Name { get; }

		/// <summary>
		/// Gets whether or not the style sheet has been edited.
		/// </summary>
		/// <value><c>true</c>, if style sheet has been edited, <c>false</c> otherwise.</value>
		public bool IsDirty
		{
			get { return this.isDirty; }
			private set { this.SetProperty(ref this.isDirty, value, "IsDirty"); }
		}

		/// <summary>
		/// The style rules.
		/// </summary>
		private IList<StyleRule> rules;

		/// <summary>
		/// Gets or sets the style rules.
		/// </summary>
		/// <value>The list of style rules.</value>
		public IList<StyleRule> Rules
		{
			get { return this.rules; }
			set
			{
				CheckDisposed();

				if (this.rules == value)
				{
					return;
				}

				if (this.rules != null)
				{
					UnregisterRules(this.rules);
				}

				// Handlers are detached from the old list before the swap so it can no longer mark
				// this sheet dirty.
				var nuke = this.rules as INotifyCollectionClearing;
				if (nuke != null)
				{
					nuke.CollectionClearing -= OnRulesClearing;
				}

				var observable = this.rules as INotifyCollectionChanged;
				if (observable != null)
				{
					observable.CollectionChanged -= OnRulesChanged;
				}

				this.rules = value;

				if (this.rules != null)
				{
					// Registering each rule's Changed event makes edits inside a rule mark the
					// sheet dirty too.
					RegisterRules(this.rules);
				}

				nuke = this.rules as INotifyCollectionClearing;
				if (nuke != null)
				{
					nuke.CollectionClearing += OnRulesClearing;
				}

				observable = this.rules as INotifyCollectionChanged;
				if (observable != null)
				{
					observable.CollectionChanged += OnRulesChanged;
				}
			}
		}

		/// <summary>
		/// Called when rules collection has changes.
		/// </summary>
		/// <param name="sender">The object sending the event.</param>
		/// <param name="e">The event arguments.</param>
		private void OnRulesChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Null OldItems or NewItems, as with Reset, are skipped; only Changed events of the
			// listed items are touched.
			if (e.OldItems != null)
			{
				UnregisterRules(e.OldItems.OfType<StyleRule>());
			}

			if (e.NewItems != null)
			{
				RegisterRules(e.NewItems.OfType<StyleRule>());
			}

			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
				case NotifyCollectionChangedAction.Remove:
				case NotifyCollectionChangedAction.Replace:
				case NotifyCollectionChangedAction.Reset:
					OnChanged();
					break;
			}
		}

		/// <summary>
		/// Called when rules collection is clearing.
		/// </summary>
		/// <param name="sender">The object sending the event.</param>
		/// <param name="e">The event arguments.</param>
		private void OnRulesClearing(object sender, EventArgs e)
		{
			// Runs before the list empties, while its rules can still be unsubscribed.
			UnregisterRules(this.rules);
		}

		/// <summary>
		/// Registers the rules collection to be notified of changes.
		/// </summary>
		/// <param name="rules">The collection being registered.</param>
		private void RegisterRules(IEnumerable<StyleRule> rules)
		{
			foreach (var rule in rules)
			{
				rule.Changed += OnRuleChanged;
			}
		}

		/// <summary>
		/// Unregisters from the rules collection being notified of changes.
		/// </summary>
		/// <param name="rules">The collection being unregistered.</param>
		private void UnregisterRules(IEnumerable<StyleRule> rules)
		{
			foreach (var rule in rules)
			{
				rule.Changed -= OnRuleChanged;
			}
		}

		/// <summary>
		/// Called when rules collection has changes.
		/// </summary>
		/// <param name="sender">The object sending the event.</param>
		/// <param name="e">The event arguments.</param>
		private void OnRuleChanged(object sender, EventArgs e)
		{
			OnChanged();
		}

		/// <summary>
		/// Gets or sets a function that can be used to reload the style sheet.
		/// </summary>
		/// <value>The reloader.</value>
		public Func<IStyleSheet, bool> Reloader { get; set; }

		/// <summary>
		/// Reloads the style sheet.
		/// </summary>
		public void Reload()
		{
			// A missing reloader or a false result raises no Reloaded event.
			if (this.Reloader?.Invoke(this) ?? false)
			{
				// Fire the reloaded event.
				OnReloaded(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Occurs when the style sheet is reloaded.
		/// </summary>
		public event EventHandler<EventArgs> Reloaded;

		/// <summary>
		/// Raises the <see cref="Reloaded"/> event.
		/// </summary>
		/// <param name="args">The event arguments.</param>
		protected virtual void OnReloaded(EventArgs args)
		{
			Reloaded?.Invoke(this, args);
		}

		/// <summary>
		/// Saves the style sheet to a file.
		/// </summary>
		/// <param name="file">The file to save to.</param>
		/// <param name="settings">The writer settings.</param>
		public void Save(string file, StyleSheetWriterSettings settings)
		{
			// StreamWriter overwrites an existing file; IsDirty is reset only when writing
			// finishes without throwing.
			using (var sw = new StreamWriter(file))
			{
				using (var writer = new StyleSheetWriter(sw, false))
				{
					writer.Settings = settings;
					writer.Write(this);
				}
			}

			this.IsDirty = false;
		}

		/// <summary>
		/// Occurs when the style sheet has been changed.
		/// </summary>
		public event EventHandler<EventArgs> Changed;

		/// <summary>
		/// Executes the <see cref="Changed"/> handler.
		/// </summary>
		private void OnChanged()
		{
			this.IsDirty = true;

			var handler = Changed;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="StyleSheet"/> class.
		/// </summary>
		/// <param name="name">The name of the style sheet, or null.</param>
		public StyleSheet(string name = null)
		{
			this.Name = name;
			// Assigning through the property hooks change tracking on the new list.
			this.Rules = new NotifyList<StyleRule>();
		}

		/// <summary>
		/// Raises the dispose event.
		/// </summary>
		protected override void OnDisposed()
		{
			// Setting null detaches all handlers before disposal; CheckDisposed still passes at
			// this point.
			this.Rules = null;
			base.OnDisposed();
		}

		/// <summary>
		/// Parses an <see cref="IStyleSheet" /> from a text asset.
		/// </summary>
		/// <returns>The style sheet.</returns>
		/// <param name="textAsset">The text asset.</param>
		public static IStyleSheet FromTextAsset(TextAsset textAsset)
		{
			var sheet = StyleSystem.Current.StyleSheetParser.FromTextAsset(textAsset);
			(sheet as StyleSheet).IsDirty = false;
			return sheet;
		}

		/// <summary>
		/// Parses an <see cref="IStyleSheet" /> from a stream.
		/// </summary>
		/// <returns>The style sheet.</returns>
		/// <param name="stream">The stream.</param>
		/// <param name="name">The name of the style sheet, or null.</param>
		public static IStyleSheet FromStream(Stream stream, string name = null)
		{
			var sheet = StyleSystem.Current.StyleSheetParser.FromStream(stream, name);
			(sheet as StyleSheet).IsDirty = false;
			return sheet;
		}

		/// <summary>
		/// Parses an <see cref="IStyleSheet" /> from a string.
		/// </summary>
		/// <returns>The style sheet.</returns>
		/// <param name="text">The text of the style sheet.</param>
		/// <param name="name">The name of the style sheet, or null.</param>
		public static IStyleSheet FromString(string text, string name = null)
		{
			var sheet = StyleSystem.Current.StyleSheetParser.FromString(text, name);
			(sheet as StyleSheet).IsDirty = false;
			return sheet;
		}
	}
}
