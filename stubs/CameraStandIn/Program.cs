// Camera stand-in: serves stand-in door-station cameras on loopback. Skeleton: filled by issue 3.
using System;

namespace CameraStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            throw new NotImplementedException("issue 3");
        }
    }
}
