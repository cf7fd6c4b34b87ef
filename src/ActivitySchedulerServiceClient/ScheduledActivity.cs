/*
 * JSON model of one scheduled activity from the activity calendar, with opt-in serialization so
 * only attributed members are read or written. Most properties map directly to a JSON key. The
 * exception is display_tags: the DisplayTagStrings setter also rebuilds the read-only DisplayTags
 * list from those strings that parse as KnownDisplayTags members.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ActivitySchedulerServiceClient
{
	[JsonObject(MemberSerialization.OptIn)]
	public class ScheduledActivity
	{
		/// <summary>
		/// Tag strings must match these member names exactly in case, since Enum.Parse is called
		/// without ignoreCase.
		/// </summary>
		public enum KnownDisplayTags
		{
			activityPanel,
			offerPanel,
			interstitial
		};

		[JsonProperty("end_time")]
		public DateTime EndTime
		{
			get;
			set;
		}

		[JsonProperty("start_time")]
		public DateTime StartTime
		{
			get;
			set;
		}

		[JsonProperty("game")]
		public string Game
		{
			get;
			set;
		}

		[JsonProperty("schedule_id")]
		public long ScheduleId
		{
			get;
			set;
		}

		[JsonProperty("activity_id")]
		public long ActivityId
		{
			get;
			set;
		}

		[JsonProperty("data")]
		public Dictionary<string, string> Data
		{
			get;
			set;
		}

		[JsonProperty("description")]
		public string Description
		{
			get;
			set;
		}

		[JsonProperty("name")]
		public string Name
		{
			get;
			set;
		}

		[JsonProperty("splash_screen")]
		public string SplashScreenUrl
		{
			get;
			set;
		}

		[JsonProperty("splash_token")]
		public string SplashLocalizationToken
		{
			get;
			set;
		}

		[JsonProperty("subject")]
		public string SplashSubjectUrl
		{
			get;
			set;
		}
		
		[JsonProperty("category")]
		public string Category
		{
			get;
			set;
		}

		[JsonProperty("icon")]
		public string Icon
		{
			get;
			set;
		}

		[JsonProperty("prefab")]
		public string Prefab
		{
			get;
			set;
		}

		/// <summary>
		/// Stays null until the setter runs, so DisplayTags is also null on an instance that was
		/// never given display_tags.
		/// </summary>
		private string[] displayTagStrings;
		/// <summary>
		/// Not serialized; only the DisplayTagStrings setter assigns it.
		/// </summary>
		public ReadOnlyCollection<KnownDisplayTags> DisplayTags
		{
			get;
			private set;
		}
		[JsonProperty("display_tags")]
		public string[] DisplayTagStrings
		{
			get
			{
				return displayTagStrings;
			}
			set
			{
				// A null input is stored as an empty array and an empty tag list, so neither
				// property is null after assignment.
				if (value == null)
				{
					displayTagStrings = new string[0];
					DisplayTags = new ReadOnlyCollection<KnownDisplayTags>(new KnownDisplayTags[] { });
				} else
				{
					List<KnownDisplayTags> tags = new List<KnownDisplayTags>();
					
					foreach (var displayTagString in value)
					{
						// Unparsable entries, including null ones, are skipped: ["offerPanel",
						// "banner", "interstitial"] gives DisplayTags of offerPanel and
						// interstitial, while DisplayTagStrings keeps all three.
						try
						{
							KnownDisplayTags tag = (KnownDisplayTags)Enum.Parse(typeof(KnownDisplayTags), displayTagString);
							tags.Add(tag);
						} catch (Exception) { }
					}
					DisplayTags = new ReadOnlyCollection<KnownDisplayTags>(tags);

					displayTagStrings = value;
				}
			}
		}

		/// <summary>
		/// GetCalendarResponse sorts activities ascending by this value.
		/// </summary>
		[JsonProperty("sort_order")]
		public long SortOrder
		{
			get;
			set;
		}

		[JsonProperty("defs")]
		public long[] EnabledDataIds
		{
			get;
			set;
		}
	}
}
