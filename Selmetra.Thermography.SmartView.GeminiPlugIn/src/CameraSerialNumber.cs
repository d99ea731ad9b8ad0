/*
 * Parses camera serial-number strings into vendor, model type, base type, year, month and unit
 * number. It also turns those values back into canonical strings, a packed 32-bit value and a
 * filing path. The string constructor tries each private parse method in turn, and the first one
 * that returns true fixes the fields; if none does, the instance is flagged bad. The other
 * constructors and the Type, Vendor and CalFileNum setters fill the numeric fields, then call
 * GuessMembers to rebuild prefix, suffix, base type and Original from them. Path feeds the
 * directory helpers, which build dated folder trees under a caller-given root and pick the next or
 * highest numbered subfolder there.
 */
using System.Linq;
using System.Text;
using System;
using System.Text.RegularExpressions;
using System.IO;

namespace Selmetra.Thermography.SmartView.GeminiPlugIn
{
	public class CameraSerialNumber {
		// Private
		private CameraBaseType baseType;
		private CameraType type;
		private CameraVendor vendor;
		/// <summary>
		/// Stored as a full year by every parse method that succeeds and by all three constructors;
		/// CalFileNum, GuessMembers and GetReformattedString read it modulo 100.
		/// </summary>
		private int year;
		private int month;
		private int number;
		/// <summary>
		/// Set when no parser accepts the string, or by the IS and IR parsers for a month field of
		/// 03 with a year field of 04; Path then files the serial under "badsn" and ToString
		/// returns Original unchanged.
		/// </summary>
		private bool badFlag;
		private string prefix;
		private string suffix;
		/// <summary>
		/// Holds the input string for parsed serials; GuessMembers overwrites it with a rebuilt
		/// form for the types it has a case for.
		/// </summary>
		private string original;

		// Static
		public static string BaseTypePrefix(CameraBaseType cbt) {
			// Only three base types have a fixed string; any other base type yields an empty
			// string, which callers must treat as no known prefix.
			switch(cbt) {
				case CameraBaseType.Gladiator:
					return "GldE";
				case CameraBaseType.Nemesis:
					return "NemE";
                case CameraBaseType.Mir320:
                    return "G";
            }
			
			return String.Empty;
        }
        // Properties
        
		public CameraBaseType BaseType {
			get { return baseType; }
            // Setting BaseType does not call GuessMembers, unlike Type and Vendor, so baseType can
            // disagree with type until the next rebuild.
            set { baseType = value; }
		}
		public CameraType Type {
            get { return type; }
			// Changing the type rebuilds prefix, suffix, base type and Original from the stored
			// year, month and number, replacing the parsed Original for every type GuessMembers
			// covers.
			set { 
				type = value;
				GuessMembers();
			}
		}
		public CameraVendor Vendor {
			get { return vendor; }
			set 
			{ 
				vendor = value;
				// Same rebuild as the Type setter; for the vendor-dependent types the prefix and
				// Original switch to the other vendor's spelling.
				GuessMembers();
			}
		}
		public int Year {
            // Two-digit years are widened on read, e.g. 24 becomes 2024; values of 2000 or more
            // pass through.
            get { return year < 2000 ? year + 2000 : year; }    
        }
		public int Month {
			get { return month; }
		}
		public int Number {
			get { return number; }
		}
		public String Original {
			get { return original; }
            set { original = value; }
		}
		public bool IsBad {
			get { return badFlag; }
		}
		public string Prefix {
			get { return prefix;}
			set { prefix = value; }
		}
		public string Suffix {
			get { return suffix; }
            set { suffix = value; }
        }

		/// <summary>
		/// Accepts forms such as FLX-24.03.7 with an optional dash and dots: year 2024, month 3,
		/// number 7, and suffix "24037", which is the three digit groups joined with no separators.
		/// </summary>
		bool parseIsiFlexCam(String sn) {
			String pattern = @"^(F[A-Z]*(320)?)-?(\d\d)\.?(\d\d)\.?(\d+)$";
			Regex r = new Regex(pattern, RegexOptions.IgnoreCase);
			Match m = r.Match(sn);
			if (!m.Success)
				return false;

			GroupCollection groups = m.Groups;
			prefix = groups[1].Captures[0].Value;
			// Captures.Count is zero when the optional (320) group took no part in the match,
			// which selects the 160 types.
			if (groups[2].Captures.Count > 0) {
				baseType = CameraBaseType.FlexCam320;
				type = CameraType.FlexCam320;
			} else {
				baseType = CameraBaseType.FlexCam160;
				type = CameraType.FlexCam160;
			}
			year = Int32.Parse(groups[3].Captures[0].Value) + 2000;
			month = Int32.Parse(groups[4].Captures[0].Value);
			number = Int32.Parse(groups[5].Captures[0].Value);
			suffix = groups[3].Captures[0].Value + groups[4].Captures[0].Value + groups[5].Captures[0].Value;

			vendor = CameraVendor.ISI;
			return true;
		}
		
