using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Selmetra.Thermography.SmartView.Components
{
    /// <summary>
    /// A plug-in that talks to a camera: the host puts a toolbar button for it, forwards
    /// firmware-update decisions and switches its scanning on and off.
    /// </summary>
    public interface ICameraConnection
    {
        event EventHandler FirmwareUpdateFound;
        event EventHandler CameraConnected;
        event EventHandler CameraDisconnected;
        /// <summary>Raised with null EventArgs when a remote session ends.</summary>
        event EventHandler CameraRemoteSessionEstablished;

        Icon ToolbarImage { get; }
        string ToolTip { get; }
        /// <summary>The toolbar button the host created for this camera.</summary>
        ToolBarButton SetToolBarButton { set; }
        bool CameraScanningActive { set; }
        bool PreventFirmwareUpdates { set; }

        bool Unload();
        void ShowFirmwareUpdateDialog();
        void CheckForFirmwareUpdates();
        void StartFirmwareManager();
        bool IsCameraConnected();
        List<ConnectedDeviceInfo> GetConnectedDeviceInfo();
    }

    /// <summary>
    /// Describes a device that a camera plug-in sees connected.
    /// </summary>
    public class ConnectedDeviceInfo
    {
    }
}
