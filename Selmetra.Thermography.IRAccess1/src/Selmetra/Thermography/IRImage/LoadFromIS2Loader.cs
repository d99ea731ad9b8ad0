using ClrMarshal;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.IS2;

namespace Selmetra.Thermography.IRImage
{
    // Making the image and movie objects of a loaded file: the native half chose the class by the
    // camera family and opened it. The constructors and that open sequence did not come with the
    // port; they are written here from the classes' fields and their building blocks (the
    // sensors' New factories, LoadUpgradedFeaturesData_V1, CreatePaletteSettings,
    // CreateIsothermSettings, TCMapperFactory). Romulus images and movies open; the other
    // families (FlexCam, Gladiator, Nemesis: their temperature conversions are not ported;
    // Pritara) still give null with err 50 (not supported). The loader is owned by the new
    // object, else disposed.
    internal abstract partial class IRImageBase
    {
        protected IRImageBase(LoaderHandle loader, uint openFlags)
            : base(loader)
        {
            _openFlags = openFlags;
            _irSensor = new SensorHandle(null);
            _controlImage = new ControlImageHandle(null);
            _tcMapper = new TCMapperHandle(null);
            _mapper = new SensorMapperHandle(null);
            _blendingLevel = new BlendingLevelHandle(null);
            _upgradedFeatures = new UpgradedFeaturesHandle();
            _cameraInfo = new CameraInfoHandle4();
            _iiFlexCam = new ImageInfoHandle2();
            _paletteSettings = new PaletteScaleHandle2(null);
            _isothermSettings = new IsothermScaleHandle2(null);
            _colorAlarmSettings = new AlarmScaleHandle(null);
            _irFOVControl = new SensorFovHandle(null);
            _vlFOVControl = new SensorFovHandle(null);
            _irLensDescription = new StringHandle();
            _irLensSerialNumber = new StringHandle();
        }

        protected static IRImageBase LoadFromIS2Loader(LoaderHandle loader, uint openFlags, ref ImageTypes fileType, ref int err)
        {
            fileType = ImageTypes.InvalidImage;
            IRImageBase image = null;
            switch (loader.GetLoader().GetDetectedTIDeviceFamily())
            {
                case TI_FAMILY.ROMULUS_TI_FAMILY:
                    image = new IRImageRomulus(loader, openFlags);
                    break;
                default:
                    loader.Dispose();
                    err = 50;
                    return null;
            }
            err = image.Open();
            if (err != 0)
            {
                image.Dispose();
                return null;
            }
            fileType = ImageTypes.IRImage;
            return image;
        }

        protected abstract int Open();

        // The working image info (markers, annotations, emissivity) of the ST_IR_IMAGE_INFO
        // segment, made fresh when the file has none.
        internal static IIRImageInfo OpenIRImageInfo(IS2Loader loader)
        {
            int idx = 0;
            DataSegment segment = loader.LookupDataSegmentByType(SegmentType.ST_IR_IMAGE_INFO, ref idx);
            IIRImageInfo imageInfo = segment != null ? segment.GetDataInterface() as IIRImageInfo : null;
            if (imageInfo == null)
            {
                int err = 0;
                imageInfo = loader.CreateIRImageInfoDataSegment(SegmentType.ST_IR_IMAGE_INFO, ref err);
                if (imageInfo != null)
                {
                    imageInfo.ReinitFresh();
                }
            }
            return imageInfo;
        }

        // The colour mapper over the sensor and the palette, isotherm and alarm settings.
        protected int CreateTCMapper(IIRPaletteScaleSetup paletteSetup)
        {
            int err = 0;
            _tcMapper.reset(TCMapperFactory.New((int)paletteSetup.GetIRPaletteData().ReadPaletteSizeField(),
                _irSensor.GetHandle(), paletteSetup, _isothermSettings.GetHandle(), _colorAlarmSettings.GetHandle(), ref err));
            return _tcMapper.GetHandle() == null && err == 0 ? 8 : err;
        }
    }

    internal partial class IRImageRomulus
    {
        internal IRImageRomulus(LoaderHandle loader, uint openFlags)
            : base(loader, openFlags)
        {
        }

