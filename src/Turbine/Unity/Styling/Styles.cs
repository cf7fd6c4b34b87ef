using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Turbine.Collections;
using Turbine.Diagnostics;
using UnityEngine;
using INotifyPropertyChanged = System.ComponentModel.INotifyPropertyChanged;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;

namespace Turbine.Unity.Styling
{
	/// <summary>
	/// Represents style information associated with a <see cref="GameObject"/>.
	/// Styles for the object and all components are applied.
	/// </summary>
	[ExecuteInEditMode]
	[AddComponentMenu("Turbine/Styling/Styles")]
	public class Styles : NotificationMonoBehaviour
	{
		/// <summary>
		/// The profiling region identifier for the <see cref="UpdateStyles"/> method.
		/// </summary>
		private static readonly ProfileRegionId UpdateStylesProfileId =
			ProfileRegionId.Create<Styles>("UpdateStyles");

		/// <summary>
		/// The profiling region identifier for the <see cref="ClearAppliedRules"/> method.
		/// </summary>
		private static readonly ProfileRegionId ClearAppliedRulesProfileId =
			ProfileRegionId.Create<Styles>("ClearAppliedRules");

		/// <summary>
		/// The profiling region identifier for the <see cref="UpdateActiveRules"/> method.
		/// </summary>
		private static readonly ProfileRegionId UpdateActiveRulesProfileId =
			ProfileRegionId.Create<Styles>("UpdateActiveRules");

		/// <summary>
		/// The profiling region identifier for the <see cref="ApplyActiveRules"/> method.
		/// </summary>
		private static readonly ProfileRegionId ApplyActiveRulesProfileId =
			ProfileRegionId.Create<Styles>("ApplyActiveRules");

		/// <summary>
		/// Serialized style names.
		/// This is serialized by Unity and shown in the Inspector.
		/// This cannot be a collection interface, but can be a <c>List&lt;T&gt;</c>.
		/// </summary>
		[SerializeField]
		private List<string> serializedStyleNames = new List<string>();

		/// <summary>
		/// The style class names.
		/// </summary>
		private NotifyList<string> styleNames;

		/// <summary>
		/// The component information.
		/// </summary>
		private IList<ComponentInfo> componentInfos = new List<ComponentInfo>();

		/// <summary>
		/// Active rule infos.
		/// </summary>
		private IList<ActiveRulesInfo> activeRules = new List<ActiveRulesInfo>();

		/// <summary>
		/// Gets the style class names.
		/// </summary>
		/// <value>The list of style class names.</value>
		public IList<string> StyleNames
		{
			get
			{
				if (styleNames == null)
				{
					// The list wraps serializedStyleNames, so edits made through StyleNames are
					// the values Unity serializes; creation is skipped once destroyed, leaving
					// null.
					CreateStyleNamesList();
				}

				return styleNames;
			}
			
			private set
			{
				// Assigning the same list again skips the refresh and avoids subscribing the
				// handlers twice.
				if (styleNames == value)
				{
					return;
				}

				// Handlers come off the old list first so edits to a replaced list no longer
				// trigger refreshes of this object.
				if (styleNames != null)
				{
					styleNames.CollectionChanged -= this.OnStyleNamesChanged;
					styleNames.CollectionClearing -= this.OnStyleNamesCleared;
				}

				// The cast throws InvalidCastException for any IList that is not a NotifyList, so
				// only NotifyList instances may be assigned.
				styleNames = (NotifyList<string>)value;

				if (styleNames != null)
				{
					styleNames.CollectionChanged += this.OnStyleNamesChanged;
					styleNames.CollectionClearing += this.OnStyleNamesCleared;
				}

				// Every replacement, including the first one made in Start, asks the updater to
				// restyle this object.
				StyleSystem.Current.StyleUpdater.Refresh(gameObject);
			}
		}

		/// <summary>
		/// Gets the active rules.
		/// </summary>
		public IList<ActiveRulesInfo> ActiveRules
		{
			get { return this.activeRules; }
		}

