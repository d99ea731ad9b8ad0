/*
 * Tracks one USB engine device: it asks a connection manager for arrival and removal notices,
 * opens and sets up the device when it arrives, drops it when it leaves, and raises
 * ConnectionChanged afterwards. AddEngine opens the device path, resets transfer state, then turns
 * on protect mode and calibration mode, and records the state only once all of these succeed.
 * Setup errors are caught and shown as a localized message box instead of being thrown. The engine
 * field is shared by every member, and null means no device is open.
 */
using System;
using System.Windows.Forms;
using System.Security;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Drawing;
using System.Data;

using Raylib.IO.USB;
using Selmetra.Thermography.IRAccess.Language;
using Raylib.IO;

using Raylib.IO.USB.Romulus;


namespace RomulusFirmwareCompanion
{
	public class EngineManager
	{
		ConnectionManagerBase connectionManagerEngine;
		/// <summary>
		/// Null whenever no device is open, so each reader checks it before use.
		/// </summary>
		private Raylib.IO.USB.Romulus.RomDevice engine;
		EngineState engineState;
		public event EventHandler ConnectionChanged;

		public void AddEngine(string devicePath, EngineState state)
		{
			try
			{
				engine = new RomDeviceExt();

				// If the path cannot be opened, the new object is disposed and the method returns
				// quietly, with no message and no state change.
				if (!((WinUSBdevice)engine).OpenConnection(devicePath))
				{
					((WinUSBdevice)engine).Dispose();
					engine = null;
					return;
				}
				engine.ResetTransferState();

				// A refused mode switch throws into the catch below, so the user sees the restart
				// message and the state is not updated.
				if (!engine.SetProtectMode(true))
				{
					throw new Exception("Engine SetProtectMode failed.");
				}

				if (engine is RomDeviceExt ext)
				{
					if (!ext.SetCalibrationMode(true))
					{
						throw new Exception("Engine SetCalibrationMode failed.");
					}
				}
				// The state is recorded only after both mode switches have been accepted.
				SetState(state);
			}
			catch (Exception)
			{
				string message = LanguageLookup.GetString("MESSAGE_UNABLE_TO_CONNECT_TO_CAMERA") + Environment.NewLine +
					LanguageLookup.GetString("MESSAGE_PLEASE_RESTART_CAMERA");
				string caption = LanguageLookup.GetString("STR_ERROR");
				MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
		}


		public string GetDeviceInfo(bool verbose)
		{
			// Stays empty when no engine is open, so callers get an empty string rather than null.
			string deviceInfo = "";

			if (engine != null)
			{
				Rom_DeviceInfo deviceInfoBaseInterface = GetDeviceInfo();

				deviceInfo += "\r\n";
				deviceInfo += "Device Info\r\n";
				deviceInfo += "============\r\n";

				if (verbose)
				{
					deviceInfo += ("EngineID:       " + deviceInfoBaseInterface.EngineID + "\r\n");
					deviceInfo += ("SerialNo:       " + deviceInfoBaseInterface.SerialNo + "\r\n");
					deviceInfo += ("DeviceName:     " + deviceInfoBaseInterface.DeviceName + "\r\n");
				}
				deviceInfo += ("Firmware Rev:   " + deviceInfoBaseInterface.FirmwareRev + "\r\n");
				deviceInfo += ("FPGArevision:   " + deviceInfoBaseInterface.FPGArevision + "\r\n");

				// Each bit selects one of two labels, so Flags = 6 (bits 2 and 4) prints 30 Hz,
				// Fixed Focus Lens, Visible Light Image, No Radio, No Compass and No USB Video
				// Available.
				uint Flags = deviceInfoBaseInterface.Flags;
				deviceInfo += "\r\n";
				deviceInfo += "Configuration\r\n";
				deviceInfo += "============\r\n";

				if ((Flags & 1) == 1)
				{
					deviceInfo += "9 Hz\r\n";
				}
				else
				{
					deviceInfo += "30 Hz\r\n";
				}
				if ((Flags & 2) == 2)
				{
					deviceInfo += "Fixed Focus Lens\r\n";
				}
				else
				{
					deviceInfo += "Manual Focus Lens\r\n";
				}
				if ((Flags & 4) == 4)
				{
					deviceInfo += "Visible Light Image\r\n";
				}
				else
				{
					deviceInfo += "No Visible Light Image\r\n";
				}
				// Bit 16 (radio) is tested before bit 8 (compass), so the text order differs from
				// the bit order.
				if ((Flags & 16) == 16)
				{
					deviceInfo += "Radio\r\n";
				}
				else
				{
					deviceInfo += "No Radio\r\n";
				}
				if ((Flags & 8) == 8)
				{
					deviceInfo += "Compass\r\n";
				}
				else
				{
					deviceInfo += "No Compass\r\n";
				}
				if ((Flags & 8192) == 8192)
				{
					deviceInfo += "USB Video Available\r\n";
				}
				else
				{
					deviceInfo += "No USB Video Available\r\n";
				}
			}

			return deviceInfo;
		}

		public Raylib.IO.USB.Romulus.Rom_DeviceInfo GetDeviceInfo()
		{
			if (engine != null)
			{
				// Reads from the device on each call; nothing is cached here.
				return engine.ReadDeviceInfo();
			}
			return null;
		}

		public EngineManager()
		{
			RegisterEngines();
		}

		public RomDevice Engine
		{
			get { return engine; }
		}

		public EngineState State
		{
			get { return engineState; }
		}

		void RegisterEngines()
		{
			connectionManagerEngine = new ConnectionManagerBase();
			// engineConnect is called for both arrival and removal notices for this interface
			// GUID.
			connectionManagerEngine.RegisterForNotification(new Guid("{CA53FC8B-C6A8-421e-8F7E-C7BC5F110111}") ,new ConnectEventHandler(engineConnect));
		}

		void SetState(EngineState theState)
		{
			engineState = theState;
		}

		void RemoveEngine(string handleDevice)
		{
			// The state is cleared first, and reset errors are ignored, so the reference is always
			// dropped.
			SetState(EngineState.NOT_CONNECTED);

			if (engine != null)
			{
				try
				{
					engine.ResetTransferState();
				}
				catch
				{ }
			}

			engine = null;
		}

		public void engineConnect(object sender, Raylib.IO.ConnectEventArgs e)
		{
			if (e.Connected)
			{
				AddEngine(e.DevicePath, EngineState.ENGINE_CONNECTED_WINUSB);

				try
				{
					engine.ResetTransferState();
				}
				catch
				{ }
			}
			else
			{
				RemoveEngine(e.DevicePath);
			}

			// Listeners are told about both arrival and removal after the field and state change,
			// and they get the original event args.
			if (ConnectionChanged != null)
			{
				ConnectionChanged(this, e);
			}
		}

		bool AddDM365(object Sender, string devicePath)
		{
			try
			{
				AddEngine(devicePath, EngineState.ENGINE_CONNECTED_TESTBOARD);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		private void rbl_Connect(object sender, ConnectEventArgs e)
		{
			if (e.Connected)
			{
				AddDM365(sender, e.DevicePath);
			}
			else
			{
				RemoveEngine(e.DevicePath);
			}
		}
	}
}
