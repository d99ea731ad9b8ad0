// Stand-in for the event types of the Raylib library (Raylib.IO): device connect/removal notifications and
// transfer progress, as the Romulus and Gemini plug-ins use them.
using System;

namespace Raylib.IO
{
	public class ConnectEventArgs : EventArgs
	{
		public ConnectEventArgs(bool connected, string devicePath)
		{
			Connected = connected;
			DevicePath = devicePath;
		}

		public bool Connected { get; private set; }
		public string DevicePath { get; private set; }
	}

	public delegate void ConnectEventHandler(object sender, ConnectEventArgs e);

	public enum ProgressState
	{
		Start,
		Read,
		Write,
		Delete,
		Done
	}

	public class ProgressEventArgs : EventArgs
	{
		public ProgressEventArgs(ProgressState state, string text, int index, int maxIndex)
		{
			State = state;
			Text = text;
			Index = index;
			MaxIndex = maxIndex;
		}

		public ProgressState State { get; private set; }
		public string Text { get; private set; }
		public int Index { get; private set; }
		public int MaxIndex { get; private set; }
	}

	public delegate void ProgressEventHandler(object sender, ProgressEventArgs e);
}