		bool parseSelmetraFlexCam(String sn) {
			String pattern = @"^(Ti([45][05x]|R[234x])(FT)?)-?(\d\d)\.?(\d\d)\.?(\d+)$";
			Regex r = new Regex(pattern, RegexOptions.IgnoreCase);
			Match m = r.Match(sn);
			if (!m.Success)
				return false;

			GroupCollection groups = m.Groups;
			vendor = CameraVendor.SELMETRA;
			// Group 2 is the two-character model code, and only codes beginning with 5 select the
			// 320 types, so 40, 4x and R3 all land on the 160 types; an optional FT after the code
			// stays in prefix.
			if (groups[2].Captures[0].Value.StartsWith("5")) {
				baseType = CameraBaseType.FlexCam320;
				type = CameraType.FlexCam320;
			} else {
				baseType = CameraBaseType.FlexCam160;
				type = CameraType.FlexCam160;
			}
			prefix = groups[1].Captures[0].Value;
			year = Int32.Parse(groups[4].Captures[0].Value) + 2000;
			month = Int32.Parse(groups[5].Captures[0].Value);
			number = Int32.Parse(groups[6].Captures[0].Value);
			suffix = groups[4].Captures[0].Value + groups[5].Captures[0].Value + groups[6].Captures[0].Value;

			return true;
		}
		
		bool parseWinchester(String sn) {
			// Unlike the variable-dash patterns above, the dash is required and the prefix is
			// exactly Ti20, so any match gets the single Ti20 type.
			String pattern = @"^(Ti20)-(\d\d)\.?(\d\d)\.?(\d+)$";
			Regex r = new Regex(pattern, RegexOptions.IgnoreCase);
			Match m = r.Match(sn);
			if (!m.Success)
				return false;

			GroupCollection groups = m.Groups;
			vendor = CameraVendor.SELMETRA;
			baseType = CameraBaseType.Winchester;
			type = CameraType.Ti20;
			prefix = groups[1].Captures[0].Value;
			year = Int32.Parse(groups[2].Captures[0].Value) + 2000;
			month = Int32.Parse(groups[3].Captures[0].Value);
			number = Int32.Parse(groups[4].Captures[0].Value);
			suffix = groups[2].Captures[0].Value + groups[3].Captures[0].Value + groups[4].Captures[0].Value;

			return true;
		}
		
		bool parseGladiator(String sn) {
			// One of a fixed list of prefixes, then a required dash, then YY, MM and the unit
			// number with optional dots between them.
			String  pattern = @"^(Ti9|Ti10|Ti25|TiR1|TiRx|TiR|Ti5|TiXB|GldE|EG)-(\d\d)\.?(\d\d)\.?(\d+)$";
			Regex r = new Regex(pattern, RegexOptions.IgnoreCase);
			Match m = r.Match(sn);
			if (!m.Success)
				return false;

			GroupCollection groups = m.Groups;
			vendor = CameraVendor.SELMETRA;
			baseType = CameraBaseType.Gladiator;

			prefix = groups[1].Captures[0].Value;
			// The regex is case-insensitive, so the prefix is lowered for the switch and then
			// replaced by a fixed spelling; vendor and base type are already written before any
			// return false.
			switch (prefix.ToLower()) {
				case "ti10":
					type = CameraType.Ti10;
                    prefix = "Ti10";
					break;
				case "ti25":
					type = CameraType.Ti25;
					prefix = "Ti25";
					break;
				case "tir1":
					type = CameraType.TiR1;
					prefix = "TiR1";
					break;
				case "tir":
					type = CameraType.TiR;
					prefix = "TiR1";
					break;
				case "ti5":
					type = CameraType.Ti5;
					prefix = "Ti5";
					break;
				case "ti9":
					type = CameraType.Ti9;
					prefix = "Ti9";
					break;
				case "tixb":
					type = CameraType.TiXB;
					prefix = "TiXB";
					break;
				case "tirx":
					type = CameraType.TiRx;
					prefix = "TiRx";
					break;
				case "glde":
					type = CameraType.GldE;
					prefix = "GldE";
					break;
				case "eg":
					type = CameraType.GldE;
					prefix = "EG";
					break;
				default:
					return false;
			}
			// The year is always 2000 plus two digits, e.g. "-24.03.0012" gives year 2024, month
			// 3, number 12 and suffix "24030012".
			year = Int32.Parse(groups[2].Captures[0].Value) + 2000;
			month = Int32.Parse(groups[3].Captures[0].Value);
            number = Int32.Parse(groups[4].Captures[0].Value);
            suffix = groups[2].Captures[0].Value + groups[3].Captures[0].Value + groups[4].Captures[0].Value;
            return true;
		}

