/*
 * Maps a normalised intensity to a colour by looking it up in a fixed table of colours. The table
 * holds a dark-to-light ramp: red climbs from a dark shade to full, and then green and blue rise
 * to near white. GetColor reverses the intensity before the lookup, so the low end of the input
 * range is read from the light end of the table and the high end from the dark end. The
 * constructors only set the Inverted and UseSaturationColors flags held by TablePalette. The
 * saturation colours supplied here are black for values below the range and white for values above
 * it.
 */
using System.Linq;

namespace Selmetra.Thermography.IRAccess.Utilities
{
	/// <summary>
	/// Defines a table palette running from black through red to white.
	/// </summary>
	public class PhantomPalette_thvako : TablePalette
	{
		#region Constructor

		/// <summary>
		/// Initialises a new instance of the <see cref="PhantomPalette_thvako"/> class.
		/// </summary>
		public PhantomPalette_thvako()
		{
		}

		/// <summary>
		/// Initialises a new instance of the <see cref="PhantomPalette_thvako"/> class.
		/// </summary>
		/// <param name="inverted">
		/// If set to <c>true</c> palette will be inverted.
		/// </param>
		public PhantomPalette_thvako(bool inverted) :
			base()
		{
			// Stores the flag in the Inverted property of TablePalette. GetColor in this class
			// does not read the flag itself, so a change here has no effect on the reversal that
			// GetColor already applies to the intensity.
			this.Inverted = inverted;
		}
		
		/// <summary>
		/// Initialises a new instance of the <see cref="PhantomPalette_thvako"/> class.
		/// </summary>
		/// <param name="inverted">
		/// If set to <c>true</c> palette will be inverted.
		/// </param>
		/// <param name="saturationColors">
		/// If set to <c>true</c> high and low intensities will be coloured red and blue.
		/// </param>
		public PhantomPalette_thvako(bool inverted, bool saturationColors) :
			base()
		{
			// The flag is set in the same way as in the single-argument constructor. The
			// parameterless constructor leaves both flags at whatever default TablePalette gives
			// them.
			this.Inverted = inverted;
			// Only this constructor sets UseSaturationColors. The saturation colours this class
			// supplies are black for the low end and white for the high end, as returned by
			// SaturateLowColor and SaturateHighColor below.
			this.UseSaturationColors = saturationColors;
		}

		#endregion Constructor

		#region Overrides ITablePalette

		/// <summary>
		/// Gets the name of the palette.
		/// </summary>
		public override string Name
		{
			// Each call returns the same fixed text, whatever the state of the instance or its
			// flags.
			get
			{
				// The name is a literal rather than being taken from the type, so renaming the
				// class leaves this value unchanged. Any code that looks the palette up by this
				// string keeps working only while this literal stays the same.
				return "PhantomPalette_thvako";
			}
		}

		/// <summary>
		/// Gets the saturate low color.
		/// </summary>
		public override ColorF SaturateLowColor
		{
			// Black is used for the low saturation colour. It is the same colour as the first
			// entry of the table, so values below the range blend into the dark end of the
			// palette.
			get { return ColorF.Black; }
		}

		/// <summary>
		/// Gets the saturate high color.
		/// </summary>
		public override ColorF SaturateHighColor
		{
			// White is returned for the high saturation colour. The last table entry has a red of
			// 252/255 (about 0.988), green 0.988 and blue about 0.98, so it is close to this
			// colour but not equal to it.
			get { return ColorF.White; }
		}

		/// <summary>
		/// Get colour associated with temperature.
		/// </summary>
		/// <param name="intensity">
		/// Number between 0 and 1 (inclusive).
		/// </param>
		/// <returns>The screen colour.</returns>
		public override ColorF GetColor(double intensity)
		{
			// Subtracting from one reverses the lookup position before the table is read. For
			// example, an intensity of 0.25 is looked up at 0.75, an intensity of 0 at 1, and an
			// intensity of 1 at 0. Because of this step, the dark start of the table serves the
			// top of the intensity range and the light end serves the bottom. An input outside 0
			// to 1 gives a position outside 0 to 1 as well: 1.2 becomes -0.2. How such a position
			// is handled is left to GetTableColor.
			return GetTableColor(_table, 1d - intensity);
		}

		#endregion Overrides ITablePalette

		#region Color Table

