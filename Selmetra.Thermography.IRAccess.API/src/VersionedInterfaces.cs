namespace Selmetra.Thermography.IRAccess
{
	// Later versions of the API interfaces, under the names their implementers give them.
	public interface IRImg5 : IRImg
	{
	}

	public interface IRCameraInfo3 : IRCameraInfo
	{
	}

	public interface IRPaletteSettings2 : IRPaletteSettings
	{
	}

	public interface IRTempRange2 : IRTempRange
	{
	}

	public interface IRColorAlarmSettings2 : IRColorAlarmSettings
	{
	}

	public interface ReferenceImage_Visible : ReferenceImage
	{
	}
}