        bool parseMir320(String sn)
        {
            // The letter G is followed directly by digits with no dash, e.g. G2403.0012 gives year
            // 2024, month 3, number 12 and suffix 24030012.
            String pattern = @"^(G)(\d\d)\.?(\d\d)\.?(\d+)$";
            Regex r = new Regex(pattern, RegexOptions.IgnoreCase);
            Match m = r.Match(sn);
            if (!m.Success)
                return false;

            GroupCollection groups = m.Groups;
            vendor = CameraVendor.SELMETRA;
            baseType = CameraBaseType.Mir320;

            prefix = groups[1].Captures[0].Value;
            switch (prefix.ToLower())
            {
                case "g":
                    type = CameraType.Mir320;
                    prefix = "G";
                    break;
                default:
                    return false;
            }
            year = Int32.Parse(groups[2].Captures[0].Value) + 2000;
            month = Int32.Parse(groups[3].Captures[0].Value);
            number = Int32.Parse(groups[4].Captures[0].Value);
            suffix = groups[2].Captures[0].Value + groups[3].Captures[0].Value + groups[4].Captures[0].Value;

            return true;
        }

        bool parseNemesis(String sn) {
			// Two prefix spellings share one base type; the switch maps each to its own type and
			// fixed capitalisation.
			String  pattern = @"^(Ti32|NemE)-(\d\d)\.?(\d\d)\.?(\d+)$";
			Regex r = new Regex(pattern, RegexOptions.IgnoreCase);
			Match m = r.Match(sn);
			if (!m.Success)
				return false;

			GroupCollection groups = m.Groups;
			vendor = CameraVendor.SELMETRA;
			baseType = CameraBaseType.Nemesis;

			prefix = groups[1].Captures[0].Value;
			switch (prefix.ToLower()) {
				case "ti32":
					type = CameraType.Ti32;
					prefix = "Ti32";
					break;
				case "neme":
					type = CameraType.NemE;
					prefix = "NemE";
					break;
				default:
					return false;
			}
			year = Int32.Parse(groups[2].Captures[0].Value) + 2000;
			month = Int32.Parse(groups[3].Captures[0].Value);
			number = Int32.Parse(groups[4].Captures[0].Value);
			suffix = groups[2].Captures[0].Value + groups[3].Captures[0].Value + groups[4].Captures[0].Value;

			return true;
		}

