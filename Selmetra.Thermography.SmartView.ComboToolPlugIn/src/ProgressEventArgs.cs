/*
 * Declares event data for progress reports: readonly State, Message, Index and MaxIndex fields,
 * plus writable Active and Visible flags.
 */
using System;

namespace Selmetra.Thermography.SmartView.ComboToolPlugIn
{
	public class ProgressEventArgs : EventArgs
	{
		public bool Active;
		public readonly int Index;
		public readonly int MaxIndex;
		public readonly string Message;
		public readonly Enum State;
		public bool Visible;

		public ProgressEventArgs(Enum State)
		{
		}

		public ProgressEventArgs(Enum State, string Message)
		{
		}

		public ProgressEventArgs(Enum State, string Message, int Index, int MaxIndex)
		{
		}
	}
}
