namespace Turbine.Client
{
	/// <summary>
	/// An immutable version entry; the environment it names is expected to match a
	/// BuildMapEnvironment Id in the same map.
	/// </summary>
	public class BuildMapVersion
	{
		/// <summary>
		/// Gets the version ID.
		/// </summary>
		public string Id { get; }

		/// <summary>
		/// Gets the identifier of the Environment to load.
		/// </summary>
		public string Environment { get; }

		/// <summary>
		/// Gets an optional identifier for content from another environment to load.
		/// </summary>
		public string ContentId { get; }

		/// <summary>
		/// Gets a description of this version.
		/// </summary>
		public string Description { get; }

		/// <summary>
		/// Gets a value indicating whether the version is enabled.
		/// </summary>
		public bool IsEnabled { get; }

		public BuildMapVersionFlags Flags { get; }

		public BuildMapVersion(string id, string environment, string build, string description, bool enabled, BuildMapVersionFlags flags)
		{
			// Id and Environment must be non-empty, while ContentId and Description may be null.
			Guard.Argument.IsNotNullOrEmpty(id, nameof(id));
			Guard.Argument.IsNotNullOrEmpty(environment, nameof(environment));

			Id = id;
			Environment = environment;
			ContentId = build;
			Description = description;
			IsEnabled = enabled;
			Flags = flags;
		}
	}
}