		bool parseIsiInsight(String sn) {
			// Prefix IS, optionally followed by XS and then T, an optional dash, a year written as
			// YY or 20YY, then MM and the unit number with no separators; group 4 holds only the
			// optional "20" and is skipped when reading.
			String  pattern = @"^(IS(XS)?T?)-?((20)?\d\d)(\d\d)(\d+)$";
			Regex r = new Regex(pattern, RegexOptions.IgnoreCase);
			Match m = r.Match(sn);
			if (!m.Success)
				return false;

			vendor = CameraVendor.ISI;
			baseType = CameraBaseType.Imager;
			type = CameraType.InSight;

			GroupCollection groups = m.Groups;
			prefix = groups[1].Captures[0].Value;
			if (prefix.EndsWith("T"))
				type = CameraType.InSightT;
			// Group 3 holds two or four digits, and a four-digit year is already 2000 or more, so
			// it bypasses the repair block below.
			year = Int32.Parse(groups[3].Captures[0].Value);
			month = Int32.Parse(groups[5].Captures[0].Value);
			number = Int32.Parse(groups[6].Captures[0].Value);
			suffix = groups[3].Captures[0].Value + groups[5].Captures[0].Value + groups[6].Captures[0].Value;


			// Deal with bad serial numbers
			if (year < 100) {   // if it matches the un-mangled form we need to widen it to 4 digits
				// A bare 20 means the regex backtracked because there were too few digits for
				// 20YYMMN, e.g. "IS201002" splits as 20/10/02, so the string is rejected.
				if (year == 20)
					return false;

				// A month field of 02 with a year field of 10 or more is read as MM then YY and
				// swapped, e.g. digits 1002 give month 10 and year 2002; with a year field below
				// 10 the values are kept.
				if (month == 2) {	
					if (year >= 10) {
						int tmp = month;
						month = year;
						year = tmp;
					}
				} else if (month == 3) {
					// A month field of 03 is swapped for every year field except 04, e.g. 1103
					// gives month 11 and year 2003; 0403 sets badFlag yet still returns true, so
					// the constructor accepts it and Path files it under badsn.
					if (year == 4)
						badFlag = true;
					else {
						int tmp = month;
						month = year;
						year = tmp;
					}
				}
				// Every remaining two-digit year, swapped or not, is widened here, e.g. 3 becomes
				// 2003.
				year += 2000;
			}
			return true;
		}

		bool parseIsiIr160(String sn) {
			// Same digit layout, bare-20 rejection and swap rules as parseIsiInsight with an IR or
			// IRT prefix, but with one group fewer, so year, month and number come from groups 2,
			// 4 and 5; the type is Ir160 even when the T is present.
			String  pattern = @"^(IRT?)-?((20)?\d\d)(\d\d)(\d+)$";
			Regex r = new Regex(pattern, RegexOptions.IgnoreCase);
			Match m = r.Match(sn);
			if (!m.Success)
				return false;

			vendor = CameraVendor.ISI;
			baseType = CameraBaseType.Imager;
			type = CameraType.Ir160;

			GroupCollection groups = m.Groups;
			prefix = groups[1].Captures[0].Value;
			year = Int32.Parse(groups[2].Captures[0].Value);
			month = Int32.Parse(groups[4].Captures[0].Value);
			number = Int32.Parse(groups[5].Captures[0].Value);
			suffix = groups[2].Captures[0].Value + groups[4].Captures[0].Value + groups[5].Captures[0].Value;

			// Deal with bad serial numbers
			if (year < 100) {   // if it matches the un-mangled form we need to widen it to 4 digits
				if (year == 20)
					return false;

				if (month == 2) {	
					if (year >= 10) {
						int tmp = month;
						month = year;
						year = tmp;
					}
				} else if (month == 3) {
					if (year == 4)
						badFlag = true;
					else {
						int tmp = month;
						month = year;
						year = tmp;
					}
				}
				year += 2000;
			}
			return true;
		}

		bool parseSelmetraInsight(String sn) {
			// Same YYMM layout with an XS or XST prefix, but no month/year swapping: only the
			// bare-20 rejection and the widening of two-digit years apply.
			String  pattern = @"^(XST?)-?((20)?\d\d)(\d\d)(\d+)$";
			Regex r = new Regex(pattern, RegexOptions.IgnoreCase);
			Match m = r.Match(sn);
			if (!m.Success)
				return false;

			vendor = CameraVendor.SELMETRA;
			baseType = CameraBaseType.Imager;
			type = CameraType.InSight;

			GroupCollection groups = m.Groups;

			prefix = groups[1].Captures[0].Value;
			if (prefix.EndsWith("T"))
				type = CameraType.InSightT;
			year = Int32.Parse(groups[2].Captures[0].Value);
			month = Int32.Parse(groups[4].Captures[0].Value);
			number = Int32.Parse(groups[5].Captures[0].Value);
			
			if (year == 20)
				return false;

			if (year < 100)
				year += 2000;
			// The suffix keeps the digits as written, so a 20YY input keeps four year digits while
			// a YY input keeps two.
			suffix = groups[2].Captures[0].Value + groups[4].Captures[0].Value + groups[5].Captures[0].Value;

			return true;
		}

