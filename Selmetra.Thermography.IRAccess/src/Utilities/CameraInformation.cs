using System;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.LegacyIS2;



namespace Selmetra.Thermography.IRAccess.Utilities
{
    public class CameraInformation
    {
        /// <summary>
        /// Returns 'true' if the camera can provide radio diagnostic info.  'false' if no radio info is available.
        /// </summary>
        /// <param name="cameraSerialNumber"></param>
        public static bool CanActivateRadios(string cameraSerialNumber)
        {
            bool result = false;
            IR_CAMERA_FAMILY family = GetCameraFamily(cameraSerialNumber);
            string sn = cameraSerialNumber.ToUpperInvariant();
            switch( family)
            {
                case IR_CAMERA_FAMILY.IR_CAMERA_FAMILY_LUCAS_UX:
                    // Can be disabled for "T32S+" cameras. UX LUCAS hardware
                    if(StringUtilities.StringMatchesRegularExpression( sn, new string[] {"T.32S\\+\\-.*"})) result = false;
                    else result = true;
                    break;

                case IR_CAMERA_FAMILY.IR_CAMERA_FAMILY_V:
                    // Can be disabled for "T.90+" and "T.95+".  V LUCUS hardware
                    if(StringUtilities.StringMatchesRegularExpression( sn, new string[] { "T.90\\+\\-.*", "T.95\\+\\-.*"})) result = false;
                    else result = true;
                    break;

                case IR_CAMERA_FAMILY.IR_CAMERA_FAMILY_VENUS_PLUS_2:
                    result = true;
                    break;
                    
            }
            return result;
        }

        /// <summary>
        /// Matching is done on the upper-cased serial number, and the branches are tested in order,
        /// so the first matching pattern wins. For example, "T.32+-" is caught by group 1 before
        /// the plain "T.32-" test. A null or empty serial number gives UNDEFINED.
        /// </summary>
        public static IR_CAMERA_FAMILY GetCameraFamily(string cameraSerialNumber)
        {
            IR_CAMERA_FAMILY r_family = IR_CAMERA_FAMILY.TI_UNRECOGNIZED;

            if (string.IsNullOrEmpty(cameraSerialNumber) == false)
            {
                // sn_parts is computed but never read.
                string[] sn_parts = cameraSerialNumber.ToUpperInvariant().Split('-');
                string sn = cameraSerialNumber.ToUpperInvariant();
               
               

                //
                // 1. Garfield. 
                // Search for: T.200, T.200P, T.300, T.300+, T.300P, T.400, T.400+, T.400P, T.401, T.401p, T.450, T.450P, T.450S, T.480, T.480P, T.32+, T.32S+, ...
                // Excludes #: XBLE, TXBLE, T.400+P-DXXXXX, T.400P-HXXXXX 
                if (StringUtilities.StringMatchesRegularExpression(sn, new string[]{ 
                        "T.200\\-.*", "T.200P\\-.*", 
                        "T.300\\-.*", "T.300\\+\\-.*", "T.300P\\-.*",
                        "T.400\\-.*", "T.400\\+\\-.*", "T.400P\\-.*","T.401\\-.*", "T.401P\\-.*",
                        "T.450\\-.*", "T.450P\\-.*", "T.450S\\-.*",
                        "T.480\\-.*", "T.480P\\-.*",
                        "T.32\\+\\-.*", "T.32S\\+\\-.*" }))
                {
                    r_family = IR_CAMERA_FAMILY.IR_CAMERA_FAMILY_LUCAS_UX;
                }
                //
                // 2. Tilsit - including Lunch Box?  For now, strictly Lunch Box.
                // Search for T.X500, T.X501, T.X520, T.X560, T.X580
                else if (StringUtilities.StringMatchesRegularExpression(sn, new string[] { "T.X500\\-.*", "T.X501\\-.*", "T.X520\\-.*", "T.X560\\-.*", "T.X580\\-.*"}))
                {
                   
                    r_family = IR_CAMERA_FAMILY.IR_CAMERA_FAMILY_LUCAS_UX;
                }
                // 3. Torrey Pines
                // Search for T.X600, T.X620, T.X640, T.X660, T.X1000.
                // Excludes #: T.X660SC-XXXXX, T.X660-JXXXXX
                else if (StringUtilities.StringMatchesRegularExpression(sn, new string[] { "T.X600\\-.*", "T.X620\\-.*", "T.X640\\-.*", "T.X660\\-.*", "T.X1000\\-.*" }))
                {
                   
                    r_family = IR_CAMERA_FAMILY.IR_CAMERA_FAMILY_VENUS_PLUS;
                }
                //
                // 4. V - including V640
                // Search for T.100, T.105, T.110, T.125
                // Excludes #: T.110-RXXXXX, T.100-H1XXXXX, T.100-H2XXXXX, T.100-HAXXXXX
                else if (StringUtilities.StringMatchesRegularExpression(sn, new string[] { "T.100\\-.*", "T.105\\-.*", "T.110\\-.*", "T.125\\-.*" }))
                {
                    
                    r_family = IR_CAMERA_FAMILY.IR_CAMERA_FAMILY_V;
                }
                // Search for T.90, T.95
                // Excludes #: T.95+P-XXXXX
                else if (StringUtilities.StringMatchesRegularExpression(sn, new string[] { "T.90\\-.*", "T.95\\-.*" }))
                {
                    r_family = IR_CAMERA_FAMILY.IR_CAMERA_FAMILY_V;
                }
                //
                // 5. RageXB
                // Search for T.5, T.9, T.10, T.R, T.R1, T.XB, T.RX, T.25
                else if (StringUtilities.StringMatchesRegularExpression(sn, new string[] { "T.5\\-.*", "T.9\\-.*", "T.10\\-.*", "T.R\\-.*", "T.R1\\-.*", "T.XB\\-.*", "T.RX\\-.*", "T.25\\-.*" }))
                {
                    r_family = IR_CAMERA_FAMILY.IR_CAMERA_FAMILY_RAGEXB;
                }
                // Search for T.32, T.R32
                // Excludes #: T.R32O-Xxxxxx, T.R32AXXXXX, T.32-P1xxxxxxx, T.32-P5N-XXXXXX, T.32-P5S-XXXXXX
                else if (StringUtilities.StringMatchesRegularExpression(sn, new string[] { "T.32\\-.*", "T.R32\\-.*" }))
                {
                    r_family = IR_CAMERA_FAMILY.IR_CAMERA_FAMILY_OUTLAND_20931;
                }
                else if (sn.StartsWith("TI") == false)
                {
                    // Everything else, assume y640 family.
                    r_family = IR_CAMERA_FAMILY.IR_CAMERA_FAMILY_VENUS_PLUS;
                    
                }
            }
            return r_family;
        }
    }
}
