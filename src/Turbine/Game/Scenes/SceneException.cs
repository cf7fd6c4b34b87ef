using System;

namespace Turbine.Game.Scenes
{
    /// <summary>
    /// Error tied to a specific scene description. The scene manager raises it when the engine
    /// cannot start loading the scene.
    /// </summary>
    public class SceneException : Exception
    {
        /// <summary>
        /// Gets the scene description that was the source of the scene exception.
        /// </summary>
        public SceneDescription SceneDescription { get; }

        /// <summary>
        /// Initializes a new <see cref="SceneException"/> instance.
        /// </summary>
        /// <param name="sceneDescription">Description of the scene.</param>
        /// <param name="message">The exception message.</param>
        /// <param name="innerException">The inner exception, if any.</param>
        public SceneException(SceneDescription sceneDescription, string message = "", Exception innerException = null)
            : base(message, innerException)
        {
            this.SceneDescription = sceneDescription;
        }
    }
}
