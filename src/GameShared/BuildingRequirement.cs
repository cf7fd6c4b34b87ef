/*
 * Pairs a building with the level it must reach and checks both in Verify, which adds each problem
 * to the collector rather than throwing, so one call can report several.
 */
using System;
using Newtonsoft.Json;

namespace GameShared
{
	[JsonObject( MemberSerialization.OptIn )]
	public class BuildingRequirement
	{
		[JsonProperty]
		public DataID Building { get; private set; }

		[JsonProperty]
		public int TargetLevel { get; private set; }

		public BuildingRequirement( DataID building, int targetLevel )
		{
			this.Building = building;
			this.TargetLevel = targetLevel;
		}

		public void Verify( ErrorCollector ec, BuildingTable bt = null )
		{
			// Building specified?
			if ( DataID.Invalid == this.Building )
			{
				ec.Add( "Invalid building specified!" );
			}
			else
			{
				// The shared building table is fetched only when the caller passes none, and only
				// after the Invalid check.
				if ( null == bt )
				{
					// Try to retrieve the building table
					bt = StaticDataProvider.Get<BuildingTable>();
				}
				if ( null == bt.Get( (long)this.Building ) )
				{
					ec.Add( String.Format( "{0} is not a valid building!", this.Building.Name ) );
				}
			}

			if ( 0 >= TargetLevel )
			{
				ec.Add( String.Format( "Target Level must be > 0, but is instead {0}", TargetLevel ) );
			}
		}
	}
}
