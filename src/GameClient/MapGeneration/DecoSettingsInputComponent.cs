/*
 * Holds the designer-tuned settings for generating the deco map layer as fields serialized by
 * Unity, and exposes them read-only through the two settings interfaces. The storage file location
 * comes from fixed strings, not from serialized fields. The other groups cover R*-tree storage
 * limits, Poisson-disk composition, and the constraint optimizer with its gradient updaters.
 * Values saved in a scene or prefab take precedence over the field initializers below, so the
 * initializers only seed new components.
 */
using System;
using System.IO;
using UnityEngine;
using GameShared.Map;
using GameShared.MapGeneration;

namespace GameClient.MapGeneration {

    /// <summary>
    /// One component serves as both IDecoLayerMapGenSettings and IMapLayerGenerationSettings, so
    /// either view reads the same inspector values.
    /// </summary>
    public class DecoSettingsInputComponent : MonoBehaviour, IDecoLayerMapGenSettings, IMapLayerGenerationSettings {

        /// <summary>
        /// The path is relative to the Unity project folder, and the three names below go with it.
        /// They are constants, so they cannot be changed per component in the inspector.
        /// </summary>
        private static readonly string DECO_FILEPATH = "Assets/SharedData/Combat/MapGeneration/Deco/";
		private static readonly string DECO_ROOT_FILENAME = "DecoTreeRoot";
        private static readonly string DECO_FILENAME_PREFIX = "deco_";
		private static readonly string DECO_FILE_EXTENSION = ".bytes";


        /// <summary>
        /// Range attributes only bound the inspector slider. A value set another way, such as by
        /// script or by editing the serialized data, is not clamped by this class.
        /// </summary>
        [Header("Serialization")]
        [SerializeField][Range(1, 100)][Tooltip("The maximum height allowed for any individual RStarTree in the storage, before it must be broken up into multiple files.")]
        private int m_maxTreeHeight = 3;

        /// <summary>
        /// This limit and the unload count below are separate settings, so a batch size above the
        /// load limit is not rejected here.
        /// </summary>
        [SerializeField][Range(1, 1_000_000)][Tooltip("How many Deco sub-trees should we load, at maximum, when running the game on device?")]
        private int m_maxSubTreesToLoad = 1000;

        [SerializeField][Range(1, 1_000_000)][Tooltip("How many Deco sub-trees should we unload, when we reach our load limit, when running the game on device?")]
        private int m_subTreesToUnloadAtATime = 10;


        [Header("Composition")]
        [SerializeField] [Range(1,5000)] [Tooltip("The size of the sections to divide the map into when initially filling them with Deco objects.")]
        private int m_compositionAreaSize = 100;

        /// <summary>
        /// The range looks like an integer range but the field is a float, so the slider also
        /// allows fractional values between 1 and 100.
        /// </summary>
        [SerializeField] [Range(1,100)] [Tooltip("When composing using Poisson Disks, the number of segments per min. radius distance into which to divide the space. The higher this number, the more detailed the Poisson Fill of points in the map will be. We'll be able to fit the objects more precisely into the space, so we will end up with better filling of the map. However, the higher this number, the longer Poisson filling will take! Suggested range: somewhere between 6 and 30.")]
        private float m_poissonPointGranularity = 20f;

        /// <summary>
        /// The lower bound of float.Epsilon is the smallest positive float, which keeps the
        /// inspector from setting an exact zero fill.
        /// </summary>
        [SerializeField] [Range(float.Epsilon, 1.0f)] [Tooltip("The percent of the available space that should be filled when using Poisson Disc placement. The larger this number, the longer it will take to generate all objects, but the more the final density of objects will match the desired density. Recommended range: 0.9 to 1.0.")]
        private float m_poissonFillPercent = 0.99f;


        [Header("Optimization")]
        [SerializeField] [Range(1,1000)][Tooltip("The number of Constraint iterations to perform before checking for Critical violations and removing some objects.")]
        private int m_criticalViolationCheckInterval = 10;