        // Image info, camera info (its strings and versions are read without checks), the
        // temperatures (their emissivity, background and transmission are the image's), the
        // calibration data, the sensor, the settings and the colour mapper.
        protected override int Open()
        {
            IS2Loader loader = _loader.GetLoader();
            _imageInfoRomulus = IIRDataServices.GetThermalImageInfo(TI_FAMILY.ROMULUS_TI_FAMILY, loader) as IIRImageInfoV1;
            _cameraInfoRomulus = IIRDataServices.GetTIDeviceInfo3(loader);
            _cameraInfo.reset(_cameraInfoRomulus as IIRCameraInfo2);
            IIRTemperatureData td = IIRDataServices.GetIRTSensorData(false, loader);
            IRomulusCalData calData = loader.FindCalDataRoot(SegmentType.ST_CAL_DATA, null) as IRomulusCalData;
            IIRImageInfo imageInfo = OpenIRImageInfo(loader);
            _iiFlexCam.reset(imageInfo);
            if (_imageInfoRomulus == null || _cameraInfoRomulus == null || td == null || calData == null || imageInfo == null)
            {
                return 13;
            }
            _imageInfoRomulus.SetEmissivity(td.GetEmissivity());
            _imageInfoRomulus.SetBgTempC(td.GetBgTempC());
            _imageInfoRomulus.SetTransmissionCorrectionCoefficient(td.GetTransmissionCorrectionCoefficient());
            imageInfo.SetEmissivity(td.GetEmissivity());
            imageInfo.SetBgTempC(td.GetBgTempC());

            int err = 0;
            _irSensor.reset(IRSensorRomulus.New(_imageInfoRomulus, td, calData, ref err));
            if (_irSensor.GetHandle() == null)
            {
                return err != 0 ? err : 13;
            }
            CheckRadiometryCoefficients_ImageTypeSpecific();
            LoadUpgradedFeaturesData_V1();
            IIRPaletteData paletteData = GetPaletteData_ImageTypeSpecific();
            if (paletteData == null)
            {
                return 13;
            }
            _paletteSettings.reset(new IRPaletteScaleProxyRomulusInternal(this, paletteData, false));
            CreateIsothermSettings();
            CreateTemperatureAlarmSettings();
            return CreateTCMapper(_paletteSettings.GetHandle());
        }
    }

    internal partial class IRImageFlexCam
    {
        internal IRImageFlexCam(LoaderHandle loader, uint openFlags)
            : base(loader, openFlags)
        {
            _tiDeviceSerialNumber_ = new StringHandle();
        }

        protected override int Open()
        {
            return 50;
        }
    }

    internal partial class IRImageGladiator
    {
        internal IRImageGladiator(LoaderHandle loader, uint openFlags)
            : base(loader, openFlags)
        {
            _tiDeviceSerialNumber_ = new StringHandle();
        }

        protected override int Open()
        {
            return 50;
        }
    }

    internal partial class IRImageNemesis
    {
        internal IRImageNemesis(LoaderHandle loader, uint openFlags)
            : base(loader, openFlags)
        {
            _internalPaletteScaleSetupView = new PaletteScaleHandle3();
        }

        protected override int Open()
        {
            return 50;
        }
    }

    internal partial class IRImagePritara
    {
        internal IRImagePritara(LoaderHandle loader, uint openFlags)
            : base(loader, openFlags)
        {
        }

        protected override int Open()
        {
            return 50;
        }
    }

    internal abstract partial class IRMovieObjectBase
    {
        protected IRMovieObjectBase(LoaderHandle loader, uint openFlags)
            : base(loader)
        {
            _openFlags = openFlags;
            _irSensor = new SensorHandle(null);
            _videoSegment = new VideoDataHandle(null);
            _frameMapSegment = new VideoFrameHandle(null);
            _tcMapper = new TCMapperHandle(null);
            _mapper = new SensorMapperHandle(null);
            _blendingLevel = new BlendingLevelHandle(null);
            _upgradedFeatures = new UpgradedFeaturesHandle();
            _cameraInfo = new CameraInfoHandle4();
            _iiFlexCam = new ImageInfoHandle2();
            _paletteSettings = new PaletteScaleHandle2(null);
            _isothermSettings = new IsothermScaleHandle2(null);
            _colorAlarmSettings = new AlarmScaleHandle(null);
            _irFOVControl = new SensorFovHandle(null);
            _vlFOVControl = new SensorFovHandle(null);
            _irLensDescription = new StringHandle();
            _irLensSerialNumber = new StringHandle();
        }