		/// <summary>
		/// Builds family/year/MM-Mon/suffix with the platform separator, e.g. year 2024, month 3
		/// and suffix 24030012 under the mir320 family give mir320/2024/03-Mar/24030012 where the
		/// separator is '/'. A bad flag, an unknown base type or a type that does not fit its
		/// family gives badsn followed by Original instead.
		/// </summary>
		public String Path {
			get {
				StringBuilder sb = new StringBuilder();
				if (badFlag)
					return "badsn" + System.IO.Path.DirectorySeparatorChar + original;
					
				// The family folder comes from the base type; the Imager and Winchester branches
				// also check type, since a base type set through BaseType can disagree with it.
				switch(baseType) {
			
					case CameraBaseType.Imager:
						switch (type) {
							case CameraType.Ir160:
								sb.Append("ir160");
								break;
							case CameraType.InSight:
							case CameraType.InSightT:
								sb.Append("insight");
								break;
							default:
								return "badsn" + System.IO.Path.DirectorySeparatorChar + original;
						}
						break;
					case CameraBaseType.FlexCam160:
						sb.Append("flexcam");
						break;
					case CameraBaseType.FlexCam320:
						sb.Append("mongoose");
						break;
					case CameraBaseType.Winchester:
						if (type == CameraType.Ti20)
							sb.Append("ti20");
						else
							return "badsn" + System.IO.Path.DirectorySeparatorChar + original;
						break;
					case CameraBaseType.Gladiator:
						sb.Append("gladiator");
						break;
					case CameraBaseType.Nemesis:
						sb.Append("nemesis");
						break;
                    case CameraBaseType.Mir320:
                        sb.Append("mir320");
                        break;

                    default:
						return "badsn" + System.IO.Path.DirectorySeparatorChar + original;
				}
				sb.Append(System.IO.Path.DirectorySeparatorChar);

				// Appends the raw year field, not the Year property; after a successful parse it
				// already holds the full year.
				sb.Append(year);
				sb.Append(System.IO.Path.DirectorySeparatorChar);

				string[] months = { "01-Jan", "02-Feb", "03-Mar", "04-Apr", "05-May", "06-Jun", "07-Jul", "08-Aug", "09-Sep", "10-Oct", "11-Nov", "12-Dec" };
				// Month must be 1..12; other values are filed under "badsn". No parser checks this range.
				if (month < 1 || month > 12)
					return "badsn" + System.IO.Path.DirectorySeparatorChar + original;
				// month-1 maps the checked range 1..12 onto array indexes 0..11.
				sb.Append(months[month-1]);
				sb.Append(System.IO.Path.DirectorySeparatorChar);
					
				sb.Append(suffix);
				return sb.ToString();
			}
		}

        /// <summary>
        /// Joins top and Path, adding a separator unless top already ends in '/' or '\', creates
        /// that folder if needed, then creates the next numbered subfolder. E.g. with scan01 and
        /// scan07 present, max is 7 and scan08 is created; with none present, scan01 is created.
        /// </summary>
        public string CreateNextDirectory(string top, string subdir)
        {
            string tmp = top;
            if (tmp.EndsWith("/") || tmp.EndsWith("\\"))
                tmp += Path;
            else
                tmp += System.IO.Path.DirectorySeparatorChar + Path;
            if (!Directory.Exists(tmp))
                Directory.CreateDirectory(tmp);

            string[] files = Directory.GetDirectories(tmp, subdir + "*");
            // Start index of the numeric tail within each full path returned by GetDirectories,
            // which prefixes its results with the folder it searched.
            int st = (tmp + System.IO.Path.DirectorySeparatorChar + subdir).Length;
            int max = 0;

            foreach (String s in files)
            {
                try
                {
                    int val = Int32.Parse(s.Substring(st));
                    if (val > max)
                        max = val;
                }
                catch { }
            }
            // d2 pads to at least two digits; from 100 on the name just grows longer, e.g.
            // scan100.
            string newDir = tmp + System.IO.Path.DirectorySeparatorChar + subdir + (++max).ToString("d2");

            Directory.CreateDirectory(newDir);
            return newDir;
        }

        /// <summary>
        /// Uses the caller's number instead of scanning, so an existing folder with that name is
        /// reused, because CreateDirectory does nothing when the folder exists.
        /// </summary>
        public string CreateNextDirectory(string top, string subdir, int num)
        {
            string tmp = top;
            if (tmp.EndsWith("/") || tmp.EndsWith("\\"))
                tmp += Path;
            else
                tmp += System.IO.Path.DirectorySeparatorChar + Path;
            if (!Directory.Exists(tmp))
                Directory.CreateDirectory(tmp);
            string newDir = tmp + System.IO.Path.DirectorySeparatorChar + subdir + num.ToString("d2");

            Directory.CreateDirectory(newDir);
            return newDir;
        }

