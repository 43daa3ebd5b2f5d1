/*
 * Lists the protocol, HTTP method and staging choices, each starting at 0.
 */
namespace BraneTro.Service
{
    public enum Protocol
    {
        SECURE = 0,
        INSECURE = 1
    }

    public enum RequestType
    {
        POST = 0,
        GET = 1,
        PUT = 2
    }

    public enum Staging
    {
        PRODUCTION = 0,
        AIR = 1,
        LOCALDEVEL = 2,
        LOCALRELEASE = 3
    }
}
