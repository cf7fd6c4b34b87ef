using System;
using System.ComponentModel;
using System.Globalization;

namespace Turbine.Unity.TypeConverters
{
    /// <summary>
    /// Converts between <see cref="AssetReference"/> and its text form: <c>assetId</c>, or
    /// <c>assetBundleId:assetId</c> for an asset in a named bundle.
    /// </summary>
    public class AssetReferenceTypeConverter : TypeConverter
    {
        private const char Separator = ':';

        /// <summary>
        /// Gets the shared instance.
        /// </summary>
        public static AssetReferenceTypeConverter Instance { get; } = new AssetReferenceTypeConverter();

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var text = value as string;
            if (text == null)
            {
                return base.ConvertFrom(context, culture, value);
            }

            text = text.Trim();
            var separatorIndex = text.IndexOf(Separator);
            if (separatorIndex < 0)
            {
                return new AssetReference(null, text, typeof(UnityEngine.Object));
            }

            return new AssetReference(text.Substring(0, separatorIndex), text.Substring(separatorIndex + 1), typeof(UnityEngine.Object));
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            var assetReference = value as AssetReference;
            if (assetReference == null || destinationType != typeof(string))
            {
                return base.ConvertTo(context, culture, value, destinationType);
            }

            return string.IsNullOrEmpty(assetReference.AssetBundleId)
                ? assetReference.AssetId
                : assetReference.AssetBundleId + Separator + assetReference.AssetId;
        }
    }
}
