/*
 * Options passed when checking or showing an advertisement; it declares no members.
 */
namespace Turbine.Advertisement
{
    public class AdvertisementDisplayOptions
    {
        public AdvertisementDisplayOptions()
        {
        }
    }
}
