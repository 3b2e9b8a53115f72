// Stand-in for the Xam.Plugin.DeviceInfo library (not served here): the app runs as an Android phone.
using Plugin.DeviceInfo.Abstractions;

namespace Plugin.DeviceInfo.Abstractions
{
    public enum Platform
    {
        Android
    }

    public interface IDeviceInfo
    {
        Platform Platform { get; }
    }
}

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static IDeviceInfo Current { get; } = new AndroidDeviceInfo();

        private class AndroidDeviceInfo : IDeviceInfo
        {
            public Platform Platform
            {
                get { return Platform.Android; }
            }
        }
    }
}
