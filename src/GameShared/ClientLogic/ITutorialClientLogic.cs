namespace GameShared.ClientLogic
{
    /// <summary>
    /// Run must call finish when it is done. Cleanup runs for each stage that has run when a
    /// tutorial is canceled.
    /// </summary>
    public interface IClientActionLogic
    {
        /// <summary>
        /// Runs the action. Dependencies will be registered with the action before this method is called through 
        /// calls in RegisterCommandLogic(), and also Dependencies will be invoked when the action has finished
        /// </summary>
        /// <param name="parameters">Parameters if the action needs any</param>
        /// <param name="dependencyRegistration">Registering dependencies here will notify logic about UI state changes</param>
        /// <param name="finish">Call this to notify that the action has completed</param>
        void Run(string[] parameters, IDependencyRegistration dependencyRegistration, System.Action finish);

        /// <summary>
        /// Invoked when a tutorial is canceled manually. Will be called for the logic of each stage that has been run.
        /// </summary>
        /// <param name="finish">Call this to notify that the action has completed</param>
        void Cleanup(System.Action finish);
    }

    /// <summary>
    /// A synchronous check with no registration of dependencies.
    /// </summary>
    public interface IClientConditionLogic
    {
        /// <summary>
        /// Determines if the condition has been met.
        /// </summary>
        /// <param name="parameters">Parameters if the action needs any</param>
        bool MeetsCondition(string[] parameters);
    }

    /// <summary>
    /// Checks a condition against the context that triggered it.
    /// </summary>
    public interface IClientTriggeredLogic
    {
        /// <summary>
        /// Returns if the logic has been met under the triggered conditions
        /// </summary>
        /// <param name="triggeredBy">Context for which the logic ran under</param>
        /// <param name="triggeredWith">Another context in which the logic ran</param>
        /// <param name="parameters">The configured parameters</param>
        bool MeetsCondition(string triggeredBy, string triggeredWith, string[] parameters);
    }

    /// <summary>
    /// Condition and action logic, keyed by type.
    /// </summary>
    public interface IConditionGameLogicLocator
    {
        System.Collections.Generic.Dictionary<TutorialCondition.ConditionType, IClientConditionLogic> Conditions { get; }
        System.Collections.Generic.Dictionary<TutorialStage.ActionType, IClientActionLogic> Actions { get; }
    }

    /// <summary>
    /// Register and Deregister come as a pair for each logic object.
    /// </summary>
    public interface IDependencyRegistration
    {
        /// <summary>
        /// Registers a dependency.  When the dependency object changes, the Action logic will be invoked
        /// </summary>
        void RegisterDependency(IClientActionLogic logic);

        /// <summary>
        /// Returns the DependencyRegistration system to a "pre-Register" state for the given object
        /// </summary>
        /// <param name="logic">The object to be deregistered</param>
        void DeregisterDependency(IClientActionLogic logic);
    }
}
