/*
 * Accepts a configuration when the target device's metric with MetricId has a value that converts
 * to Int32 inside the inclusive Min..Max range. A missing metric, a null value or a value that is
 * not IConvertible never matches. The bounds are not clamped, so a Min greater than Max matches
 * nothing.
 */
using System;
using System.Linq;

namespace Turbine.Assets.AssetVariantFilterProperties
{
	[AssetVariantFilterPropertyEditor("Turbine.Assets.Editors.NumericMetricAssetVariantFilterPropertyEditor")]
	public class IntegerMetricAssetVariantFilterProperty : AssetVariantFilterProperty
	{
		public String MetricId { get; }

		public IntegerMetricAssetVariantFilterProperty(String metricId)
		{
			Guard.Argument.IsNotNullOrEmpty(metricId, nameof(metricId));
			this.MetricId = metricId;
		}

		/// <summary>
		/// Both bounds default to zero, so only a metric value of 0 matches until they are set.
		/// </summary>
		public Int32 Min { get; set; }
		public Int32 Max { get; set; }

		public override AssetVariantFilterProperty Clone()
		{
			return new IntegerMetricAssetVariantFilterProperty(MetricId)
				{
					Min = Min,
					Max = Max,
				};
		}

		public override Boolean IsMatchFor(Configuration configuration)
		{
			// Takes the first metric whose type id equals MetricId, using case-sensitive string
			// equality. Later entries with the same id are ignored.
			var metricValue = configuration.TargetDevice.Metrics.Where(metricEntry => metricEntry.Type.Id.Equals(MetricId)).FirstOrDefault();
			if (metricValue == null || metricValue.Value == null)
				return false;
			var numericMetricValue = metricValue.Value as IConvertible;
			if (numericMetricValue == null)
				return false;
			// A value that cannot be converted, such as a non-numeric string, throws here instead
			// of returning false.
			var intMetricValue = numericMetricValue.ToInt32(null);
			return (Min <= intMetricValue) && (intMetricValue <= Max);
		}

		public override Boolean IsSameAs(AssetVariantFilterProperty property)
		{
			if (!base.IsSameAs(property))
				return false;

			var intMetricVariantFilterProperty = property as IntegerMetricAssetVariantFilterProperty;
			if (intMetricVariantFilterProperty == null)
				return false;

			// Two properties count as the same only when they target the same metric id. Min and
			// Max are not compared.
			return MetricId.Equals(intMetricVariantFilterProperty.MetricId);
		}
	}
}
