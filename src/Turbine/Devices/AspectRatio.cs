/*
 * An immutable width-to-height ratio whose two parts must be positive, with Ratio computed once in
 * the constructor.
 */
namespace Turbine.Devices
{
	public class AspectRatio
	{
		/// <summary>
		/// The constructor always overwrites these 4 and 3 defaults.
		/// </summary>
		private float numerator = 4;
		private float denominator = 3;

		public float Numerator
		{
			get { return this.numerator; }
			private set { this.numerator = value; }
		}

		public float Denominator
		{
			get { return this.denominator; }
			private set { this.denominator = value; }
		}

		public float Ratio
		{
			get;
			private set;
		}

		public AspectRatio(float numerator, float denominator)
		{
			Guard.Argument.IsGreaterThanZero(numerator, "numerator");
			Guard.Argument.IsGreaterThanZero(denominator, "denominator");

			this.Numerator = numerator;
			this.Denominator = denominator;
			// For example, 16 and 9 give about 1.778, and 32 and 18 give the same Ratio.
			this.Ratio = numerator / denominator;
		}

		public override bool Equals(object obj)
		{
			AspectRatio aspectRatio = obj as AspectRatio;

			// Compares the parts, not Ratio, so 16:9 and 32:18 are unequal although their ratios
			// match.
			return aspectRatio != null && this.Numerator == aspectRatio.Numerator && this.Denominator == aspectRatio.Denominator;
		}

		public override int GetHashCode()
		{
			return ((13 * 7) + this.Numerator.GetHashCode()) * 7 + this.Denominator.GetHashCode();
		}

		public override string ToString()
		{
			return string.Format("{0}:{1}", this.Numerator, this.Denominator);
		}
	}
}
