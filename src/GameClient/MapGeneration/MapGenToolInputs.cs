/*
 * Bundles the inputs a map generation run needs in one object: the seed, the biome map, the
 * settings, a logger hook, a task scheduler and a seeded random generator. The generator is built
 * once in the constructor from the seed given there. Log messages are sent to a multicast delegate
 * that callers attach to and detach from, and GeneratedMap is a slot for the run's output.
 */
using System;
using GameShared;
using GameShared.Map;
using GameShared.MapGeneration;
using Turbine.Threading;
using Turbine.Threading.Tasks;

namespace GameClient.MapGeneration {
    public class MapGenToolInputs : IMapGenerationInputs {

        IBiomeMap _biomeMap;
        IMapGenerationSettings _settings;
        int _seed;

        Action<string> _logDelegate;

        /// <summary>
        /// Created once from the constructor's seed. Assigning Seed later does not replace it, so
        /// its sequence still follows the original seed.
        /// </summary>
        private Random m_randomGenerator;

        public MapGenToolInputs(int i_seed, IBiomeMap i_biomeMap, IMapGenerationSettings i_settings) {
            _seed = i_seed;
            _biomeMap = i_biomeMap;
            _settings = i_settings;

            m_randomGenerator = new Random(this.Seed);
        }

        public int Seed {
            get { return _seed; }
            set { _seed = value; }
        }

        public IMapGenerationSettings Settings {
            get { return _settings; }
        }
        public IBiomeMap GetBiomeMap() { return _biomeMap; }

        /// <summary>
        /// Removing before adding keeps each logger registered at most once. For example,
        /// registering the same method twice still leaves only one copy, so each message is logged
        /// once.
        /// </summary>
        public void RegisterLoggerMethod(Action<string> logger) {
            _logDelegate -= logger;
            _logDelegate += logger;
        }

        public void UnregisterLoggerMethod(Action<string> logger) {
            _logDelegate -= logger;
        }

        /// <summary>
        /// The delegate starts as null, so at least one logger must be registered before this is
        /// called.
        /// </summary>
        public void LogInfo(string message) {
            _logDelegate.Invoke(message);
        }

        /// <summary>
        /// Every call returns the same shared thread-pool scheduler instance, not one owned by this
        /// object.
        /// </summary>
        public ITaskScheduler GetTaskScheduler() { 
            return ThreadPoolTaskScheduler.Instance;
        }

        public IGeneratedMap GeneratedMap { get; set; }
        public System.Random RandomGenerator {
            get { return m_randomGenerator; }
        }
    }
}