        protected static IRMovieObjectBase LoadFromIS2Loader(LoaderHandle loader, uint openFlags, ref ImageTypes fileType, ref int err)
        {
            fileType = ImageTypes.InvalidImage;
            if (loader.GetLoader().GetDetectedTIDeviceFamily() != TI_FAMILY.ROMULUS_TI_FAMILY)
            {
                loader.Dispose();
                err = 50;
                return null;
            }
            IRMovieObjectBase movie = new IRMovieObjectRomulus(loader, openFlags);
            err = movie.Open();
            if (err != 0)
            {
                movie.Dispose();
                return null;
            }
            fileType = ImageTypes.IRMovie;
            return movie;
        }

        protected abstract int Open();
    }

    internal partial class IRMovieObjectRomulus
    {
        internal IRMovieObjectRomulus(LoaderHandle loader, uint openFlags)
            : base(loader, openFlags)
        {
            _internalPaletteScaleSetupView = new HandleHolder4();
        }

        // As the Romulus still image, over the movie's temperature frames (ST_MOVIE), with the
        // visible-light video and the frame index when the file has them.
        protected override int Open()
        {
            IS2Loader loader = _loader.GetLoader();
            _imageInfoRomulus = IIRDataServices.GetThermalImageInfo(TI_FAMILY.ROMULUS_TI_FAMILY, loader) as IIRImageInfoV1;
            _cameraInfoRomulus = IIRDataServices.GetTIDeviceInfo3(loader);
            _cameraInfo.reset(_cameraInfoRomulus as IIRCameraInfo2);
            IIRTemperatureData td = IIRDataServices.GetIRTSensorData_Movie(false, loader);
            IRomulusCalData calData = loader.FindCalDataRoot(SegmentType.ST_CAL_DATA, null) as IRomulusCalData;
            IIRImageInfo imageInfo = IRImageBase.OpenIRImageInfo(loader);
            _iiFlexCam.reset(imageInfo);
            if (_imageInfoRomulus == null || _cameraInfoRomulus == null || td == null || calData == null || imageInfo == null)
            {
                return 13;
            }
            _imageInfoRomulus.SetEmissivity(td.GetEmissivity());
            _imageInfoRomulus.SetBgTempC(td.GetBgTempC());
            _imageInfoRomulus.SetTransmissionCorrectionCoefficient(td.GetTransmissionCorrectionCoefficient());
            imageInfo.SetEmissivity(td.GetEmissivity());
            imageInfo.SetBgTempC(td.GetBgTempC());
            _videoSegment.reset(ReadVideoSegment(SegmentType.ST_VL_DATA_VIDEO, null));
            _frameMapSegment.reset(ReadVideoIRFrameSegment(SegmentType.ST_VIDEO_INDEXES_V3, null));

            int err = 0;
            _irSensor.reset(IRSensorRomulus.New(_imageInfoRomulus, td, calData, ref err));
            if (_irSensor.GetHandle() == null)
            {
                return err != 0 ? err : 13;
            }
            CheckRadiometryCoefficients_ImageTypeSpecific();
            LoadUpgradedFeaturesData_V1();
            IIRPaletteData paletteData = GetPaletteData_ImageTypeSpecific();
            if (paletteData == null)
            {
                return 13;
            }
            _paletteSettings.reset(new IRPaletteScaleProxyRomulusInternal(this, paletteData, false));
            CreateIsothermSettings();
            CreateTemperatureAlarmSettings();
            IIRPaletteScaleSetup paletteSetup = _paletteSettings.GetHandle();
            _tcMapper.reset(TCMapperFactory.New((int)paletteSetup.GetIRPaletteData().ReadPaletteSizeField(),
                _irSensor.GetHandle(), paletteSetup, _isothermSettings.GetHandle(), _colorAlarmSettings.GetHandle(), ref err));
            return _tcMapper.GetHandle() == null && err == 0 ? 8 : err;
        }
    }
}
