/*
 * Accepts a configuration when the target device's aspect ratio is within an inclusive Min..Max
 * range. Both bounds start at 4:3, so only 4:3 devices match by default. The setters clamp each
 * bound against the other, so Min never exceeds Max.
 */
using System;

namespace Turbine.Assets.AssetVariantFilterProperties
{
	[AssetVariantFilterPropertyEditor("Turbine.Assets.Editors.AspectRatioAssetVariantFilterPropertyEditor")]
	public class AspectRatioAssetVariantFilterProperty : AssetVariantFilterProperty
	{
		public const Single DefaultAspectRatio = 4.0f / 3.0f;

		public Single Min
		{
			get { return min; }
			set
			{
				if (min == value)
					return;

				// A Min above Max is clamped down to Max. With both bounds at 4/3, setting Min to
				// 2 stores 4/3, so raise Max first.
				min = Math.Min(value, max);
			}
		}
		public Single Max
		{
			get { return max; }
			set
			{
				if (max == value)
					return;

				// A Max below Min is raised to Min. With both bounds at 4/3, setting Max to 1
				// stores 4/3, so lower Min first.
				max = Math.Max(value, min);
			}
		}

		public override AssetVariantFilterProperty Clone()
		{
			return new AspectRatioAssetVariantFilterProperty()
				{
					min = Min,
					max = Max,
				};
		}

		public override Boolean IsMatchFor(Configuration configuration)
		{
			var aspectRatio = configuration.TargetDevice.AspectRatio.Ratio;
			return Min <= aspectRatio && aspectRatio <= Max;
		}

		private Single min = DefaultAspectRatio, max = DefaultAspectRatio;
	}
}
