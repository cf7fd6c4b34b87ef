/*
 * Runs a phase as repeated passes until the subclass reports it is done or the pass cap is
 * reached, then calls CleanUp.
 */
using GameShared.MapGeneration;

namespace ToolsShared.MapGeneration
{
    public abstract class MultiPassDecoGenerationPhase : IDecoGenerationPhase
    {
        public int CurrentPass { get; private set; }

        private int m_maxPassesSafeguard = 100;
        protected int MaxPassesSafeguard
        {
            get { return m_maxPassesSafeguard; }
            set { m_maxPassesSafeguard = value; }
        }

        /// <summary>
        /// At least one pass always runs. With the default cap of 100 and IsDone never true, passes
        /// 1 through 100 run, the loop stops at CurrentPass = 100, and the warning is logged. A cap
        /// of 1 or less still allows exactly one pass.
        /// </summary>
        public virtual void Run(DecoGenerationInputs inputs)
        {
            CurrentPass = 0;

            bool hasNextPass;
            do
            {
                ++CurrentPass;
                RunPass(inputs);
                hasNextPass = !IsDone(inputs) && CurrentPass < MaxPassesSafeguard;
            } while (hasNextPass);
            
            if (CurrentPass >= MaxPassesSafeguard)
            {
                inputs.MapGenInputs.LogInfo("WARNING: Max passes hit! Stopping phase.");
            }

            // Runs whether the loop ended through IsDone or through the cap, but not if a pass
            // throws.
            CleanUp(inputs);
        }

        protected abstract bool IsDone(DecoGenerationInputs inputs);

        protected abstract void RunPass(DecoGenerationInputs inputs);

        protected abstract void CleanUp(DecoGenerationInputs inputs);
    }
}
