// Stand-in for the XLabs.Platform.Device package: the device that the platform hands to the app.
namespace XLabs.Platform.Device
{
    public interface IDevice
    {
    }
}
