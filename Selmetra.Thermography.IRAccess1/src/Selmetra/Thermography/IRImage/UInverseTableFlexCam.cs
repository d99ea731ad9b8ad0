using System;

namespace Selmetra.Thermography.IRImage
{
    /// <summary>
    /// UInverseTableFlexCam class:
    /// C# version of the native C++ CUInverseTable_FlexCam class.
    /// 
    /// </summary>
    sealed internal partial class UInverseTableFlexCam : UInverseTableBase
    {
        /// <summary>
        /// The minimum possible sensor value for this table.
        /// </summary>
        const Int16 MIN_SENSOR_VALUE = -16384;

        /// <summary>
        /// The maximum possible sensor value for this table.
        /// </summary>
        const Int16 MAX_SENSOR_VALUE = 16383;

        /// <summary>
        /// This constant controls the threshold needed to determine when a binary search
        /// should be used.
        /// </summary>
        const Int32 BINARY_SEARCH_THRESHOLD = 64;

        /// <summary>
        /// The maximum number of uInverse Table FlexCam Entries.
        /// </summary>
        const Int32 MAX_UINVERSE_TABLE_ENTRIES_FLEXCAM = 1400;


        /// <summary>
        /// Constructor.
        /// </summary>
        protected UInverseTableFlexCam()
            : base()
        {
            _m_A = 0.0;
            _m_B = 0.0;
            _m_C = 0.0;
            _m_D = 0.0;
            _m_Shift = 0.0;
            _m_Scale = 0.0;
            _m_x = 0.0;
            _m_temp_TE = 0.0;
            _m_temp_Spare = 0.0;
            _m_temp_PCB = 0.0;
            _m_temp_Shutter = 0.0;
            _m_sTsh = 0.0;
            _m_D_Tsh_sTsh = 0.0;
            _m_B_sTsh = 0.0;
        }


        /// <summary>
        /// These are fixed positions within the coefficient array. Any array shorter than the
        /// minimum length does not hold every field.
        /// </summary>
        const Int32 RC_THIEDE_20030715_OFFSET_A = 0;
        const Int32 RC_THIEDE_20030715_OFFSET_B = 1;
        const Int32 RC_THIEDE_20030715_OFFSET_C = 2;
        const Int32 RC_THIEDE_20030715_OFFSET_D = 3;
        const Int32 RC_THIEDE_20030715_OFFSET_SHIFT = 4;
        const Int32 RC_THIEDE_20030715_OFFSET_SCALE = 5;
        const Int32 RC_THIEDE_20030715_OFFSET_X = 6;
        const Int32 RC_THIEDE_20030715_OFFSET_GAMMA = 7;
        const Int32 RC_THIEDE_20030715_OFFSET_DELTA = 8;
        const Int32 RC_THIEDE_20030715_OFFSET_TEMP_TE = 9;
        const Int32 RC_THIEDE_20030715_OFFSET_TEMP_SPARE = 10;
        const Int32 RC_THIEDE_20030715_OFFSET_TEMP_PCB = 11;
        const Int32 RC_THIEDE_20030715_OFFSET_TEMP_SHUTTER = 12;
        const Int32 RC_THIEDE_20030715_OFFSET_DISPLAY_MIN_TEMP = 13;
        const Int32 RC_THIEDE_20030715_OFFSET_DISPLAY_MAX_TEMP = 14;
        const Int32 RC_THIEDE_20030715_OFFSET_SEGCT = 15;
        const Int32 RC_THIEDE_20030715_MIN_COEFFICIENTS_LENGTH = 16;

        double _m_A;
        double _m_B;
        double _m_C;
        double _m_D;
        double _m_Shift;
        double _m_Scale;
        double _m_x;
        double _m_temp_TE;
        double _m_temp_Spare;
        double _m_temp_PCB;
        double _m_temp_Shutter;
        double _m_sTsh;
        double _m_D_Tsh_sTsh;
        double _m_B_sTsh;

        /// <summary>
        /// Retrieves the min possible sensor value for this table.
        /// </summary>
        static public int GetMinPossibleSensorValue()
        {
            return (int)MIN_SENSOR_VALUE;
        }

        /// <summary>
        /// Retrives the max possible sensor value for this table.
        /// </summary>
        static public int GetMaxPossibleSensorValue()
        {
            return (int)MAX_SENSOR_VALUE;
        }
    }
}