        /// <summary>
        /// The 0.001 lower bound keeps the fraction above zero in the inspector, so each removal
        /// check can thin out at least some violators.
        /// </summary>
        [SerializeField] [Range(0.001f,1.0f)][Tooltip("The fraction of objects that are critically violating the constraints to remove at each interval, to thin out the objects that are causing difficulty. 1.0 means 'remove all critical violators,' but we usually want to thin only some of them out in hopes of resolving more of the remaining ones.")]
        private float m_criticalViolationRemovalFraction = 0.3f;

        /// <summary>
        /// The range is very wide, from just above zero to ten million, so this one field can set
        /// either a very strict or a very loose stopping point.
        /// </summary>
        [SerializeField] [Range(float.Epsilon,10_000_000.0f)][Tooltip("The cost (if all constraints are below this amount) at which we consider optimization to be sufficiently satisfied and stop.")]
        private float m_maxAcceptableConstraintCost = 0.01f;

        /// <summary>
        /// Each gradient updater has its own multiplier field. The getters return all of them,
        /// whichever updater ends up in use.
        /// </summary>
        [SerializeField] [Range(float.Epsilon,2.0f)][Tooltip("The multiplier for the speed at which we move objects, if using the Constant Gradient Updater. If too high, we may move objects too far and cause them to run into other problems. If too low, it will take longer to optimize.")]
        private float m_constantGradientMultiplier = 0.1f;

        [SerializeField] [Range(float.Epsilon,2.0f)][Tooltip("The starting multiplier for the speed at which we move objects, if using the Slowing Gradient Updater. If too high, we may move objects too far and cause them to run into other problems. If too low, it will take longer to optimize.")]
        private float m_baseSlowingGradientMultiplier = 0.1f;

        /// <summary>
        /// The upper bound of 1.0 is inclusive in the inspector.
        /// </summary>
        [SerializeField] [Range(float.Epsilon,1.0f)][Tooltip("The fraction by which we decrease the strength of gradient updates per tick when using the Slowing Gradient Updater. If too high, we will slow down too quickly and never fix things. If too low, we will essentially be equivalent to the Constand Gradient Updater, because we'll keep moving things at the same speed.")]
        private float m_slowingGradientDecayRate = 0.1f;

        [SerializeField] [Range(float.Epsilon,2.0f)][Tooltip("The starting multiplier for the speed at which we move objects, if using the Adam Gradient Updater. If too high, we may move objects too far and cause them to run into other problems. If too low, it will take longer to optimize.")]
        private float m_adamBaseGradientMultiplier = 0.1f;

        /// <summary>
        /// This rate and the squared-gradient rate below are exposed separately and can be tuned
        /// independently.
        /// </summary>
        [SerializeField] [Range(float.Epsilon,1.0f)][Tooltip("The multiplier by which we decay the 'rolling average' of past gradients (i.e., momentum) for the Adam gradient updater. If this is close to 1.0, objects will have lots of momentum. If near 0, objects will have little momentum. Original paper for Adam recommends 0.9.")]
        private float m_adamGradientDecayRate = 0.9f;

        [SerializeField] [Range(float.Epsilon,1.0f)][Tooltip("The multiplier by which we decay the 'rolling average' of past squared gradients (i.e., squared momentum) for the Adam gradient updater. If this is close to 1.0, objects will have lots of momentum. If near 0, objects will have little momentum. Original paper for Adam recommends 0.999.")]
        private float m_adamSquaredGradientDecayRate = 0.999f;

        [SerializeField] [Range(float.Epsilon,1.0f)][Tooltip("The fraction by which an object must overlap/penetrate in order to consider it a 'critical' problem, which will cause us to remove the object if it persists.")]
        private float m_criticalOverlapFraction = 0.2f;