		/// <summary>
		/// Occurs when the component has new styles applied.
		/// It's fired at the end of the <see cref="UpdateStyles"/> process.
		/// </summary>
		public event EventHandler<EventArgs> ActiveRulesUpdated;

		/// <summary>
		/// Raises the <see cref="ActiveRulesUpdated"/> event.
		/// </summary>
		protected virtual void OnActiveRulesUpdated()
		{
			var handler = ActiveRulesUpdated;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets the style rule definitions that are currently applied to this component.
		/// </summary>
		/// <value>The set of definitions.</value>
		public HashSet<IStyleRuleDefinition> ActiveRuleDefinitions
		{
			get { return this.activeRuleDefinitions; }
		}

		/// <summary>
		/// The set of active rule definitions.
		/// </summary>
		private HashSet<IStyleRuleDefinition> activeRuleDefinitions;

		/// <summary>
		/// Starts this instance.
		/// </summary>
		public void Start()
		{
			// The set exists only when tracking is on; while null, the code that adds or removes
			// definitions skips it and raises no change.
			if (StyleSystem.Current.Options.TrackActiveRules)
			{
				this.activeRuleDefinitions = new HashSet<IStyleRuleDefinition>();
				this.RaisePropertyChanged("ActiveRuleDefinitions");
			}

			// Start rebuilds the list even if the getter made one earlier, so the refresh always
			// runs once at startup.
			this.CreateStyleNamesList();
		}

		/// <summary>
		/// Raises the destroy event.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();

			// Clear the applied rules.
			this.ClearAppliedRules();
		}

		/// <summary>
		/// Creates the style names list.
		/// </summary>
		private void CreateStyleNamesList()
		{
			// Do not create a list when destroyed.
			if (this.IsDestroyed)
			{
				return;
			}

			// A new wrapper is built on every call, which is how Refresh picks up serialized names
			// edited outside StyleNames.
			this.StyleNames = new NotifyList<string>(this.serializedStyleNames);
		}

		/// <summary>
		/// Style names collection has changes.
		/// </summary>
		/// <param name="sender">The object sending the event.</param>
		/// <param name="e">The event arguments.</param>
		private void OnStyleNamesChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Any change to the names can change which selectors match, so the whole object is
			// restyled rather than patched.
			StyleSystem.Current.StyleUpdater.Refresh(this.gameObject);
		}

		/// <summary>
		/// Style names has been cleared.
		/// </summary>
		/// <param name="sender">The object sending the event.</param>
		/// <param name="e">The event arguments.</param>
		private void OnStyleNamesCleared(object sender, EventArgs e)
		{
			// Clearing gets its own event, separate from CollectionChanged, so it needs its own
			// handler to trigger the same refresh.
			StyleSystem.Current.StyleUpdater.Refresh(this.gameObject);
		}

		/// <summary>
		/// Recreates style classes based on serialized collection.
		/// </summary>
		public void Refresh()
		{
			this.CreateStyleNamesList();
		}

		/// <summary>
		/// Updates the styles.
		/// </summary>
		/// <returns><c>true</c> if styles were updated, <c>false</c> otherwise.</returns>
		/// <param name="styleSheets">The hierarchy of style sheets used, in inheritance order.</param>
		/// <param name="context">A context object, which is used for matching styles.</param>
		public bool UpdateStyles(IList<StyleSheetHierarchyInfo> styleSheets, object context)
		{
			// The order matters: old values are cleared before matching and applying, so
			// properties no longer matched fall back to their defaults.
			using (StyleSystem.Current?.Profiler?.Capture(UpdateStylesProfileId))
			{
				// Clear the rules so we can refresh.
				this.ClearAppliedRules();

				// Update which rules apply to this object.
				this.UpdateActiveRules(styleSheets, context);

				// Apply the current rules.
				this.ApplyActiveRules();
			}

			// Update the style updater that styles have been applied.
			StyleSystem.Current?.StyleUpdater?.OnStylesUpdated(gameObject);

			// Always true; callers cannot use the result to tell whether anything changed.
			return true;
		}

