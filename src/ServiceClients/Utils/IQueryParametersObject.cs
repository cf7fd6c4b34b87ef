/*
 * Lets a request object supply its own URL query parameters.
 */
using Turbine.WebUtils;

namespace ServiceClients.Utils
{
    public interface IQueryParametersObject
    {
        QueryParameterCollection GetParams();
    }
}
