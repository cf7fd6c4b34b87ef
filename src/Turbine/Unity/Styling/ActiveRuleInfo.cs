using Turbine.Unity;
using Turbine;
using UnityEngine;

namespace Turbine.Unity.Styling
{
    /// <summary>
    /// Represents information about a rule being applied to a GameObject.
    /// </summary>
    public class ActiveRuleInfo
    {
        /// <summary>
        /// All four arguments are required, and the guards throw before any property is assigned,
        /// so a constructed instance never holds a null reference.
        /// </summary>
        public ActiveRuleInfo(GameObject sourceObject, IStyleSheet sourceStyleSheet, ISelector matchedSelector, StyleRule rule)
        {
            Guard.Argument.IsNotNull(sourceObject, "sourceObject");
            Guard.Argument.IsNotNull(sourceStyleSheet, "sourceStyleSheet");
            Guard.Argument.IsNotNull(matchedSelector, "matchedSelector");
            Guard.Argument.IsNotNull(rule, "rule");

            SourceObject = sourceObject;
            SourceStyleSheet = sourceStyleSheet;
            MatchedSelector = matchedSelector;
            Rule = rule;
        }

        /// <summary>
        /// Gets the source object.
        /// </summary>
        public GameObject SourceObject { get; private set; }

        /// <summary>
        /// Gets the source style sheet.
        /// </summary>
        public IStyleSheet SourceStyleSheet { get; private set; }

        /// <summary>
        /// Gets the selector that matched.
        /// </summary>
        public ISelector MatchedSelector { get; private set; }

        /// <summary>
        /// Gets the rule.
        /// </summary>
        public StyleRule Rule { get; private set; }

        /// <summary>
        /// Gets or sets the stamp that identifies the state of parenty.
        /// </summary>
        public int Stamp { get; set; }
    }
}