		/// <summary>
		/// Updates the active rules.
		/// </summary>
		/// <param name="styleSheets">The hierarchy of style sheets used, in inheritance order.</param>
		/// <param name="context">A context object, which is used for matching styles.</param>
		private void UpdateActiveRules(IList<StyleSheetHierarchyInfo> styleSheets, object context)
		{
			if (Logger.IsTraceEnabled())
			{
				Logger.Trace(
					"Updating active rules on \"{0}\".",
					this.gameObject.name);
			}

			using (StyleSystem.Current?.Profiler?.Capture(UpdateActiveRulesProfileId))
			{
				// Components are read fresh on each update, so components added or removed since
				// the last pass are included.
				var components = this.GetComponents<Component>();

				// Match all style sheets/selector pairs.
				this.activeRules.Clear();
				// Each component's list is shared with its ActiveRulesInfo, so rules inserted
				// later show up there without further bookkeeping.
				var rulesByComponent = new Dictionary<Component, IList<ActiveRuleInfo>>();
				for (var styleSheetIndex = 0; styleSheetIndex < styleSheets.Count; styleSheetIndex++)
				{
					var currentStyleSheetInfo = styleSheets[styleSheetIndex];
					var styleSheet = currentStyleSheetInfo.StyleSheet;
					if (styleSheet != null)
					{
						var source = currentStyleSheetInfo.Source;
						for (var ruleIndex = 0; ruleIndex < styleSheet.Rules.Count; ruleIndex++)
						{
							var rule = styleSheet.Rules[ruleIndex];

							// A rule with several selectors is tested per selector, so one rule
							// can enter a component's list once for each matching selector.
							for (var componentIndex = 0; componentIndex < components.Length; componentIndex++)
							{
								var component = components[componentIndex];

								// Skip styles component.
								if (component is Styles)
								{
									// The Styles component itself is never styled.
									continue;
								}

								// Handle multiple selectors
								var collection = rule.SelectorBase as IList<ISelectorBase>;
								if (collection != null)
								{
									for (var selectorIndex = 0; selectorIndex < collection.Count; selectorIndex++)
									{
										var selector = collection[selectorIndex] as ISelector;
										if (selector != null &&
											selector.IsMatch(component, context))
										{

											if (Logger.IsTraceEnabled())
											{
												Logger.Trace(
													"Matched \"{0}\" with rule \"{1}\".",
													this.gameObject.name,
													StyleSheetWriter.GetSelectorString(selector));
											}

											// Get the list of rules for this component, or create a new list.
											IList<ActiveRuleInfo> compRules;
											if (!rulesByComponent.TryGetValue(component, out compRules))
											{
												compRules = new List<ActiveRuleInfo>();
												rulesByComponent.Add(component, compRules);
												this.activeRules.Add(new ActiveRulesInfo(component, compRules));
											}

											// Descending specificity puts the most specific match
											// first; ComponentInfo relies on that order when it
											// applies the first enabled definition of each
											// property. With specificities 10 and 100, the rule
											// with 100 sits at index 0.
											compRules.InsertOrderedLeading(
												new ActiveRuleInfo(source, styleSheet, selector, rule),
												ActiveRuleInfoSpecificityComparer.Descending);
										}
									}
								}
								else
								{
									var selector = rule.SelectorBase as ISelector;
									if (selector != null &&
										rule.SelectorBase.IsMatch(component, context))
									{

										if (Logger.IsTraceEnabled())
										{
											Logger.Trace(
												"Matched \"{0}\" with rule \"{1}\".",
												this.gameObject.name,
												StyleSheetWriter.GetSelectorString(selector));
										}

										// Get the list of rules for this component, or create a new list.
										IList<ActiveRuleInfo> compRules;
										if (!rulesByComponent.TryGetValue(component, out compRules))
										{
											compRules = new List<ActiveRuleInfo>();
											rulesByComponent.Add(component, compRules);
											this.activeRules.Add(new ActiveRulesInfo(component, compRules));
										}

										compRules.InsertOrderedLeading(
											new ActiveRuleInfo(source, styleSheet, selector, rule),
											ActiveRuleInfoSpecificityComparer.Descending);
									}
								}
							}
						}
					}
				}

				// Notify listeners that we have new rules.
				this.OnActiveRulesUpdated();

				if (Logger.IsDebugEnabled())
				{
					Logger.Debug(
						"Updated styles on \"{0}\". {1} active rule{2} matched.",
						this.gameObject.name,
						this.activeRules.Count,
						StringUtils.Pluralize(this.activeRules.Count));
				}
			}
		}

