using ClrMarshal;
using Selmetra.Thermography.IRAccess;

namespace Selmetra.Thermography.IRImage
{
    // Making the image and movie objects of a loaded file: the native half chose the class by the
    // camera family and opened it (camera and image info, sensor, palette, isotherm and alarm
    // settings, mapper). The constructors and that open sequence of IRImageFlexCam,
    // IRImageGladiator, IRImageNemesis, IRImageRomulus, IRImagePritara and IRMovieObjectRomulus
    // did not come with the port (their building blocks do: the sensors' New factories,
    // LoadUpgradedFeaturesData_V1, CreatePaletteSettings, CreateIsothermSettings,
    // CreateTemperatureAlarmSettings), so for now no file opens: null with err 50 (not
    // supported). The loader is disposed.
    internal abstract partial class IRImageBase
    {
        protected static IRImageBase LoadFromIS2Loader(LoaderHandle loader, uint openFlags, ref ImageTypes fileType, ref int err)
        {
            loader.Dispose();
            fileType = ImageTypes.InvalidImage;
            err = 50;
            return null;
        }
    }

    internal abstract partial class IRMovieObjectBase
    {
        protected static IRMovieObjectBase LoadFromIS2Loader(LoaderHandle loader, uint openFlags, ref ImageTypes fileType, ref int err)
        {
            loader.Dispose();
            fileType = ImageTypes.InvalidImage;
            err = 50;
            return null;
        }
    }
}