		/// <summary>
		/// The table is static, so a single array is shared by every instance. Because the field is
		/// not readonly, reassigning it, or changing any entry, changes the colours of every
		/// instance at once. Channel values are on a 0 to 1 scale and are written as a byte value
		/// over 255. For example, 252d/255 gives about 0.988235, the same number that appears as
		/// the literal 0.988235294117647 in the later entries. After the leading entries, red rises
		/// in steps of one or two from 54/255 to 216/255 while green and blue stay at zero. Next,
		/// red keeps rising by one or less per entry up to 252/255, and green and blue start to
		/// climb slowly. With red held at 252/255, green and blue then rise faster. Finally green
		/// is held at 0.988 while blue keeps rising to about 0.98, so the table ends near white.
		/// The order of the entries sets the colour at each lookup position, so inserting or
		/// removing an entry shifts the colour given for every later position.
		/// </summary>
		private static ColorF[] _table = new ColorF[]
		{
			new ColorF(0, 0, 0),
			new ColorF(0, 0, 0),
			new ColorF(0, 0, 252d/255),
			new ColorF(0, 192d/255, 0),
			new ColorF(0, 252d/255, 252d/255),
			new ColorF(252d/255, 0, 0),
			new ColorF(252d/255, 0, 252d/255),
			new ColorF(192d/255, 192d/255, 192d/255),
			new ColorF(128d/255, 128d/255, 128d/255),
			new ColorF(0, 128d/255, 252d/255),
			new ColorF(0, 252d/255, 0),
			new ColorF(252d/255, 128d/255, 128d/255),
			new ColorF(128d/255, 0, 0),
			new ColorF(252d/255, 128d/255, 128d/255),
			new ColorF(252d/255, 252d/255, 0),
			new ColorF(252d/255, 252d/255, 252d/255),
			new ColorF(54d/255, 0, 0),
			new ColorF(57d/255, 0, 0),
			new ColorF(61d/255, 0, 0),
			new ColorF(64d/255, 0, 0),
			new ColorF(68d/255, 0, 0),
			new ColorF(71d/255, 0, 0),
			new ColorF(74d/255, 0, 0),
			new ColorF(78d/255, 0, 0),
			new ColorF(81d/255, 0, 0),
			new ColorF(84d/255, 0, 0),
			new ColorF(88d/255, 0, 0),
			new ColorF(91d/255, 0, 0),
			new ColorF(94d/255, 0, 0),
			new ColorF(98d/255, 0, 0),
			new ColorF(101d/255, 0, 0),
			new ColorF(105d/255, 0, 0),
			new ColorF(108d/255, 0, 0),
			new ColorF(110d/255, 0, 0),
			new ColorF(111d/255, 0, 0),
			new ColorF(113d/255, 0, 0),
			new ColorF(114d/255, 0, 0),
			new ColorF(116d/255, 0, 0),
			new ColorF(118d/255, 0, 0),
			new ColorF(119d/255, 0, 0),
			new ColorF(121d/255, 0, 0),
			new ColorF(122d/255, 0, 0),
			new ColorF(124d/255, 0, 0),
			new ColorF(125d/255, 0, 0),
			new ColorF(127d/255, 0, 0),
			new ColorF(129d/255, 0, 0),
			new ColorF(130d/255, 0, 0),
			new ColorF(132d/255, 0, 0),
			new ColorF(133d/255, 0, 0),
			new ColorF(135d/255, 0, 0),
			new ColorF(137d/255, 0, 0),
			new ColorF(138d/255, 0, 0),
			new ColorF(140d/255, 0, 0),
			new ColorF(141d/255, 0, 0),
			new ColorF(143d/255, 0, 0),
			new ColorF(145d/255, 0, 0),
			new ColorF(146d/255, 0, 0),
			new ColorF(148d/255, 0, 0),
			new ColorF(149d/255, 0, 0),
			new ColorF(151d/255, 0, 0),
			new ColorF(152d/255, 0, 0),
			new ColorF(154d/255, 0, 0),
			new ColorF(156d/255, 0, 0),
			new ColorF(157d/255, 0, 0),
			new ColorF(159d/255, 0, 0),
			new ColorF(160d/255, 0, 0),
			new ColorF(162d/255, 0, 0),
			new ColorF(164d/255, 0, 0),
			new ColorF(165d/255, 0, 0),
			new ColorF(167d/255, 0, 0),
			new ColorF(168d/255, 0, 0),
			new ColorF(170d/255, 0, 0),
			new ColorF(172d/255, 0, 0),
			new ColorF(173d/255, 0, 0),
			new ColorF(175d/255, 0, 0),
			new ColorF(176d/255, 0, 0),
			new ColorF(178d/255, 0, 0),
			new ColorF(179d/255, 0, 0),
			new ColorF(181d/255, 0, 0),
			new ColorF(183d/255, 0, 0),
			new ColorF(184d/255, 0, 0),
			new ColorF(186d/255, 0, 0),
			new ColorF(187d/255, 0, 0),
			new ColorF(189d/255, 0, 0),
			new ColorF(191d/255, 0, 0),
			new ColorF(192d/255, 0, 0),
			new ColorF(194d/255, 0, 0),
			new ColorF(195d/255, 0, 0),
			new ColorF(197d/255, 0, 0),
			new ColorF(199d/255, 0, 0),
			new ColorF(200d/255, 0, 0),
			new ColorF(202d/255, 0, 0),
			new ColorF(203d/255, 0, 0),
			new ColorF(205d/255, 0, 0),
			new ColorF(206d/255, 0, 0),
			new ColorF(208d/255, 0, 0),
			new ColorF(210d/255, 0, 0),
			new ColorF(211d/255, 0, 0),
			new ColorF(213d/255, 0, 0),
			new ColorF(214d/255, 0, 0),
			new ColorF(216d/255, 0, 0),
			new ColorF(217d/255, 0.00392156862745098, 0),
			new ColorF(217d/255, 0.00392156862745098, 0.00392156862745098),
			new ColorF(218d/255, 0.00784313725490196, 0.00392156862745098),
			new ColorF(218d/255, 0.0117647058823529, 0.00784313725490196),
			new ColorF(219d/255, 0.0156862745098039, 0.00784313725490196),
			new ColorF(220d/255, 0.0156862745098039, 0.00784313725490196),
			new ColorF(220d/255, 0.0196078431372549, 0.0117647058823529),
			new ColorF(221d/255, 0.0235294117647059, 0.0117647058823529),
			new ColorF(221d/255, 0.0274509803921569, 0.0156862745098039),
			new ColorF(222d/255, 0.0274509803921569, 0.0156862745098039),
			new ColorF(223d/255, 0.0313725490196078, 0.0156862745098039),
			new ColorF(223d/255, 0.0352941176470588, 0.0196078431372549),
			new ColorF(224d/255, 0.0392156862745098, 0.0196078431372549),
			new ColorF(225d/255, 0.0392156862745098, 0.0235294117647059),
			new ColorF(225d/255, 0.0431372549019608, 0.0235294117647059),
			new ColorF(226d/255, 0.0470588235294118, 0.0274509803921569),
			new ColorF(226d/255, 0.0509803921568627, 0.0274509803921569),
			new ColorF(227d/255, 0.0509803921568627, 0.0274509803921569),
			new ColorF(228d/255, 0.0549019607843137, 0.0313725490196078),
			new ColorF(228d/255, 0.0588235294117647, 0.0313725490196078),
			new ColorF(229d/255, 0.0627450980392157, 0.0352941176470588),
			new ColorF(229d/255, 0.0627450980392157, 0.0352941176470588),
			new ColorF(230d/255, 0.0666666666666667, 0.0352941176470588),
			new ColorF(231d/255, 0.0705882352941176, 0.0392156862745098),
			new ColorF(231d/255, 0.0745098039215686, 0.0392156862745098),
			new ColorF(232d/255, 0.0745098039215686, 0.0431372549019608),
			new ColorF(232d/255, 0.0784313725490196, 0.0431372549019608),
			new ColorF(233d/255, 0.0823529411764706, 0.0431372549019608),
			new ColorF(234d/255, 0.0862745098039216, 0.0470588235294118),
			new ColorF(234d/255, 0.0862745098039216, 0.0470588235294118),
			new ColorF(235d/255, 0.0901960784313725, 0.0509803921568627),
			new ColorF(236d/255, 0.0941176470588235, 0.0509803921568627),
			new ColorF(236d/255, 0.0980392156862745, 0.0509803921568627),
			new ColorF(237d/255, 0.0980392156862745, 0.0549019607843137),
			new ColorF(237d/255, 0.101960784313725, 0.0549019607843137),
			new ColorF(238d/255, 0.105882352941176, 0.0588235294117647),
			new ColorF(239d/255, 0.109803921568627, 0.0588235294117647),
			new ColorF(239d/255, 0.109803921568627, 0.0588235294117647),
			new ColorF(240d/255, 0.113725490196078, 0.0627450980392157),
			new ColorF(240d/255, 0.117647058823529, 0.0627450980392157),
			new ColorF(241d/255, 0.12156862745098, 0.0666666666666667),
			new ColorF(242d/255, 0.12156862745098, 0.0666666666666667),
			new ColorF(242d/255, 0.125490196078431, 0.0666666666666667),
			new ColorF(243d/255, 0.129411764705882, 0.0705882352941176),
			new ColorF(243d/255, 0.133333333333333, 0.0705882352941176),
			new ColorF(244d/255, 0.133333333333333, 0.0745098039215686),
			new ColorF(245d/255, 0.137254901960784, 0.0745098039215686),
			new ColorF(245d/255, 0.141176470588235, 0.0784313725490196),
			new ColorF(246d/255, 0.145098039215686, 0.0784313725490196),
			new ColorF(247d/255, 0.145098039215686, 0.0784313725490196),
			new ColorF(247d/255, 0.149019607843137, 0.0823529411764706),
			new ColorF(248d/255, 0.152941176470588, 0.0823529411764706),
			new ColorF(248d/255, 0.156862745098039, 0.0862745098039216),
			new ColorF(249d/255, 0.156862745098039, 0.0862745098039216),
			new ColorF(250d/255, 0.16078431372549, 0.0862745098039216),
			new ColorF(250d/255, 0.164705882352941, 0.0901960784313725),
			new ColorF(251d/255, 0.168627450980392, 0.0901960784313725),
			new ColorF(251d/255, 0.168627450980392, 0.0941176470588235),
			new ColorF(252d/255, 0.172549019607843, 0.0941176470588235),
			new ColorF(252d/255, 0.184313725490196, 0.105882352941176),
			new ColorF(252d/255, 0.2, 0.113725490196078),
			new ColorF(252d/255, 0.211764705882353, 0.125490196078431),
			new ColorF(252d/255, 0.223529411764706, 0.137254901960784),
			new ColorF(252d/255, 0.23921568627451, 0.149019607843137),
			new ColorF(252d/255, 0.250980392156863, 0.156862745098039),
			new ColorF(252d/255, 0.262745098039216, 0.168627450980392),
			new ColorF(252d/255, 0.27843137254902, 0.180392156862745),
			new ColorF(252d/255, 0.290196078431373, 0.188235294117647),
			new ColorF(252d/255, 0.305882352941176, 0.2),
			new ColorF(252d/255, 0.317647058823529, 0.211764705882353),
			new ColorF(252d/255, 0.329411764705882, 0.223529411764706),
			new ColorF(252d/255, 0.345098039215686, 0.231372549019608),
			new ColorF(252d/255, 0.356862745098039, 0.243137254901961),
			new ColorF(252d/255, 0.368627450980392, 0.254901960784314),
			new ColorF(252d/255, 0.384313725490196, 0.262745098039216),
			new ColorF(252d/255, 0.396078431372549, 0.274509803921569),
			new ColorF(252d/255, 0.407843137254902, 0.286274509803922),
			new ColorF(252d/255, 0.423529411764706, 0.294117647058824),
			new ColorF(252d/255, 0.435294117647059, 0.305882352941176),
			new ColorF(252d/255, 0.447058823529412, 0.317647058823529),
			new ColorF(252d/255, 0.462745098039216, 0.329411764705882),
			new ColorF(252d/255, 0.474509803921569, 0.337254901960784),
			new ColorF(252d/255, 0.490196078431373, 0.349019607843137),
			new ColorF(252d/255, 0.501960784313725, 0.36078431372549),
			new ColorF(252d/255, 0.513725490196078, 0.368627450980392),
			new ColorF(252d/255, 0.529411764705882, 0.380392156862745),
			new ColorF(252d/255, 0.541176470588235, 0.392156862745098),
			new ColorF(252d/255, 0.552941176470588, 0.403921568627451),
			new ColorF(252d/255, 0.568627450980392, 0.411764705882353),
			new ColorF(252d/255, 0.580392156862745, 0.423529411764706),
			new ColorF(252d/255, 0.592156862745098, 0.435294117647059),
			new ColorF(252d/255, 0.607843137254902, 0.443137254901961),
			new ColorF(252d/255, 0.619607843137255, 0.454901960784314),
			new ColorF(252d/255, 0.631372549019608, 0.466666666666667),
			new ColorF(252d/255, 0.647058823529412, 0.47843137254902),
			new ColorF(252d/255, 0.658823529411765, 0.486274509803922),
			new ColorF(252d/255, 0.670588235294118, 0.498039215686275),
			new ColorF(252d/255, 0.686274509803922, 0.509803921568627),
			new ColorF(252d/255, 0.698039215686274, 0.517647058823529),
			new ColorF(252d/255, 0.713725490196078, 0.529411764705882),
			new ColorF(252d/255, 0.725490196078431, 0.541176470588235),
			new ColorF(252d/255, 0.737254901960784, 0.552941176470588),
			new ColorF(252d/255, 0.752941176470588, 0.56078431372549),
			new ColorF(252d/255, 0.764705882352941, 0.572549019607843),
			new ColorF(252d/255, 0.776470588235294, 0.584313725490196),
			new ColorF(252d/255, 0.792156862745098, 0.592156862745098),
			new ColorF(252d/255, 0.803921568627451, 0.603921568627451),
			new ColorF(252d/255, 0.815686274509804, 0.615686274509804),
			new ColorF(252d/255, 0.831372549019608, 0.623529411764706),
			new ColorF(252d/255, 0.843137254901961, 0.635294117647059),
			new ColorF(252d/255, 0.854901960784314, 0.647058823529412),
			new ColorF(252d/255, 0.870588235294118, 0.658823529411765),
			new ColorF(252d/255, 0.882352941176471, 0.666666666666667),
			new ColorF(252d/255, 0.898039215686275, 0.67843137254902),
			new ColorF(252d/255, 0.909803921568627, 0.690196078431373),
			new ColorF(252d/255, 0.92156862745098, 0.698039215686274),
			new ColorF(252d/255, 0.937254901960784, 0.709803921568627),
			new ColorF(252d/255, 0.949019607843137, 0.72156862745098),
			new ColorF(252d/255, 0.96078431372549, 0.733333333333333),
			new ColorF(252d/255, 0.976470588235294, 0.741176470588235),
			new ColorF(252d/255, 0.988235294117647, 0.752941176470588),
			new ColorF(252d/255, 0.988235294117647, 0.76078431372549),
			new ColorF(252d/255, 0.988235294117647, 0.764705882352941),
			new ColorF(252d/255, 0.988235294117647, 0.772549019607843),
			new ColorF(252d/255, 0.988235294117647, 0.780392156862745),
			new ColorF(252d/255, 0.988235294117647, 0.788235294117647),
			new ColorF(252d/255, 0.988235294117647, 0.792156862745098),
			new ColorF(252d/255, 0.988235294117647, 0.8),
			new ColorF(252d/255, 0.988235294117647, 0.807843137254902),
			new ColorF(252d/255, 0.988235294117647, 0.811764705882353),
			new ColorF(252d/255, 0.988235294117647, 0.819607843137255),
			new ColorF(252d/255, 0.988235294117647, 0.827450980392157),
			new ColorF(252d/255, 0.988235294117647, 0.835294117647059),
			new ColorF(252d/255, 0.988235294117647, 0.83921568627451),
			new ColorF(252d/255, 0.988235294117647, 0.847058823529412),
			new ColorF(252d/255, 0.988235294117647, 0.854901960784314),
			new ColorF(252d/255, 0.988235294117647, 0.858823529411765),
			new ColorF(252d/255, 0.988235294117647, 0.866666666666667),
			new ColorF(252d/255, 0.988235294117647, 0.874509803921569),
			new ColorF(252d/255, 0.988235294117647, 0.882352941176471),
			new ColorF(252d/255, 0.988235294117647, 0.886274509803922),
			new ColorF(252d/255, 0.988235294117647, 0.894117647058824),
			new ColorF(252d/255, 0.988235294117647, 0.901960784313726),
			new ColorF(252d/255, 0.988235294117647, 0.905882352941176),
			new ColorF(252d/255, 0.988235294117647, 0.913725490196078),
			new ColorF(252d/255, 0.988235294117647, 0.92156862745098),
			new ColorF(252d/255, 0.988235294117647, 0.929411764705882),
			new ColorF(252d/255, 0.988235294117647, 0.933333333333333),
			new ColorF(252d/255, 0.988235294117647, 0.941176470588235),
			new ColorF(252d/255, 0.988235294117647, 0.949019607843137),
			new ColorF(252d/255, 0.988235294117647, 0.952941176470588),
			new ColorF(252d/255, 0.988235294117647, 0.96078431372549),
			new ColorF(252d/255, 0.988235294117647, 0.968627450980392),
			new ColorF(252d/255, 0.988235294117647, 0.976470588235294),
			new ColorF(252d/255, 0.988235294117647, 0.980392156862745),
		};

		#endregion Color Table
	}
}