		/// <summary>
		/// Clears the last applied rules.
		/// </summary>
		private void ClearAppliedRules()
		{
			if (Logger.IsTraceEnabled())
			{
				Logger.Trace(
					"Clearing active rules on \"{0}\".",
					this.gameObject.name);
			}

			using (StyleSystem.Current?.Profiler?.Capture(ClearAppliedRulesProfileId))
			{
				// Remove rules for each component.
				foreach (var compInfo in this.componentInfos)
				{
					// Disposing each ComponentInfo restores values and detaches its listeners
					// before the list is emptied.
					compInfo.SafeDispose();
				}
				this.componentInfos.Clear();

				if (this.activeRuleDefinitions != null)
				{
					this.activeRuleDefinitions.Clear();
					this.RaisePropertyChanged("ActiveRuleDefinitions");
				}
			}
		}

		/// <summary>
		/// Applies the active rules.
		/// </summary>
		private void ApplyActiveRules()
		{
			if (Logger.IsTraceEnabled())
			{
				Logger.Trace(
					"Applying active rules on \"{0}\".",
					this.gameObject.name);
			}

			using (StyleSystem.Current?.Profiler?.Capture(ApplyActiveRulesProfileId))
			{
				// Apply rule values to components.
				foreach (var info in this.activeRules)
				{
					// Building each ComponentInfo is what applies values, so this loop must follow
					// UpdateActiveRules.
					this.componentInfos.Add(
						new ComponentInfo(this, info.Component, info.ActiveRules));
				}
			}
		}

		/// <summary>
		/// Target component information.
		/// </summary>
		private class ComponentInfo : DisposableObject
		{
			/// <summary>
			/// Gets the target styles component.
			/// </summary>
			public Styles StylesComponent { get; }

			/// <summary>
			/// Gets the component for which style should be applied.
			/// </summary>
			public Component Component { get; }

			/// <summary>
			/// Gets the matched rules.
			/// </summary>
			public IList<ActiveRuleInfo> ActiveRules { get; }

