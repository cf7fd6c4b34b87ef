/*
 * Interface for results that expose their Status through getStatus.
 */
using UnityEngine;

namespace Com.Google.Android.Gms.Common.Api
{
    public interface Result 
    {
        Status getStatus();
    }
}
