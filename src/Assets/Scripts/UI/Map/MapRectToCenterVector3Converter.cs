/*
 * A binding converter that turns a boxed MapRect into the Vector3 at its center, with map x on
 * world x, map y on world z and height zero.
 */
using GameShared.Map;
using System;
using System.Globalization;
using Turbine.Bindings;
using UnityEngine;

namespace Assets.Scripts.UI.Map {
    public class MapRectToCenterVector3Converter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Null or any non-MapRect value yields the origin rather than throwing.
            if (!(value is MapRect)) {
                return Vector3.zero;
            }
            
            MapRect? rect = (MapRect?)value;

            if (!rect.HasValue) {
                return Vector3.zero;
            }
            
            MapCoord center = rect.Value.Center;
            // A rect centered at map (3, 5) becomes (3, 0, 5).
            return new Vector3(center.x, 0, center.y);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            // One-way only; binding back from a Vector3 throws.
            throw new NotImplementedException();
        }
    }
}