			/// <summary>
			/// Initializes a new instance of the <see cref="ComponentInfo"/> type.
			/// </summary>
			/// <param name="stylesComponent">The Styles component that owns the component.</param>
			/// <param name="component">The component styles should be applied to.</param>
			/// <param name="activeRules">The rules to apply.  This must be ordered by specificity.</param>
			public ComponentInfo(Styles stylesComponent, Component component, IList<ActiveRuleInfo> activeRules)
			{
				Guard.Argument.IsNotNull(stylesComponent, nameof(stylesComponent));
				Guard.Argument.IsNotNull(component, nameof(component));
				Guard.Argument.IsNotNull(activeRules, nameof(activeRules));

				StylesComponent = stylesComponent;
				Component = component;
				ActiveRules = activeRules;

				// Walking rules most specific first, the first enabled definition for a property
				// wins and later ones for it are skipped.
				bool isDirty = false;
				var appliedProperties = new HashSet<string>();
				var shouldListenForStyleDefinitionPropertyChanges = StyleSystem.Current.Options.ShouldListenForStyleDefinitionPropertyChanges;
				var shouldListenForStyleDefinitionsCollectionChanges = StyleSystem.Current.Options.ShouldListenForStyleDefinitionsCollectionChanges;

				// Apply the most specific definitions only.
				for (var activeRuleIndex = 0; activeRuleIndex < ActiveRules.Count; activeRuleIndex++)
				{
					var activeRule = ActiveRules[activeRuleIndex];

					#region Connect collection change events.
					if (shouldListenForStyleDefinitionsCollectionChanges)
					{
						var observableColl = activeRule.Rule.Definitions as INotifyCollectionChanged;
						if (observableColl != null)
						{
							observableColl.CollectionChanged += this.OnDefinitionCollectionChanged;
						}

						var observableClearColl = activeRule.Rule.Definitions as INotifyCollectionClearing;
						if (observableClearColl != null)
						{
							observableClearColl.CollectionClearing += this.OnDefinitionCollectionCleared;
						}
					}
					#endregion

					// This rule application "stamp" is used to identify when a componentInfo has been replaced and should
					// not longer affect the component.  It is used when re-applying styles.
					int applyStamp = ++activeRule.Stamp;
					Func<bool> shouldApply = () => applyStamp == activeRule.Stamp;

					for (var definitionIndex = 0; definitionIndex < activeRule.Rule.Definitions.Count; definitionIndex++)
					{
						var definition = activeRule.Rule.Definitions[definitionIndex];

						#region Property changed event.
						if (shouldListenForStyleDefinitionPropertyChanges)
						{
							// Listen for style definition changes.
							var observable = definition as INotifyPropertyChanged;
							if (observable != null)
							{
								observable.PropertyChanged += this.OnDefinitionPropertyChanged;
							}
						}
						#endregion

						// Only apply the actual rule definition to the component if it is enabled.
						// A disabled rule can be used as the placeholder for a default value.
						if (definition.IsEnabled &&
							!appliedProperties.Contains(definition.PropertyName))
						{
							// Apply only the most specific definition.
							definition.Apply(Component, shouldApply);

							// Add returns false for a definition already tracked, so only new
							// entries raise a change notice.
							isDirty |= StylesComponent.activeRuleDefinitions?.Add(definition) ?? false;

							// Keep track of the applied property so that less specific definitions are not applied.
							appliedProperties.Add(definition.PropertyName);
						}
					}
				}

				// Notify the style component that active rules have changed.
				if (isDirty)
				{
					StylesComponent.RaisePropertyChanged("ActiveRuleDefinitions");
				}
			}

			/// <summary>
			/// Called when component info is destroyed.
			/// </summary>
			protected override void OnDisposed()
			{
				// Uses the same first-wins order as construction, so only values actually applied
				// are cleared.
				var clearedProperties = new HashSet<string>();

				// The options are read again here; if they changed since construction,
				// subscriptions may not be undone.
				var shouldListenForStyleDefinitionPropertyChanges = StyleSystem.Current.Options.ShouldListenForStyleDefinitionPropertyChanges;
				var shouldListenForStyleDefinitionsCollectionChanges = StyleSystem.Current.Options.ShouldListenForStyleDefinitionsCollectionChanges;

				// Clear the most specific definitions only.
				for (var i = 0; i < this.ActiveRules.Count; i++)
				{
					var rule = this.ActiveRules[i];

					#region Disconnect collection change events.
					if (shouldListenForStyleDefinitionsCollectionChanges)
					{
						var observableColl = rule.Rule.Definitions as INotifyCollectionChanged;
						if (observableColl != null)
						{
							observableColl.CollectionChanged -= this.OnDefinitionCollectionChanged;
						}

						var observableClearColl = rule.Rule.Definitions as INotifyCollectionClearing;
						if (observableClearColl != null)
						{
							observableClearColl.CollectionClearing -= this.OnDefinitionCollectionCleared;
						}
					}
					#endregion

					for (var j = 0; j < rule.Rule.Definitions.Count; j++)
					{
						var definition = rule.Rule.Definitions[j];

						#region Remove property changed events.
						if (shouldListenForStyleDefinitionPropertyChanges)
						{
							// Stop listening for style definition changes.
							var observable = definition as INotifyPropertyChanged;
							if (observable != null)
							{
								observable.PropertyChanged -= this.OnDefinitionPropertyChanged;
							}
						}
						#endregion

						// Only clear the actual rule definition if it is enabled.  A disabled rule can
						// be used as the placeholder for a default value.
						if (definition.IsEnabled &&
							!clearedProperties.Contains(definition.PropertyName))
						{
							// Clear only the most specific definition.
							definition.Clear(this.Component);
							
							// Keep track of the cleared property so that less-specific definitions are
							// not cleared as well.
							clearedProperties.Add(definition.PropertyName);
						}
					}
				}

				base.OnDisposed();
			}

