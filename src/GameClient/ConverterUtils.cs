/*
 * Abbreviates large counts with localized suffixes and maps rects between a RectTransform's local
 * space and world space.
 */
using System;
using UnityEngine;
using NLog;
using GameShared;

namespace GameClient
{
    public static class ConverterUtils
    {
        public static string ConvertLongToAbbreviatedString(long value)
        {
            // Converting to float keeps about seven significant digits, which is enough for the
            // single decimal shown.
            float val = value;

            if (val >= 1e12f) //trillion
            {
                // Each branch keeps one decimal by truncating, not rounding: 1,299,999 gives
                // 12.99999, truncated to 12, then 1.2 with the million suffix; the 0.# format
                // drops a trailing .0, so 2,000 shows as 2.
                return string.Format("{0:0.#}{1}", Math.Truncate(val / (1e11f)) / 10d, LocalizationService.Current.Get("NUMBER_ABBREVIATION_TRILLION"));
            }

            if (val >= 1e9f) //billion
            {
                return string.Format("{0:0.#}{1}", Math.Truncate(val / (1e8f)) / 10d, LocalizationService.Current.Get("NUMBER_ABBREVIATION_BILLION"));
            }

            if (val >= 1e6f)//million
            {
                return string.Format("{0:0.#}{1}", Math.Truncate(val / (1e5f)) / 10d, LocalizationService.Current.Get("NUMBER_ABBREVIATION_MILLION"));
            }

            if (val >= 1e3f)//thousand
            {
                return string.Format("{0:0.#}{1}", Math.Truncate(val / (1e2f)) / 10d, LocalizationService.Current.Get("NUMBER_ABBREVIATION_THOUSAND"));
            }

            // Values below 1,000, including all negatives, are printed whole with the current
            // culture's group separators.
            return val.ToString("#,0");
        }

        /// <summary>
        /// Maps the min and max corners from referenceTransform's local space to world space and
        /// drops z; InverseTransformRect maps them back the other way.
        /// </summary>
        public static Rect TransformRect(RectTransform referenceTransform, Rect rect)
        {
            Vector3 position = referenceTransform.TransformPoint(new Vector2(rect.xMin, rect.yMin));
            Vector3 position2 = referenceTransform.TransformPoint(new Vector2(rect.xMax, rect.yMax));
            return Rect.MinMaxRect(position.x, position.y, position2.x, position2.y);

        }

        public static Rect InverseTransformRect(RectTransform destinationTransform, Rect rect)
        {
            Vector3 position = destinationTransform.InverseTransformPoint(new Vector2(rect.xMin, rect.yMin));
            Vector3 position2 = destinationTransform.InverseTransformPoint(new Vector2(rect.xMax, rect.yMax));
            return Rect.MinMaxRect(position.x, position.y, position2.x, position2.y);
        }
    }
}
