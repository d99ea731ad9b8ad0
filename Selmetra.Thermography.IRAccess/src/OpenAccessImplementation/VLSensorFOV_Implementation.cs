/*
 * Tracks where the visible-light sensor's field-of-view window sits inside the full visible-light
 * data frame, and moves it. It keeps two windows in the shared metadata object: one for
 * full-screen mode and one for picture-in-picture mode. Each adjustment changes those fields in
 * place. SensorLocation reports the window that matches the parent image's current rendering mode.
 * ZeroAdjustment and the CurrentOffset setter move both windows together, while MoveX and MoveY
 * shift only the full-screen window, bounded by travel limits that come from the frame and window
 * sizes.
 */
using System;
using System.Drawing;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Utilities;

namespace Selmetra.Thermography.IRAccess.OpenAccessImplementation
{
    public class VLSensorFOV_Implementation : ISensorFOV
    {
        private IRImg _parentImage;
        /// <summary>
        /// This object is mutated in place by every adjustment method, so the caller's instance
        /// sees each change.
        /// </summary>
        protected VL_IMAGE_METADATA_VGPB _vlImageInfo;
        protected IR_CAMERA_FAMILY _cameraFamily;

        public VLSensorFOV_Implementation(IRImg parentImage, IR_CAMERA_FAMILY cameraFamily, VL_IMAGE_METADATA_VGPB vlImageInfo) 
        {
            _parentImage = parentImage;
            _vlImageInfo = vlImageInfo;
            _cameraFamily = cameraFamily;                
        }

        public virtual bool IsAdjustable
        {
            get {
                // The window can be adjusted only if both of its dimensions are positive and
                // neither is larger than the corresponding visible-light data dimension.
                bool  sizeConstraint1 = _vlImageInfo.fsModeFOVWindowHeight > 0 &&
                    !(_vlImageInfo.fsModeFOVWindowHeight> _vlImageInfo.vlDataHeight);

                bool sizeConstraint2 = _vlImageInfo.fsModeFOVWindowWidth > 0 &&
                    !(_vlImageInfo.fsModeFOVWindowWidth > _vlImageInfo.vlDataWidth);                    
                 
				return (sizeConstraint1 && sizeConstraint2);
            }
        }

        public virtual System.Drawing.Rectangle SensorLocation
        {
            get
            {
                Rectangle sensorLocation;

                // The parent image is cast to IRImageRenderingInfo to read PIPMode, which chooses
                // between the two windows.
                if (((IRImageRenderingInfo)_parentImage).PIPMode)
                {
                    sensorLocation = new Rectangle(_vlImageInfo.pipModeFOVWindowX,
                        _vlImageInfo.pipModeFOVWindowY,
                        _vlImageInfo.pipModeFOVWindowWidth,
                        _vlImageInfo.pipModeFOVWindowHeight);
                }
                else
                {
                    sensorLocation = new Rectangle(_vlImageInfo.fsModeFOVWindowX,
                        _vlImageInfo.fsModeFOVWindowY,
                        _vlImageInfo.fsModeFOVWindowWidth,
                        _vlImageInfo.fsModeFOVWindowHeight);
                }
                return sensorLocation;
            }
        }

        public virtual int ZeroAdjustment(Point zeroPoint)
        {
            int rt = 1;            

            // For this family the full-screen window is centered in the data frame, and the
            // zeroPoint argument is not used.
            if (_cameraFamily == IR_CAMERA_FAMILY.IR_CAMERA_FAMILY_VULCAN_HD)
            {
                  //  adjust the parameters at the library level to make the sensor the center of the
                  // maximum sensor size
                  _vlImageInfo.fsModeFOVWindowX = (_vlImageInfo.vlDataWidth - _vlImageInfo.fsModeFOVWindowWidth) / 2;
                  _vlImageInfo.fsModeFOVWindowY = (_vlImageInfo.vlDataHeight - _vlImageInfo.fsModeFOVWindowHeight) / 2;

                // compute OpticalWindow region
                  double initialScaleFactorX = ((double)_vlImageInfo.pipModeFOVWindowWidth /
                     (double)_vlImageInfo.fsModeFOVWindowWidth);

                  // Places the picture-in-picture window so it shares the full-screen window's
                  // center. For example, data width 640 and full-screen width 320 give X = 160. A
                  // picture-in-picture width of 480 gives scale 1.5 and offset round(320 * 0.5 /
                  // 2) = 80, so X = 80, and both windows are centered at 320.
                  _vlImageInfo.pipModeFOVWindowX = _vlImageInfo.fsModeFOVWindowX -
                      (int)Math.Round((double)_vlImageInfo.fsModeFOVWindowWidth *
                      (initialScaleFactorX - 1) / 2);

                  double initialScaleFactorY = ((double)_vlImageInfo.pipModeFOVWindowHeight /
                      (double)_vlImageInfo.fsModeFOVWindowHeight);

                  _vlImageInfo.pipModeFOVWindowY = _vlImageInfo.fsModeFOVWindowY -
                      (int)Math.Round((double)_vlImageInfo.fsModeFOVWindowHeight *
                      (initialScaleFactorY - 1) / 2);
            }
            else
            {
                // Set the library reference point delta
                int deltaX = _vlImageInfo.fsModeFOVWindowX - zeroPoint.X;
                // After the subtraction below, the full-screen origin equals zeroPoint. The
                // picture-in-picture window moves by the same delta, so the two windows keep their
                // relative offset.
                int deltaY = _vlImageInfo.fsModeFOVWindowY - zeroPoint.Y;

                // Need to adjust pip offset because changing the offset of
                // the FSM will NOT adjust the region of the PIP at the library level.
                _vlImageInfo.fsModeFOVWindowX -= deltaX;
                _vlImageInfo.fsModeFOVWindowY -= deltaY;
                _vlImageInfo.pipModeFOVWindowX -= deltaX;
                _vlImageInfo.pipModeFOVWindowY -= deltaY;
            }

            // Both branches return 1.
            return rt;
        }

