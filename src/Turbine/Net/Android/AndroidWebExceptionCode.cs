/*
 * Lists three codes, None, Generic and Timeout, numbered 0 to 2; None is the default value.
 */
using Turbine.Logging;
using UnityEngine.Networking;

namespace Turbine.Net.Android
{
    public enum AndroidWebExceptionCode
    {
        None,
        Generic,
        Timeout
    }
}
