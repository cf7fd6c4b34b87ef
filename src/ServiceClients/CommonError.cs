/*
 * Broad error categories shared across the service clients.
 */
namespace ServiceClients
{
    public enum CommonError
    {
        Unhandled,
        BadRequest,
        IncorrectState,
        Server
    }
}