			/// <summary>
			/// Applies a specific style (in real time).
			/// </summary>
			/// <returns><c>true</c> if the definitions was applied, <c>false</c> otherwise (no active rules/component).</returns>
			/// <param name="definition">The style definition to apply.</param>
			public bool ApplyDefinition(IStyleRuleDefinition definition)
			{
				// any flips after the first enabled match; every later match for the property is
				// treated as less specific and untracked.
				bool any = false;
				bool isStillDirty = false;

				// Look for the definition in an active rule and apply its most specific version, if available.
				for (int i = 0; i < this.ActiveRules.Count; i++)
				{
					var rule = this.ActiveRules[i].Rule;

					for (int j = 0; j < rule.Definitions.Count; j++)
					{
						var activeDef = rule.Definitions[j];

						// Check for same property.
						if (activeDef.PropertyName.Equals(definition.PropertyName))
						{
							// Only apply the actual rule definition if it is enabled.
							if (any || !activeDef.IsEnabled)
							{
								// Not the most specific rule.
								isStillDirty |= this.StylesComponent.ActiveRuleDefinitions?.Remove(activeDef) ?? false;
								continue;
							}

							isStillDirty |= this.StylesComponent.ActiveRuleDefinitions?.Remove(definition) ?? false;
							isStillDirty |= this.StylesComponent.ActiveRuleDefinitions?.Add(activeDef) ?? false;
							
							// Applies the definition directly, without remembering the style's default value.  The style system may later override this value.
							activeDef.Apply(this.Component, null);

							// Make sure styles are applied, since this occurs outside of the normal update cycle.
							StyleSystem.Current?.StyleUpdater?.OnStylesUpdated(this.Component.gameObject);
							
							any = true;
						}
					}
				}

				if (isStillDirty)
				{
					this.StylesComponent.RaisePropertyChanged("ActiveRuleDefinitions");
				}

				// If none was found, clear the current definition.
				if (!any)
				{
					// No enabled definition remains for the property, so the component's value is
					// cleared.
					definition.Clear(this.Component);
					if (this.StylesComponent.ActiveRuleDefinitions?.Remove(definition) ?? false)
					{
						this.StylesComponent.RaisePropertyChanged("ActiveRuleDefinitions");
					}

					// Make sure styles are applied, since this occurs outside of the normal update cycle.
					StyleSystem.Current?.StyleUpdater?.OnStylesUpdated(this.Component.gameObject);
				}

				return any;
			}

			/// <summary>
			/// Clears a specific style (in real time).
			/// </summary>
			/// <param name="definition">The style definition to clear.</param>
			public void ClearDefinition(IStyleRuleDefinition definition)
			{
				// Reapplying finds the next most specific value or clears the property when none
				// is left.
				this.ApplyDefinition(definition);
			}

			/// <summary>
			/// Called when rule definition property has changed.
			/// </summary>
			/// <param name="sender">The object sending the event.</param>
			/// <param name="e">The event arguments.</param>
			private void OnDefinitionPropertyChanged(object sender, PropertyChangedEventArgs e)
			{
				// Find a more specific style, if available, and apply it.
				var def = sender as StyleRuleDefinition;
				this.ApplyDefinition(def);

				#region Fire StyleUpdater.StylesUpdated event.
				// Make sure styles are applied, since this occurs outside of the normal update cycle.
				StyleSystem.Current?.StyleUpdater?.OnStylesUpdated(this.Component.gameObject);
				#endregion
			}

