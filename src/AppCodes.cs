/*
 * Lists the four application codes, numbered from zero in declared order.
 */
using Plugin.Permissions.Abstractions;

namespace BraneTro
{
    public enum AppCodes
    {
        LORRIRIA = 0,
        DTP,
        IR,
        LM
    }
}
