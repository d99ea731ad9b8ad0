using System;
using System.Data;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.IO;
using System.Threading;
using System.Xml;

using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Language;

using Selmetra.Thermography.SmartView.Base.Settings;

using Selmetra.Thermography.SmartView.Components;
using Selmetra.Thermography.SmartView.Interfaces.CameraTypes;

namespace Selmetra.Thermography.SmartView.Base.RenderingEngine
{
    /// <summary>
    /// This rendering engine contains methods that will return the value of a formatted standard string/image to be
    /// used as in insert tag processing or by other code.
    /// </summary>
    public class RenderingEngine : IDataProvider
    {
        /// <summary>
        /// This is the required name for every insert tag in the system. Which
        /// should line up with a specific set of functionality defined in the
        /// code.
        /// </summary>
        public const string REQUEST_NAME = "REQUEST_NAME";

        /// <summary>
        /// This is the required is2 for every insert tag in the system. Which
        /// should line up with a loaded ISiImage for this application to call
        /// the relative rendering methods on.
        /// </summary>
        public const string REQUEST_IS2 = "REQUEST_IS2";

        /// <summary>
        /// This is a supplied constant for all inserttag processing of strings
        /// in specific to translate the values that are build in code into the
        /// requested language. 
        /// </summary>
        public const string REQUEST_LANGUAGE = "REQUEST_LANGUAGE";

        /// <summary>
        /// This is a supplied constant for all inserttag processing of XMLReport settings used when building the xml that will build the reports.
        /// </summary>
        public const string REQUEST_SETTINGS = "REQUEST_SETTINGS";

        /// <summary>
        /// This is a supplied constant for all inserttag processing of Temperature Units
        /// </summary>
        public const string REQUEST_TEMP_UNIT = "UNITS";

        /// <summary>
        /// This is a supplied constant for all inserttag processing of Measurement Units
        /// </summary>
        public const string REQUEST_DISTANCE_UNIT = "DISTANCE_UNITS";

        /// <summary>
        /// Set Image name attributes XMLReportBuilder
        /// </summary>
        public const string Add_Image_Name = "Add_Image_Name";

        /// <summary>
        /// This is a supplied constant for a few inserttags to coorespond to
        /// the constants in the default RadiometricToolPalette and specific to
        /// the service SetPalette request.
        /// </summary>
        public const string SIZE = "size";

        /// <summary>
        /// A set of requestMethods that should be loaded from the specific names only of the
        /// class methods inside this particular class. Initialized in the
        /// constructor via Reflection on the methods of this specific object.
        /// </summary>
        private Dictionary<string, RequestMethod> requestMethods = new Dictionary<string, RequestMethod>();

        /// <summary>
        /// This is the reference to the Language Lookup Singleton that is much cheaper to do this way. 
        /// </summary>
        private LanguageLookup languageLookup = new LanguageLookup();

        /// <summary>
        /// Constructor used to initialize the requestMethods and required IS2
        /// for the methods defined on this class.
        /// </summary>
        public RenderingEngine()
        {
            // Find all the valid method methods and make them into a list
            foreach (MethodInfo info in typeof(RenderingEngine).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Methods with no ValidIS2Required attribute are never registered, so Request
                // cannot reach them. A method carrying the attribute defaults to requiring an
                // image unless the attribute says otherwise.
                bool validIS2 = true;

                // See if we have the special attributes to determine if the method needs to run when there is a valid image.
                // - If not we always assume only work with valid images
                object[] validIS2Attribs = info.GetCustomAttributes(typeof(ValidIS2Required), false);

                // This check is the registration filter: a method without the attribute is skipped
                // entirely, not registered as requiring an image.
                if (0 != validIS2Attribs.Length)
                {
                    foreach (ValidIS2Required attib in validIS2Attribs)
                    {
                        // Only the first attribute counts; the break leaves the loop after reading
                        // it.
                        validIS2 = attib.RequiresValidIS2;
                        break;
                    }
                    // Keys are the plain method names, so a request name must match a method name
                    // exactly, case included. Two registered methods with the same name would make
                    // Add throw here and stop the constructor.
                    requestMethods.Add(info.Name, new RequestMethod(info, validIS2));
                }
            }
        }

        #region IDataProvider Members
        /// <summary>
        /// The main request entry method of this class called from InsertTagProcessor
        /// and other calling objects. This will lookup the method types it can call, given the
        /// proper key/value pairs inside of the arguments and then call the method. Each specific
        /// method that it finds will have a specific set of arguments to use as method parameters
        /// for insert tag processing and other processing.
        /// </summary>
        /// <param name="args">set of key/value pairs that are used to lookup additional data for rendering</param>
        /// <returns>the rendered object set</returns>
        public object Request(Dictionary<string, object> args)
        {
            Result result = new Result();

            // This must come first: the lookup on the next line indexes requestMethods by name and
            // would throw if the name were missing or unknown.
            if (false == ValidateRequestArgs(args, result))
            {
                return result;
            }
            // The image check runs only for methods whose attribute asks for it. Methods marked
            // false, such as REPORT_DATE, still run when REQUEST_IS2 is absent or null.
            if (requestMethods[args[REQUEST_NAME].ToString()].RequiresIS2 && false == ValidateIS2(args, result))
            {
                return result;
            }

