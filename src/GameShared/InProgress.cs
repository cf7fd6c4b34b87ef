/*
 * Carries a producer id with start and finish times, as returned from RPC calls. Copy and the copy
 * constructor take all three fields, and Equals and GetHashCode use the same three. Two instances
 * with equal values therefore match as dictionary keys or set members.
 */
using System;

namespace GameShared
{
	// Returned from avro RPC calls
	public class InProgress
	{
		public InProgress()
		{
		}

		public InProgress( InProgress i_other )
		{
			Copy( i_other );
		}

		public long producer_id
		{ get; set; }

		public DateTime start_time
		{ get; set; }

		public DateTime finish_time
		{ get; set; }

		public void Copy( InProgress i_other )
		{
			producer_id = i_other.producer_id;
			start_time = i_other.start_time;
			finish_time = i_other.finish_time;
		}

		public override bool Equals( Object obj )
		{
			if ( obj == this )
			{
				return true;
			}

			InProgress i_other = obj as InProgress;
			if ( i_other == null )
			{
				return false;
			}
			return ( producer_id == i_other.producer_id )
					&& start_time.Equals( i_other.start_time )
					&& finish_time.Equals( i_other.finish_time );
		}

		public override int GetHashCode()
		{
			return producer_id.GetHashCode()
					 ^ start_time.GetHashCode()
					 ^ finish_time.GetHashCode();
		}
	}
}
