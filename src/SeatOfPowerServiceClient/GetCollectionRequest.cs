using System;
using System.Collections.Generic;
using Turbine.WebUtils;
using GameShared;
using GameShared.Player;
using ServiceClients.Utils;

namespace SeatOfPowerServiceClient
{
	/// <summary>
	/// Represents all of the data you can munge together when querying the SeatOfPower service for all seat of power information.
	/// </summary>
	public class GetCollectionRequest : IQueryParametersObject
	{
		public long MapID { get; set; }

		public string Game { get; set; }

		public Guid PlayerId { get; set; }

		public IEnumerable<DataID> Seats { get; set; }

		public bool Metadata { get; set; }

		/// <summary>
		/// Gets the path for the request.
		/// </summary>
		/// <value>The path.</value>
		public string Path
		{
			get
			{
				return "v1/location";
			}
		}

		/// <summary>
		/// Gets the parameters for the request.
		/// </summary>
		/// <returns>The params.</returns>
		public QueryParameterCollection GetParams()
		{
			// Optional values are added only when set, so the server sees them as absent rather
			// than empty.
			QueryParameterCollection ret = new QueryParameterCollection();

			string seats = null;
			if(Seats != null)
			{
				seats = ParamUtils.AsCommaSeparatedList(DataIDParamWrapper.WrapIDs(Seats));
			}
			ret.Add("map_id", MapID.ToString());
			// An empty seat list sends no seats parameter, the same as passing null.
			if(!string.IsNullOrEmpty(seats))
			{
				ret.Add("seats", seats);
			}
			// Guid.Empty means no owner filter, so an empty GUID can never be queried as an owner.
			if(PlayerId != Guid.Empty)
			{
				ret.Add("owner_id", PlayerId.ToString());
			}
			if(Game != null)
			{
				ret.Add("game", Game);
			}
			if(Metadata)
			{
				// Metadata is a flag; "1" turns it on and the parameter is absent otherwise.
				ret.Add("metadata", "1");
			}

			return ret;
		}
	}
}
