namespace Selmetra.Thermography.IRAccess
{
	public interface FrameMapEntry
	{
		int  GetMSReading();
		int  GetFrameIndex();
		/// <summary>
		/// Shifts the timestamp by the given adjustment.
		/// </summary>
		void AdjustTimestamp(int adjustment);
	}
}
