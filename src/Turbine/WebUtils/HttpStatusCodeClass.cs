namespace Turbine.WebUtils
{
    //
    // Summary:
    //     The class of the System.Net.HttpStatusCode.
    public enum HttpStatusCodeClass
    {
        //
        // Summary:
        //     Informational System.Net.HttpStatusCode.
        Informational = 0,
        //
        // Summary:
        //     Successful System.Net.HttpStatusCode.
        Success = 1,
        //
        // Summary:
        //     Redirection System.Net.HttpStatusCode.
        Redirection = 2,
        //
        // Summary:
        //     Client Error System.Net.HttpStatusCode.
        ClientError = 3,
        //
        // Summary:
        //     Server Error System.Net.HttpStatusCode.
        ServerError = 4,
        //
        // Summary:
        //     Unknown System.Net.HttpStatusCode.
        Unknown = 5
    }
}
