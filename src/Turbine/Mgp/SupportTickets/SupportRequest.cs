namespace Turbine.Mgp.SupportTickets
{
	using Newtonsoft.Json;
	using Turbine;
	using Turbine.ComponentModel;
	using System;

	/// <summary>
	/// Represents a support ticket request.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class SupportRequest : SealableObject, ICloneable
	{
        /// <summary>
        /// Only fields carrying JsonProperty are serialized under OptIn, so a new field needs an
        /// attribute here or it never reaches the ticket JSON.
        /// </summary>
        [JsonProperty("player_id")]
        private Guid playerId;
		[JsonProperty("in_game_name")]
		private string inGameName;
        [JsonProperty("email")]
		private string email;
        [JsonProperty("first_name")]
		private string firstName;
        [JsonProperty("last_name")]
		private string lastName;
        [JsonProperty("question_type")]
		private string questionType;
        [JsonProperty("description")]
		private string description;
        [JsonProperty("language")]
		private string language;
        [JsonProperty("continent")]
		private string continent;

        [JsonProperty("device_type")]
		private string deviceType;
        [JsonProperty("device_variant")]
		private string deviceVariant;
        [JsonProperty("os_version")]
		private string osVersion;
        [JsonProperty("android_device")]
		private string androidDevice;
        [JsonProperty("raw_device_variant")]
		private string rawDeviceVariant;
        [JsonProperty("client_version")]
		private string clientVersion;
        [JsonProperty("map_id")]
		private string mapId;

        /// <summary>
        /// The player id associated with this issue.
        /// </summary>
        public Guid PlayerId
        {
            get { return this.playerId; }
            // SetProperty goes through the base SealableObject, so once the request is sealed
            // every setter here is subject to its sealing rules.
            set { this.SetProperty(ref this.playerId, value); }
        }

		/// <summary>
		/// Name of the player in game when this issue occured.
		/// </summary>
		public string InGameName
		{
			get { return this.inGameName; }
			set { this.SetProperty(ref this.inGameName, value); }
		}

        /// <summary>
        /// Email address provided by the user.
        /// </summary>
        public string Email
        {
            get { return this.email; }
            set { this.SetProperty(ref this.email, value); }
        }

        /// <summary>
        /// First name provided by the user.
        /// </summary>
        public string FirstName
        {
            get { return this.firstName; }
            set { this.SetProperty(ref this.firstName, value); }
        }

        /// <summary>
        /// Last name provided by the user.
        /// </summary>
        public string LastName
        {
            get { return this.lastName; }
            set { this.SetProperty(ref this.lastName, value); }
        }

        /// <summary>
        /// The type of issue the player has.
        /// </summary>
        public string QuestionType
        {
            get { return this.questionType; }
            set { this.SetProperty(ref this.questionType, value); }
        }

        /// <summary>
        /// The issue description provided by the user.
        /// </summary>
        public string Description
        {
            get { return this.description; }
            set { this.SetProperty(ref this.description, value); }
        }

        /// <summary>
        /// The language the player has set in game.
        /// </summary>
        public string Language
        {
            get { return this.language; }
            set { this.SetProperty(ref this.language, value); }
        }

        /// <summary>
        /// The geographic region the player is in.
        /// </summary>
        public string Continent
        {
            get { return this.continent; }
            set { this.SetProperty(ref this.continent, value); }
        }

        /// <summary>
        /// Manufacturer of the player device.
        /// </summary>
        public string DeviceType
        {
            get { return this.deviceType; }
            set { this.SetProperty(ref this.deviceType, value); }
        }

        /// <summary>
        /// Model name of the player device.
        /// </summary>
        public string DeviceVariant
        {
            get { return this.deviceVariant; }
            set { this.SetProperty(ref this.deviceVariant, value); }
        }

        /// <summary>
        /// Operating system version (Android and IOS) of the player device.
        /// </summary>
        public string OSVersion
        {
            get { return this.osVersion; }
            set { this.SetProperty(ref this.osVersion, value); }
        }

        /// <summary>
        /// Android device code name of the player device.
        /// </summary>
        public string AndroidDevice
        {
            get { return this.androidDevice; }
            set { this.SetProperty(ref this.androidDevice, value); }
        }

        /// <summary>
        /// the value of Build.Device for android or sysCtlByName("hw.machine") for IOS.
        /// </summary>
        public string RawDeviceVariant
        {
            get { return this.rawDeviceVariant; }
            set { this.SetProperty(ref this.rawDeviceVariant, value); }
        }

        /// <summary>
        /// client version provided to LA.
        /// </summary>
        public string ClientVersion
        {
            get { return this.clientVersion; }
            set { this.SetProperty(ref this.clientVersion, value); }
        }

        /// <summary>
        /// The map the user is currently in.
        /// </summary>
        public string MapId
        {
            get { return this.mapId; }
            set { this.SetProperty(ref this.mapId, value); }
        }

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        public SupportRequest()
        {
		}

        /// <summary>
        /// Copies through the public setters rather than the fields, so a new field must also be
        /// added here or clones drop it silently.
        /// </summary>
        protected SupportRequest(SupportRequest copy)
        {
            // A null source is rejected up front instead of failing on the first property read.
            Turbine.Guard.Argument.IsNotNull(copy, "copy");

            this.PlayerId = copy.PlayerId;
			this.InGameName = copy.InGameName;
            this.Email = copy.Email;
            this.FirstName = copy.FirstName;
            this.LastName = copy.LastName;
            this.QuestionType = copy.QuestionType;
            this.Description = copy.Description;
            this.Language = copy.Language;
            this.Continent = copy.Continent;
            this.DeviceType = copy.DeviceType;
            this.DeviceVariant = copy.DeviceVariant;
            this.OSVersion = copy.OSVersion;
            this.AndroidDevice = copy.AndroidDevice;
            this.RawDeviceVariant = copy.RawDeviceVariant;
            this.ClientVersion = copy.ClientVersion;
            this.MapId = copy.MapId;
        }

        /// <summary>
		/// Clones the current instance.
		/// </summary>
		/// <returns>The cloned instance.</returns>
		public new SupportRequest Clone()
        {
			return new SupportRequest(this);
        }

		/// <summary>
		/// The untyped ICloneable route forwards to the typed clone so both give the same copy.
		/// </summary>
		object ICloneable.Clone()
        {
			return this.Clone();
        }
	}
}
