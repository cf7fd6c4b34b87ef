using ICSharpCode.SharpZipLib.Zip;
using Turbine;
using Turbine.Unity;
using UnityEngine;
using GameShared;

namespace GameClient
{
    // We can use this to get the value of a property by name.  Currently this is used for bonus values on the paperdoll,
    // but we'll be using it in other areas/properties.
    // The pertinent fields will show up in the inspector for this script if this component is applied to something in the hierarchy
    public class GetPropertyValue : NotificationMonoBehaviour
    {
        /// <summary>
        /// The name set in the inspector becomes a DataID once, at Awake.
        /// </summary>
        [SerializeField] private string PropertyName = string.Empty;

        private DataID propertyDataID;
        private double propertyValue;

        // Wraps around the name found in the inspector, uses it to search and return the owning index in the property table
        public DataID PropertyDataID
        {
            get
            {
                return propertyDataID;
            }
            set
            {
                // For updating the name and refreshing the data in the property table
                this.SetProperty(ref propertyDataID, value);
                RefreshPropertyValue();
            }
        }

        // This is the actual value of the property with the given name.
        public double PropertyValue
        {
            get
            {
                return this.propertyValue;
            }
            set
            {
                this.SetProperty(ref this.propertyValue, value);
            }
        }

        // We want to make sure we've gotten the name provided in the inspector before the script provides
        // any info on the property value, so we use awake to ensure we have it in plenty of time
        private void Awake()
        {
            PropertyDataID = DataID.GetOrCreate(PropertyName);
        }

        // We use OnEnable here to make sure we render the data we need when the component gets re-enabled
        // (the originally selected component was overriding the bonus info)
        private void OnEnable()
        {
            RefreshPropertyValue();
        }

        private void RefreshPropertyValue()
        {
            // An invalid ID shows 0 rather than asking the model for a value.
            if (DataID.Invalid != this.propertyDataID)
            {
                PropertyValue = ServiceProvider.Current.GetRequiredService<PropertyModel>().GetValueForProperty(PropertyDataID);
            }
            else
            {
                PropertyValue = 0;
            }
        }
    }
}
