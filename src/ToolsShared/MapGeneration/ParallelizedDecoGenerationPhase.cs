/*
 * Splits the map into square segments of areaSize and runs the subclass's RunPhaseForRect for each
 * on the map's task scheduler, then blocks until all finish and rethrows any failure. Each segment
 * gets its own copy of the inputs, with its own extents and a Random seeded from the shared map
 * generator. Seeds are drawn in row-major order on the calling thread, so they depend on segment
 * order, not on thread timing. A lock-protected counter tracks completions for progress logging.
 */
using System;
using System.Collections.Generic;
using GameShared.MapGeneration;
using GameShared.Map;
using Turbine.Threading.Deferrable;
using Turbine.Threading;

namespace ToolsShared.MapGeneration
{
    public abstract class ParallelizedDecoGenerationPhase : IDecoGenerationPhase
    {
        private int m_areaSize = 100;
        private object m_segmentsStillRunningLock = new object();
        int m_segmentsStillRunning = 0;
        int m_initialSegments = 0;

        public ParallelizedDecoGenerationPhase(int areaSize)
        {
            m_areaSize = areaSize;
        }

        public virtual void Run(DecoGenerationInputs inputs)
        {
            RunAllRects(inputs);
        }

        protected void RunAllRects(DecoGenerationInputs inputsTemplate)
        {
            MapCoord gridMax = inputsTemplate.MapGenInputs.GetMaxCoords();
            List<IPromise> promises = new List<IPromise>();
            IPromise promise;
            // The lock is held while tasks are scheduled. A segment that finishes early then waits
            // in OnAreaComplete until both counters are set, instead of decrementing before
            // m_segmentsStillRunning is assigned.
            lock (m_segmentsStillRunningLock)
            {
                for (int mapY = 0; mapY < inputsTemplate.MapGenInputs.GetHeight(); mapY += m_areaSize)
                {
                    for (int mapX = 0; mapX < inputsTemplate.MapGenInputs.GetWidth(); mapX += m_areaSize)
                    {
                        // Copy inputs, adding area extents and separate random generator
                        DecoGenerationInputs thisSegmentInputs = new DecoGenerationInputs(inputsTemplate);
                        // Segments on the last row and column are cut at gridMax. For example,
                        // with an area size of 100 and gridMax.x of 250, the segment at x 200 gets
                        // a width of 50.
                        float maxX = Math.Min(mapX + m_areaSize, gridMax.x);
                        float maxY = Math.Min(mapY + m_areaSize, gridMax.y);
                        thisSegmentInputs.Extents = new MapRect(new MapCoord(mapX, mapY), maxX - mapX, maxY - mapY);
                        thisSegmentInputs.RandomGenerator = new Random(inputsTemplate.MapGenInputs.RandomGenerator.Next());

                        promises.Add(
                            Deferred
                                .Start(inputsTemplate.MapGenInputs.GetTaskScheduler(), () => RunPhaseForRect(thisSegmentInputs))
                                .Then(() => { this.OnAreaComplete(thisSegmentInputs); })
                        );
                    }
                }

                m_initialSegments = promises.Count;
                m_segmentsStillRunning = m_initialSegments;
            }
            promise = Deferred.WhenAll(promises);
            promise.Wait().ThrowIfFailed();
        }

        protected abstract void RunPhaseForRect(DecoGenerationInputs inputs);

        /// <summary>
        /// Decrementing and logging happen under the same lock, so each log line shows a consistent
        /// finished/total/left count.
        /// </summary>
        protected virtual void OnAreaComplete(DecoGenerationInputs inputs)
        {
            lock (m_segmentsStillRunningLock)
            {
                --m_segmentsStillRunning;
                inputs.MapGenInputs.LogInfo(string.Format("Finished {0}/{1} segments for type {2}, {3} left...", m_initialSegments - m_segmentsStillRunning, m_initialSegments, inputs.DecoType.Name, m_segmentsStillRunning));
            }
        }
    }
}
