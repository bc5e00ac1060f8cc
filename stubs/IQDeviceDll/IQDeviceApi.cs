// Stand-in for the camera vendor's discovery library (IQDeviceDll). Skeleton: filled by issue 3.
using System;

namespace IQDeviceDll
{
    public enum ERROR_CODE
    {
        SUCCESS = 0,
        FAILURE = 1,
    }

    public struct DEVICE_INFO
    {
        public string name;
        public string product;
        public uint platform;
        public byte[] macAddr;
        public uint ipAddr;
        public uint httpPort;
        public byte[] licenseBytes;
    }

    public static class IQDeviceApi
    {
        public static ERROR_CODE InitDiscovery(out ulong handle) { throw new NotImplementedException("issue 3"); }
        public static ERROR_CODE ReinitDiscovery(ulong handle) { throw new NotImplementedException("issue 3"); }
        public static ERROR_CODE DiscoverCameras(ulong handle, out uint count) { throw new NotImplementedException("issue 3"); }
        public static ERROR_CODE GetCameraProperties(ulong handle, uint index, ref DEVICE_INFO info) { throw new NotImplementedException("issue 3"); }
    }
}