            // Any exception from the invoked method, including one Invoke wraps in
            // TargetInvocationException, is swallowed. The caller then gets the empty Result
            // created above, with no error message.
            try
            {
                MethodInfo info = requestMethods[args[REQUEST_NAME].ToString()].Method;
                if (null != info)
                {
                    // Invoke's return value is taken with "as Result", so a registered method that
                    // returns some other type yields null here instead of a Result.
                    result = info.Invoke(this, new object[] { args }) as Result;
                }
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Validate the main request arguments to make sure we were called with
        /// a requestName that maps to one of our methods.
        /// </summary>
        /// <param name="args">set of key/value pairs that are used to lookup additional data for rendering</param>
        /// <param name="result">this is the object that is returned from the request to allow for setting error messages details</param>
        /// <returns>true if the arguments were valid, false otherwise</returns>
        private bool ValidateRequestArgs(Dictionary<string, object> args, Result result)
        {
            // A null or empty argument set is rejected before any key lookup, so later code can
            // index args safely.
            if (args == null || args.Count == 0)
            {
                result.ErrorMessage = "MESSAGE_THE_ARGUMENTS_SPECIFIED_WERE_NOT_FOUND_OR_ARE_INCORRECT";

                return false;
            }

            if (false == ValidateRequestValue(args, REQUEST_NAME))
            {
                result.ErrorMessage = "MESSAGE_THE_REQUEST_NAME_WAS_NOT_SPECIFIED_OR_IS_INCORRECT";

                return false;
            }


            // An unknown name gets the same message as a missing one, so callers cannot tell the
            // two cases apart.
            if (false == requestMethods.ContainsKey(args[REQUEST_NAME].ToString()))
            {
                result.ErrorMessage = "MESSAGE_THE_REQUEST_NAME_WAS_NOT_SPECIFIED_OR_IS_INCORRECT";

                return false;
            }

            return true;
        }

        /// <summary>
        /// Validate that a specific key is in the request arguments. This version does not validate
        /// that the incoming key contains anything since it returns true if the key exists. Its up to 
        /// the methods being called to verify they have exactly the data they need.
        /// </summary>
        /// <param name="args">set of key/value pairs that are used to lookup additional data for rendering</param>
        /// <param name="key">the key value we are checking to see if it exists in the request arguments</param>
        /// <returns>true if the key exists or false if not</returns>
        private bool ValidateRequestValue(Dictionary<string, object> args, string key)
        {
            // A key that is present but holds null counts as absent. An empty string value still
            // counts as present, because only null is tested.
            if (null != key && key.Length > 0 && args.ContainsKey(key) && null != args[key])
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Validate that the IS2 image is given in the request arguments.
        /// </summary>
        /// <param name="args">set of key/value pairs that are used to lookup additional data for rendering</param>
        /// <param name="result">this is the object that is returned from the request to allow for setting error messages details</param>
        /// <returns>true if the IS2 exists or false if not</returns>
        private bool ValidateIS2(Dictionary<string, object> args, Result result)
        {
            // This only proves REQUEST_IS2 holds a non-null object. Each request method still
            // checks for the interface it needs and leaves Contents unset when the image lacks it.
            if (false == ValidateRequestValue(args, REQUEST_IS2))
            {
                result.ErrorMessage = "MESSAGE_THE_IR_IMAGE_FILE_SPECIFIED_WAS_NOT_FOUND_OR_WAS_INCORRECT";

                return false;
            }

            return true;
        }

        /// <summary>
        /// Figure out the appropriate temperature unit from the request arguments, which an external entity may have 
        /// specified. If not specified, we just return the native setting in the IS2 on a single temperature.
        /// </summary>
        /// <param name="args">set of key/value pairs that are used to lookup additional data for rendering</param>
        /// <returns>the temperature unit we desire to use when rendering values</returns>
        private TemperatureUnit GetTempUnitFromArgs(Dictionary<string, object> args)
        {
            // With no UNITS entry the result is always Celsius, not a unit read from the image.
            TemperatureUnit temp = TemperatureUnit.Celsius;

            if (ValidateRequestValue(args, REQUEST_TEMP_UNIT))
            {
                // Gas-find images only reach this when UNITS is present. They then get the value
                // -1 cast to TemperatureUnit, which is UltraContrast (no unit). Formatting code
                // downstream receives that value.
                if (this.IMAGE_GASFIND_MODE(args))
                {
                    temp = ((TemperatureUnit)((-1)));
                }
                else
                {
                    // The UNITS entry must already hold a TemperatureUnit, or a value that unboxes
                    // to one. Any other type throws InvalidCastException here.
                    temp = (TemperatureUnit)args[REQUEST_TEMP_UNIT];
                }
            }

            return temp;
        }

        /// <summary>
        /// Figure out the appropriate measurement unit from the request arguments, which an external entity may have 
        /// specified. If not specified, we just return the native setting in the IS2.
        /// </summary>
        /// <param name="args">set of key/value pairs that are used to lookup additional data for rendering</param>
        /// <returns>the distance unit we desire to use when rendering values</returns>
        private MeasurementUnitSystem GetMeasurementUnitFromArgs(Dictionary<string, object> args)
        {
            // With no DISTANCE_UNITS entry this is the enum's default, which is its zero value.
            MeasurementUnitSystem mu = default(MeasurementUnitSystem);

            if (ValidateRequestValue(args, REQUEST_DISTANCE_UNIT))
            {
                // The DISTANCE_UNITS entry must unbox as MeasurementUnitSystem, or the cast
                // throws.
                mu = (MeasurementUnitSystem)args[REQUEST_DISTANCE_UNIT];
            }

            return mu;
        }

        /// <summary>
        /// Given a set of arguments in the request, look up the appropriate palette color scheme
        /// that we will use to either to refer to a palette or change the palette being referred to
        /// in the request arguments.
        /// </summary>
        /// <param name="args">set of key/value pairs that are used to lookup additional data for rendering</param>
        /// <returns>an optional palette color scheme to change an existing palette to, or be reflected in the next rendering</returns>
        private PaletteColorScheme? GetPaletteColorSchemeFromArgs(Dictionary<string, object> args)
        {
            // Null means "leave the palette alone". It is returned for "Default", for unrecognised
            // names, when the image already uses the requested scheme, and when no allowed scheme
            // carries the matching title.
            PaletteColorScheme? scheme = null;

            if (ValidateRequestValue(args, "Palette"))
            {
                string palette = args["Palette"].ToString();

                // This cast gives null when the image does not support IRadiometricPalette. The
                // palette is then left alone, as for "Default".
                IRadiometricPalette toolInterface = (args[RenderingEngine.REQUEST_IS2] as IsiImage) as IRadiometricPalette;

                // Request names use underscores, but they are matched against scheme titles that
                // use spaces. For example, "Blue_Red" selects the scheme titled "Blue Red", and
                // "Grayscale_Inverted" selects "Grayscale Inverted".
                if (palette == "Default" || null == toolInterface)
                {
                }
                else if (palette == "Grayscale")
                {
                    // Already on the requested scheme: scheme stays null, so the caller does not
                    // reassign the same palette.
                    if (toolInterface.ColorScheme.title != "Grayscale")
                    {
                        // Only schemes in AllowedColorSchemes are candidates, and the first one
                        // with the exact title wins. If the camera does not offer the title, the
                        // result is null.
                        foreach (PaletteColorScheme paletteColorScheme in toolInterface.AllowedColorSchemes.Values)
                        {
                            if (paletteColorScheme.title == "Grayscale")
                            {
                                scheme = paletteColorScheme;
                                break;
                            }
                        }
                    }
                }
                else if (palette == "Grayscale_Inverted")
                {
                    if (toolInterface.ColorScheme.title != "Grayscale Inverted")
                    {
                        foreach (PaletteColorScheme paletteColorScheme in toolInterface.AllowedColorSchemes.Values)
                        {
                            if (paletteColorScheme.title == "Grayscale Inverted")
                            {
                                scheme = paletteColorScheme;
                                break;
                            }
                        }
                    }
                }
                else if (palette == "Blue_Red")
                {
                    if (toolInterface.ColorScheme.title != "Blue Red")
                    {
                        foreach (PaletteColorScheme paletteColorScheme in toolInterface.AllowedColorSchemes.Values)
                        {
                            if (paletteColorScheme.title == "Blue Red")
                            {
                                scheme = paletteColorScheme;
                                break;
                            }
                        }
                    }
                }
                else if (palette == "High_Contrast")
                {
                    if (toolInterface.ColorScheme.title != "High Contrast")
                    {
                        foreach (PaletteColorScheme paletteColorScheme in toolInterface.AllowedColorSchemes.Values)
                        {
                            if (paletteColorScheme.title == "High Contrast")
                            {
                                scheme = paletteColorScheme;
                                break;
                            }
                        }
                    }
                }
                else if (palette == "Ironbow")
                {
                    if (toolInterface.ColorScheme.title != "Ironbow")
                    {
                        foreach (PaletteColorScheme paletteColorScheme in toolInterface.AllowedColorSchemes.Values)
                        {
                            if (paletteColorScheme.title == "Ironbow")
                            {
                                scheme = paletteColorScheme;
                                break;
                            }
                        }
                    }
                }
                else if (palette == "Hot_Metal")
                {
                    if (toolInterface.ColorScheme.title != "Hot Metal")
                    {
                        foreach (PaletteColorScheme paletteColorScheme in toolInterface.AllowedColorSchemes.Values)
                        {
                            if (paletteColorScheme.title == "Hot Metal")
                            {
                                scheme = paletteColorScheme;
                                break;
                            }
                        }
                    }
                }
                else if (palette == "Amber")
                {
                    if (toolInterface.ColorScheme.title != "Amber")
                    {
                        foreach (PaletteColorScheme paletteColorScheme in toolInterface.AllowedColorSchemes.Values)
                        {
                            if (paletteColorScheme.title == "Amber")
                            {
                                scheme = paletteColorScheme;
                                break;
                            }
                        }
                    }
                }
                else if (palette == "Amber_Inverted")
                {
                    if (toolInterface.ColorScheme.title != "Amber Inverted")
                    {
                        foreach (PaletteColorScheme paletteColorScheme in toolInterface.AllowedColorSchemes.Values)
                        {
                            if (paletteColorScheme.title == "Amber Inverted")
                            {
                                scheme = paletteColorScheme;
                                break;
                            }
                        }
                    }
                }
            }

            return scheme;
        }

        /// <summary>
        /// Rather than cast everytime to this common interface, look it up in the request arguments and see
        /// what is there. If nothing is there return null.
        /// </summary>
        /// <param name="args">set of key/value pairs that are used to lookup additional data for rendering</param>
        /// <returns>the palette interface we are talking to in the request arguments as an IRadiometricPalette, or null if we aren't talking about an image</returns>
        private IRadiometricPalette GetPaletteFromArgs(Dictionary<string, object> args)
        {
            // The result is null when the image does not support the palette interface.
            // GetPaletteFromArgs callers such as IMAGE_GASFIND_MODE handle that case.
            return args[RenderingEngine.REQUEST_IS2] as IRadiometricPalette;
        }
        #endregion

        #region RenderingEngine Request Methods
        /// <summary>
        /// Returns a Dictionary of request methods from the RenderingEngine
        /// </summary>
        /// <param name="args">params passed in from passed in args dictionary.</param>
        /// <returns>Dictionary of requestMethods</returns>
        private object GetRequestMethods(Dictionary<string, object> args)
        {
            // This method has no ValidIS2Required attribute, so it is never registered and cannot
            // be reached through Request.
            Result result = new Result();

            result.Contents = requestMethods;

            return result;
        }

        /// <summary>
        /// This is the only request that does not need an image: it reports the time of rendering,
        /// not anything stored in the file.
        /// </summary>
        [ValidIS2Required(false)]
        private Result REPORT_DATE(Dictionary<string, object> args)
        {
            Result result = new Result();

            // Formatted with the current thread's culture, so the text follows whatever culture
            // the rendering thread runs under, not REQUEST_LANGUAGE.
            result.Contents = DateTime.Now.ToString(Thread.CurrentThread.CurrentCulture);

            return result;
        }

        /// <summary>
        /// The DSP version that resulted in this image being made.
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>the string if the IS2 exists and we are talking about a image with this attribute</returns>
        [ValidIS2Required(true)]
        private Result CAMERA_DSP_VERSION(Dictionary<string, object> args)
        {
            Result result = new Result();

            if (args[RenderingEngine.REQUEST_IS2] is IImageInfo)
            {
                result.Contents = (args[RenderingEngine.REQUEST_IS2] as IImageInfo).DspVersion;
            }

            return result;
        }

        /// <summary>
        /// The lens description that from the image.
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>the string if the IS2 exists and we are talking about a image with this attribute</returns>
        [ValidIS2Required(true)]
        private Result CAMERA_LENS_DESCRIPTION(Dictionary<string, object> args)
        {
            Result result = new Result();

            if (args[RenderingEngine.REQUEST_IS2] is IImageInfo)
            {
                result.Contents = (args[RenderingEngine.REQUEST_IS2] as IImageInfo).LensDescription;
            }

            return result;
        }

        /// <summary>
        /// The lens serial number that from the image.
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>the string if the IS2 exists and we are talking about a image with this attribute</returns>
        [ValidIS2Required(true)]
        private Result CAMERA_LENS_SERIAL_NUMBER(Dictionary<string, object> args)
        {
            Result result = new Result();

            if (args[RenderingEngine.REQUEST_IS2] is IImageInfo)
            {
                result.Contents = (args[RenderingEngine.REQUEST_IS2] as IImageInfo).LensSerialNum;
            }

            return result;
        }

        /// <summary>
        /// The camera manufacturer that from the image.
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>the string if the IS2 exists and we are talking about a image with this attribute</returns>
        [ValidIS2Required(true)]
        private Result CAMERA_MANUFACTURER(Dictionary<string, object> args)
        {
            Result result = new Result();

            if (args[RenderingEngine.REQUEST_IS2] is IImageInfo)
            {
                result.Contents = (args[RenderingEngine.REQUEST_IS2] as IImageInfo).Manufacturer;
            }

            return result;
        }

        /// <summary>
        /// The camera model that from the image.
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>the string if the IS2 exists and we are talking about a image with this attribute</returns>
        [ValidIS2Required(true)]
        private Result CAMERA_MODEL(Dictionary<string, object> args)
        {
            Result result = new Result();

            if (args[RenderingEngine.REQUEST_IS2] is IImageInfo)
            {
                result.Contents = (args[RenderingEngine.REQUEST_IS2] as IImageInfo).Model;
            }

            return result;
        }

        /// <summary>
        /// The IR Sensor Size in use with this camera.
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>the string if the IS2 exists and we are talking about a image with this attribute</returns>
        [ValidIS2Required(true)]
        private Result IR_SENSOR_SIZE(Dictionary<string, object> args)
        {
            Result result = new Result();

            if (args[RenderingEngine.REQUEST_IS2] is IImageInfo)
            {
                bool isProIRImage = false;

                // This cast assumes every IImageInfo here is also an IsiImage. An object that
                // implements only IImageInfo would throw on ImageType.
                if ((args[RenderingEngine.REQUEST_IS2] as IsiImage).ImageType == ImageTypes.PIP)
                {
                    isProIRImage = true;
                }

                // Only fusion images report a sensor size, for example "320 x 240". Every other
                // image type gives an empty string, which IMAGE_INFO_TABLE uses to drop the row.
                if (isProIRImage)
                {
                    result.Contents = string.Format("{0} x {1}", ((args[RenderingEngine.REQUEST_IS2] as IImageInfo).DisplayableIRSize.Width),
                                                                 ((args[RenderingEngine.REQUEST_IS2] as IImageInfo).DisplayableIRSize.Height));
                }
                else
                {
                    result.Contents = string.Empty;
                }
            }

            return result;
        }

        /// <summary>
        /// The OCA version that resulted in this image being made on the Selmetra 300 series camera.
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>the string if the IS2 exists and we are talking about a image with this attribute</returns>
        [ValidIS2Required(true)]
        private Result CAMERA_OCA_VERSION(Dictionary<string, object> args)
        {
            Result result = new Result();

            if (args[RenderingEngine.REQUEST_IS2] is IImageInfo)
            {
                result.Contents = (args[RenderingEngine.REQUEST_IS2] as IImageInfo).OcaVersion;
            }

            return result;
        }

        /// <summary>
        /// The camera serial number that from the image.
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>the string if the IS2 exists and we are talking about a image with this attribute</returns>
        [ValidIS2Required(true)]
        private Result CAMERA_SERIAL_NUMBER(Dictionary<string, object> args)
        {
            Result result = new Result();

            if (args[RenderingEngine.REQUEST_IS2] is IImageInfo)
            {
                result.Contents = (args[RenderingEngine.REQUEST_IS2] as IImageInfo).CameraSerialNum;
            }

            return result;
        }

        /// <summary>
        /// The image basename that from the image based on full file path.
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>the string if the IS2 exists and we are talking about a image with this attribute</returns>
        [ValidIS2Required(true)]
        private Result IMAGE_NAME(Dictionary<string, object> args)
        {
            Result result = new Result();

            if (args[RenderingEngine.REQUEST_IS2] is IIsiImageFile)
            {
                // FileInfo.Name keeps only the last path segment. For example, a file stored under
                // a folder path as "site7.is2" becomes just "site7.is2".
                result.Contents = new FileInfo((args[RenderingEngine.REQUEST_IS2] as IIsiImageFile).FileName).Name;
            }

            return result;
        }

        /// <summary>
        /// The measurement range of the image based on setup in the report as well.
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>the IS2 exists and we are talking about a image with this attribute</returns>
        [ValidIS2Required(true)]
        private Result IMAGE_RANGE(Dictionary<string, object> args)
        {
            Result result = new Result();

            if (args[RenderingEngine.REQUEST_IS2] is IImageInfo)
            {
                // The range text is formatted in the unit from GetTempUnitFromArgs, so a gas-find
                // image with UNITS present passes the -1 unit through.
                result.Contents = (args[RenderingEngine.REQUEST_IS2] as IImageInfo).GetFormattedTempRange(this.GetTempUnitFromArgs(args));
            }

            return result;
        }

        /// <summary>
        /// Whether or not the image is a gasfind image or not
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>true if the image is a gasfind image, otherwise false</returns>
        [ValidIS2Required(true)]
        private bool IMAGE_GASFIND_MODE(Dictionary<string, object> args)
        {
            // Gas-find mode means only that the image's palette needs ultra contrast. Images
            // without a radiometric palette are never in gas-find mode.
            bool gasFlag = false;
            IRadiometricPalette palette = this.GetPaletteFromArgs(args);

            if (null != palette)
            {
                if (palette.UltraContrastRequired)
                {
                    gasFlag = true;
                }
            }

            return gasFlag;
        }

        /// <summary>
        /// The image time of the image based on setup in the report as well.
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>the IS2 exists and we are talking about a image with this attribute</returns>
        [ValidIS2Required(true)]
        private Result IMAGE_TIME_TAG(Dictionary<string, object> args)
        {

            Result result = new Result();

            IImageInfo image = args[RenderingEngine.REQUEST_IS2] as IImageInfo;
            if (null != image)
            {
                DateTime time = image.ImageTime;
                // The full date and time in the current thread's culture, for example "3/4/2021
                // 1:05:09 PM" in a culture whose date and time are separated by spaces.
                result.Contents = image.ImageTime.ToString(Thread.CurrentThread.CurrentCulture);
            }

            return result;
        }

        /// <summary>
        /// The image date of the image based on setup in the report as well.
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>the IS2 exists and we are talking about a image with this attribute</returns>
        [ValidIS2Required(true)]
        private Result IMAGE_TIME_DATEONLY_TAG(Dictionary<string, object> args)
        {
            Result result = new Result();

            IImageInfo image = args[RenderingEngine.REQUEST_IS2] as IImageInfo;
            if (null != image)
            {
                DateTime time = image.ImageTime;
                // Keeps only the text before the first space. This assumes the culture writes the
                // date first and puts no spaces inside it; a date with internal spaces would be
                // cut short.
                result.Contents = image.ImageTime.ToString(Thread.CurrentThread.CurrentCulture).Split(' ')[0].ToString();
            }

            return result;
        }

        /// <summary>
        /// The image time of the image based on setup in the report as well.
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>the IS2 exists and we are talking about a image with this attribute</returns>
        [ValidIS2Required(true)]
        private Result IMAGE_TIME_TIMEONLY_TAG(Dictionary<string, object> args)
        {
            Result result = new Result();

            IImageInfo image = args[RenderingEngine.REQUEST_IS2] as IImageInfo;
            if (null != image)
            {
                DateTime time = image.ImageTime;
                // The date part is dropped and whatever follows is treated as the time. Three or
                // more parts, as in "date time PM", give "time PM". Exactly two parts give just
                // the time. Parts beyond the third are discarded.
                string[] dateTimeString = image.ImageTime.ToString(Thread.CurrentThread.CurrentCulture).Split(' ');
                if (dateTimeString.Length >= 3)
                {
                    result.Contents = string.Format("{0} {1}", dateTimeString[1].ToString(), dateTimeString[2].ToString());
                }
                else if (2 == dateTimeString.Length)
                {
                    result.Contents = string.Format("{0}", dateTimeString[1].ToString());
                }
            }

            return result;
        }

        /// <summary>
        /// The average temperature measurement from the camera.
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>the string if the IS2 exists and we are talking about a image with this attribute</returns>
        [ValidIS2Required(true)]
        private Result IMAGE_AVERAGE_TEMPERATURE(Dictionary<string, object> args)
        {
            Result result = new Result();

            // Gas-find images carry no meaningful temperatures, so these requests return an empty
            // Contents for them rather than a value.
            if (false == this.IMAGE_GASFIND_MODE(args))
            {
                if (args[RenderingEngine.REQUEST_IS2] is IImageInfo)
                {
                    result.Contents = (args[RenderingEngine.REQUEST_IS2] as IImageInfo).GetFormattedAverageTemp(this.GetTempUnitFromArgs(args));
                }
            }

            return result;
        }

        /// <summary>
        /// The background temperature measurement from the camera.
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>the string if the IS2 exists and we are talking about a image with this attribute</returns>
        [ValidIS2Required(true)]
        private Result IMAGE_BACKGROUND_TEMPERATURE(Dictionary<string, object> args)
        {
            Result result = new Result();

            if (false == IMAGE_GASFIND_MODE(args))
            {
                if (args[RenderingEngine.REQUEST_IS2] is IImageInfo)
                {
                    result.Contents = (args[RenderingEngine.REQUEST_IS2] as IImageInfo).GetFormattedBackgroundTemp(this.GetTempUnitFromArgs(args));
                }
            }

            return result;
        }

        /// <summary>
        /// The image calibration range as it was recorded from the camera.
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>the string if the IS2 exists and we are talking about a image with this attribute</returns>
        [ValidIS2Required(true)]
        private Result IMAGE_CALIBRATION_RANGE(Dictionary<string, object> args)
        {
            Result result = new Result();

            if (false == IMAGE_GASFIND_MODE(args))
            {
                if (args[RenderingEngine.REQUEST_IS2] is IImageInfo)
                {
                    result.Contents = (args[RenderingEngine.REQUEST_IS2] as IImageInfo).GetFormattedCalRange(this.GetTempUnitFromArgs(args));
                }
            }

            return result;
        }

        /// <summary>
        /// The compass bearing recorded with the image.
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>the string if the IS2 exists and we are talking about a image with this attribute</returns>
        [ValidIS2Required(true)]
        private Result COMPASS(Dictionary<string, object> args)
        {
            Result result = new Result();

            if (args[RenderingEngine.REQUEST_IS2] is IImageInfo)
            {
                // Reading index 0 is the single-frame reading. An invalid reading leaves Contents
                // null, not an empty string.
                if ((args[RenderingEngine.REQUEST_IS2] as IImageInfo).GetCompassReadingValid(0))
                {
                    result.Contents = (args[RenderingEngine.REQUEST_IS2] as IImageInfo).GetCompassBearingString(0);
                }
            }

            return result;
        }

        /// <summary>
        /// The GPS location recorded with the image.
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>the string if the IS2 exists and we are talking about a image with this attribute</returns>
        [ValidIS2Required(true)]
        private Result GPS(Dictionary<string, object> args)
        {
            Result result = new Result();

            if (args[RenderingEngine.REQUEST_IS2] is IImageInfo)
            {
                // Like COMPASS: an invalid GPS reading leaves Contents null rather than an empty
                // string.
                if ((args[RenderingEngine.REQUEST_IS2] as IImageInfo).GetGPSReadingValid(0))
                {
                    result.Contents = (args[RenderingEngine.REQUEST_IS2] as IImageInfo).GetGPSReadingString(0);
                }
            }

            return result;
        }

        /// <summary>
        /// The air temperature adjustment value stored inside the IS2 used to calculate this image.
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>the string if the IS2 exists and we are talking about a image with this attribute</returns>
        [ValidIS2Required(true)]
        private Result AIR_TEMPERATURE_ADJUSTMENT(Dictionary<string, object> args)
        {
            Result result = new Result();

            if (false == IMAGE_GASFIND_MODE(args))
            {
                if (args[RenderingEngine.REQUEST_IS2] is IImageInfo)
                {
                    result.Contents = (args[RenderingEngine.REQUEST_IS2] as IImageInfo).GetAirTemperatureString();
                }
            }

            return result;
        }

        /// <summary>
        /// The humidity adjustment value stored inside the IS2 used to calculate this image.
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>the string if the IS2 exists and we are talking about a image with this attribute</returns>
        [ValidIS2Required(true)]
        private Result HUMIDITY_ADJUSTMENT(Dictionary<string, object> args)
        {
            Result result = new Result();

            if (false == IMAGE_GASFIND_MODE(args))
            {
                if (args[RenderingEngine.REQUEST_IS2] is IImageInfo)
                {
                    result.Contents = (args[RenderingEngine.REQUEST_IS2] as IImageInfo).GetRelativeHumidityString();

                    // When the image has no relative-humidity text, the HumidityCompensation
                    // value's own ToString is used instead. IMAGE_HUMIDITY_ADJUSTMENT has no such
                    // fallback and can return null.
                    if (null == result.Contents)
                    {
                        result.Contents = ((args[RenderingEngine.REQUEST_IS2] as IImageInfo).HumidityCompensation).ToString();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The severity value associated with the IS2 image assuming the image has been analyzed with some external state where
        /// it was saved in the test data of the image and we run this against XMLImage.
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>the severity value part of the analysis</returns>
        [ValidIS2Required(true)]
        private Result SEVERITY(Dictionary<string, object> args)
        {
            Result result = new Result();

            if (args[RenderingEngine.REQUEST_IS2] is IImageInfo)
            {
                result.Contents = (args[RenderingEngine.REQUEST_IS2] as IImageInfo).Severity;
            }

            return result;
        }

        /// <summary>
        /// The image comment stored inside the IS2, the comment added/edited in the Selmetra application, and otherwise
        /// be empty during a render where is wasn't edited.
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>a string of the image comment string only of course</returns>
        [ValidIS2Required(true)]
        private Result IMAGE_COMMENT(Dictionary<string, object> args)
        {
            Result result = new Result();

            if (args[RenderingEngine.REQUEST_IS2] is IImageInfo)
            {
                result.Contents = (args[RenderingEngine.REQUEST_IS2] as IImageInfo).Comments;
            }

            return result;
        }

        /// <summary>
        /// Works exactly like the same as IMAGE_COMMENT - the DIF file for reference images is the main IS2 image that has all the information in it.
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>a string of the reference image comment string only of course</returns>
        [ValidIS2Required(true)]
        private Result REFERENCE_IMAGE_COMMENT(Dictionary<string, object> args)
        {
            // The same lookup as IMAGE_COMMENT on the same image; only the tag name differs.
            return IMAGE_COMMENT(args);
        }

        /// <summary>
        /// Returns the compass bearing in the final IS2 as part of the image info in the metadata.
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>a string of the compass bearing</returns>
        [ValidIS2Required(true)]
        private Result IMAGE_COMPASS(Dictionary<string, object> args)
        {
            Result result = new Result();

            if (args[RenderingEngine.REQUEST_IS2] is IImageInfo)
            {
                if ((args[RenderingEngine.REQUEST_IS2] as IImageInfo).GetCompassReadingValid(0))
                {
                    result.Contents = (args[RenderingEngine.REQUEST_IS2] as IImageInfo).GetCompassBearingString(0);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the GPS reading saved inside of the iS2 image within image info metadata.
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>a string of the GPS reading</returns>
        [ValidIS2Required(true)]
        private Result IMAGE_GPS(Dictionary<string, object> args)
        {
            Result result = new Result();

            if (args[RenderingEngine.REQUEST_IS2] is IImageInfo)
            {
                if ((args[RenderingEngine.REQUEST_IS2] as IImageInfo).GetGPSReadingValid(0))
                {
                    result.Contents = (args[RenderingEngine.REQUEST_IS2] as IImageInfo).GetGPSReadingString(0);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the air temperature adjustment saved on the IS2 image within image info metadata.
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>a string of the air temperature adjustment</returns>
        [ValidIS2Required(true)]
        private Result IMAGE_AIR_TEMPERATURE_ADJUSTMENT(Dictionary<string, object> args)
        {
            Result result = new Result();

            if (false == IMAGE_GASFIND_MODE(args))
            {
                if (args[RenderingEngine.REQUEST_IS2] is IImageInfo)
                {
                    result.Contents = (args[RenderingEngine.REQUEST_IS2] as IImageInfo).GetAirTemperatureString();
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the relative humidity adjustment saved on the IS2 image within image info metadata.
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>a string of the relative humidity adjustment</returns>
        [ValidIS2Required(true)]
        private Result IMAGE_HUMIDITY_ADJUSTMENT(Dictionary<string, object> args)
        {
            Result result = new Result();

            if (false == IMAGE_GASFIND_MODE(args))
            {
                if (args[RenderingEngine.REQUEST_IS2] is IImageInfo)
                {
                    result.Contents = (args[RenderingEngine.REQUEST_IS2] as IImageInfo).GetRelativeHumidityString();
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the distance to target saved on the IS2 image within image info metadata.
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>a string of the distance to target</returns>
        [ValidIS2Required(true)]
        private Result IMAGE_DISTANCE_TO_TARGET(Dictionary<string, object> args)
        {
            Result result = new Result();

            if (args[RenderingEngine.REQUEST_IS2] is IImageInfo)
            {
                if ((args[RenderingEngine.REQUEST_IS2] as IImageInfo).GetDistanceMeasurementValid(0))
                {
                    // A null unit is passed here, while DISTANCE_TO_TARGET passes the unit from
                    // the request. The two tags can therefore format the same distance
                    // differently.
                    result.Contents = (args[RenderingEngine.REQUEST_IS2] as IImageInfo).GetDistanceMeasurementInMillimetersString(0, null);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the severity value saved on the IS2 image within image info metadata.
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>a string of severity value</returns>
        [ValidIS2Required(true)]
        private Result IMAGE_SEVERITY(Dictionary<string, object> args)
        {
            Result result = new Result();

            if (args[RenderingEngine.REQUEST_IS2] is IImageInfo)
            {
                result.Contents = (args[RenderingEngine.REQUEST_IS2] as IImageInfo).Severity;
            }

            return result;
        }

        /// <summary>
        /// Returns the emissivity saved on the IS2 image.
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>a string of emissivity value - after checking the interface required</returns>
        [ValidIS2Required(true)]
        private Result IMAGE_EMISSIVITY(Dictionary<string, object> args)
        {
            Result result = new Result();

            if (false == IMAGE_GASFIND_MODE(args))
            {
                if (args[RenderingEngine.REQUEST_IS2] is IEmissivity)
                {
                    // Emissivity is read through IEmissivity, not IImageInfo, so an image lacking
                    // that interface gives null Contents even when it has image info.
                    result.Contents = (args[RenderingEngine.REQUEST_IS2] as IEmissivity).Emissivity.ToString();
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the transmission saved on the IS2 image.
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>a string of transmission value - after checking the interface required</returns>
        [ValidIS2Required(true)]
        private Result TRANSMISSION(Dictionary<string, object> args)
        {
            Result result = new Result();

            if (false == IMAGE_GASFIND_MODE(args))
            {
                if (args[RenderingEngine.REQUEST_IS2] is IEmissivity)
                {
                    Transmission temp = (args[RenderingEngine.REQUEST_IS2] as IEmissivity).Transmission;
                    // A transmission of zero or less is reported as an empty string.
                    // IMAGE_INFO_TABLE relies on that to leave the transmission row out.
                    if (temp.Value > 0)
                    {
                        result.Contents = temp.ToString();
                    }
                    else
                    {
                        result.Contents = string.Empty;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Works exactly like TRANSMISSION - its just a naming difference for the annotation.
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>a string of transmission value - after checking the interface required</returns>
        [ValidIS2Required(true)]
        private Result IMAGE_TRANSMISSION(Dictionary<string, object> args)
        {
            return TRANSMISSION(args);
        }

        /// <summary>
        /// IMAGE_FILE_LOCATION - similar to IMAGE_NAME but previously on Xmodem/FSP work,
        /// we had to start the file location name with a slash so this still uses that name.
        /// The name of the image file on a share or local location.
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>the string if the IS2 exists and we are talking about a image with this attribute</returns>
        [ValidIS2Required(true)]
        private Result IMAGE_FILE_LOCATION(Dictionary<string, object> args)
        {
            Result result = new Result();

            if (args[RenderingEngine.REQUEST_IS2] is IImageInfo)
            {
                // ProIR images take their path from the file interface; all others take it from
                // the image info. Both are reformatted the same way.
                if ((args[RenderingEngine.REQUEST_IS2] as IsiImage).ImageType == ImageTypes.ProIRImage)
                {
                    // Every backslash is followed by a space. For example, C:\data\a.is2 becomes
                    // "C:\ data\ a.is2".
                    result.Contents = (args[RenderingEngine.REQUEST_IS2] as IIsiImageFile).FileName.Replace(@"\", @"\ ");
                }
                else
                {
                    result.Contents = (args[RenderingEngine.REQUEST_IS2] as IImageInfo).FileName.Replace("\\", "\\ ");
                }
            }

            return result;
        }

        /// <summary>
        /// Input is to be the IS2 image for which the temperature profile will be shown. Output is the chart.
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>an Image object - which is a result wrapper as well that will be saved in a secondary folder in the XMLReport round trip</returns>
        [ValidIS2Required(true)]
        private Result IMAGE_GRAPH(Dictionary<string, object> args)
        {
            Result result = new Result();

            try
            {
                // The profile is drawn from a clone, so the using block disposes only the copy.
                // The loaded image passed in args is not disposed here.
                using (IsiImage isii = (args[RenderingEngine.REQUEST_IS2] as IsiImage).Clone)
                {
                    if (isii != null)
                    {
                        bool graphTypeOverride = false;
                        ProfileCtrl.ChartTypes chartType = ProfileCtrl.ChartTypes.XProfile;
                        // When PROFILE_TYPE is given it must unbox as ProfileCtrl.ChartTypes, and
                        // it replaces the x-axis default. graphTypeOverride tells ProfileCtrl to
                        // honour it.
                        if (ValidateRequestValue(args, "PROFILE_TYPE"))
                        {
                            chartType = (ProfileCtrl.ChartTypes)args["PROFILE_TYPE"];
                            graphTypeOverride = true;
                        }

                        try
                        {
                            // With no profiles on the image, Contents stays null and no chart is
                            // produced. The inner and outer catch blocks likewise turn any failure
                            // into a null Contents.
                            if (ProfileCtrl.GetNumberOfProfiles(isii, graphTypeOverride, chartType) > 0)
                            {
                                if (ValidateRequestValue(args, SIZE))
                                {
                                    // SIZE must unbox as System.Drawing.Size. A wrong type throws,
                                    // and the exception is swallowed by the catch below, leaving
                                    // no chart.
                                    result.Contents = ProfileCtrl.GetImage(isii, RadiometricConstants.DEFAULT_SINGLE_FRAME_INDEX, this.GetTempUnitFromArgs(args), (Size)args[SIZE], graphTypeOverride, chartType);
                                }
                                else
                                {
                                    result.Contents = ProfileCtrl.GetImage(isii, RadiometricConstants.DEFAULT_SINGLE_FRAME_INDEX, this.GetTempUnitFromArgs(args), graphTypeOverride, chartType);
                                }
                            }
                        }
                        catch
                        {
                        }
                    };
                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Input is to be the IS2 image for which the header will be shown.  Output is a string containing the header info.
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>a string with the image header (NOTE: it will be 0's if SaveOutHeader was not set in the UI)</returns>
        [ValidIS2Required(true)]
        private Result IMAGE_HEADER(Dictionary<string, object> args)
        {
            Result result = new Result();

            if (args[RenderingEngine.REQUEST_IS2] is IImageInfo)
            {
                // Per the summary above, this is zeros unless the header was saved from the UI.
                result.Contents = (args[RenderingEngine.REQUEST_IS2] as IImageInfo).ImageHeader;
            }

            return result;
        }

        /// <summary>
        /// Returns the transmission correction annotation value
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>the transmission correction string</returns>
        [ValidIS2Required(true)]
        private Result TRANSMISSION_CORRECTION(Dictionary<string, object> args)
        {
            Result result = new Result();

            // Get the current Language
            string language = "en";
            if (ValidateRequestValue(args, REQUEST_LANGUAGE))
            {
                language = args[REQUEST_LANGUAGE].ToString();
            }

            // The translated label is put into the caller's own dictionary as CUSTOM, which
            // ANNOTATION then prefers over CATEGORY. Dictionary.Add throws if CUSTOM is already
            // present, so args must not contain CUSTOM on entry. The entry also stays in the
            // dictionary after this call returns.
            args.Add("CUSTOM", languageLookup.GetTranslation("TRANSMISSION_CORRECTION", language));

            return ANNOTATION(args);
        }

        /// <summary>
        /// Returns the distance to target annotation value
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>the distance to target string</returns>
        [ValidIS2Required(true)]
        private Result DISTANCE_TO_TARGET(Dictionary<string, object> args)
        {
            Result result = new Result();

            // Get the current Language
            string language = "en";
            if (ValidateRequestValue(args, REQUEST_LANGUAGE))
            {
                language = args[REQUEST_LANGUAGE].ToString();
            }

            // CUSTOM is added here under the same rule as TRANSMISSION_CORRECTION: Add throws when
            // it already exists, and it remains in args afterwards.
            args.Add("CUSTOM", languageLookup.GetTranslation("DISTANCE_TO_TARGET", language));

            if (args[RenderingEngine.REQUEST_IS2] is IImageInfo)
            {
                // Unlike its neighbours, this returns the measured distance, not an annotation,
                // formatted in the requested distance unit.
                result.Contents = (args[RenderingEngine.REQUEST_IS2] as IImageInfo).GetDistanceMeasurementInMillimetersString(RadiometricConstants.DEFAULT_SINGLE_FRAME_INDEX, this.GetMeasurementUnitFromArgs(args));
            }

            return result;
        }

        /// <summary>
        /// Returns the atmospheric loss correction annotation value
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>the atmospheric loss correction string</returns>
        [ValidIS2Required(true)]
        private Result ATTENUATING_MEDIA(Dictionary<string, object> args)
        {
            Result result = new Result();

            // Get the current Language
            string language = "en";
            if (ValidateRequestValue(args, REQUEST_LANGUAGE))
            {
                language = args[REQUEST_LANGUAGE].ToString();
            }

            args.Add("CUSTOM", languageLookup.GetTranslation("ATTENUATING_MEDIA", language));

            return ANNOTATION(args);
        }

        /// <summary>
        /// Returns an Annotation as a string value given the category
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>a category string value</returns>
        [ValidIS2Required(true)]
        private Result ANNOTATION(Dictionary<string, object> args)
        {
            Result result = new Result();

            IAnnotationsContainer toolInterface = args[RenderingEngine.REQUEST_IS2] as IAnnotationsContainer;
            if (null != toolInterface)
            {
                string category = null;
                // CUSTOM takes precedence over CATEGORY whenever both are present.
                if (ValidateRequestValue(args, "CUSTOM"))
                {
                    // If this CUSTOM is given from another method call to reset the category they want to look
                    // up then its designed to stay for all languages
                    category = args["CUSTOM"].ToString();
                }
                else if (ValidateRequestValue(args, "CATEGORY"))
                {
                    // When the insert tags are used they should always use their language tagged names to lookup
                    // their category title. This will however assume English
                    category = args["CATEGORY"].ToString();
                }

                // if we found one of the above thus far we should query for it and translate it by this call
                if (null != category)
                {
                    string annotationXML = toolInterface.Annotations.Xml;
                    for (int i = 0; i < toolInterface.Annotations.Categories.Count; i++)
                    {
                        string categoryName = toolInterface.Annotations.Categories[i].ToString();
                        // Both names pass through MakeIntoTagS and the comparison ignores case. A
                        // category title and a tag-style name can therefore match; for example,
                        // "Attenuating Media" and "ATTENUATING_MEDIA" match if MakeIntoTagS maps
                        // spaces to underscores.
                        if (string.Compare(LanguageLookup.MakeIntoTagS(category).ToLower(), LanguageLookup.MakeIntoTagS(categoryName.ToLower()), StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            string contents = string.Empty;
                            // Items are joined with a newline between each pair, for example
                            // "wet\nloose".
                            for (int j = 0; j < toolInterface.Annotations.Categories[i].AnnotationItems.Count; j++)
                            {
                                if (j > 0)
                                {
                                    contents += "\n";
                                }

                                contents += toolInterface.Annotations.Categories[i].AnnotationItems[j].Text;
                            }

                            // The first matching category ends the search, even when its items are
                            // all empty; a later category with the same name is never looked at.
                            if (string.IsNullOrEmpty(contents))
                            {
                                break;
                            }
                            else
                            {
                                result.Contents = contents;
                                break;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns an dataset of annotation categories
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>an annotations dataset</returns>
        [ValidIS2Required(true)]
        private Result IMAGE_ANNOTATIONS_TABLE(Dictionary<string, object> args)
        {
            Result result = new Result();

            List<DataTable> tables = new List<DataTable>();

            CameraType_enum cameraType = CameraType_enum.CAMERA_TYPE_UNDEFINED;
            IsiImage isii = args[RenderingEngine.REQUEST_IS2] as IsiImage;
            if (null != isii)
            {
                CameraType_Interface cameraTypeInfo = isii as CameraType_Interface;

                if (cameraTypeInfo != null)
                {
                    cameraType = cameraTypeInfo.CameraType;
                }
            }

            // Without report settings, or with IncAnnotationTable off, the result is an empty list
            // of tables, not null. Callers can always enumerate Contents.
            if (ValidateRequestValue(args, REQUEST_SETTINGS) && (args[RenderingEngine.REQUEST_SETTINGS] as IXMLReportSettings).GetBool("IncAnnotationTable"))
            {
                IAnnotationsContainer toolInterface = args[RenderingEngine.REQUEST_IS2] as IAnnotationsContainer;
                if (null != toolInterface)
                {
                    RenderingEngineDataSet.ResultTableDataTable resultTable = new RenderingEngineDataSet.ResultTableDataTable();

                    string annotationXML = toolInterface.Annotations.Xml;
                    for (int i = 0; i < toolInterface.Annotations.Categories.Count; i++)
                    {
                        string rowName = toolInterface.Annotations.Categories[i].Name;
                        string rowValue = string.Empty;
                        for (int j = 0; j < toolInterface.Annotations.Categories[i].AnnotationItems.Count; j++)
                        {
                            bool itemCheckedForReport = false;
                            // Titan cameras honour every item's IsChecked flag.
                            if (cameraType == CameraType_enum.TITAN_CAM)
                            {
                                itemCheckedForReport = toolInterface.Annotations.Categories[i].AnnotationItems[j].IsChecked;
                            }
                            else
                            {
                                // If we are talking about a 3d camera then there is a categoryType in the Category Item to lookup
                                // the Legacy 3d categories in the image need to have a check state for reporting
                                // - The many one is brand new - and does not have one and requires it since we only ship one category by default and its a new style
                                string categoryType = toolInterface.Annotations.Categories[i].CategoryType;
                                // For other cameras, only categories whose type contains "many" or
                                // "user", in any case, honour IsChecked. Items in every other
                                // category are always reported. CategoryType must not be null
                                // here.
                                if (categoryType.ToLower().Contains("many") ||
                                    categoryType.ToLower().Contains("user"))
                                {
                                    itemCheckedForReport = toolInterface.Annotations.Categories[i].AnnotationItems[j].IsChecked;
                                }
                                else
                                {
                                    itemCheckedForReport = true;
                                }
                            }

                            if (itemCheckedForReport)
                            {
                                // The separator depends on the item's position j, not on how many
                                // items were already kept. So if the first item is unchecked and
                                // the second is checked, the text starts with a newline.
                                if (j > 0)
                                {
                                    rowValue += "\n";
                                }

                                rowValue += toolInterface.Annotations.Categories[i].AnnotationItems[j].Text;
                            }
                        }

                        // Categories with no reported text get no row, so a category with every
                        // item unchecked vanishes from the table.
                        if (false == string.IsNullOrEmpty(rowValue))
                        {
                            resultTable.AddResultTableRow(rowName, rowValue);
                        }
                    }

                    // The table is added even when it has no rows, as long as the image supports
                    // annotations.
                    tables.Add(resultTable);
                }
            }

            result.Contents = tables;

            return result;
        }

        /// <summary>
        /// Returns an dataset of IS2 Info
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>a image info dataset</returns>
        [ValidIS2Required(true)]
        private Result IMAGE_INFO_TABLE(Dictionary<string, object> args)
        {
            Result result = new Result();

            RenderingEngineDataSet.ResultTableDataTable resultTable = new RenderingEngineDataSet.ResultTableDataTable();

            // Get the current Language
            string language = "en";
            if (ValidateRequestValue(args, REQUEST_LANGUAGE))
            {
                language = args[REQUEST_LANGUAGE].ToString();
            }

            string rowName = string.Empty;
            // Computed once and used to suppress temperature-derived rows, since gas-find images
            // carry no meaningful temperatures.
            bool gasfindImage = IMAGE_GASFIND_MODE(args);

            // Without settings, or with IncImageInfo off, the result is a list holding one empty
            // table. It is never an empty list.
            if (ValidateRequestValue(args, REQUEST_SETTINGS) && (args[RenderingEngine.REQUEST_SETTINGS] as IXMLReportSettings).GetBool("IncImageInfo"))
            {
                rowName = languageLookup.GetTranslation("FILE_NAME", language);
                // The flag is compared as text, so the value must print exactly as lowercase
                // "true". A boxed bool true prints as "True" and does not match.
                if (ValidateRequestValue(args, Add_Image_Name) && args[Add_Image_Name].ToString() == "true")
                {
                    resultTable.AddResultTableRow(rowName, IMAGE_NAME(args).Contents as string);
                }

                rowName = languageLookup.GetTranslation("BACKGROUND_TEMPERATURE", language);
                // Each row has its own settings flag, and the row order below is the order rows
                // appear in the report.
                if ((args[RenderingEngine.REQUEST_SETTINGS] as IXMLReportSettings).GetBool("IncImageInfoBackgroundTemp") && gasfindImage == false)
                {
                    resultTable.AddResultTableRow(rowName, IMAGE_BACKGROUND_TEMPERATURE(args).Contents as string);
                }

                rowName = languageLookup.GetTranslation("EMISSIVITY", language);
                if ((args[RenderingEngine.REQUEST_SETTINGS] as IXMLReportSettings).GetBool("IncImageInfoEmissivity") && false == gasfindImage)
                {
                    resultTable.AddResultTableRow(rowName, IMAGE_EMISSIVITY(args).Contents as string);
                }

                rowName = languageLookup.GetTranslation("TRANSMISSION", language);
                if ((args[RenderingEngine.REQUEST_SETTINGS] as IXMLReportSettings).GetBool("IncImageInfoTransmission"))
                {
                    // Transmission and the values below are fetched first and then checked for
                    // empty text, so an image that has no such value leaves the row out instead of
                    // showing a blank value.
                    var fieldValue = TRANSMISSION(args).Contents as string;
                    if (false == string.IsNullOrEmpty(fieldValue) && false == gasfindImage)
                    {
                        resultTable.AddResultTableRow(rowName, fieldValue);
                    }
                }

                rowName = languageLookup.GetTranslation("AVERAGE_TEMPERATURE", language);
                if ((args[RenderingEngine.REQUEST_SETTINGS] as IXMLReportSettings).GetBool("IncImageInfoAverageTemp"))
                {
                    var fieldValue = IMAGE_AVERAGE_TEMPERATURE(args).Contents as string;
                    if (false == string.IsNullOrEmpty(fieldValue) && false == gasfindImage)
                    {
                        resultTable.AddResultTableRow(rowName, fieldValue);
                    }
                }

                rowName = languageLookup.GetTranslation("IMAGE_RANGE", language);
                if ((args[RenderingEngine.REQUEST_SETTINGS] as IXMLReportSettings).GetBool("IncImageInfoImageRange"))
                {
                    var fieldValue = IMAGE_RANGE(args).Contents as string;
                    if (false == string.IsNullOrEmpty(fieldValue) && false == gasfindImage)
                    {
                        resultTable.AddResultTableRow(rowName, fieldValue);
                    }
                }

                rowName = languageLookup.GetTranslation("CAMERA_MODEL_CAP", language);
                if ((args[RenderingEngine.REQUEST_SETTINGS] as IXMLReportSettings).GetBool("IncImageInfoCameraModel"))
                {
                    resultTable.AddResultTableRow(rowName, CAMERA_MODEL(args).Contents as string);
                }

                // No settings flag gates this row: it appears whenever the sensor size text is
                // non-empty, which only fusion images produce.
                rowName = languageLookup.GetTranslation("IR_SENSOR_SIZE", language);
                {
                    var fieldValue = IR_SENSOR_SIZE(args).Contents as string;
                    if (false == string.IsNullOrEmpty(fieldValue))
                    {
                        resultTable.AddResultTableRow(rowName, fieldValue);
                    }
                }

                rowName = languageLookup.GetTranslation("CAMERA_SERIAL_NUMBER", language);
                if ((args[RenderingEngine.REQUEST_SETTINGS] as IXMLReportSettings).GetBool("IncImageInfoCameraSerialNumber"))
                {
                    resultTable.AddResultTableRow(rowName, CAMERA_SERIAL_NUMBER(args).Contents as string);
                }

                rowName = languageLookup.GetTranslation("DSP_VERSION", language);
                // CAMERA_DSP_VERSION runs twice, once to test for null and once to read the value.
                // Contents may be a non-string, so ToString is used here instead of "as string".
                if ((args[RenderingEngine.REQUEST_SETTINGS] as IXMLReportSettings).GetBool("IncImageInfoDSPVersion") && CAMERA_DSP_VERSION(args).Contents != null)
                {
                    resultTable.AddResultTableRow(rowName, CAMERA_DSP_VERSION(args).Contents.ToString());
                }

                rowName = languageLookup.GetTranslation("OCA_VERSION", language);
                if ((args[RenderingEngine.REQUEST_SETTINGS] as IXMLReportSettings).GetBool("IncImageInfoOCAVersion") && CAMERA_OCA_VERSION(args).Contents != null)
                {
                    resultTable.AddResultTableRow(rowName, CAMERA_OCA_VERSION(args).Contents.ToString());
                }

                rowName = languageLookup.GetTranslation("CAMERA_MANUFACTURER", language);
                if ((args[RenderingEngine.REQUEST_SETTINGS] as IXMLReportSettings).GetBool("IncImageInfoManufacturer"))
                {
                    resultTable.AddResultTableRow(rowName, CAMERA_MANUFACTURER(args).Contents as string);
                }

                rowName = languageLookup.GetTranslation("LENS_DESCRIPTION", language);
                if ((args[RenderingEngine.REQUEST_SETTINGS] as IXMLReportSettings).GetBool("IncImageInfoLensDescription"))
                {
                    resultTable.AddResultTableRow(rowName, CAMERA_LENS_DESCRIPTION(args).Contents as string);
                }

                rowName = languageLookup.GetTranslation("LENS_SERIAL_NUMBER", language);
                if ((args[RenderingEngine.REQUEST_SETTINGS] as IXMLReportSettings).GetBool("IncImageInfoLensSerialNum"))
                {
                    resultTable.AddResultTableRow(rowName, CAMERA_LENS_SERIAL_NUMBER(args).Contents as string);
                }

                rowName = languageLookup.GetTranslation("IMAGE_TIME", language);
                if ((args[RenderingEngine.REQUEST_SETTINGS] as IXMLReportSettings).GetBool("IncImageInfoTime"))
                {
                    resultTable.AddResultTableRow(rowName, IMAGE_TIME_TAG(args).Contents as string);
                }

                rowName = languageLookup.GetTranslation("FILE_LOCATION", language);
                if ((args[RenderingEngine.REQUEST_SETTINGS] as IXMLReportSettings).GetBool("IncImageInfoFileLocation"))
                {
                    resultTable.AddResultTableRow(rowName, IMAGE_FILE_LOCATION(args).Contents as string);
                }

                rowName = languageLookup.GetTranslation("CALIBRATION_RANGE", language);
                if ((args[RenderingEngine.REQUEST_SETTINGS] as IXMLReportSettings).GetBool("IncImageInfoCalibrationRange") && false == gasfindImage)
                {
                    resultTable.AddResultTableRow(rowName, IMAGE_CALIBRATION_RANGE(args).Contents as string);
                }

                rowName = languageLookup.GetTranslation("COMPASS", language);
                if ((args[RenderingEngine.REQUEST_SETTINGS] as IXMLReportSettings).GetBool("IncImageInfoCompass"))
                {
                    resultTable.AddResultTableRow(rowName, COMPASS(args).Contents as string);
                }

                // No settings flag gates the distance row; it is always added, possibly with a
                // null value. Calling DISTANCE_TO_TARGET also adds CUSTOM to args, so that key
                // must not already be present when this table is built.
                rowName = languageLookup.GetTranslation("DISTANCE_TO_TARGET", language);
                {
                    resultTable.AddResultTableRow(rowName, DISTANCE_TO_TARGET(args).Contents as string);
                }

                rowName = languageLookup.GetTranslation("GPS", language);
                if ((args[RenderingEngine.REQUEST_SETTINGS] as IXMLReportSettings).GetBool("IncImageInfoGPS"))
                {
                    resultTable.AddResultTableRow(rowName, GPS(args).Contents as string);
                }

                rowName = languageLookup.GetTranslation("AIR_TEMP_ADJUSTMENT", language);
                if ((args[RenderingEngine.REQUEST_SETTINGS] as IXMLReportSettings).GetBool("IncImageInfoAirTemperatureAdjustment") && false == gasfindImage)
                {
                    resultTable.AddResultTableRow(rowName, AIR_TEMPERATURE_ADJUSTMENT(args).Contents as string);
                }

                rowName = languageLookup.GetTranslation("HUMIDITY_ADJUSTMENT", language);
                if ((args[RenderingEngine.REQUEST_SETTINGS] as IXMLReportSettings).GetBool("IncImageInfoHumidityAdjustment") && false == gasfindImage)
                {
                    resultTable.AddResultTableRow(rowName, HUMIDITY_ADJUSTMENT(args).Contents as string);
                }

                // Device readings are appended as their own rows, each labelled with the device's
                // name, between the humidity and severity rows.
                if ((args[RenderingEngine.REQUEST_SETTINGS] as IXMLReportSettings).GetBool("IncImageInfoSelmetraWirelessDeviceMeasurements"))
                {
                    GetSelmetraWirelessDeviceMeasurements(args, resultTable);
                }

                rowName = languageLookup.GetTranslation("SEVERITY", language);
                if ((args[RenderingEngine.REQUEST_SETTINGS] as IXMLReportSettings).GetBool("IncImageInfoSeverity"))
                {
                    resultTable.AddResultTableRow(rowName, IMAGE_SEVERITY(args).Contents as string);
                }
            }

            List<DataTable> tables = new List<DataTable>();
            tables.Add(resultTable);

            result.Contents = tables;

            return result;
        }

        /// <summary>
        /// Get data from Selmetra Wireless Device.
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <param name="resultTable">the table the device readings are added to</param>
        [ValidIS2Required(true)]
        private void GetSelmetraWirelessDeviceMeasurements(Dictionary<string, object> args, RenderingEngineDataSet.ResultTableDataTable resultTable)
        {
            if (args[RenderingEngine.REQUEST_IS2] is IImageInfo)
            {
                if ((args[RenderingEngine.REQUEST_IS2] is IsiImage))
                {
                    IsiImage isi_image = (args[RenderingEngine.REQUEST_IS2] as IsiImage);

                    if (null != isi_image)
                    {
                        if (isi_image.LoadableObject != null)
                        {
                            IRImg imageopt = isi_image.LoadableObject as IRImg;
                            if (null != imageopt)
                            {
                                // Only images whose loadable object is an IRImg carry wireless
                                // meter data. All others add no rows.
                                var mdevice = imageopt.MeterData;
                                if (mdevice != null)
                                {
                                    SelmetraWirelessDeviceInfo[] deviceInfo = mdevice.GetDeviceInfoList();
                                    // Measurements come from frame 0. Each measurement is paired
                                    // with its device by DeviceNumber, so a device with two
                                    // measurements yields two rows and a measurement with no
                                    // matching device yields none.
                                    SelmetraWirelessMeterMeasurement[] measurementInfo = mdevice.GetMeasurementList(0);
                                    for (int i = 0; i < deviceInfo.Length; i++)
                                    {
                                        for (int j = 0; j < measurementInfo.Length; j++)
                                        {
                                            if (measurementInfo[j].DeviceNumber == deviceInfo[i].DeviceNumber)
                                            {
                                                string pms = measurementInfo[j].PrettifiedMeasurementString;
                                                pms = pms.Trim();
                                                // Both the label and the value are trimmed; neither
                                                // may be null.
                                                resultTable.AddResultTableRow(deviceInfo[i].DeviceUserString.Trim(), pms);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns an dataset of IS2 Markers of both types
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>a image marker dataset</returns>
        [ValidIS2Required(true)]
        private Result IMAGE_MARKER_TABLE(Dictionary<string, object> args)
        {
            Result result = new Result();

            List<DataTable> tables = new List<DataTable>();
            // Point markers always come before shape markers. Each call returns a list, possibly
            // empty, so AddRange never receives null from these two methods.
            tables.AddRange(POINT_MARKER_TABLE(args).Contents as List<DataTable>);
            tables.AddRange(SHAPE_MARKER_TABLE(args).Contents as List<DataTable>);
            result.Contents = tables;

            return result;
        }

        /// <summary>
        /// Returns an dataset of IS2 CNX Device Readings
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>a CNX Device Readings dataset</returns>
        [ValidIS2Required(true)]
        private Result CNX_READING_TABLE(Dictionary<string, object> args)
        {
            Result result = new Result();
            RenderingEngineDataSet.ResultTableDataTable resultTable = new RenderingEngineDataSet.ResultTableDataTable();

            // Unlike IMAGE_INFO_TABLE, this ignores the report settings: device rows are added
            // whenever the image carries meter data.
            GetSelmetraWirelessDeviceMeasurements(args, resultTable);

            List<DataTable> tables = new List<DataTable>();
            tables.Add(resultTable);
            result.Contents = tables;

            return result;
        }

        /// <summary>
        /// Returns an dataset of IS2 Shapes
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>a shape marker dataset</returns>
        [ValidIS2Required(true)]
        private Result SHAPE_MARKER_TABLE(Dictionary<string, object> args)
        {
            Result result = new Result();

            List<DataTable> tables = new List<DataTable>();

            // Get the current Language
            string language = "en";
            if (ValidateRequestValue(args, REQUEST_LANGUAGE))
            {
                language = args[REQUEST_LANGUAGE].ToString();
            }

            // markerIndex starts at -1 and is incremented before use, so the first marker gets
            // index 0. catIndex restarts for each marker.
            int markerIndex = -1;
            int catIndex = -1;
            bool gasfindImage = IMAGE_GASFIND_MODE(args);

            // The table is only returned when IncMarkerTable is on and the image has at least one
            // shape marker. Otherwise Contents is an empty list.
            if (ValidateRequestValue(args, REQUEST_SETTINGS) && (args[RenderingEngine.REQUEST_SETTINGS] as IXMLReportSettings).GetBool("IncMarkerTable"))
            {
                IMarkers toolInterface = args[RenderingEngine.REQUEST_IS2] as IMarkers;

                DataColumn nameColumn = new DataColumn("NAME");
                nameColumn.Caption = languageLookup.GetTranslation("NAME", language);

                DataColumn indexColumn = new DataColumn("MarkerIndex");
                DataColumn averageColumn = new DataColumn("AVG");
                averageColumn.Caption = languageLookup.GetTranslation("AVG", language);

                DataColumn minColumn = new DataColumn("MIN");
                minColumn.Caption = languageLookup.GetTranslation("MIN", language);

                DataColumn maxColumn = new DataColumn("MAX");
                maxColumn.Caption = languageLookup.GetTranslation("MAX", language);

                DataColumn emissivityColumn = new DataColumn("EMISSIVITY");
                emissivityColumn.Caption = languageLookup.GetTranslation("EMISSIVITY", language);

                DataColumn backgroundColumn = new DataColumn("BACKGROUND");
                backgroundColumn.Caption = languageLookup.GetTranslation("BACKGROUND", language);

                // Unlike the other columns, this one's name is the translated text, not a fixed
                // key. Code that looks it up by name must use the same language.
                DataColumn stdDeviationColumn = new DataColumn(languageLookup.GetTranslation("STDEV", language));

                DataColumn annotationColumn = new DataColumn("ANNOTATIONS");
                annotationColumn.Caption = languageLookup.GetTranslation("ANNOTATIONS", language);

                DataColumn catIndexColumn = new DataColumn("CategoryIndex");

                DataColumn catColumn = new DataColumn("DESCRIPTION");
                catColumn.Caption = languageLookup.GetTranslation("DESCRIPTION", language);

                // The column order set below is the order the report shows. The index columns sit
                // next to the data they number.
                DataTable resultTable = new DataTable(languageLookup.GetTranslation("SHAPE_MARKER_TABLE", language));
                resultTable.Columns.Add(nameColumn);
                resultTable.Columns.Add(indexColumn);
                resultTable.Columns.Add(averageColumn);
                resultTable.Columns.Add(minColumn);
                resultTable.Columns.Add(maxColumn);
                resultTable.Columns.Add(emissivityColumn);
                resultTable.Columns.Add(backgroundColumn);
                resultTable.Columns.Add(stdDeviationColumn);
                resultTable.Columns.Add(catIndexColumn);
                resultTable.Columns.Add(catColumn);
                resultTable.Columns.Add(annotationColumn);

                if (null != toolInterface && toolInterface.ShapeMarkersForReport.Count > 0)
                {
                    foreach (IShapeMarker shapeMarker in toolInterface.ShapeMarkersForReport)
                    {
                        // Reset indices
                        DataRow newrow;
                        markerIndex++;
                        catIndex = -1;
                        bool annotationChecked = false;

                        //Set outer cell info
                        newrow = resultTable.NewRow();
                        newrow[indexColumn] = markerIndex;
                        newrow[nameColumn] = shapeMarker.Name;

                        // The temperature columns are blank for gas-find images and for columns
                        // switched off in the settings.
                        if (false == gasfindImage && (args[RenderingEngine.REQUEST_SETTINGS] as IXMLReportSettings).GetBool("IncAverageTempColumn"))
                        {
                            newrow[averageColumn] = shapeMarker.GetAvgTempDisplayString(this.GetTempUnitFromArgs(args), true);
                        }
                        else
                        {
                            // Assigning null to a DataRow cell stores DBNull, which IsNull reports
                            // as true. The row-copying code below depends on that.
                            newrow[averageColumn] = null;
                        }

                        if (false == gasfindImage && (args[RenderingEngine.REQUEST_SETTINGS] as IXMLReportSettings).GetBool("IncMinTempColumn"))
                        {
                            newrow[minColumn] = shapeMarker.GetMinTempDisplayString(this.GetTempUnitFromArgs(args), true);
                        }
                        else
                        {
                            newrow[minColumn] = null;
                        }

                        if (false == gasfindImage && (args[RenderingEngine.REQUEST_SETTINGS] as IXMLReportSettings).GetBool("IncMaxTempColumn"))
                        {
                            newrow[maxColumn] = shapeMarker.GetMaxTempDisplayString(this.GetTempUnitFromArgs(args), true);
                        }
                        else
                        {
                            newrow[maxColumn] = null;
                        }

                        if (false == gasfindImage && (args[RenderingEngine.REQUEST_SETTINGS] as IXMLReportSettings).GetBool("IncEmissivityColumn"))
                        {
                            newrow[emissivityColumn] = shapeMarker.EmissivityDisplayString;
                        }
                        else
                        {
                            newrow[emissivityColumn] = null;
                        }

                        if (false == gasfindImage && (args[RenderingEngine.REQUEST_SETTINGS] as IXMLReportSettings).GetBool("IncBackgroundTemperatureColumn"))
                        {
                            newrow[backgroundColumn] = shapeMarker.GetBackgroundTempDisplayString(this.GetTempUnitFromArgs(args), true);
                        }
                        else
                        {
                            newrow[backgroundColumn] = null;
                        }

                        if (false == gasfindImage && (args[RenderingEngine.REQUEST_SETTINGS] as IXMLReportSettings).GetBool("IncSigmaColumn"))
                        {
                            newrow[stdDeviationColumn] = shapeMarker.StdevDisplayString(this.GetTempUnitFromArgs(args));
                        }
                        else
                        {
                            newrow[stdDeviationColumn] = null;
                        }

                        // AnnotationText must be well-formed XML; LoadXml throws otherwise, and
                        // that exception reaches Request, which swallows it. The result is an
                        // empty Result instead of a table.
                        if ((args[RenderingEngine.REQUEST_SETTINGS] as IXMLReportSettings).GetBool("IncAnnotationTable") && shapeMarker.AnnotationText != null && shapeMarker.AnnotationText.Length > 0)
                        {
                            XmlDocument xdoc = new XmlDocument();
                            xdoc.LoadXml(shapeMarker.AnnotationText);

                            Annotations annotations = new Annotations();
                            annotations.FromXmlDocument(xdoc);

                            string annotationXML = annotations.Xml;
                            for (int i = 0; i < annotations.Categories.Count; i++)
                            {
                                catIndex++;
                                newrow[catIndexColumn] = catIndex;
                                newrow[catColumn] = annotations.Categories[i].Name;

                                // Each annotation item becomes its own row. For example, a marker
                                // with two categories of two items each yields four rows, all
                                // repeating the marker's name and values, with catIndex 0, 0, 1,
                                // 1.
                                for (int j = 0; j < annotations.Categories[i].AnnotationItems.Count; j++)
                                {
                                    newrow[annotationColumn] = annotations.Categories[i].AnnotationItems[j].Text;

                                    // A DataRow can be added to a table only once, so after each
                                    // add a fresh row is built from the added one and used for the
                                    // next item.
                                    resultTable.Rows.Add(newrow);
                                    annotationChecked = true;

                                    // Set new empty row to copy data from
                                    DataRow templateRow = resultTable.NewRow();
                                    // Only non-null cells are copied, so blank columns stay blank
                                    // on the repeated rows. Temperature-derived cells are also
                                    // never copied for gas-find images.
                                    if (false == newrow.IsNull(stdDeviationColumn)) templateRow[stdDeviationColumn] = newrow[stdDeviationColumn];
                                    if (false == newrow.IsNull(annotationColumn)) templateRow[annotationColumn] = newrow[annotationColumn];
                                    if (false == gasfindImage && false == newrow.IsNull(averageColumn)) templateRow[averageColumn] = newrow[averageColumn];
                                    if (false == gasfindImage && false == newrow.IsNull(backgroundColumn)) templateRow[backgroundColumn] = newrow[backgroundColumn];
                                    if (false == newrow.IsNull(catColumn)) templateRow[catColumn] = newrow[catColumn];
                                    if (false == newrow.IsNull(catIndexColumn)) templateRow[catIndexColumn] = newrow[catIndexColumn];
                                    if (false == gasfindImage && false == newrow.IsNull(emissivityColumn)) templateRow[emissivityColumn] = newrow[emissivityColumn];
                                    if (false == newrow.IsNull(nameColumn)) templateRow[nameColumn] = newrow[nameColumn];
                                    if (false == newrow.IsNull(indexColumn)) templateRow[indexColumn] = newrow[indexColumn];
                                    if (false == gasfindImage && false == newrow.IsNull(maxColumn)) templateRow[maxColumn] = newrow[maxColumn];
                                    if (false == gasfindImage && false == newrow.IsNull(minColumn)) templateRow[minColumn] = newrow[minColumn];

                                    // The row added last is replaced by its copy, so the category
                                    // name and index written on the next pass only reach rows not
                                    // yet added.
                                    newrow = templateRow;
                                }
                            }
                        }

                        // There are no annotations for this shape marker so just add the row and keep going
                        if (false == annotationChecked)
                        {
                            resultTable.Rows.Add(newrow);
                        }
                    }
                    // The table is added only when at least one marker exists. An image without
                    // markers gives an empty list, not an empty table.
                    tables.Add(resultTable);
                }
            }

            result.Contents = tables;

            return result;
        }

        /// <summary>
        /// Returns an dataset of IS2 Points
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>a point marker dataset</returns>
        [ValidIS2Required(true)]
        private Result POINT_MARKER_TABLE(Dictionary<string, object> args)
        {
            Result result = new Result();

            List<DataTable> tables = new List<DataTable>();

            // Get the current Language
            string language = "en";
            if (ValidateRequestValue(args, REQUEST_LANGUAGE))
            {
                language = args[REQUEST_LANGUAGE].ToString();
            }

            bool gasfindImage = IMAGE_GASFIND_MODE(args);
            int markerIndex = -1;
            int catIndex = -1;

            // The same layout and row rules as SHAPE_MARKER_TABLE, with a single temperature
            // column in place of average, min, max and sigma.
            if (ValidateRequestValue(args, REQUEST_SETTINGS) && (args[RenderingEngine.REQUEST_SETTINGS] as IXMLReportSettings).GetBool("IncMarkerTable"))
            {
                IMarkers toolInterface = args[RenderingEngine.REQUEST_IS2] as IMarkers;

                DataColumn nameColumn = new DataColumn("NAME");
                nameColumn.Caption = languageLookup.GetTranslation("NAME", language);

                DataColumn indexColumn = new DataColumn("MarkerIndex");
                DataColumn tempColumn = new DataColumn("TEMPERATURE");
                tempColumn.Caption = languageLookup.GetTranslation("TEMPERATURE", language);

                DataColumn emissivityColumn = new DataColumn("EMISSIVITY");
                emissivityColumn.Caption = languageLookup.GetTranslation("EMISSIVITY", language);

                DataColumn backgroundColumn = new DataColumn("BACKGROUND");
                backgroundColumn.Caption = languageLookup.GetTranslation("BACKGROUND", language);

                DataColumn annotationColumn = new DataColumn("ANNOTATIONS");
                annotationColumn.Caption = languageLookup.GetTranslation("ANNOTATIONS", language);

                DataColumn catIndexColumn = new DataColumn("CategoryIndex");

                DataColumn catColumn = new DataColumn("DESCRIPTION");
                catColumn.Caption = languageLookup.GetTranslation("DESCRIPTION", language);

                DataTable resultTable = new DataTable(languageLookup.GetTranslation("POINT_MARKER_TABLE", language));
                resultTable.Columns.Add(nameColumn);
                resultTable.Columns.Add(indexColumn);
                resultTable.Columns.Add(tempColumn);
                resultTable.Columns.Add(emissivityColumn);
                resultTable.Columns.Add(backgroundColumn);
                resultTable.Columns.Add(catIndexColumn);
                resultTable.Columns.Add(catColumn);
                resultTable.Columns.Add(annotationColumn);

                if (null != toolInterface && toolInterface.PointMarkersForReport.Count > 0)
                {
                    foreach (IPointMarker pointMarker in toolInterface.PointMarkersForReport)
                    {
                        // Reset indices
                        DataRow newrow;
                        markerIndex++;
                        catIndex = -1;
                        bool annotationChecked = false;

                        //Set outer cell info
                        newrow = resultTable.NewRow();
                        newrow[indexColumn] = markerIndex;
                        newrow[nameColumn] = pointMarker.Name;
                        // Unlike the other temperature cells, this one is filled even for gas-find
                        // images and regardless of the settings. Only the copying below skips it
                        // in gas-find mode.
                        newrow[tempColumn] = pointMarker.GetTemperatureDisplayString(this.GetTempUnitFromArgs(args), true);

                        if (false == gasfindImage && (args[RenderingEngine.REQUEST_SETTINGS] as IXMLReportSettings).GetBool("IncEmissivityColumn"))
                        {
                            newrow[emissivityColumn] = pointMarker.EmissivityDisplayString;
                        }
                        else
                        {
                            newrow[emissivityColumn] = null;
                        }

                        if (false == gasfindImage && (args[RenderingEngine.REQUEST_SETTINGS] as IXMLReportSettings).GetBool("IncBackgroundTemperatureColumn"))
                        {
                            newrow[backgroundColumn] = pointMarker.GetBackgroundTempDisplayString(this.GetTempUnitFromArgs(args), true);
                        }
                        else
                        {
                            newrow[backgroundColumn] = null;
                        }

                        if ((args[RenderingEngine.REQUEST_SETTINGS] as IXMLReportSettings).GetBool("IncAnnotationTable") && pointMarker.AnnotationText != null && pointMarker.AnnotationText.Length > 0)
                        {
                            XmlDocument xdoc = new XmlDocument();
                            xdoc.LoadXml(pointMarker.AnnotationText);

                            Annotations annotations = new Annotations();
                            annotations.FromXmlDocument(xdoc);

                            string annotationXML = annotations.Xml;
                            for (int i = 0; i < annotations.Categories.Count; i++)
                            {
                                // Here the category name is set before catIndex is incremented,
                                // the reverse of the shape table. The values written are the same.
                                newrow[catColumn] = annotations.Categories[i].Name;

                                catIndex++;
                                newrow[catIndexColumn] = catIndex;

                                for (int j = 0; j < annotations.Categories[i].AnnotationItems.Count; j++)
                                {
                                    newrow[annotationColumn] = annotations.Categories[i].AnnotationItems[j].Text;
                                    resultTable.Rows.Add(newrow);
                                    annotationChecked = true;

                                    // Set new empty row to copy data from
                                    DataRow templateRow = resultTable.NewRow();
                                    if (false == newrow.IsNull(annotationColumn)) templateRow[annotationColumn] = newrow[annotationColumn];
                                    if (false == gasfindImage && false == newrow.IsNull(backgroundColumn)) templateRow[backgroundColumn] = newrow[backgroundColumn];
                                    if (false == newrow.IsNull(catColumn)) templateRow[catColumn] = newrow[catColumn];
                                    if (false == newrow.IsNull(catIndexColumn)) templateRow[catIndexColumn] = newrow[catIndexColumn];
                                    if (false == gasfindImage && false == newrow.IsNull(emissivityColumn)) templateRow[emissivityColumn] = newrow[emissivityColumn];
                                    if (false == newrow.IsNull(indexColumn)) templateRow[indexColumn] = newrow[indexColumn];
                                    if (false == newrow.IsNull(nameColumn)) templateRow[nameColumn] = newrow[nameColumn];
                                    // In gas-find mode the temperature is not copied, so only the
                                    // first row of each point marker shows it.
                                    if (false == gasfindImage && false == newrow.IsNull(tempColumn)) templateRow[tempColumn] = newrow[tempColumn];

                                    newrow = templateRow;
                                }
                            }
                        }

                        // There are no annotations for this point marker so just add the row and keep going
                        if (false == annotationChecked)
                        {
                            resultTable.Rows.Add(newrow);
                        }
                    }
                    tables.Add(resultTable);
                }
            }

            result.Contents = tables;

            return result;
        }


        /// <summary>
        /// Returns an image given the rendered IS2 - no image is returned if no IS2 or the union object is something else
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>an image representation of the IS2</returns>
        [ValidIS2Required(true)]
        private Result MAIN_IMAGE(Dictionary<string, object> args)
        {
            Result result = new Result();

            //  This request makes a copy of the clone image so it always has a 640 x 480 image size
            using (IsiImage clone = (args[RenderingEngine.REQUEST_IS2] as IsiImage).Clone)
            {
                // If Clone gives null, an empty Result is returned; the using block still disposes
                // nothing, because the variable is null.
                if (null == clone)
                {
                    return result;
                }

                // Our reports want it in Celsius or Fahrenheit - either way - this will set the useUnit on the tool - so we really only
                // support Celsius and Fahrenheit here.
                TemperatureUnit temperatureUnit = this.GetTempUnitFromArgs(args);
                // Only child images that are MarkerRadiometric receive the unit, so marker labels
                // drawn into the bitmap use the report's unit, not the one saved in the file.
                foreach (IsiImage isim in clone.ChildImages)
                {
                    MarkerRadiometric markerRadiometric = isim as MarkerRadiometric;
                    if (null != markerRadiometric)
                    {
                        markerRadiometric.TemperatureUnit = temperatureUnit;
                    }
                }

                // Set the default value for display if some one doesn't override
                string imageDisplaySetting = "VIEW_SETTINGS";

                // Get a potential override of the image display settings for a report
                if (ValidateRequestValue(args, "IMAGE_DISPLAY_SETTING"))
                {
                    // The override is read with "as string", so a non-string value becomes null.
                    // Null matches none of the modes below and takes the palette and fusion
                    // branch.
                    imageDisplaySetting = args["IMAGE_DISPLAY_SETTING"] as string;
                }

                // In the case of being overridden back to current, we really want to tell the image to do
                // the composite image creation as if it was viewing in the application - this allows for animation
                // no alpha none of those things which are irrelevant to reporting a .bmp
                if (imageDisplaySetting == "VIEW_SETTINGS")
                {
                    // The bitmap takes the clone's drawn size, so this mode reproduces what the
                    // application shows; the palette, fusion mode and blend are left as saved.
                    Bitmap copyBitmap = new Bitmap(clone.DrawnSize.Width, clone.DrawnSize.Height);
                    using (Graphics copyGraphics = Graphics.FromImage(copyBitmap))
                    {
                        Rectangle destination = new Rectangle(0, 0, clone.DrawnSize.Width, clone.DrawnSize.Height);
                        copyGraphics.Clip = new Region(destination);

                        // Compute the center point of the destination rectangle
                        float cx = destination.Width / 2.0F;
                        // Rotation is applied around the centre, so a rotated image stays centred
                        // in the bitmap. Parts that rotate outside the rectangle are clipped.
                        float cy = destination.Height / 2.0F;

                        // Translate the center point to the origin (0,0)
                        copyGraphics.TranslateTransform(cx, cy);

                        // Rotate by the image angle
                        copyGraphics.RotateTransform(clone.Angle);

                        // Undo the change in origin
                        copyGraphics.TranslateTransform(-cx, -cy);

                        // The angle is also passed to Draw, on top of the transform already set on
                        // the Graphics.
                        clone.Draw(copyGraphics, destination, destination.Size, true, clone.Angle, null);
                    }

                    result.Contents = copyBitmap;
                }
                else
                {
                    // See if the report is requesting a different palette than the current active palette
                    PaletteColorScheme? newScheme = GetPaletteColorSchemeFromArgs(args);
                    // The palette is changed on the clone only, so the loaded image keeps its own
                    // scheme.
                    if (newScheme.HasValue)
                    {
                        (clone as IRadiometricPalette).ColorScheme = newScheme.Value;
                    }

                    // By default we provide a composite/fusion image
                    //  - We override display settings if necessary for report renderings (so a report will have the image defaults/^ or alt display call
                    IFusion tool = clone as IFusion;
                    if (null != tool)
                    {
                        // Force the display mode to PIP in case they posted VIEW_SETTINGS from the UI
                        if (imageDisplaySetting == "PICTURE_IN_PICTURE")
                        {
                            // Each mode is set only when it differs from the current one, so an
                            // unchanged setting does not reassign DisplayMode.
                            if (tool.DisplayMode != FusionDisplayMode.PictureInPicture)
                            {
                                tool.DisplayMode = FusionDisplayMode.PictureInPicture;
                            }
                        }
                        // Force the display mode to match infrared in case they posted VIEW_SETTINGS from the UI
                        if (imageDisplaySetting == "MATCH_INFRARED_SIZE")
                        {
                            if (tool.DisplayMode != FusionDisplayMode.MatchInfrared)
                            {
                                tool.DisplayMode = FusionDisplayMode.MatchInfrared;
                            }
                        }

                        // Force the display mode to match fullframe in case they posted VIEW_SETTINGS from the UI
                        if (imageDisplaySetting == "FULL_FRAME")
                        {
                            if (tool.DisplayMode != FusionDisplayMode.Standard)
                            {
                                tool.DisplayMode = FusionDisplayMode.Standard;
                            }
                        }

                        if (ValidateRequestValue(args, "BLEND_PERCENT"))
                        {
                            // BLEND_PERCENT is parsed from its text form, so a boxed int or a
                            // numeric string both work. Non-numeric text throws, and Request
                            // swallows that.
                            int blendPercent = Convert.ToInt32(args["BLEND_PERCENT"].ToString());
                            if (blendPercent != tool.Alpha)
                            {
                                tool.Alpha = blendPercent;
                            }
                        }

                        Bitmap b = new Bitmap(clone.DrawnSize.Width, clone.DrawnSize.Height);
                        using (Graphics g = Graphics.FromImage(b))
                        {
                            Rectangle destination = new Rectangle(0, 0, clone.DrawnSize.Width, clone.DrawnSize.Height);
                            g.Clip = new Region(destination);

                            // Compute the center point of the destination rectangle
                            float cx = destination.Width / 2.0F;
                            float cy = destination.Height / 2.0F;

                            // Translate the center point to the origin (0,0)
                            g.TranslateTransform(cx, cy);

                            // Rotate by the image angle
                            g.RotateTransform(clone.Angle);

                            // Undo the change in origin
                            g.TranslateTransform(-cx, -cy);

                            clone.Draw(g, destination, destination.Size, true, clone.Angle, null);
                        }
                        result.Contents = b;
                    }
                    else
                    {
                        // If its not a composite render, return the composite image - say if we are
                        // talking about the impossible 2D or 3D image - since we don't support MPH yet.
                        Size imageSize = new Size(RadiometricConstants.DEFAULT_LCD_640X480_XSIZE, RadiometricConstants.DEFAULT_LCD_640X480_YSIZE);

                        // Handle the special case of 1024x768 being the max the camera allows and
                        // compare to the 3 main tool canvases above to see if the dimemsions are larger
                        // then 640x480
                        if (clone.DrawnSize.Width > imageSize.Width ||
                            clone.DrawnSize.Height > imageSize.Height)
                        {
                            imageSize = clone.DrawnSize;
                        }

                        Bitmap m = new Bitmap(imageSize.Width, imageSize.Height);

                        using (Graphics g = Graphics.FromImage(m))
                        {
                            Rectangle destination = new Rectangle(0, 0, imageSize.Width, imageSize.Height);
                            g.Clip = new Region(destination);

                            // Compute the center point of the destination rectangle
                            float cx = destination.Width / 2.0F;
                            float cy = destination.Height / 2.0F;

                            // Translate the center point to the origin (0,0)
                            g.TranslateTransform(cx, cy);

                            // Rotate by the image angle
                            g.RotateTransform(clone.Angle);

                            // Undo the change in origin
                            g.TranslateTransform(-cx, -cy);

                            // GetCompositeBitmap is asked for the target size and then drawn
                            // through the rotation transform into the destination rectangle.
                            Bitmap copy = clone.GetCompositeBitmap(imageSize);

                            g.DrawImage(copy, destination);
                        }

                        result.Contents = m;
                    }
                }

                // Add a color bar for RadiometricISIImage or ThermalImage types
                if (null != result.Contents && ValidateRequestValue(args, "SHOW_COLOR_BAR") && Convert.ToBoolean(args["SHOW_COLOR_BAR"]))
                {
                    ISimplePalette paletteInterface = clone as ISimplePalette;
                    if (null != paletteInterface)
                    {
                        Image originalContents = result.Contents as Image;
                        Image compositeContents = result.Contents as Image;

                        Image scaleImage;

                        IRadiometricPalette radiometricPaletteInterface = paletteInterface as IRadiometricPalette;
                        if (null != radiometricPaletteInterface)
                        {
                            // totalImageHeight is not read afterwards; the sizes below come from
                            // originalContents directly.
                            int totalImageHeight = originalContents.Height; // from forced 640X480
                            scaleImage = radiometricPaletteInterface.GetPaletteScaleImage(this.GetTempUnitFromArgs(args));
                        }
                        else
                        {
                            scaleImage = paletteInterface.GetPaletteScaleImage();
                        }

                        //A_W = aspect ratio widht
                        double originalContentsWidthAspectRatio = (double)originalContents.Width / (double)originalContents.Height;

                        //maxHeight - exactlly the same as my maxScaleImageHight
                        int maxScaleImageHight = Math.Max(originalContents.Height, scaleImage.Height);
                        Size finalImageSize = new Size((int)(maxScaleImageHight * originalContentsWidthAspectRatio), maxScaleImageHight);
                        double compositeScaleFactor = (double)finalImageSize.Height / (double)scaleImage.Height;
                        // The scale is then resized to that height. For example, a 50x240 scale
                        // next to a 640x480 image has factor 480/240 = 2 and becomes 100x480,
                        // giving a 740x480 composite.
                        Size scaleImageSize = new Size((int)(scaleImage.Width * compositeScaleFactor), (int)(scaleImage.Height * compositeScaleFactor));

                        // Start all over again with your final image
                        compositeContents = new Bitmap(finalImageSize.Width + scaleImageSize.Width, finalImageSize.Height);
                        using (Graphics imageGraphics = Graphics.FromImage(compositeContents))
                        {
                            imageGraphics.DrawImage(originalContents, 0, 0, finalImageSize.Width, finalImageSize.Height);
                            imageGraphics.DrawImage(scaleImage, finalImageSize.Width, 0, scaleImageSize.Width, scaleImageSize.Height);

                            // Result is our composite
                            result.Contents = compositeContents as Bitmap;
                        }
                    }
                }
            }

            // This image is used when re-processing a document with the render being fed into the document
            return result;
        }

        /// <summary>
        /// Returns null or the Reference Infrared Images as List[IReferenceImage]
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>a list of the infrared reference images inside of this image</returns>
        [ValidIS2Required(true)]
        private Result REFERENCE_INFRARED(Dictionary<string, object> args)
        {
            Result result = new Result();

            // See if we are the reference class, which an external caller of the library should know
            // - this won't throw an exception if it doesn't have the interface and is just a generic IS2 file
            IReferenceImagesContainer toolInterface = args[RenderingEngine.REQUEST_IS2] as IReferenceImagesContainer;
            if (null != toolInterface)
            {
                // The container's own InfraredReferenceImages is returned as is, while
                // REFERENCE_VISIBLE copies its items into a new list.
                result.Contents = toolInterface.InfraredReferenceImages;
            }

            return result;
        }

        /// <summary>
        /// Returns null or the Reference Visible Images as List[IReferenceImage]
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>a list of the visible reference images inside of this image</returns>
        [ValidIS2Required(true)]
        private Result REFERENCE_VISIBLE(Dictionary<string, object> args)
        {
            Result result = new Result();

            // See if we are the reference class, which an external caller of the library should know
            // - this won't throw an exception if it doesn't have the interface and is just a generic IS2 file
            IReferenceImagesContainer toolInterface = args[RenderingEngine.REQUEST_IS2] as IReferenceImagesContainer;
            if (null != toolInterface)
            {
                // The visible references are copied into a fresh List<IReferenceImage>, so callers
                // receive a list type regardless of what VisibleReferenceImages returns.
                List<IReferenceImage> list = new List<IReferenceImage>();
                foreach (IReferenceImage reference in toolInterface.VisibleReferenceImages)
                {
                    list.Add(reference);
                }
                result.Contents = list;
            }

            return result;
        }

        /// <summary>
        /// Returns an image given the rendered IS2 - of the visible camera properties as far as sizing is required. 
        /// No image is returned if no IS2 or the union object is something else
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>an image representation of the IS2 of the visible image attribute or null</returns>
        [ValidIS2Required(true)]
        private Result VISIBLE(Dictionary<string, object> args)
        {
            Result result = new Result();

            IFusion fusionIncoming = args[RenderingEngine.REQUEST_IS2] as IFusion;
            if (null != fusionIncoming)
            {
                CropSize size = CropSize.ViewSettings;
                // Unknown display settings fall through to ViewSettings; only the three named
                // modes change the crop.
                if (ValidateRequestValue(args, "IMAGE_DISPLAY_SETTING"))
                {
                    switch (args["IMAGE_DISPLAY_SETTING"].ToString())
                    {
                        case "FULL_FRAME":
                            size = CropSize.Full;
                            break;
                        case "PICTURE_IN_PICTURE":
                            size = CropSize.Cropped;
                            break;
                        case "MATCH_INFRARED_SIZE":
                            size = CropSize.MatchInfrared;
                            break;
                        case "VIEW_SETTINGS":
                        default:
                            // Let's just set the default, because the invalid
                            // argument is not important. Defaulting to the view settings.
                            size = CropSize.ViewSettings;
                            break;
                    }
                }

                // By default the application will always show the visible image in pip if it
                // can within the display. If the parameter has been set to in the call to 
                // right size the visible we will force it to that size.
                Size desiredImageSize;
                try
                {
                    // Ask for an image 2 times the current 640x480 size of a normal visible light image so
                    // to show holes in the report as well
                    desiredImageSize = (Size)args[SIZE];
                    if (desiredImageSize.Width > 0 && desiredImageSize.Height > 0)
                    {
                        // A positive size is doubled. For example, 640x480 becomes 1280x960. Zero
                        // or negative sizes pass through unchanged.
                        desiredImageSize = new Size(desiredImageSize.Width * 2, desiredImageSize.Height * 2);
                    }
                }
                catch
                {
                    // If its not a size then let's just default to the first one in the list.
                    desiredImageSize = new Size(-1, -1);
                }

                // The last argument is frame 0, the single frame these reports use.
                result.Contents = fusionIncoming.GetVisibleLightImage(desiredImageSize, size, 0);
            }
            else
            {
                IsiImage isiImage = args[RenderingEngine.REQUEST_IS2] as IsiImage;
                if (null != isiImage)
                {
                    Size desiredImageSize;
                    // Ask for an image 2 times the current 640x480 size of a normal visible light image so
                    // to show holes in the report as well
                    try
                    {
                        desiredImageSize = (Size)args[SIZE];
                        if (desiredImageSize.Width > 0 && desiredImageSize.Height > 0)
                        {
                            // The size is fitted inside the requested box, keeping the main
                            // image's aspect ratio, and then doubled.
                            double aspectRatio = (double)isiImage.MainImage.Width / (double)isiImage.MainImage.Height;
                            double sizeRatio = (double)desiredImageSize.Width / (double)desiredImageSize.Height;

                            if (aspectRatio > sizeRatio)
                            {
                                // A wider image keeps the box width. For example, a 640x480 image
                                // (ratio 1.333) in a 400x400 box gives 400x300, doubled to
                                // 800x600.
                                desiredImageSize.Width = desiredImageSize.Width;
                                desiredImageSize.Height = (int)(desiredImageSize.Width * (1 / aspectRatio));
                            }
                            else
                            {
                                // A taller image keeps the box height. For example, a 480x640
                                // image (ratio 0.75) in a 400x400 box gives 300x400, doubled to
                                // 600x800.
                                desiredImageSize.Width = (int)(desiredImageSize.Height * aspectRatio);
                                desiredImageSize.Height = desiredImageSize.Height;
                            }
                            desiredImageSize = new Size(desiredImageSize.Width * 2, desiredImageSize.Height * 2);
                        }
                    }
                    catch
                    {
                        // If its not a size then let's just default to the first one in the list.
                        desiredImageSize = new Size(-1, -1);
                    }

                    // With the (-1, -1) fallback this Bitmap constructor throws, since
                    // System.Drawing needs positive dimensions. Request swallows that exception.
                    Bitmap bitmap = new Bitmap(isiImage.MainImage, desiredImageSize);

                    result.Contents = bitmap as Image;
                }
            }

            return result;
        }


        /// <summary>
        /// Returns an image given the rendered IS2 - no image is returned if no IS2 or the union object is something else
        /// </summary>
        /// <param name="args">parameters from the request call - IS2 is required</param>
        /// <returns>an image representation of the IS2</returns>
        [ValidIS2Required(true)]
        private Result REFERENCE_IMAGE_SECTION(Dictionary<string, object> args)
        {
            Result result = new Result();

            IReferenceImagesContainer toolInterface = args[RenderingEngine.REQUEST_IS2] as IReferenceImagesContainer;
            if (null != toolInterface)
            {
                // Each reference is cloned into the lists, infrared first, then visible.
                List<IsiImage> irList = new List<IsiImage>();
                List<IsiImage> visList = new List<IsiImage>();

                foreach (IReferenceImage copy in toolInterface.InfraredReferenceImages)
                {
                    irList.Add(copy.IsiImage.Clone);
                }

                visList = new List<IsiImage>();
                foreach (IReferenceImage copy in toolInterface.VisibleReferenceImages)
                {
                    visList.Add(copy.IsiImage.Clone);
                }

                // The dictionary keys "irImages" and "visibleImages" are what the caller reads.
                // Both lists are always present, possibly empty, when the image supports
                // references.
                Dictionary<string, List<IsiImage>> dict = new Dictionary<string, List<IsiImage>>();
                dict.Add("irImages", irList);
                dict.Add("visibleImages", visList);

                result.Contents = dict;
            }

            return result;
        }
        #endregion
    }
}
