/*
 * Turns a line-based text settings file into a fixed-size byte image of up to three camera modes,
 * each a block of 2053 32-bit words. GenerateVisibleLightScript reads the file once from top to
 * bottom. While it reads, it keeps a current mode index, a word count for that mode and the
 * current slave address. Each recognised line appends encoded words to the current mode's block. A
 * bracketed header closes the previous mode before starting the next one, and the last mode is
 * closed after the loop. Remove0xPrefix strips hex prefixes before parsing.
 */
using System;
using System.IO;
using System.Globalization;

namespace Selmetra.Thermography.SmartView.GeminiPlugIn.Devices
{
    // Builds the visible light camera script from a text settings file
    public class Mir320Engine
    {
        #region Constants

        // Visible light script dimensions
        public const int NUM_VL_CAMERA_MODES = 3;
        /// <summary>
        /// Per mode there are 4 header words (start marker, timestamp, mode number, word count),
        /// then the command words, then one end marker, so a mode holds at most 2048 command words.
        /// </summary>
        public const int NUM_VL_CAMERA_SETTINGS = 2053;
        /// <summary>
        /// Slave address used until an I2CSlaveAddress line replaces it; it goes into the top byte
        /// of REG words and into bits 16-23 of the first BITFIELD and POLL_REG words.
        /// </summary>
        public const byte IC2_DefaultRegisterAddress = 0x78;

        #endregion Constants

        #region PublicMethods
        #region PublicVLCommands
        /// <summary>
        /// Only a lowercase "0x" is stripped, so "0X10" is returned unchanged and then fails the
        /// hex parse, which the caller's catch turns into null.
        /// </summary>
        public static string Remove0xPrefix(string str)
        /// <summary>
        /// Remove 0x from IC2 Register strings like "0x0407" to "0407"
        /// </summary>
        {
            if (str.StartsWith("0x"))
                return str.Substring(2);
            return str;
        }

