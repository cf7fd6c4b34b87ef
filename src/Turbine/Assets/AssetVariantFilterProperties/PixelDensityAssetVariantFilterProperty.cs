/*
 * Accepts a configuration when the target device's pixel density is within an inclusive Min..Max
 * range, which defaults to 150..200. The setters clamp each bound against the other. A device that
 * reports no density is always accepted.
 */
using System;

namespace Turbine.Assets.AssetVariantFilterProperties
{
	[AssetVariantFilterPropertyEditor("Turbine.Assets.Editors.PixelDensityAssetVariantFilterPropertyEditor")]
	public class PixelDensityAssetVariantFilterProperty : AssetVariantFilterProperty
	{
		public Int32 Min
		{
			get { return min; }
			set
			{
				if (min == value)
					return;

				// Clamping uses the current Max. With Max at 200, setting Min to 250 stores 200.
				min = Math.Min(value, Max);
			}
		}
		public Int32 Max
		{
			get { return max; }
			set
			{
				if (max == value)
					return;

				max = Math.Max(value, Min);
			}
		}

		public override AssetVariantFilterProperty Clone()
		{
			return new PixelDensityAssetVariantFilterProperty()
				{
					min = min,
					max = max,
				};
		}

		public override Boolean IsMatchFor(Configuration configuration)
		{
			// An unknown density counts as a match, not a rejection.
			if (configuration.TargetDevice.PixelDensity == null)
				return true;

			var pixelDensity = configuration.TargetDevice.PixelDensity.Value;
			return Min <= pixelDensity && pixelDensity <= Max;
		}

		private Int32 min = 150, max = 200;
	}
}
