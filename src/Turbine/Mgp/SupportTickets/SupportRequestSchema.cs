/*
 * Holds the support request schema as a map from a language key to that language's definition,
 * whose question type has a name and a map of options. The service fills it by deserializing such
 * a map and passing it to the constructor.
 */
namespace Turbine.Mgp.SupportTickets
{
	using Newtonsoft.Json;

	using System.Collections.Generic;

	[JsonObject(MemberSerialization.OptIn)]
	public class SupportRequestSchema
	{
		/// <summary>
		/// Has no JsonProperty attribute, so opt-in serialization skips it; the only way to set it
		/// is the constructor.
		/// </summary>
		public IDictionary<string, SchemaLanguage> Languages
		{
			get;
			private set;
		}

		public SupportRequestSchema(IDictionary<string, SchemaLanguage> languages)
		{
			Turbine.Guard.Argument.IsNotNull(languages, "languages");
			this.Languages = languages;
		}

		[JsonObject(MemberSerialization.OptIn)]
		public class SchemaLanguage
		{
			[JsonProperty("question_type")]
			public SchemaDefinition QuestionType
			{
				get;
				private set;
			}
		}

		[JsonObject(MemberSerialization.OptIn)]
		public class SchemaDefinition
		{
			[JsonProperty("name")]
			public string Name
			{
				get;
				private set;
			}

			[JsonProperty("options")]
			public IDictionary<string, string> Options
			{
				get;
				private set;
			}
		}
	}
}