        /// <summary>
        /// Returns null if any line fails to parse, if a mode or the modes overflow the array, or
        /// if a POLL_REG operator is unknown; a null reader yields a script holding only the
        /// defaults.
        /// </summary>
        public static byte[] GenerateVisibleLightScript(StreamReader file)
        /// <summary>
        /// Generate the Visible Light Script bytes
        /// </summary>
        {
            int Script_Size = NUM_VL_CAMERA_MODES * NUM_VL_CAMERA_SETTINGS * 4; //3*2053*4=24636
            byte[] Script = new byte[Script_Size];
            // Rises by one at each bracketed header after the first, so a fourth header indexes
            // past the array and the method returns null.
            int mode_ix = 0; //0,1,or 2
            int script_line_count = 0;

            UInt32[,] script = new UInt32[NUM_VL_CAMERA_MODES, NUM_VL_CAMERA_SETTINGS]; //[n,2053]
            // Only mode 0 gets its start marker here; modes 1 and 2 get theirs only when their own
            // header is read, so unused modes stay zero apart from the timestamp.
            script[mode_ix, 0] = 0xABCD1234;
            for (int i = 0; i < NUM_VL_CAMERA_MODES; i++) //unlock_timestamp
                script[i, 1] = 0x00000002;
            script[mode_ix, 2] = 0x00000000;
            script[mode_ix, 3] = 0x00000000;

            //[120(78): I2E Slave Register]
            UInt32 default_IC2_Slave_Address = IC2_DefaultRegisterAddress;

            //Line# to iterate script, start/after unlocking_timestamp
            int line_ix = 0;
            // With no reader the loop is skipped, and mode 0 ends with count 0 and its end marker
            // at word 4.
            if (file != null)
            {
                try
                {
                    string line;
                    while ((line = file.ReadLine()) != null)
                    {
                        // Trimming allows indented lines, but each keyword must still start the
                        // trimmed line.
                        line = line.Trim();
                        //Unlock_TimeStamp, start/new SettingMode
                        if (line.StartsWith("{") && line.Contains("}"))
                        {
                            //{xx.xxx.xxx} or {xxxxxxxx}
                            line = line.Substring(1, line.IndexOf('}') - 1);
                            UInt32 unlock_timestamp = 0;
                            if (!line.Contains("."))
                            {
                                unlock_timestamp = UInt32.Parse(line);
                            }
                            else //xx.xxx.xxx 000000(dec)<2.3.4<255.255.255
                            {
                                string xx = line.Substring(0, line.IndexOf("."));
                                line = line.Substring(line.IndexOf(".") + 1, line.Length - line.IndexOf(".") - 1);
                                UInt32 xx_val = UInt32.Parse(xx);
                                UInt32 xxx_val1 = UInt32.Parse(line.Substring(0, line.IndexOf(".")));
                                UInt32 xxx_val2 = UInt32.Parse(line.Substring(line.IndexOf(".") + 1, line.Length - line.IndexOf(".") - 1));
                                // Example: {2.3.4} gives 2*0x1000000 + 3*0x10000 + 4 = 0x02030004,
                                // and the result is copied into every mode.
                                unlock_timestamp = xx_val * 0x1000000 + xxx_val1 * 0x10000 + xxx_val2;
                            }
                            for (int i = 0; i < NUM_VL_CAMERA_MODES; i++)
                                script[i, 1] = unlock_timestamp;
                        }
                        //[MODE_NUM], new mode
                        if (line.StartsWith("[") && line.EndsWith("]"))
                        {
                            //save prev mode settings (index,delay_ms,commands[])
                            if (script_line_count++ > 0)
                            {
                                // Stores the previous mode's word count, then puts its end marker
                                // just after its last command word.
                                script[mode_ix, 3] = (UInt32)line_ix;
                                script[mode_ix, 4 + (int)script[mode_ix, 3]] = 0xDCBA4321;
                                mode_ix++;
                                script[mode_ix, 0] = 0xABCD1234;
                                line_ix = 0;
                            }
                            //new mode index
                            line = line.Substring(1, line.Length - 2);
                            // The mode number inside the brackets is parsed as decimal, so [1]
                            // stores 1 in word 2.
                            UInt32 new_setting_mode = UInt32.Parse(line);
                            script[mode_ix, 2] = new_setting_mode;
                        }
                        //REG= 0x2430, 0x0000 / 00
                        if (line.StartsWith("REG= ") || line.StartsWith("REG = "))
                        {
                            line = line.Substring(line.IndexOf('=') + 2);
                            string str_reg_address = Remove0xPrefix(line.Split(',')[0]);
                            string str_reg_value = Remove0xPrefix(line.Split(',')[1].Split('/')[0].Trim());
                            UInt32 reg_address = UInt32.Parse(str_reg_address, System.Globalization.NumberStyles.HexNumber);
                            UInt32 reg_value = UInt32.Parse(str_reg_value, System.Globalization.NumberStyles.HexNumber);
                            // The decision goes by the number of hex digits, not by the value, so
                            // "0x00FF" still writes two words.
                            if (str_reg_value.Length > 2)
                            {
                                // A 16-bit value is split high byte first across two consecutive
                                // addresses. Example: REG= 0x2430, 0x1234 gives 0x78243012 and
                                // 0x78243134.
                                script[mode_ix, 4 + line_ix++] = (default_IC2_Slave_Address << 24) | (reg_address << 8) | ((reg_value & 0xFF00) >> 8);
                                script[mode_ix, 4 + line_ix++] = (default_IC2_Slave_Address << 24) | ((reg_address + 1) << 8) | (reg_value & 0xFF);
                            }
                            else
                            {
                                script[mode_ix, 4 + line_ix++] = (default_IC2_Slave_Address << 24) | (reg_address << 8) | (reg_value & 0xFF);
                            }
                        }
                        //BITFIELD= 0x2C24, 0x01, 0x10/01 //add
                        if (line.StartsWith("BITFIELD= ") || line.StartsWith("BITFIELD = "))
                        {
                            line = line.Substring(line.IndexOf('=') + 2);
                            string str_reg_address = Remove0xPrefix(line.Split(',')[0]);
                            string str_reg_mask = Remove0xPrefix(line.Split(',')[1].Trim());
                            string str_reg_value = Remove0xPrefix(line.Split(',')[2].Split('/')[0].Trim());
                            UInt32 mode_number = default_IC2_Slave_Address;
                            UInt32 reg_address = UInt32.Parse(str_reg_address, System.Globalization.NumberStyles.HexNumber);
                            UInt32 reg_mask = UInt32.Parse(str_reg_mask, System.Globalization.NumberStyles.HexNumber);
                            UInt32 reg_value = UInt32.Parse(str_reg_value, System.Globalization.NumberStyles.HexNumber);
                            // The ulong constant is cast to 32 bits, which leaves 0xFF as the top
                            // byte. Example: BITFIELD= 0x2C24, 0x01, 0x10 writes 0xFF782C24, then
                            // 0xFF000110.
                            script[mode_ix, 4 + line_ix++] = (UInt32)(0xFFFFFFFFFF000000 | (mode_number << 16) | reg_address);
                            script[mode_ix, 4 + line_ix++] = (0xFFu << 24) | (reg_mask << 8) | reg_value;
                        }
                        //POLL_REG= 0x2C16, 0xFF01, >, 0xFF, 0, 20/88, 
                        if (line.StartsWith("POLL_REG=") || line.StartsWith("POLL_REG ="))
                        {
                            // Unlike REG and BITFIELD, the text after '=' is trimmed, so no space
                            // is needed after the '='.
                            line = line.Substring(line.IndexOf('=') + 1).Trim(); ;
                            string str_reg_address = Remove0xPrefix(line.Split(',')[0]);
                            string str_reg_mask = Remove0xPrefix(line.Split(',')[1].Trim());
                            string str_comp_operator = line.Split(',')[2].Trim();
                            string str_reg_comp = line.Split(',')[3].Trim();
                            string str_retry = line.Split(',')[4].Split('/')[0].Trim();

                            // The third field must be an operator directly followed by a hex value
                            // starting with "0x", as in ">0x01". The first '0' ends the operator,
                            // and if there is none, Substring throws and the method returns null.
                            string str_left_comp = str_comp_operator.Substring(0, str_comp_operator.IndexOf('0'));
                            str_comp_operator = str_comp_operator.Substring(str_comp_operator.IndexOf('x') + 1).Trim();
                            UInt32 comp_oper_val;
                            if (str_left_comp.CompareTo("<") == 0) comp_oper_val = 0;
                            else if (str_left_comp.CompareTo("==") == 0) comp_oper_val = 1;
                            else if (str_left_comp.CompareTo(">") == 0) comp_oper_val = 2;
                            else if (str_left_comp.CompareTo("!=") == 0) comp_oper_val = 3;
                            else
                            {
                                return null;
                            }
                            // The fourth and fifth fields are read after any '=' they contain, or
                            // whole if there is none, and both are parsed as decimal.
                            str_reg_comp = str_reg_comp.Substring(str_reg_comp.IndexOf('=') + 1).Trim();
                            str_retry = str_retry.Substring(str_retry.IndexOf('=') + 1).Trim();

                            UInt32 mode_number = default_IC2_Slave_Address;
                            UInt32 reg_address = UInt32.Parse(str_reg_address, System.Globalization.NumberStyles.HexNumber);
                            UInt32 reg_mask = UInt32.Parse(str_reg_mask, System.Globalization.NumberStyles.HexNumber);
                            UInt32 reg_comp = UInt32.Parse(str_comp_operator, System.Globalization.NumberStyles.HexNumber);
                            UInt32 reg_comp_value = UInt32.Parse(str_reg_comp);
                            UInt32 reg_retry = UInt32.Parse(str_retry);
                            // Example: address 0x2C16, mask 0xFF01, ">0x01", 5 and 20 give
                            // 0xFE782C16, 0xFF010001 and 0x02050014.
                            script[mode_ix, 4 + line_ix++] = (UInt32)(0xFFFFFFFFFE000000 | (mode_number << 16) | reg_address);
                            script[mode_ix, 4 + line_ix++] = (reg_mask << 16) | reg_comp;         // OperationMask, OperationValue
                            script[mode_ix, 4 + line_ix++] = (comp_oper_val << 24) | ((reg_comp_value & 0xFF) << 16) | (reg_retry & 0xFFFF);
                        }
                        //Delay= 50 / 00
                        if (line.StartsWith("Delay= ") || line.StartsWith("Delay = "))
                        {
                            string str_delay = line.Substring(line.IndexOf('=') + 2).Split('/')[0].Trim();
                            // The delay is parsed as decimal and ORed into the low half of the
                            // marker, so 50 becomes 0xDEAD0032.
                            script[mode_ix, 4 + line_ix++] = 0xDEAD0000 | UInt32.Parse(str_delay);
                        }
                        //[I2CSlaveAddress=  0x78]
                        if (line.StartsWith("I2CSlaveAddress=") || line.StartsWith("I2CSlaveAddress = "))
                        {
                            string str_slave_address = Remove0xPrefix(line.Substring(line.IndexOf('=') + 1).Trim());
                            // The cast keeps only the low 8 bits. The new address applies to all
                            // later lines, including those in later modes.
                            default_IC2_Slave_Address = (byte)UInt32.Parse(str_slave_address, System.Globalization.NumberStyles.HexNumber);
                        }
                    }
                    // Closes the last mode here because no further header follows it.
                    script[mode_ix, 3] = (UInt32)line_ix; //prev mode Count - replace 3rd Uint32 at byte 12
                    file.Close();
                }
                catch (Exception)
                {
                    return null;
                }
            }
            // This is outside the try, so it also runs when there is no reader.
            script[mode_ix, 4 + (int)script[mode_ix, 3]] = 0xDCBA4321;  //lock_timestamp

            // Copies the 2D array row by row, mode 0 first, with each word in the machine's byte
            // order.
            Buffer.BlockCopy(script, 0, Script, 0, Script_Size);
            return Script;
        }
        #endregion PublicVLCommands

        public enum FlashType
        /// <summary>
        /// Flash type
        /// </summary>
        {
            Serial = 0,
            VLCM = 1,
            Parallel = 2
        }

        #endregion PublicMethods
    }
}