        /// <summary>
        /// The range allows zero passes, so the inspector can set a count of no optimization
        /// passes.
        /// </summary>
        [SerializeField] [Range(0,1000)][Tooltip("What's the maximum limit on the number of passes we're allowed to run of optimization?")]
        private int m_maxOptimizationPasses = 100;

        /// <summary>
        /// Zero is also inside this range, so any code that uses this value as a divisor or step
        /// would see zero if a designer sets it.
        /// </summary>
        [SerializeField] [Range(0,1000)][Tooltip("How often should we re-check whether all constraints are sufficiently satisfied?")]
        private int m_costCheckInterval = 20;

        /// <summary>
        /// The inspector keeps this between 0 and 1, which matches its use as a fraction of the
        /// deco objects.
        /// </summary>
        [SerializeField] [Range(0,1)][Tooltip("How many of the Deco objects should be removed and re-added at the end of Optimization, to improve the optimality of the RStarTree?")]
        private float m_optimizationPostprocessReAddFraction = 0.25f;

        /// <summary>
        /// Folder in which we should look for Deco layer files.
        /// </summary>
        /// <value>The filepath to the deco layer files.</value>
        public string Filepath { get { return DECO_FILEPATH; } }

        /// <summary>
        /// Name of the root deco layer storage file.
        /// </summary>
        /// <value>The file name of the deco layer root.</value>
        public string RootFilename { get { return DECO_ROOT_FILENAME; } }

        /// <summary>
        /// Prefix of a Deco layer data file.
        /// </summary>
        /// <value>The deco layer filename prefix.</value>
        public string FilenamePrefix { get { return DECO_FILENAME_PREFIX; } }

        /// <summary>
        /// File extension expected on all deco layer data files.
        /// </summary>
        /// <value>The deco layer data file extension.</value>
        public string FileExtension { get { return DECO_FILE_EXTENSION; } }


        /// <summary>
        /// The getters below only read the serialized fields back. None of them validates or caches
        /// a value, so a change in the inspector shows up on the next read.
        /// </summary>
        public int MaxTreeHeight { get { return m_maxTreeHeight; } }

        public int MaxSubTreesToLoad { get { return m_maxSubTreesToLoad; } }

        public int SubTreesToUnloadAtATime { get { return m_subTreesToUnloadAtATime; } }



        public int CompositionAreaSize { get { return m_compositionAreaSize; } }

        public float PoissonPointGranularity { get { return m_poissonPointGranularity; } }

        public float PoissonFillPercent { get { return m_poissonFillPercent; } }


        public int CriticalViolationCheckInterval { get { return m_criticalViolationCheckInterval; } }

        public float CriticalViolationRemovalFraction { get { return m_criticalViolationRemovalFraction; } }

        public float MaxAcceptableConstraintCost { get { return m_maxAcceptableConstraintCost; } }

        public float ConstantGradientMultiplier { get { return m_constantGradientMultiplier; } }

        public float BaseSlowingGradientMultiplier { get { return m_baseSlowingGradientMultiplier; } }

        public float SlowingGradientDecayRate { get { return m_slowingGradientDecayRate; } }

        public float AdamBaseGradientMultiplier { get { return m_adamBaseGradientMultiplier; } }

        public float AdamGradientDecayRate { get { return m_adamGradientDecayRate; } }

        public float AdamSquaredGradientDecayRate { get { return m_adamSquaredGradientDecayRate; } }

        /// <summary>
        /// This getter always returns null, whatever is set in the inspector.
        /// </summary>
        public IGradientUpdateMethod GradientUpdater { get { return null; } } //default to whatever Gradient updater is used by default

        public float CriticalObjectOverlapFraction { get { return m_criticalOverlapFraction; } }

        public int MaxOptimizationPasses { get { return m_maxOptimizationPasses; } }

        public int CostCheckInterval { get { return m_costCheckInterval; } }

        public float OptimizationPostprocessReAddFraction { get { return m_optimizationPostprocessReAddFraction; } }
    }
}