        /// <summary>
        /// Same scan-and-increment as the two-argument overload, but under top joined with sPath,
        /// so the serial number plays no part.
        /// </summary>
        public string CreateNextDirectory(string top, string subdir, string sPath)
        {
            string tmp = top;
            if (tmp.EndsWith("/") || tmp.EndsWith("\\"))
                tmp += sPath;
            else
                tmp += System.IO.Path.DirectorySeparatorChar + sPath;
            if (!Directory.Exists(tmp))
                Directory.CreateDirectory(tmp);

            string[] files = Directory.GetDirectories(tmp, subdir + "*");
            int st = (tmp + System.IO.Path.DirectorySeparatorChar + subdir).Length;
            int max = 0;

            foreach (String s in files)
            {
                try
                {
                    int val = Int32.Parse(s.Substring(st));
                    if (val > max)
                        max = val;
                }
                catch { }
            }
            string newDir = tmp + System.IO.Path.DirectorySeparatorChar + subdir + (++max).ToString("d2");

            Directory.CreateDirectory(newDir);
            return newDir;
        }

        /// <summary>
        /// Returns the full path of the highest-numbered subfolder under top/Path, or null when
        /// that folder is missing or no candidate parses above 0. The ??* pattern needs at least
        /// two characters after subdir, and since max starts at 0, a folder numbered 00 is never
        /// returned.
        /// </summary>
        public string FindLastDirectory(string top, string subdir)
        {
            string tmp = top;
            if (tmp.EndsWith("/") || tmp.EndsWith("\\"))
                tmp += Path;
            else
                tmp += System.IO.Path.DirectorySeparatorChar + Path;

            if (!Directory.Exists(tmp))
                return null;

            string[] files = Directory.GetDirectories(tmp, subdir + "??*");
            int max = 0;
            int st = (tmp + System.IO.Path.DirectorySeparatorChar + subdir).Length;
            string lastDir = null;

            foreach (String s in files)
            {
                try
                {
                    int val = Int32.Parse(s.Substring(st));
                    if (val > max)
                    {
                        max = val;
                        lastDir = s;
                    }
                }
                catch { }
            }

            return lastDir;
        }
        /// <summary>
        /// Same scan as FindLastDirectory but returns only the number; 0 stands both for a missing
        /// folder and for no numbered subfolder, so adding 1 gives 1 as the first number.
        /// </summary>
        public int FindHighestDirectoryNum(string top, string subdir)
        {
            string tmp = top;
            if (tmp.EndsWith("/") || tmp.EndsWith("\\"))
                tmp += Path;
            else
                tmp += System.IO.Path.DirectorySeparatorChar + Path;

            if (!Directory.Exists(tmp))
                return 0;

            string[] files = Directory.GetDirectories(tmp, subdir + "??*");
            int max = 0;
            int st = (tmp + System.IO.Path.DirectorySeparatorChar + subdir).Length;

            foreach (String s in files)
            {
                try
                {
                    int val = Int32.Parse(s.Substring(st));
                    if (val > max)
                    {
                        max = val;
                    }
                }
                catch { }
            }

            return max;
        }

		/// <summary>
		/// Parsers run in this order and the first that returns true wins. A parser that matches
		/// but then returns false may already have written some fields, and they stay set unless a
		/// later parser overwrites them. If every parser fails, badFlag is set.
		/// </summary>
		public CameraSerialNumber(String sn) {
			original = sn;

			if (parseIsiFlexCam(sn)) {
                return;
			}
			if (parseGladiator(sn)) {
                return;
			}
			if (parseSelmetraFlexCam(sn)) {
                return;
			}
			if (parseWinchester(sn)) {
                return;
			}
			if (parseNemesis(sn)) {
                return;
			}
			if (parseIsiInsight(sn)) {
                return;
			}
			if (parseIsiIr160(sn)) {
                return;
			}
			if (parseSelmetraInsight(sn)) {
                return;
			}
			if (parseMir320(sn))
			{
				return;
			}
			badFlag = true;
		}