        public virtual Point CurrentOffset
        {
            get
            {
                Point rt = new Point(0,0);
                rt.Offset(_vlImageInfo.fsModeFOVWindowX,_vlImageInfo.fsModeFOVWindowY);
				return rt;               
            }
            // Moves the full-screen origin to the new value and shifts the picture-in-picture
            // origin by the same delta. For example, moving from (10,5) to (12,5) adds 2 to the
            // picture-in-picture X.
            set
            {
                int deltaX = (value.X - _vlImageInfo.fsModeFOVWindowX); 
                int deltaY = (value.Y - _vlImageInfo.fsModeFOVWindowY);

                _vlImageInfo.fsModeFOVWindowX = value.X;
                _vlImageInfo.fsModeFOVWindowY = value.Y;

                // Need to adjust pip offset because changing the offset of
                // the FSM will NOT adjust the region of the PIP at the library level.
                _vlImageInfo.pipModeFOVWindowX += deltaX;
                _vlImageInfo.pipModeFOVWindowY += deltaY;
            }
        }

        public virtual Point GetImageOffsetDelta(FusionAdjustmentDirection direction)
        {
            int deltaX, deltaY;
            deltaX = deltaY = 0;

            // Up maps to +Y and Down to -Y. Any other direction gives (0,0).
            switch (direction)
            {
                case FusionAdjustmentDirection.Right: deltaX = 1; break;
                case FusionAdjustmentDirection.Left: deltaX = -1; break;
                case FusionAdjustmentDirection.Up: deltaY = 1; break;
                case FusionAdjustmentDirection.Down: deltaY = -1; break;
            }

            return new Point(deltaX, deltaY);
        }

        public virtual int GetXTravelLimit(int direction)
        {
            return GetTravelLimit(true, direction);
        }

        public virtual int GetYTravelLimit(int direction)
        {
            return GetTravelLimit(false, direction);
        }

        /// <summary>
        /// The direction argument is ignored. The limit is the full span the window can travel, the
        /// data size minus the window size, whatever the window's current position.
        /// </summary>
        private int GetTravelLimit(bool xAxis,int direction)
        {
            int limit = 0;

            if (xAxis == true)
            {
                limit = _vlImageInfo.vlDataWidth - _vlImageInfo.fsModeFOVWindowWidth;
            }
            else
            {
                limit = _vlImageInfo.vlDataHeight - _vlImageInfo.fsModeFOVWindowHeight;
            }

            return limit;
        }

        public virtual int MoveX(int direction, int numPixels)
        {
            return MoveXY(true, direction, numPixels);
        }
        public virtual int MoveY(int direction, int numPixels)
        {
            return MoveXY(false, direction, numPixels);
        }

        /// <summary>
        /// Only the full-screen window coordinate changes here. The picture-in-picture fields are
        /// left as they are.
        /// </summary>
        private int MoveXY(bool xAxis, int direction, int numPixels)
        {
            int resultCoordValue = -1;

            // sanity check
            if (direction == 0 || numPixels < 0)
            {
                return -1;
            }

            int limit = GetTravelLimit(xAxis, direction);

            // A request for zero pixels acts as a query and returns the travel limit instead of a
            // coordinate.
            if (numPixels == 0)
            {
                return limit;
            }
            else
            {
                // The step is clamped to the full travel span and signed by the direction. For
                // example, a limit of 320, a request of 500 and a negative direction give -320,
                // which is added to the current coordinate.
                int travelDistance = System.Math.Min(limit, numPixels);

                if (direction < 0)
                {
                    travelDistance = -(travelDistance);
                }

                if (xAxis == true)
                {
                    _vlImageInfo.fsModeFOVWindowX += travelDistance;
                    resultCoordValue = _vlImageInfo.fsModeFOVWindowX;
                }
                else
                {
                    _vlImageInfo.fsModeFOVWindowY += travelDistance;
                    resultCoordValue = _vlImageInfo.fsModeFOVWindowY;
                }
            }

            return resultCoordValue;
        }
    }
}
