using System;
using Turbine;
using Turbine.ComponentModel;
using GameShared.Player;

namespace GameShared.Map
{
	/// <summary>
	/// A marching army on the map. Its extents are the bounding rect between origin and
	/// destination, and equality goes by InstanceID only.
	/// </summary>
	public class MarchMapObject : NotificationObject, IMapObject, IOwnedMapNode, IEquatable<MarchMapObject>
	{
		private static readonly DataID TypeDataIDFormat = DataID.GetOrCreate("march_pawnObject");
		private DataID typeId = DataID.Invalid;

		MapRect rect;
		public MapRect Extents { get => rect; set => rect = value; }
		public DataID TypeID { get => typeId; set => typeId = value; }

		private MarchResponseObject march;
		public MarchResponseObject MarchData { get => march; private set => SetProperty(ref march, value); }

		IMarchResult marchResult;
		public IMarchResult MarchResult { get => marchResult; set => marchResult = value; }

		// Map Object Properties
		public long InstanceID { get; set; }
		public Guid Owner
		{
			// With no march data the owner is Guid.Empty, and setting the owner is silently
			// ignored.
			get => MarchData?.ownerId ?? Guid.Empty;
			set
			{
				if (MarchData == null) return;
				MarchData.ownerId = value;
			}
		}

		/// <summary>
		/// Resolved on every read from the march cache. It is Empty when the owner is unknown or
		/// has no alliance leader.
		/// </summary>
		public Guid AllegianceId
		{
			get
			{
				var metadataCache = ServiceProvider.Current.GetRequiredService<MarchMetadataCache>();
				if (!metadataCache.TryGetOwnerMetadata(this, out PlayerMetadata ownerMetadata))
				{
					return Guid.Empty;
				}

				return ownerMetadata.Allegiance.LeaderID ?? Guid.Empty;
			}
		}

		public MarchMapObject(MarchResponseObject marchData = null)
		{
			if (marchData != null)
			{
				SetMarchData(marchData);
			}
		}

		public void SetMarchData(MarchResponseObject marchData)
		{
			MarchData = marchData;
			// The type ID is set even when marchData is null, but the rect and InstanceID are then
			// left as before.
			typeId = TypeDataIDFormat;

			if (march != null)
			{
				rect = MapCoordUtils.MakeRectFromCoords(MarchData.Origin.Position, MarchData.destination.Position);
				InstanceID = marchData.id;
			}
		}

		#region Unique map obect overrides

		// Equality must be defined by an equality comparison only on unique server-side data
		public override bool Equals(Object obj)
		{
			// If parameter is null return false.
			MarchMapObject MarchMapObject = obj as MarchMapObject;
			return Equals(MarchMapObject);
		}

		/// <summary>
		/// Only InstanceID is used because it does not change when march data is replaced, so the
		/// hash stays stable inside sets and dictionaries.
		/// </summary>
		public override int GetHashCode()
		{
			// Other things modify the other fields of this march, so they can't be used in the hash
			return InstanceID.GetHashCode();
		}

		public bool Equals(MarchMapObject other)
		{
			// If parameter is null return false.
			if ((object)other == null)
			{
				return false;
			}

			// Return true if the instance IDs are equal.
			return InstanceID.Equals(other.InstanceID);
		}

		/// <summary>
		/// The null check uses ReferenceEquals so this operator does not call itself.
		/// </summary>
		public static bool operator ==(MarchMapObject lhs, MarchMapObject rhs)
		{
			// If both are null, or both are same instance, return true.
			if (ReferenceEquals(lhs, null))
			{
				return ReferenceEquals(rhs, null);
			}

			// Return true if the fields match:
			return lhs.Equals(rhs);
		}

		public static bool operator !=(MarchMapObject lhs, MarchMapObject rhs)
		{
			return !(lhs == rhs);
		}

		#endregion
	}
}
