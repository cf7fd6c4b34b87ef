using Turbine.Threading.Deferrable;

namespace GameClient {
    /// <summary>
    /// How a panel moves in and out: the first one found on the panel's object runs its show and
    /// hide animations; the promises complete when the animation has finished.
    /// </summary>
    public interface IPanelTransition {
        bool AlwaysAnimate { get; }

        IPromise TransitionShow();

        IPromise TransitionHide();

        void ForceComplete();
    }
}