			/// <summary>
			/// Called when rules' definitions collection has changed.
			/// </summary>
			/// <param name="sender">The object sending the event.</param>
			/// <param name="e">The event arguments.</param>
			private void OnDefinitionCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
			{
				// Rule definitions were removed. Clear these definitions.
				if (e.Action == NotifyCollectionChangedAction.Remove ||
					e.Action == NotifyCollectionChangedAction.Replace)
				{
					// Replace carries both old and new items, so it runs the clear branch and then
					// the apply branch.
					for (var i = 0; i < e.OldItems.Count; i++)
					{
						var def = e.OldItems[i] as IStyleRuleDefinition;
						this.ClearDefinition(def);

						var oldDefObservable = def as INotifyPropertyChanged;
						if (oldDefObservable != null)
						{
							oldDefObservable.PropertyChanged -= this.OnDefinitionPropertyChanged;
						}
					}
				}

				// New rule(s) definition added. Apply these definitions if they are for new properties.
				if (e.Action == NotifyCollectionChangedAction.Add ||
					e.Action == NotifyCollectionChangedAction.Replace)
				{
					for (var i = 0; i < e.NewItems.Count; i++)
					{
						var def = e.NewItems[i] as IStyleRuleDefinition;
						this.ApplyDefinition(def);

						var newDefObservable = def as INotifyPropertyChanged;
						if (newDefObservable != null)
						{
							newDefObservable.PropertyChanged += this.OnDefinitionPropertyChanged;
						}
					}
				}
			}

			/// <summary>
			/// Called when rule definitions are cleared.
			/// </summary>
			/// <param name="sender">The object sending the event.</param>
			/// <param name="e">The event arguments.</param>
			private void OnDefinitionCollectionCleared(object sender, EventArgs e)
			{
				// Runs before the list empties, so the items are still present to clear and
				// unsubscribe.
				var defs = sender as IList<IStyleRuleDefinition>;
				if (defs != null)
				{
					for (var i = 0; i < defs.Count; i++)
					{
						var def = defs[i];
						this.ClearDefinition(def);

						var defObservable = def as INotifyPropertyChanged;
						if (defObservable != null)
						{
							defObservable.PropertyChanged -= this.OnDefinitionPropertyChanged;
						}
					}
				}
			}
		}

		/// <summary>
		/// Comparer used to order <see cref="ActiveRuleInfo"/> objects.
		/// </summary>
		private class ActiveRuleInfoSpecificityComparer : IComparer<ActiveRuleInfo>
		{
			/// <summary>
			/// The instance of this comparer.
			/// </summary>
			public static IComparer<ActiveRuleInfo> Instance = new ActiveRuleInfoSpecificityComparer();
			/// <summary>
			/// Reversing the comparer orders higher specificity first.
			/// </summary>
			public static IComparer<ActiveRuleInfo> Descending = new ReverseComparer<ActiveRuleInfo>(Instance);

			/// <summary>
			/// Compares two <see cref="ActiveRuleInfo"/> values based on their selector specificity.
			/// </summary>
			/// <param name="x">The first value to compare.</param>
			/// <param name="y">The second value to compare.</param>
			public int Compare(ActiveRuleInfo x, ActiveRuleInfo y)
			{
				return x.MatchedSelector.Specificity.CompareTo(y.MatchedSelector.Specificity);
			}
		}

		/// <summary>
		/// The set of active rules for a given <see cref="Styles"/> instance and component.
		/// </summary>
		public struct ActiveRulesInfo
		{
			/// <summary>
			/// Gets the component.
			/// </summary>
			public Component Component { get; }

			/// <summary>
			/// Gets the active rules.
			/// </summary>
			public IList<ActiveRuleInfo> ActiveRules { get; }

			/// <summary>
			/// Creates a new <see cref="ActiveRulesInfo" /> instance.
			/// </summary>
			/// <param name="component">The component.</param>
			/// <param name="activeRules">The component's active rules.</param>
			public ActiveRulesInfo(
				Component component,
				IList<ActiveRuleInfo> activeRules)
			{
				Guard.Argument.IsNotNull(component, nameof(component));
				Guard.Argument.IsNotNull(activeRules, nameof(activeRules));

				this.Component = component;
				this.ActiveRules = activeRules;
			}
		}
	}
}
