/*
 * Runs multi-area deco optimization as a series of passes, capping the pass count from the
 * settings and logging how long each pass takes.
 */
using System.Diagnostics;
using GameShared.MapGeneration;

namespace ToolsShared.MapGeneration
{
    public class DecoOptimizationPhase : WrapperMultiPassDecoGenerationPhase
    {
       public DecoOptimizationPhase(IGradientUpdateMethod gradientUpdateMethod) : 
           base(new MultiAreaDecoOptimizationPhase(gradientUpdateMethod))
        {}

        public override void Run(DecoGenerationInputs inputs)
        {
            // Set before base.Run so the cap taken from these inputs' settings is in place before
            // any pass runs.
            MaxPassesSafeguard = DecoGenUtils.GetSettings(inputs).MaxOptimizationPasses;
            base.Run(inputs);
        }

        protected override void RunPass(DecoGenerationInputs inputs)
        {
            inputs.MapGenInputs.LogInfo($"Running Optimization Pass {CurrentPass}...");
            Stopwatch timer = Stopwatch.StartNew();
            base.RunPass(inputs);
            timer.Stop();
            long elapsedMiliseconds = timer.ElapsedMilliseconds;
            // Milliseconds are divided by 1000f to print seconds with three decimals; e.g. 2345 ms
            // logs as 2.345.
            inputs.MapGenInputs.LogInfo($"Finished Optimization Pass {CurrentPass} in {elapsedMiliseconds / 1000f:F3} seconds.");
        }
    }
}
