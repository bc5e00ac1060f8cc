using System;
using System.Net.Sockets;
using DraveRel;
using ObleNex.DraveRel.UI;

namespace ObleNex.DraveRel
{
    public delegate void UpdateCameraCallback(Camera camera);
    public delegate void StartNotifyDelegate(Camera camera);
    public delegate void StopNotifyDelegate();

    /// <summary>
    /// 0 is left out on purpose: Finder treats a status of 0 as "not registered".
    /// </summary>
    public enum CameraStatus
    {
        NotRegistered = 1,
        Connected,
        OffHours,
        Reconnecting,
        ConnectionLost,
        AuthFailed,
    }

    public class CameraInfoEx
    {
        public bool bRemote;
        public bool triggerAlertAlways;
        public string DraveRelPassword;
        public string GeneralPassword;
    }

    public class CameraLayout
    {
        public int Left;
        public int Top;
        public int Width;
        public int Height;
    }

    public class Camera
    {
        private readonly Finder finder;

        public string Name;
        public string Model;
        public uint ProductCode;
        public byte[] MacAddr;
        public string IpAddressStr;
        public int HttpPort;
        public bool DraveRelLicensed;
        public CameraStatus Status;
        public CameraInfoEx InfoEx = new CameraInfoEx();
        public CameraLayout Layout = new CameraLayout();
        public AccessControl accessControl;
        public Socket SocketConnection;

        public Camera(Finder finder)
        {
            this.finder = finder;
        }

        public string MacAddressStr
        {
            get { throw new NotImplementedException("issue 3"); }
        }

        public bool GeneralProtectionOn
        {
            get { throw new NotImplementedException("issue 3"); }
        }

        public string GetOID(string oid) { throw new NotImplementedException("issue 3"); }
        public bool CheckDraveRelLicense() { throw new NotImplementedException("issue 3"); }
        public bool VerifyRemote() { throw new NotImplementedException("issue 3"); }
        public void Initialize() { throw new NotImplementedException("issue 3"); }
        public bool OpenConnection(bool showErrors) { throw new NotImplementedException("issue 4"); }
        public void UnRegister(bool showErrors) { throw new NotImplementedException("issue 4"); }
        public string EncryptCredentials() { throw new NotImplementedException("issue 4"); }
        public void DecryptCredentials(string credentials) { throw new NotImplementedException("issue 4"); }
    }
}
