/*
 * A packed visible-light image header that converts to and from VL_IMAGE_METADATA_VGPB.
 * GetNextGenRepresentation places the full-screen and PIP windows by one of four cases: a 480-wide
 * VL image, or an IR sensor 120 wide, 80 wide with a square FOV, or 60 wide. In the sensor cases,
 * Y is measured from the bottom of the VL image using the parallax offsets.
 * SetNextGenRepresentation copies the fields back and rebuilds the parallax offsets through
 * BlendInParallaxOffsets.
 */
using System;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;

namespace Selmetra.Thermography.IRAccess.LegacyIS2
{
  [Serializable]
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  public struct VL_DATA_HEADER_V5
  {
    public uint version;
    public uint structSize;
    public uint dataIsInBigEndianFormat;
    public uint vlDataWidth;
    public uint vlDataHeight;
    public int vlDataFormat;
    public uint vlOrientation;
    public int xParallaxOffset;
    public int yParallaxOffset;
    public int pipModeAreaWindowWidth;
    public int pipModeAreaWindowHeight;
    public int pipModeFOVWindowWidth;
    public int pipModeFOVWindowHeight;
    public int fsModeFOVWindowWidth;
    public int fsModeFOVWindowHeight;
    public int fovImageWidth;
    public int fovImageHeight;

    public VL_IMAGE_METADATA_VGPB GetNextGenRepresentation(int sensorWidth)
    {
      VL_IMAGE_METADATA_VGPB vlImageMetadataVgpb = new VL_IMAGE_METADATA_VGPB();
      vlImageMetadataVgpb.vlDataWidth = (int) this.vlDataWidth;
      vlImageMetadataVgpb.vlDataHeight = (int) this.vlDataHeight;
      vlImageMetadataVgpb.fovImageWidth = this.fovImageWidth;
      vlImageMetadataVgpb.fovImageHeight = this.fovImageHeight;
      // These four values are fixed and ignore the header: FOV data not required, FOV format JPEG,
      // and orientation unchanged.
      vlImageMetadataVgpb.fovDataRequired = 0;
      vlImageMetadataVgpb.fovDataFormat = VL_DATA_FORMAT.VL_DATA_FORMAT_JPEG;
      vlImageMetadataVgpb.vlDataFormat = (VL_DATA_FORMAT) this.vlDataFormat;
      vlImageMetadataVgpb.vlOrientation = ProtocolBuffers.DATA_ORIENT.DATA_ORIENT_NO_CHANGE;
      vlImageMetadataVgpb.pipModeFOVWindowWidth = this.pipModeFOVWindowWidth;
      vlImageMetadataVgpb.pipModeFOVWindowHeight = this.pipModeFOVWindowHeight;
      vlImageMetadataVgpb.fsModeFOVWindowWidth = this.fsModeFOVWindowWidth;
      vlImageMetadataVgpb.fsModeFOVWindowHeight = this.fsModeFOVWindowHeight;
      // A 480-wide VL image takes precedence over sensorWidth. Both windows are forced to 480x640,
      // the FS origin is the raw parallax offset, and the PIP origin is not set here. If no branch
      // matches, neither origin is set.
      if (this.vlDataWidth == 480U)
      {
        vlImageMetadataVgpb.pipModeFOVWindowWidth = 480;
        vlImageMetadataVgpb.pipModeFOVWindowHeight = 640;
        vlImageMetadataVgpb.fsModeFOVWindowWidth = 480;
        vlImageMetadataVgpb.fsModeFOVWindowHeight = 640;
        vlImageMetadataVgpb.fsModeFOVWindowX = this.xParallaxOffset;
        vlImageMetadataVgpb.fsModeFOVWindowY = this.yParallaxOffset;
      }
      else if (120 == sensorWidth)
      {
        vlImageMetadataVgpb.fsModeFOVWindowX = this.xParallaxOffset;
        // Flips Y to measure from the bottom: height 640, FS height 400 and yParallax 20 give 220.
        vlImageMetadataVgpb.fsModeFOVWindowY = (int) this.vlDataHeight - vlImageMetadataVgpb.fsModeFOVWindowHeight - this.yParallaxOffset;
        // Centres the PIP window on the FS window by shifting left by half the width difference.
        // FS width 300 and PIP width 360 give a ratio of 1.2 and a shift of 300*0.2/2 = 30. The
        // ratio needs a nonzero FS width, and likewise a nonzero FS height below.
        double pipToFsWidthRatio = (double) this.pipModeFOVWindowWidth / (double) this.fsModeFOVWindowWidth;
        vlImageMetadataVgpb.pipModeFOVWindowX = vlImageMetadataVgpb.fsModeFOVWindowX - (int) Math.Round((double) this.fsModeFOVWindowWidth * (pipToFsWidthRatio - 1.0) / 2.0);
        double pipToFsHeightRatio = (double) this.pipModeFOVWindowHeight / (double) this.fsModeFOVWindowHeight;
        vlImageMetadataVgpb.pipModeFOVWindowY = vlImageMetadataVgpb.fsModeFOVWindowY - (int) Math.Round((double) this.fsModeFOVWindowHeight * (pipToFsHeightRatio - 1.0) / 2.0);
      }
      else if (80 == sensorWidth && this.fovImageHeight == this.fovImageWidth)
      {
        // Heights are scaled by 3/4, multiplying before the integer division, so 400 becomes 300.
        // Y below uses only half the Y parallax offset.
        vlImageMetadataVgpb.fsModeFOVWindowHeight = this.fsModeFOVWindowHeight * 240 / 320;
        vlImageMetadataVgpb.pipModeFOVWindowHeight = this.pipModeFOVWindowHeight * 240 / 320;
        vlImageMetadataVgpb.fsModeFOVWindowX = this.xParallaxOffset;
        vlImageMetadataVgpb.fsModeFOVWindowY = (int) this.vlDataHeight - vlImageMetadataVgpb.fsModeFOVWindowHeight - this.yParallaxOffset / 2;
        double pipToFsWidthRatio = (double) this.pipModeFOVWindowWidth / (double) this.fsModeFOVWindowWidth;
        vlImageMetadataVgpb.pipModeFOVWindowX = vlImageMetadataVgpb.fsModeFOVWindowX - (int) Math.Round((double) this.fsModeFOVWindowWidth * (pipToFsWidthRatio - 1.0) / 2.0);
        double pipToFsHeightRatio = (double) this.pipModeFOVWindowHeight / (double) this.fsModeFOVWindowHeight;
        // The height ratio comes from the unscaled header heights but is applied to the scaled FS
        // height.
        vlImageMetadataVgpb.pipModeFOVWindowY = vlImageMetadataVgpb.fsModeFOVWindowY - (int) Math.Round((double) vlImageMetadataVgpb.fsModeFOVWindowHeight * (pipToFsHeightRatio - 1.0) / 2.0);
      }
      else if (60 == sensorWidth)
      {
        double xShift = 0.0;
        // xShift is always 0, so X is just the parallax offset. The PIP origin is pinned to 0,0
        // rather than centred.
        vlImageMetadataVgpb.fsModeFOVWindowX = this.xParallaxOffset + (int) xShift;
        vlImageMetadataVgpb.fsModeFOVWindowY = (int) this.vlDataHeight - this.fsModeFOVWindowHeight - this.yParallaxOffset;
        vlImageMetadataVgpb.pipModeFOVWindowX = 0;
        vlImageMetadataVgpb.pipModeFOVWindowY = 0;
      }
      // The area size is copied in every case, including when no branch matched.
      vlImageMetadataVgpb.pipModeAreaWidth = this.pipModeAreaWindowWidth;
      vlImageMetadataVgpb.pipModeAreaHeight = this.pipModeAreaWindowHeight;
      return vlImageMetadataVgpb;
    }

    public void SetNextGenRepresentation(VL_IMAGE_METADATA_VGPB value)
    {
      // structSize starts at 0, the big-endian flag and orientation are cleared, and the version
      // is fixed at 5.
      this.version = 5U;
      this.structSize = 0U;
      this.dataIsInBigEndianFormat = 0U;
      // The VL width and height must be assigned before BlendInParallaxOffsets, because it reads
      // both.
      this.vlDataWidth = (uint) value.vlDataWidth;
      this.vlDataHeight = (uint) value.vlDataHeight;
      this.fovImageWidth = value.fovImageWidth;
      this.fovImageHeight = value.fovImageHeight;
      this.vlDataFormat = (int) value.vlDataFormat;
      this.vlOrientation = 0U;
      this.BlendInParallaxOffsets(value);
      this.pipModeAreaWindowWidth = value.pipModeAreaWidth;
      this.pipModeAreaWindowHeight = value.pipModeAreaHeight;
      this.pipModeFOVWindowWidth = value.pipModeFOVWindowWidth;
      this.pipModeFOVWindowHeight = value.pipModeFOVWindowHeight;
      this.fsModeFOVWindowWidth = value.fsModeFOVWindowWidth;
      this.fsModeFOVWindowHeight = value.fsModeFOVWindowHeight;
    }

    /// <summary>
    /// The getter and setter are asymmetric: the setter stores the 68-byte header size (17
    /// four-byte fields, Pack = 1) plus the value. Setting 1000 makes the getter return 1068.
    /// </summary>
    public uint ImageDataLength
    {
      get => this.structSize;
      set => this.structSize = (uint) Marshal.SizeOf<VL_DATA_HEADER_V5>(this) + value;
    }

    /// <summary>
    /// Turns window origins back into parallax offsets and always returns true. For a 480-wide
    /// image it copies the FS origin directly. Otherwise Y is height - FS height - FS Y, so 640 -
    /// 400 - 220 gives back 20.
    /// </summary>
    public bool BlendInParallaxOffsets(VL_IMAGE_METADATA_VGPB value)
    {
      if ((int) this.vlDataWidth == 480)
      {
        this.xParallaxOffset = value.fsModeFOVWindowX;
        this.yParallaxOffset = value.fsModeFOVWindowY;
      }
      else
      {
        this.xParallaxOffset = value.fsModeFOVWindowX;
        this.yParallaxOffset = (int) this.vlDataHeight - value.fsModeFOVWindowHeight - value.fsModeFOVWindowY;
      }
      return true;
    }
  }
}