		/// <summary>
		/// Years below 1900 are taken as two-digit, e.g. 24 becomes 2024, before GuessMembers
		/// rebuilds the string fields.
		/// </summary>
		public CameraSerialNumber(CameraVendor vendor, CameraType type, int year, int month, int number) {
			this.vendor = vendor;
			this.type = type;
			if (year < 1900)
				year += 2000;
			this.year = year;
			this.month = month;
			this.number = number;

			GuessMembers();
        }
		public CameraSerialNumber(CameraVendor vendor, CameraType type, uint rawSn) {
			this.vendor = vendor;
			this.type = type;

			// Decodes the layout CalFileNum writes: month in bits 28-31, year offset from 2000 in
			// bits 23-27 and number in bits 0-14; bits 15-22 are ignored.
			year = (int)(((rawSn >> 23) & 0x1F) + 2000);
			month = (int)((rawSn >> 28) & 0x0F);
			number = (int)(rawSn & 0x7FFF);

			GuessMembers();
		}

        /// <summary>
        /// Rebuilds base type, prefix, suffix and Original from type, vendor, year, month and
        /// number; any type without a case here, Mir320 among them, leaves all four untouched. E.g.
        /// InSight with year 2024, month 3 and number 7 gives suffix 20240307, and Ti20 with number
        /// 5 gives 2403005.
        /// </summary>
        protected void GuessMembers() {
			int t = year % 100;
			string y = t.ToString("d2");    // Taking just the lower 2 digits
			string m = month.ToString("d2");
			// n pads to only two digits and serves the imager and dotted forms; the dashed cases
			// pad number to three or four digits themselves.
			string n = number.ToString("d2");
		
			switch (type) {
                case CameraType.InSight:
                    baseType = CameraBaseType.Imager;
					// Only the prefix depends on vendor; both vendor spellings share the same
					// suffix.
					prefix = vendor == CameraVendor.SELMETRA ? "XS" : "ISXS";
					suffix = "20" + y + m + n;
					original = prefix + suffix;
                    break;
                case CameraType.InSightT:
                    baseType = CameraBaseType.Imager;
					prefix = vendor == CameraVendor.SELMETRA ? "XST" : "ISXST";
					suffix = "20" + y + m + n;
					original = prefix + suffix;
                    break;
                case CameraType.Ir160:
                    baseType = CameraBaseType.Imager;
					prefix = "IR";
					suffix = "20" + y + m + n;
					original = prefix + suffix;
                    break;
                case CameraType.FlexCam160:
                    baseType = CameraBaseType.FlexCam160;
					prefix = vendor == CameraVendor.SELMETRA ? "Ti4x" : "FLX";
					suffix = y + m + n;
					// These two types keep dots in Original, while suffix holds the same digits
					// with no separators.
					original = prefix + "-"+y+"."+m+"."+n;
                    break;
                case CameraType.FlexCam320:
                    baseType = CameraBaseType.FlexCam320;
					prefix = vendor == CameraVendor.SELMETRA ? "Ti5x" : "FLXP320";
					suffix = y + m + n;
					original = prefix + "-"+y+"."+m+"."+n;
                    break;
                case CameraType.Ti20:
                    baseType = CameraBaseType.Winchester;
					prefix = "Ti20";
					suffix = y + m + number.ToString("d3");
					original = prefix + "-" + suffix;
                    break;
                case CameraType.Ti9:
                    baseType = CameraBaseType.Gladiator;
					prefix = "Ti9";
					suffix = y + m + number.ToString("d4");
					original = prefix + "-" + suffix;
					break;
                case CameraType.Ti10:
                    baseType = CameraBaseType.Gladiator;
					prefix = "Ti10";
					suffix = y + m + number.ToString("d4");
					original = prefix + "-" + suffix;
					break;
                case CameraType.Ti25:
                    baseType = CameraBaseType.Gladiator;
					prefix = "Ti25";
					suffix = y + m + number.ToString("d4");
					original = prefix + "-" + suffix;
					break;
                case CameraType.TiR1:
                    baseType = CameraBaseType.Gladiator;
					prefix = "TiR1";
					suffix = y + m + number.ToString("d4");
					original = prefix + "-" + suffix;
					break;
                case CameraType.TiRx:
                    baseType = CameraBaseType.Gladiator;
					prefix = "TiRx";
					suffix = y + m + number.ToString("d4");
					original = prefix + "-" + suffix;
					break;
                case CameraType.TiR:
                    baseType = CameraBaseType.Gladiator;
					prefix = "TiR";
					suffix = y + m + number.ToString("d4");
					original = prefix + "-" + suffix;
					break;
                case CameraType.GldE:
                    baseType = CameraBaseType.Gladiator;
					prefix = "GldE";
					suffix = y + m + number.ToString("d4");
					original = prefix + "-" + suffix;
					break;
                case CameraType.NemE:
                    baseType = CameraBaseType.Nemesis;
					prefix = "NemE";
					suffix = y + m + number.ToString("d4");
					original = prefix + "-" + suffix;
					break;
                case CameraType.Ti32:
                    baseType = CameraBaseType.Nemesis;
					prefix = "Ti32";
					suffix = y + m + number.ToString("d4");
					original = prefix + "-" + suffix;
                    break;
            }
		}
		
