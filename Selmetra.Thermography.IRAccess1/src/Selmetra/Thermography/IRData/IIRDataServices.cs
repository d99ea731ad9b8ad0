using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IS2;
using Selmetra.Thermography.LibSupport1;
using ClrMarshal;

namespace Selmetra.Thermography.IRData
{
    /// <summary>
    /// The native reader's look-ups of a file's data blocks by segment type; the "create" flags make
    /// the segment when the file has none.
    /// </summary>
    internal static class IIRDataServices
    {
        // original: the backup of the temperatures as the file had them, else the working temperatures.
        public static IIRTemperatureData GetIRTSensorData(bool original, IS2Loader loader)
        {
            if (original)
                return loader.FindIRTemperatureData(SegmentType.ST_T_DATA_ORIG, null);
            return loader.FindIRTemperatureData(SegmentType.ST_T_DATA, null) ?? loader.FindIRTemperatureData(SegmentType.ST_T_DATA_2, null);
        }

        public static IIRTemperatureData GetIRTSensorData_Movie(bool original, IS2Loader loader)
        {
            return original ? null : loader.FindIRTemperatureData(SegmentType.ST_MOVIE, null);
        }

        public static IIRSensorData GetIRSensorData(IS2Loader loader)
        {
            return loader.FindIRSensorData(SegmentType.ST_P_DATA, null) ?? loader.FindIRSensorData(SegmentType.ST_T_DATA, null);
        }

        // current: the measurement point the camera calibrated, else its backup.
        public static IIRMarkerSetup GetTIDeviceSideCalibratedMarkerData(IS2Loader loader, bool current)
        {
            return loader.FindIRMarkerSetup(current ? SegmentType.ST_THERMA_DATA_2 : SegmentType.ST_ONLINE_IMAGING_CALIBRATED_MEASUREMENT_POINT, null);
        }

        public static IThumbnailImageData GetTIDeviceSideThumbnailData(IS2Loader loader, bool create)
        {
            return FindOrCreateThumbnail(loader, SegmentType.ST_THUMBNAIL_IMAGE_INDEX_BASED, create);
        }

        public static IThumbnailImageData GetTIDeviceSideThumbnailDataSourceControlImage(IS2Loader loader, bool create)
        {
            return FindOrCreateThumbnail(loader, SegmentType.ST_THUMBNAIL_IMAGE_INDEX_BASED_2, create);
        }

        private static IThumbnailImageData FindOrCreateThumbnail(IS2Loader loader, SegmentType st, bool create)
        {
            IThumbnailImageData data = loader.FindThumbnailImageData(st, null);
            if (null == data && create)
            {
                int err = 0;
                loader.CreateDataSegment(st, ref err);
                data = loader.FindThumbnailImageData(st, null);
            }
            return data;
        }

        public static unsafe IUpgradedFeaturesData GetUpgradedFeaturesData(IS2Loader loader, bool create, uint version, ref bool created)
        {
            created = false;
            IUpgradedFeaturesData data = loader.FindUpgradedFeaturesData(SegmentType.ST_UPGRADED_FEATURES_DATA, null);
            if (null != data || !create)
                return data;
            int err = 0;
            FeaturesUpgradesDataSegment segment = loader.CreateFeaturesUpgradesDataSegment(SegmentType.ST_UPGRADED_FEATURES_DATA, ref err);
            if (null == segment)
                return null;
            uint size = (uint)sizeof(FEATURES_UPGRADES_DATA_V1);
            using (MemoryBlockHandle block = new MemoryBlockHandle(MemoryBlock.NewZeroed(size)))
            {
                FEATURES_UPGRADES_DATA_V1* header = (FEATURES_UPGRADES_DATA_V1*)block.GetBlock().GetMemoryPtrDirect();
                header->version = version;
                header->structSize = size;
                if (segment.LoadFromTopLevelData(new MemoryBlockHandle(block.release()), false, ref err) < 0)
                    return null;
            }
            created = true;
            return loader.FindUpgradedFeaturesData(SegmentType.ST_UPGRADED_FEATURES_DATA, null);
        }

        public static ITempAlarmData GetTempAlarmData(IS2Loader loader, bool create)
        {
            int idx = 0;
            DataSegment segment = loader.LookupDataSegmentByType(SegmentType.ST_IMAGE_COLOR_ALARM, ref idx);
            if (null == segment && create)
            {
                int err = 0;
                segment = loader.CreateImageColorAlarm(SegmentType.ST_IMAGE_COLOR_ALARM, ref err);
            }
            return segment as ITempAlarmData;
        }

        public static IIRCameraInfo3 GetTIDeviceInfo3(IS2Loader loader)
        {
            return loader.FindIRCameraInfo3(SegmentType.ST_GLADIATOR_CAMERA_INFO_PACKET, null);
        }

        public static IIRImageInfoBase GetThermalImageInfo(TI_FAMILY tiDeviceFamily, IS2Loader loader)
        {
            return loader.FindIRImageInfoBase(SegmentType.ST_IR_SIMPLE_IMAGE_INFO, null) ?? loader.FindIRImageInfoBase(SegmentType.ST_IR_IMAGE_INFO, null);
        }
    }
}