		public void Reformat() {
			// Normalises Original to the rebuilt form for the types GuessMembers covers; other
			// types keep their current string fields.
			GuessMembers();
		}

		/// <summary>
		/// Packs month into bits 28-31, the two-digit year into bits 23-27 and number into the low
		/// bits, e.g. month 3, year 2024 and number 12 give 0x3C00000C. The value decodes back
		/// unchanged only when year % 100 is at most 31, month at most 15 and number below 0x8000.
		/// </summary>
		public uint CalFileNum {
			get { 
				return (uint)((month << 28) | ((year % 100) << 23) | 0 | number);
			}
			set {
				month = (int)((value >> 28) & 0x0F);
				// The setter masks each field, so the year always lands between 2000 and 2031 and
				// the month between 0 and 15, e.g. 0x3C00000C gives 3, 2024 and 12.
				year = (int)(2000 + ((value >> 23) & 0x1F));
				number = (int)(value & 0x7FFF);
				GuessMembers();
			}
		}
		
		public override string ToString() {
			// Bad serials return Original, so the unparsed input is shown exactly as given.
			return IsBad ? Original : GetReformattedString();
		}  

		/// <summary>
		/// Builds the string straight from the fields rather than from prefix and suffix, so
		/// hand-set Prefix or Suffix values do not affect it; types without a case return Original.
		/// </summary>
		public string GetReformattedString() {
			string y = (year % 100).ToString("d2");
			string m = month.ToString("d2");

			switch (type) {
                case CameraType.InSight:
					// E.g. year 2024, month 3 and number 7 give the vendor prefix followed by
					// 20240307.
					return (vendor == CameraVendor.SELMETRA ? "XS20" : "ISXS20") + y + m + number.ToString("d2");
                    
				case CameraType.InSightT:
					return (vendor == CameraVendor.SELMETRA ? "XST20" : "ISXST20") + y + m + number.ToString("d2");
                
				case CameraType.Ir160:
					return "IR20" + y + m + number.ToString("d2");
                   
				case CameraType.FlexCam160:
					return (vendor == CameraVendor.SELMETRA ? "Ti4x-" : "FLX-")+y+"."+m+"."+number.ToString("d2");
                    

				case CameraType.FlexCam320:
					return (vendor == CameraVendor.SELMETRA ? "Ti5x-" : "FLXP320-")+y+"."+m+"."+number.ToString("d2");
                    
				case CameraType.Ti20:
					return "Ti20-" + y + m + number.ToString("d3");
                   
				case CameraType.Ti9:
					return "Ti9-" + y + m + number.ToString("d4");
                    
				case CameraType.Ti10:
					return "Ti10-" + y + m + number.ToString("d4");

				case CameraType.Ti25:
					return "Ti25-" + y + m + number.ToString("d4");
                    
				case CameraType.TiR1:
					return "TiR1-" + y + m + number.ToString("d4");
                   
				case CameraType.TiRx:
					return "TiRx-" + y + m + number.ToString("d4");
                   
				case CameraType.TiR:
					return "TiR-" + y + m + number.ToString("d4");
                   
				case CameraType.GldE:
					return "GldE-" + y + m + number.ToString("d4");
                    
				case CameraType.NemE:
					return "NemE-" + y + m + number.ToString("d4");
                   
				case CameraType.Ti32:
					return "Ti32-" + y + m + number.ToString("d4");
                    
				case CameraType.Mir320:
					return "G" + y + m + number.ToString("d4");

                default:
					return original;
			}
		}
		
		
		public void Print() {
		}
	}
}
