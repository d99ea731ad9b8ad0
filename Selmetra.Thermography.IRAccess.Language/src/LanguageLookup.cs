/*
 * Resolves phrase IDs to display text in per-language tables, and converts between display text,
 * phrase IDs, tag tokens and culture codes. All lookups read one shared LanguageLookupInternal,
 * loaded from "LanguageLookup.xml" when the class is first used. The class has no instance fields,
 * so every LanguageLookup object gives the same answers. Most lookups end in GetTranslationStatic,
 * which chooses a table, retries the ID uppercased and falls back to English; FindInLanguage
 * searches by text and then calls it, the three-argument GetTranslation chains a text search, an
 * ID lookup and a "_TAG" retry, and GetMatchingLanguages runs it once per language. GetString has
 * its own similar path for the language in CurrentUICulture, SetCultureForThread applies a code to
 * a thread, and CleanPhraseID and MakeIntoTagS only reshape strings without touching any table.
 */
namespace Selmetra.Thermography.IRAccess.Language {
    /// <summary>
    /// Besides the phrase and language constants, the class keeps three pieces of static state: the
    /// shared lookup data, the English culture used to case keys, and the chosen UI language.
    /// CurrentUICulture is one value for the whole process, but OSCurrentUICulture depends on the
    /// thread that asks. So while no language is chosen, two threads can resolve GetString to
    /// different languages. Instance members are only forwarding wrappers, so any instance,
    /// including one from the empty constructor, can stand in for any other.
    /// </summary>
    public class LanguageLookup {
        /// <summary>
        /// The value of each phrase constant equals its name and is the key into every language
        /// table. Renaming a value breaks the lookup for every translation stored under it.
        /// </summary>
        public const string POWER_RANGE_FORMAT = "POWER_RANGE_FORMAT";
        /// <summary>
        /// Names ending in DO_NOT_TRANSLATE get no special handling anywhere in this class. They
        /// are looked up, retried uppercased and given the English fallback exactly like every
        /// other key. Whatever the suffix is meant to signal has to come from the data stored in
        /// the tables, not from these methods.
        /// </summary>
        public const string ABOUT_APP_DO_NOT_TRANSLATE = "ABOUT_APP_DO_NOT_TRANSLATE";
        public const string ABOUT = "ABOUT";
        /// <summary>
        /// Formatted phrases carry PERCENT_1 where their text has a %1 placeholder, and
        /// CleanPhraseID produces that form. Tracing "About %1": uppercasing gives "ABOUT %1", and
        /// the space becomes '_' to give "ABOUT_%1". Replacing the sign gives "ABOUT__percent_1",
        /// the collapse leaves "ABOUT_percent_1", and the final uppercase returns
        /// "ABOUT_PERCENT_1", which is this key.
        /// </summary>
        public const string ABOUT_PERCENT_1 = "ABOUT_PERCENT_1";
        public const string ABOVE_110 = "ABOVE_110";
        public const string ABOVE_45 = "ABOVE_45";
        public const string ACTIVE_IMAGE_DO_NOT_TRANSLATE = "ACTIVE_IMAGE_DO_NOT_TRANSLATE";
        public const string ADD_INFRARED_IMAGE = "ADD_INFRARED_IMAGE";
        public const string ADD_VISIBLE_LIGHT_IMAGE = "ADD_VISIBLE_LIGHT_IMAGE";
        public const string ADD_IR_PHOTONOTE_IMAGE = "ADD_IR_PHOTONOTE_IMAGE";
        public const string ADDRESS_DO_NOT_TRANSLATE = "ADDRESS_DO_NOT_TRANSLATE";
        public const string ADOBE_ACROBAT_PDF = "ADOBE_ACROBAT_PDF";
        public const string AIR_GAP = "AIR_GAP";
        /// <summary>
        /// The four alarm keys are reached from GetString through the camel-case names
        /// "AlarmAboveThreshold", "AlarmBelowThreshold", "AlarmInsideRange" and
        /// "AlarmOutsideRange". Uppercasing those names gives strings such as
        /// "ALARMABOVETHRESHOLD", which lack the underscores, so GetString's first key check misses
        /// and only the hand-written switch cases lead here. Changing any of these values changes
        /// which table key those cases read, so the stored tables must use the same spelling.
        /// </summary>
        public const string ALARM_ABOVE_THRESHOLD = "ALARM_ABOVE_THRESHOLD";
        public const string ALARM_BELOW_THRESHOLD = "ALARM_BELOW_THRESHOLD";
        public const string ALARM_INSIDE_RANGE = "ALARM_INSIDE_RANGE";
        public const string ALARM_OUTSIDE_RANGE = "ALARM_OUTSIDE_RANGE";
        public const string ALARM_DEWPOINT = "ALARM_DEWPOINT";
        public const string ALL_TEMPERATURES_IN_PERCENT_1 = "ALL_TEMPERATURES_IN_PERCENT_1";
        public const string AMBER = "AMBER";
        public const string AMBER_INVERTED = "AMBER_INVERTED";
        /// <summary>
        /// For an ID such as "AMBER_INVERTED", GetTranslation reaches this _TAG key only in its
        /// last step, after the English-text search and the plain ID lookup have both come back
        /// empty. When the tables hold AMBER_INVERTED, its text is returned and this key is never
        /// read through that path. Passing isTag as true does not select the _TAG key either; it
        /// only reshapes whatever text was found, using MakeIntoTag.
        /// </summary>
        public const string AMBER_INVERTED_TAG = "AMBER_INVERTED_TAG";
        public const string AMBER_TAG = "AMBER_TAG";
        public const string AMBIENT_AIR_TEMP = "AMBIENT_AIR_TEMP";
        public const string AMBIENT_AIR_TEMPERATURE = "AMBIENT_AIR_TEMPERATURE";
        public const string ANALYSIS = "ANALYSIS";
        public const string ANNOTATION = "ANNOTATION";
        public const string ANNOTATION_CATEGORIES = "ANNOTATION_CATEGORIES";
        public const string ANNOTATION_ENTRIES = "ANNOTATION_ENTRIES";
        public const string ANNOTATION_TEXT = "ANNOTATION_TEXT";
        public const string ANNOTATIONS = "ANNOTATIONS";
        public const string ANNOTATIONS_EDITOR = "ANNOTATIONS_EDITOR";
        public const string ANNOTATIONS_FILE_EDITOR_ELL = "ANNOTATIONS_FILE_EDITOR_ELL";
        public const string ANNOTATIONS_TABLE = "ANNOTATIONS_TABLE";
        public const string ANY_CHANGES_MADE_IN_THIS_DIALOG_WILL_BE_IMMEDIATELY_APPLIED_TO_ALL_OPEN_IMAGES_THESE_CHANGES_CANNOT_BE_CANCELED = "ANY_CHANGES_MADE_IN_THIS_DIALOG_WILL_BE_IMMEDIATELY_APPLIED_TO_ALL_OPEN_IMAGES_THESE_CHANGES_CANNOT_BE_CANCELED";
        public const string APP_VERSION_DO_NOT_TRANSLATE = "APP_VERSION_DO_NOT_TRANSLATE";
        public const string APPEARANCE = "APPEARANCE";
        public const string APPLICATION = "APPLICATION";
        public const string APPLY = "APPLY";
        public const string AREA = "AREA";
        public const string ARROW = "ARROW";
        public const string ATTENUATING_MEDIA = "ATTENUATING_MEDIA";
        public const string ATTIC = "ATTIC";
        public const string AUTO = "AUTO";
        public const string AVERAGE = "AVERAGE";
        public const string AVERAGE_TEMP = "AVERAGE_TEMP";
        public const string AVERAGE_TEMPERATURE = "AVERAGE_TEMPERATURE";
        public const string AVERAGE_TEMPERATURE_TAG = "AVERAGE_TEMPERATURE_TAG";
        public const string AVG = "AVG";
        /// <summary>
        /// CleanPhraseID reaches this key from "Avg %1": uppercasing and the space replacement give
        /// "AVG_%1", and the sign becomes "AVG__percent_1". The collapse gives "AVG_percent_1", and
        /// the closing uppercase gives "AVG_PERCENT_1". The same path serves the MIN, MAX and other
        /// single-placeholder keys.
        /// </summary>
        public const string AVG_PERCENT_1 = "AVG_PERCENT_1";
        public const string BACK = "BACK";
        public const string BACKGROUND = "BACKGROUND";
        public const string BACKGROUND_TEMP = "BACKGROUND_TEMP";
        public const string BACKGROUND_TEMPERATURE = "BACKGROUND_TEMPERATURE";
        public const string BACKGROUND_TEMPERATURE_CAP = "BACKGROUND_TEMPERATURE_CAP";
        public const string BACKGROUND_TEMPERATURE_TAG = "BACKGROUND_TEMPERATURE_TAG";
        public const string BASEBOARD = "BASEBOARD";
        public const string BASEMENT = "BASEMENT";
        public const string BASIC_INFORMATION_FOR_MULTIPLE_IMAGES = "BASIC_INFORMATION_FOR_MULTIPLE_IMAGES";
        public const string BATHROOM = "BATHROOM";
        public const string BATTERY = "BATTERY";
        public const string BEARING = "BEARING";
        public const string BEDROOM = "BEDROOM";
        public const string BELOW_0 = "BELOW_0";
        public const string BELOW_10 = "BELOW_10";
        /// <summary>
        /// CleanPhraseID can also produce keys that end in PERCENT. "Below 10%" becomes "BELOW
        /// 10%", then "BELOW_10%", then "BELOW_10_percent_" once the sign is replaced. The second
        /// uppercase gives "BELOW_10_PERCENT_", and the final trim of '_' removes the trailing
        /// underscore, which leaves this key.
        /// </summary>
        public const string BELOW_10_PERCENT = "BELOW_10_PERCENT";
        public const string BELOW_32 = "BELOW_32";
        public const string BELOW_50 = "BELOW_50";
        /// <summary>
        /// Here the percent sign follows a space, so CleanPhraseID briefly holds a double
        /// underscore. "Blend %" becomes "BLEND_%" and then "BLEND__percent_". The collapse gives
        /// "BLEND_percent_", and the uppercase and the trim of the trailing '_' yield
        /// "BLEND_PERCENT".
        /// </summary>
        public const string BLEND_PERCENT = "BLEND_PERCENT";
        public const string BLEND_PERCENT_TAG = "BLEND_PERCENT_TAG";
        public const string BLENDING_LEVEL = "BLENDING_LEVEL";
        public const string BLENDING_LEVEL_FULL_INFRARED = "BLENDING_LEVEL_FULL_INFRARED";
        public const string BLENDING_LEVEL_FULL_VISIBLE = "BLENDING_LEVEL_FULL_VISIBLE";
        public const string BLUE_RED = "BLUE_RED";
        public const string BLUE_RED_TAG = "BLUE_RED_TAG";
        public const string BOILER = "BOILER";
        public const string BOLD = "BOLD";
        public const string BREAKER = "BREAKER";
        public const string BROWSE_ELL = "BROWSE_ELL";
        public const string BUDDYFORM = "BUDDYFORM";
        /// <summary>
        /// The "#" mapping in CleanPhraseID targets keys like this one. "Building #1" becomes
        /// "BUILDING #1", then "BUILDING_#1", then "BUILDING__num_1". The first collapse pass
        /// leaves "BUILDING_num_1", and the closing uppercase gives "BUILDING_NUM_1". The same
        /// trace on "Client #2" or "Operator #3" gives the CLIENT_NUM and OPERATOR_NUM keys below.
        /// </summary>
        public const string BUILDING_NUM_1 = "BUILDING_NUM_1";
        public const string BUILDING_NUM_2 = "BUILDING_NUM_2";
        public const string BUILDING_NUM_3 = "BUILDING_NUM_3";
        public const string BUSBAR = "BUSBAR";
        public const string C = "C";
        public const string CABINET = "CABINET";
        public const string CALIBRATION_DATE = "CALIBRATION_DATE";
        public const string CALIBRATION_RANGE = "CALIBRATION_RANGE";
        public const string CALIBRATION_RANGE_TAG = "CALIBRATION_RANGE_TAG";
        public const string CAMERA = "CAMERA";
        public const string CAMERA_CONNECTED = "CAMERA_CONNECTED";
        public const string CAMERA_DSP_VERSION = "CAMERA_DSP_VERSION";
        public const string CAMERA_DSP_VERSION_TAG = "CAMERA_DSP_VERSION_TAG";
        public const string CAMERA_FIRMWARE = "CAMERA_FIRMWARE";
        public const string CAMERA_LENS_DESCRIPTION = "CAMERA_LENS_DESCRIPTION";
        public const string CAMERA_LENS_DESCRIPTION_TAG = "CAMERA_LENS_DESCRIPTION_TAG";
        public const string CAMERA_LENS_SERIAL_NUMBER = "CAMERA_LENS_SERIAL_NUMBER";
        public const string CAMERA_LENS_SERIAL_NUMBER_TAG = "CAMERA_LENS_SERIAL_NUMBER_TAG";
        public const string CAMERA_MANUFACTURER = "CAMERA_MANUFACTURER";
        public const string CAMERA_MANUFACTURER_TAG = "CAMERA_MANUFACTURER_TAG";
        public const string CAMERA_MODEL = "CAMERA_MODEL";
        public const string CAMERA_MODEL_CAP = "CAMERA_MODEL_CAP";
        public const string CAMERA_MODEL_TAG = "CAMERA_MODEL_TAG";
        public const string CAMERA_OCA_VERSION = "CAMERA_OCA_VERSION";
        public const string CAMERA_OCA_VERSION_TAG = "CAMERA_OCA_VERSION_TAG";
        public const string CAMERA_SERIAL_NUMBER = "CAMERA_SERIAL_NUMBER";
        public const string CAMERA_SERIAL_NUMBER_CAP = "CAMERA_SERIAL_NUMBER_CAP";
        public const string CAMERA_SERIAL_NUMBER_TAG = "CAMERA_SERIAL_NUMBER_TAG";
        public const string CANCEL = "CANCEL";
        public const string CANCELING = "CANCELING";
        public const string CAPTION_ANNOTATIONS_FILE_CHANGED = "CAPTION_ANNOTATIONS_FILE_CHANGED";
        public const string CAPTION_SELECT_TEMPLATE_TO_USE_WITH_QUICK_REPORT = "CAPTION_SELECT_TEMPLATE_TO_USE_WITH_QUICK_REPORT";
        public const string CAPTION_SELECT_THE_FOLDER_TO_STORE_DOWNLOADED_IMAGES = "CAPTION_SELECT_THE_FOLDER_TO_STORE_DOWNLOADED_IMAGES";
        public const string CAPTION_SELECT_THE_FOLDER_TO_STORE_DOWNLOADED_INSIGHT_IMAGES = "CAPTION_SELECT_THE_FOLDER_TO_STORE_DOWNLOADED_INSIGHT_IMAGES";
        public const string CAPTURE_DATE = "CAPTURE_DATE";
        public const string CATEGORY = "CATEGORY";
        public const string CEILING = "CEILING";
        /// <summary>
        /// CELSIUS and CELSIUS_TAG are separate entries. GetTranslation("CELSIUS", language, true)
        /// returns the CELSIUS text reshaped by MakeIntoTag, not the CELSIUS_TAG entry. The _TAG
        /// entry is read only when its own ID is asked for, or when the text searches and the plain
        /// ID both find nothing.
        /// </summary>
        public const string CELSIUS = "CELSIUS";
        public const string CELSIUS_TAG = "CELSIUS_TAG";
        public const string CENTER_BOX = "CENTER_BOX";
        public const string CENTER_POINT = "CENTER_POINT";
        public const string CENTER_POINT_TEMP = "CENTER_POINT_TEMP";
        public const string CENTERBOX = "CENTERBOX";
        public const string CENTERPOINT = "CENTERPOINT";
        public const string CHANGE = "CHANGE";
        public const string CHECK_FOR_WEB_UPDATES_STR = "CHECK_FOR_WEB_UPDATES_STR";
        /// <summary>
        /// Digits pass through CleanPhraseID unchanged, so "Check in 3 months" becomes "CHECK IN 3
        /// MONTHS" and then "CHECK_IN_3_MONTHS", which is this key. Only a leading 1st, 2nd or 3rd
        /// is rewritten into a word; a number anywhere else stays as digits.
        /// </summary>
        public const string CHECK_IN_3_MONTHS = "CHECK_IN_3_MONTHS";
        public const string CHECK_IN_30_DAYS = "CHECK_IN_30_DAYS";
        public const string CITY_DO_NOT_TRANSLATE = "CITY_DO_NOT_TRANSLATE";
        public const string CLEAR_ALL = "CLEAR_ALL";
        public const string CLIENT = "CLIENT";
        public const string CLIENT_CONTACT_INFO = "CLIENT_CONTACT_INFO";
        public const string CLIENT_CONTACT_INFO_TAG = "CLIENT_CONTACT_INFO_TAG";
        public const string CLIENT_NAME_LABEL = "CLIENT_NAME_LABEL";
        public const string CLIENT_NAME_TAG = "CLIENT_NAME_TAG";
        public const string CLIENT_NUM_1 = "CLIENT_NUM_1";
        public const string CLIENT_NUM_2 = "CLIENT_NUM_2";
        public const string CLIENT_NUM_3 = "CLIENT_NUM_3";
        public const string CLOSE = "CLOSE";
        public const string CLOSET = "CLOSET";
        public const string COLD = "COLD";
        public const string COLD_CURSOR = "COLD_CURSOR";
        public const string COLD_POINT = "COLD_POINT";
        public const string COLLECTION = "COLLECTION";
        public const string COLLECTIONS = "COLLECTIONS";
        public const string COLON = "COLON";
        public const string COLOR_ALARM = "COLOR_ALARM";
        public const string COLOR_SELECTION = "COLOR_SELECTION";
        public const string COLORS = "COLORS";
        public const string COMMENT = "COMMENT";
        public const string COMMENTS = "COMMENTS";
        public const string COMPANY_CONTACT_INFO_LABEL = "COMPANY_CONTACT_INFO_LABEL";
        public const string COMPANY_CONTACT_INFO_TAG = "COMPANY_CONTACT_INFO_TAG";
        public const string COMPANY_DO_NOT_TRANSLATE = "COMPANY_DO_NOT_TRANSLATE";
        public const string COMPANY_LOGO = "COMPANY_LOGO";
        public const string COMPANY_LOGO_TAG = "COMPANY_LOGO_TAG";
        public const string COMPANY_NAME_LABEL = "COMPANY_NAME_LABEL";
        public const string COMPANY_NAME_TAG = "COMPANY_NAME_TAG";
        public const string COMPASS = "COMPASS";
        public const string IMAGE_COMPASS = "IMAGE_COMPASS";
        public const string IMAGE_COMPASS_TAG = "IMAGE_COMPASS_TAG";
        public const string COMPASS_BEARING = "COMPASS_BEARING";
        public const string COMPASS_DIRECTION_EAST = "COMPASS_DIRECTION_EAST";
        public const string COMPASS_DIRECTION_NORTH = "COMPASS_DIRECTION_NORTH";
        public const string COMPASS_DIRECTION_NORTH_EAST = "COMPASS_DIRECTION_NORTH_EAST";
        public const string COMPASS_DIRECTION_NORTH_WEST = "COMPASS_DIRECTION_NORTH_WEST";
        public const string COMPASS_DIRECTION_SOUTH = "COMPASS_DIRECTION_SOUTH";
        public const string COMPASS_DIRECTION_SOUTH_EAST = "COMPASS_DIRECTION_SOUTH_EAST";
        public const string COMPASS_DIRECTION_SOUTH_WEST = "COMPASS_DIRECTION_SOUTH_WEST";
        public const string COMPASS_DIRECTION_WEST = "COMPASS_DIRECTION_WEST";
        public const string COMPASS_PITCH = "COMPASS_PITCH";
        public const string COMPONENT = "COMPONENT";
        public const string COMPUTE = "COMPUTE";
        public const string CONFIGURE_REPORT = "CONFIGURE_REPORT";
        public const string CONNECTION = "CONNECTION";
        public const string CONNECTION_ERROR_STR = "CONNECTION_ERROR_STR";
        public const string CONNECTOR = "CONNECTOR";
        public const string CONTAINS_ANNOTATIONS = "CONTAINS_ANNOTATIONS";
        public const string CONTAINS_AUDIO = "CONTAINS_AUDIO";
        public const string CONTENTS = "CONTENTS";
        public const string CONTROLLER = "CONTROLLER";
        public const string COPY_ALL_ANNOTATIONS = "COPY_ALL_ANNOTATIONS";
        public const string COPYRIGHT_DO_NOT_TRANSLATE = "COPYRIGHT_DO_NOT_TRANSLATE";
        public const string CROP_SIZE = "CROP_SIZE";
        public const string CURRENT_VIEW = "CURRENT_VIEW";
        public const string CUSTOM = "CUSTOM";
        public const string CUSTOMFORMAT = "CUSTOMFORMAT";
        public const string DATE = "DATE";
        public const string DATE_FORMAT = "DATE_FORMAT";
        public const string DATE_GROUP = "DATE_GROUP";
        public const string DEFAULT = "DEFAULT";
        public const string DEFAULT_BOOLEAN = "DEFAULT_BOOLEAN";
        public const string DEGREE = "DEGREE";
        public const string DEGREE_C = "DEGREE_C";
        public const string DEGREE_F = "DEGREE_F";
        public const string DEGREE_K = "DEGREE_K";
        public const string DELETE = "DELETE";
        public const string DELETE_ALL_MARKERS = "DELETE_ALL_MARKERS";
        public const string DELETE_ELL_AMP = "DELETE_ELL_AMP";
        public const string DELETE_MARKER_DO_NOT_TRANSLATE = "DELETE_MARKER_DO_NOT_TRANSLATE";
        public const string DELETE_MARKER = "DELETE_MARKER";
        public const string DELETE_PERCENT_1 = "DELETE_PERCENT_1";
        public const string DELETE_ROW = "DELETE_ROW";
        public const string DESCRIPTION = "DESCRIPTION";
        public const string DETAILS = "DETAILS";
        public const string DEVICE_MAKE = "DEVICE_MAKE";
        public const string DEVICE_MODEL = "DEVICE_MODEL";
        public const string DEVICE_SN = "DEVICE_SN";
        public const string DEW_POINT_INSIDE = "DEW_POINT_INSIDE";
        public const string DINING_ROOM = "DINING_ROOM";
        public const string DIRECTION = "DIRECTION";
        public const string DISABLED = "DISABLED";
        public const string DISCONNECT = "DISCONNECT";
        public const string DISPLAY = "DISPLAY";
        public const string DISPLAY_MARKERS = "DISPLAY_MARKERS";
        public const string DISTANCE_TO_TARGET = "DISTANCE_TO_TARGET";
        public const string IMAGE_DISTANCE_TO_TARGET = "IMAGE_DISTANCE_TO_TARGET";
        public const string IMAGE_DISTANCE_TO_TARGET_TAG = "IMAGE_DISTANCE_TO_TARGET_TAG";
        public const string DO_NOT_DISPLAY_AGAIN = "DO_NOT_DISPLAY_AGAIN";
        public const string DO_YOU_WANT_TO_DISPLAY_ALL_DOWNLOADED_PICTURES = "DO_YOU_WANT_TO_DISPLAY_ALL_DOWNLOADED_PICTURES";
        public const string DOCUMENT = "DOCUMENT";
        public const string DOOR = "DOOR";
        public const string DOWN = "DOWN";
        public const string DOWNLOAD_CANCELED_STR = "DOWNLOAD_CANCELED_STR";
        public const string DOWNLOAD_COMPLETE = "DOWNLOAD_COMPLETE";
        public const string DOWNLOAD_IMAGES_FROM_INSIGHT_CAMERA = "DOWNLOAD_IMAGES_FROM_INSIGHT_CAMERA";
        public const string DOWNLOAD_PROGRESS = "DOWNLOAD_PROGRESS";
        public const string DOWNLOAD_STARTED_STR = "DOWNLOAD_STARTED_STR";
        public const string DOWNLOADED_SUCCESSFULLY_STR = "DOWNLOADED_SUCCESSFULLY_STR";
        /// <summary>
        /// Two placeholders follow the same CleanPhraseID path as one. "Downloading image %1 of %2"
        /// becomes "DOWNLOADING_IMAGE_%1_OF_%2", and each sign then becomes "_percent_", which
        /// gives "DOWNLOADING_IMAGE__percent_1_OF__percent_2". The first collapse pass removes both
        /// doubles, and the final uppercase returns this key.
        /// </summary>
        public const string DOWNLOADING_IMAGE_PERCENT_1_OF_PERCENT_2 = "DOWNLOADING_IMAGE_PERCENT_1_OF_PERCENT_2";
        public const string DRAW_MODE = "DRAW_MODE";
        public const string DRY = "DRY";
        public const string DSP_VERSION = "DSP_VERSION";
        public const string DSP_VERSION_TAG = "DSP_VERSION_TAG";
        public const string EACH_IMAGE_ON_NEW_PAGE = "EACH_IMAGE_ON_NEW_PAGE";
        public const string EAST = "EAST";
        public const string EDIT_ACTIVE_IMAGE = "EDIT_ACTIVE_IMAGE";
        public const string EDIT_ALL_IMAGES = "EDIT_ALL_IMAGES";
        public const string EDIT_AN_ANNOTATIONS_FILE = "EDIT_AN_ANNOTATIONS_FILE";
        public const string EDIT_ANNOTATION = "EDIT_ANNOTATION";
        public const string EDIT_CATEGORY = "EDIT_CATEGORY";
        public const string EDIT_MARKER_PROPERTIES_DO_NOT_TRANSLATE_ELL = "EDIT_MARKER_PROPERTIES_DO_NOT_TRANSLATE_ELL";
        public const string EDIT_MARKER_PROPERTIES_WHEN_A_MARKER_IS_CREATED = "EDIT_MARKER_PROPERTIES_WHEN_A_MARKER_IS_CREATED";
        public const string EDIT_PERCENT_1 = "EDIT_PERCENT_1";
        public const string EDIT_PERCENT_1_PROPERTIES_ELL = "EDIT_PERCENT_1_PROPERTIES_ELL";
        public const string ELECTRICAL = "ELECTRICAL";
        public const string ELECTRICAL_PANEL = "ELECTRICAL_PANEL";
        public const string ELL = "ELL";
        public const string EMISSIVITY = "EMISSIVITY";
        /// <summary>
        /// CleanPhraseID leaves ':' in place, along with '-' and '.', so "Emissivity:" ends as
        /// "EMISSIVITY:" rather than as this key. Keys with a COLON part can be matched from text
        /// only through GetTranslation's English-text search, or by passing the ID itself.
        /// </summary>
        public const string EMISSIVITY_COLON = "EMISSIVITY_COLON";
        public const string EMISSIVITY_TABLE_ALUMINUM_POLISHED = "EMISSIVITY_TABLE_ALUMINUM_POLISHED";
        public const string EMISSIVITY_TABLE_ALUMINUM_ROUGH_SURFACE = "EMISSIVITY_TABLE_ALUMINUM_ROUGH_SURFACE";
        public const string EMISSIVITY_TABLE_ALUMINUM_STRONGLY_OXIDIZED = "EMISSIVITY_TABLE_ALUMINUM_STRONGLY_OXIDIZED";
        public const string EMISSIVITY_TABLE_ASBESTOS_BOARD = "EMISSIVITY_TABLE_ASBESTOS_BOARD";
        public const string EMISSIVITY_TABLE_ASBESTOS_FABRIC = "EMISSIVITY_TABLE_ASBESTOS_FABRIC";
        public const string EMISSIVITY_TABLE_ASBESTOS_PAPER = "EMISSIVITY_TABLE_ASBESTOS_PAPER";
        public const string EMISSIVITY_TABLE_ASBESTOS_SLATE = "EMISSIVITY_TABLE_ASBESTOS_SLATE";
        public const string EMISSIVITY_TABLE_BRASS_DULL_TARNISHED = "EMISSIVITY_TABLE_BRASS_DULL_TARNISHED";
        public const string EMISSIVITY_TABLE_BRASS_POLISHED = "EMISSIVITY_TABLE_BRASS_POLISHED";
        public const string EMISSIVITY_TABLE_BRICK_COMMON = "EMISSIVITY_TABLE_BRICK_COMMON";
        public const string EMISSIVITY_TABLE_BRICK_GLAZED_ROUGH = "EMISSIVITY_TABLE_BRICK_GLAZED_ROUGH";
        public const string EMISSIVITY_TABLE_BRICK_REFRACTORY_ROUGH = "EMISSIVITY_TABLE_BRICK_REFRACTORY_ROUGH";
        public const string EMISSIVITY_TABLE_BRONZE_POLISHED = "EMISSIVITY_TABLE_BRONZE_POLISHED";
        public const string EMISSIVITY_TABLE_BRONZE_POROUS_ROUGH = "EMISSIVITY_TABLE_BRONZE_POROUS_ROUGH";
        public const string EMISSIVITY_TABLE_CARBON_PURIFIED = "EMISSIVITY_TABLE_CARBON_PURIFIED";
        public const string EMISSIVITY_TABLE_CAST_IRON_POLISHED = "EMISSIVITY_TABLE_CAST_IRON_POLISHED";
        public const string EMISSIVITY_TABLE_CAST_IRON_ROUGH_CASTING = "EMISSIVITY_TABLE_CAST_IRON_ROUGH_CASTING";
        public const string EMISSIVITY_TABLE_CHARCOAL_POWDERED = "EMISSIVITY_TABLE_CHARCOAL_POWDERED";
        public const string EMISSIVITY_TABLE_CHROMIUM_POLISHED = "EMISSIVITY_TABLE_CHROMIUM_POLISHED";
        public const string EMISSIVITY_TABLE_CLAY_FIRED = "EMISSIVITY_TABLE_CLAY_FIRED";
        public const string EMISSIVITY_TABLE_CONCRETE = "EMISSIVITY_TABLE_CONCRETE";
        public const string EMISSIVITY_TABLE_COPPER_COMMERCIAL_BURNISHED = "EMISSIVITY_TABLE_COPPER_COMMERCIAL_BURNISHED";
        public const string EMISSIVITY_TABLE_COPPER_OXIDIZED = "EMISSIVITY_TABLE_COPPER_OXIDIZED";
        public const string EMISSIVITY_TABLE_COPPER_OXIDIZED_TO_BLACK = "EMISSIVITY_TABLE_COPPER_OXIDIZED_TO_BLACK";
        public const string EMISSIVITY_TABLE_COPPER_POLISHED = "EMISSIVITY_TABLE_COPPER_POLISHED";
        public const string EMISSIVITY_TABLE_COPPER_POLISHED_ANNEALED = "EMISSIVITY_TABLE_COPPER_POLISHED_ANNEALED";
        public const string EMISSIVITY_TABLE_ENAMEL = "EMISSIVITY_TABLE_ENAMEL";
        public const string EMISSIVITY_TABLE_FORMICA = "EMISSIVITY_TABLE_FORMICA";
        public const string EMISSIVITY_TABLE_FROZEN_SOIL = "EMISSIVITY_TABLE_FROZEN_SOIL";
        public const string EMISSIVITY_TABLE_GLASS = "EMISSIVITY_TABLE_GLASS";
        public const string EMISSIVITY_TABLE_GLASS_FROSTED = "EMISSIVITY_TABLE_GLASS_FROSTED";
        public const string EMISSIVITY_TABLE_GOLD_POLISHED = "EMISSIVITY_TABLE_GOLD_POLISHED";
        public const string EMISSIVITY_TABLE_ICE = "EMISSIVITY_TABLE_ICE";
        public const string EMISSIVITY_TABLE_IRON_HOT_ROLLED = "EMISSIVITY_TABLE_IRON_HOT_ROLLED";
        public const string EMISSIVITY_TABLE_IRON_OXIDIZED = "EMISSIVITY_TABLE_IRON_OXIDIZED";
        public const string EMISSIVITY_TABLE_IRON_SHEET_GALVANIZED_BURNISHED = "EMISSIVITY_TABLE_IRON_SHEET_GALVANIZED_BURNISHED";
        public const string EMISSIVITY_TABLE_IRON_SHEET_GALVANIZED_OXIDIZED = "EMISSIVITY_TABLE_IRON_SHEET_GALVANIZED_OXIDIZED";
        public const string EMISSIVITY_TABLE_IRON_SHINY_ETCHED = "EMISSIVITY_TABLE_IRON_SHINY_ETCHED";
        public const string EMISSIVITY_TABLE_IRON_WROUGHT_POLISHED = "EMISSIVITY_TABLE_IRON_WROUGHT_POLISHED";
        public const string EMISSIVITY_TABLE_LACQUER_BAKELITE = "EMISSIVITY_TABLE_LACQUER_BAKELITE";
        public const string EMISSIVITY_TABLE_LACQUER_BLACK_DULL = "EMISSIVITY_TABLE_LACQUER_BLACK_DULL";
        public const string EMISSIVITY_TABLE_LACQUER_BLACK_SHINY = "EMISSIVITY_TABLE_LACQUER_BLACK_SHINY";
        public const string EMISSIVITY_TABLE_LACQUER_WHITE = "EMISSIVITY_TABLE_LACQUER_WHITE";
        public const string EMISSIVITY_TABLE_LAMPBLACK = "EMISSIVITY_TABLE_LAMPBLACK";
        public const string EMISSIVITY_TABLE_LEAD_GRAY = "EMISSIVITY_TABLE_LEAD_GRAY";
        public const string EMISSIVITY_TABLE_LEAD_OXIDIZED = "EMISSIVITY_TABLE_LEAD_OXIDIZED";
        public const string EMISSIVITY_TABLE_LEAD_RED_POWDERED = "EMISSIVITY_TABLE_LEAD_RED_POWDERED";
        public const string EMISSIVITY_TABLE_LEAD_SHINY = "EMISSIVITY_TABLE_LEAD_SHINY";
        public const string EMISSIVITY_TABLE_MERCURY_PURE = "EMISSIVITY_TABLE_MERCURY_PURE";
        public const string EMISSIVITY_TABLE_NICKEL_ON_CAST_IRON = "EMISSIVITY_TABLE_NICKEL_ON_CAST_IRON";
        public const string EMISSIVITY_TABLE_NICKEL_PURE_POLISHED = "EMISSIVITY_TABLE_NICKEL_PURE_POLISHED";
        public const string EMISSIVITY_TABLE_PAINT_OIL_AVERAGE = "EMISSIVITY_TABLE_PAINT_OIL_AVERAGE";
        public const string EMISSIVITY_TABLE_PAINT_SILVER_FINISH = "EMISSIVITY_TABLE_PAINT_SILVER_FINISH";
        public const string EMISSIVITY_TABLE_PAPER_BLACK_DULL = "EMISSIVITY_TABLE_PAPER_BLACK_DULL";
        public const string EMISSIVITY_TABLE_PAPER_BLACK_SHINY = "EMISSIVITY_TABLE_PAPER_BLACK_SHINY";
        public const string EMISSIVITY_TABLE_PAPER_WHITE = "EMISSIVITY_TABLE_PAPER_WHITE";
        public const string EMISSIVITY_TABLE_PLATINUM_PURE_POLISHED = "EMISSIVITY_TABLE_PLATINUM_PURE_POLISHED";
        public const string EMISSIVITY_TABLE_PORCELAIN_GLAZED = "EMISSIVITY_TABLE_PORCELAIN_GLAZED";
        public const string EMISSIVITY_TABLE_QUARTZ = "EMISSIVITY_TABLE_QUARTZ";
        public const string EMISSIVITY_TABLE_RUBBER = "EMISSIVITY_TABLE_RUBBER";
        public const string EMISSIVITY_TABLE_SHELLAC_BLACK_DULL = "EMISSIVITY_TABLE_SHELLAC_BLACK_DULL";
        public const string EMISSIVITY_TABLE_SHELLAC_BLACK_SHINY = "EMISSIVITY_TABLE_SHELLAC_BLACK_SHINY";
        public const string EMISSIVITY_TABLE_SNOW = "EMISSIVITY_TABLE_SNOW";
        public const string EMISSIVITY_TABLE_STEEL_GALVANIZED = "EMISSIVITY_TABLE_STEEL_GALVANIZED";
        public const string EMISSIVITY_TABLE_STEEL_OXIDIZED_STRONGLY = "EMISSIVITY_TABLE_STEEL_OXIDIZED_STRONGLY";
        public const string EMISSIVITY_TABLE_STEEL_ROLLED_FRESHLY = "EMISSIVITY_TABLE_STEEL_ROLLED_FRESHLY";
        public const string EMISSIVITY_TABLE_STEEL_ROUGH_SURFACE = "EMISSIVITY_TABLE_STEEL_ROUGH_SURFACE";
        public const string EMISSIVITY_TABLE_STEEL_RUSTY_RED = "EMISSIVITY_TABLE_STEEL_RUSTY_RED";
        public const string EMISSIVITY_TABLE_STEEL_SHEET_NICKEL_PLATED = "EMISSIVITY_TABLE_STEEL_SHEET_NICKEL_PLATED";
        public const string EMISSIVITY_TABLE_STEEL_SHEET_ROLLED = "EMISSIVITY_TABLE_STEEL_SHEET_ROLLED";
        public const string EMISSIVITY_TABLE_STEEL_STAINLESS = "EMISSIVITY_TABLE_STEEL_STAINLESS";
        public const string EMISSIVITY_TABLE_TAPE_ELECTRICAL = "EMISSIVITY_TABLE_TAPE_ELECTRICAL";
        public const string EMISSIVITY_TABLE_TAR_PAPER = "EMISSIVITY_TABLE_TAR_PAPER";
        public const string EMISSIVITY_TABLE_TIN_BURNISHED = "EMISSIVITY_TABLE_TIN_BURNISHED";
        public const string EMISSIVITY_TABLE_TUNGSTEN = "EMISSIVITY_TABLE_TUNGSTEN";
        public const string EMISSIVITY_TABLE_WATER = "EMISSIVITY_TABLE_WATER";
        public const string EMISSIVITY_TABLE_ZINC_SHEET = "EMISSIVITY_TABLE_ZINC_SHEET";
        public const string ENABLED = "ENABLED";
        public const string ENGLISH = "ENGLISH";
        public const string ENUMCOMBOBOX = "ENUMCOMBOBOX";
        public const string EQUIPMENT = "EQUIPMENT";
        public const string EQUIPMENT_NAME = "EQUIPMENT_NAME";
        public const string ERROR_GETTING_IMAGE_TIME_STAMP_FROM_CAMERA_PLEASE_CHECK_COMMUNICATION_SETTINGS_AND_TRY_AGAIN = "ERROR_GETTING_IMAGE_TIME_STAMP_FROM_CAMERA_PLEASE_CHECK_COMMUNICATION_SETTINGS_AND_TRY_AGAIN";
        public const string ERROR_REPORT_FORM_BTN_DONT_SEND = "ERROR_REPORT_FORM_BTN_DONT_SEND";
        public const string ERROR_REPORT_FORM_BTN_SEND = "ERROR_REPORT_FORM_BTN_SEND";
        public const string ERROR_REPORT_FORM_ENTER_E_MAIL_ADDRESS_OPTIONAL = "ERROR_REPORT_FORM_ENTER_E_MAIL_ADDRESS_OPTIONAL";
        public const string ERROR_REPORT_FORM_LB_CRITICAL_ERROR = "ERROR_REPORT_FORM_LB_CRITICAL_ERROR";
        public const string ERROR_REPORT_FORM_LB_DETAILS = "ERROR_REPORT_FORM_LB_DETAILS";
        public const string ERROR_REPORT_FORM_LB_ERROR_CAUSE = "ERROR_REPORT_FORM_LB_ERROR_CAUSE";
        public const string ERROR_REPORT_FORM_LB_ERROR_REPORT_INFO = "ERROR_REPORT_FORM_LB_ERROR_REPORT_INFO";
        public const string ERROR_THERE_ARE_NOT_ENOUGH_SYSTEM_RESOURCES_AVAILABLE_TO_GENERATE_THE_REPORT_TRY_GENERATING_THE_REPORT_WITH_FEWER_IMAGES = "ERROR_THERE_ARE_NOT_ENOUGH_SYSTEM_RESOURCES_AVAILABLE_TO_GENERATE_THE_REPORT_TRY_GENERATING_THE_REPORT_WITH_FEWER_IMAGES";
        public const string EXCEPTION_TEMPERATURE = "EXCEPTION_TEMPERATURE";
        public const string EXPORT = "EXPORT";
        public const string EXPORT_ELL = "EXPORT_ELL";
        public const string FAHRENHEIT = "FAHRENHEIT";
        public const string FAHRENHEIT_TAG = "FAHRENHEIT_TAG";
        public const string FAMILY_ROOM = "FAMILY_ROOM";
        public const string FIELD = "FIELD";
        public const string FILE_ALREADY_EXISTS_OVERWRITE = "FILE_ALREADY_EXISTS_OVERWRITE";
        public const string FILE_AMP = "FILE_AMP";
        public const string FILE_DOWNLOAD_ERR_STR = "FILE_DOWNLOAD_ERR_STR";
        public const string FILE_LOCATION = "FILE_LOCATION";
        public const string FILE_LOCATION_TAG = "FILE_LOCATION_TAG";
        public const string FILE_MODIFIED = "FILE_MODIFIED";
        public const string FILE_NAME = "FILE_NAME";
        /// <summary>
        /// A placeholder in the middle works the same way in CleanPhraseID. "File %1 already
        /// exists. Overwrite?" would keep its '.' and '?', so only text without that punctuation,
        /// such as "File %1 already exists overwrite", normalises to
        /// "FILE_PERCENT_1_ALREADY_EXISTS_OVERWRITE".
        /// </summary>
        public const string FILE_PERCENT_1_ALREADY_EXISTS_OVERWRITE = "FILE_PERCENT_1_ALREADY_EXISTS_OVERWRITE";
        public const string FILEDESC_BASICBUILDINGDIAGNOSTICREPORT = "FILEDESC_BASICBUILDINGDIAGNOSTICREPORT";
        public const string FILEDESC_BASICELECTROMECHANICALREPORT = "FILEDESC_BASICELECTROMECHANICALREPORT";
        public const string FILEDESC_BASICREPORT = "FILEDESC_BASICREPORT";
        public const string FILEDESC_COMPARISONREPORT = "FILEDESC_COMPARISONREPORT";
        public const string FILEDESC_THUMBNAILSREPORT = "FILEDESC_THUMBNAILSREPORT";
        public const string FILENAME_BASICBUILDDIAGNOSTICREPORT = "FILENAME_BASICBUILDDIAGNOSTICREPORT";
        public const string FILENAME_BASICELECTROMECHANICALREPORT = "FILENAME_BASICELECTROMECHANICALREPORT";
        public const string FILENAME_BASICREPORT = "FILENAME_BASICREPORT";
        public const string FILENAME_COMPARISONREPORT = "FILENAME_COMPARISONREPORT";
        public const string FILENAME_THUMBNAILSREPORT = "FILENAME_THUMBNAILSREPORT";
        public const string FILENAME_UNNAMED = "FILENAME_UNNAMED";
        public const string FILES = "FILES";
        public const string FILESPEC_DESCRIPTION_ADOBE_ACROBAT_TM_FILES_PDF = "FILESPEC_DESCRIPTION_ADOBE_ACROBAT_TM_FILES_PDF";
        public const string FILESPEC_DESCRIPTION_ALL_FILES = "FILESPEC_DESCRIPTION_ALL_FILES";
        public const string FILESPEC_DESCRIPTION_ALL_FILES_NO_FILTER_EXPRESSION = "FILESPEC_DESCRIPTION_ALL_FILES_NO_FILTER_EXPRESSION";
        public const string FILESPEC_DESCRIPTION_AUDIO_FILES = "FILESPEC_DESCRIPTION_AUDIO_FILES";
        public const string FILESPEC_FILTERSPEC_MKV = "FILESPEC_FILTERSPEC_MKV";
        public const string FILESPEC_DESCRIPTION_BITMAP_BMP_DIB = "FILESPEC_DESCRIPTION_BITMAP_BMP_DIB";
        public const string FILESPEC_DESCRIPTION_COMMA_SEPARATED_CSV = "FILESPEC_DESCRIPTION_COMMA_SEPARATED_CSV";
        public const string FILESPEC_DESCRIPTION_EXCEL_TM_FILES_XLS = "FILESPEC_DESCRIPTION_EXCEL_TM_FILES_XLS";
        public const string FILESPEC_DESCRIPTION_GIF = "FILESPEC_DESCRIPTION_GIF";
        public const string FILESPEC_DESCRIPTION_HTML_FILES_HTM = "FILESPEC_DESCRIPTION_HTML_FILES_HTM";
        public const string FILESPEC_DESCRIPTION_IS2_FILES_IS2 = "FILESPEC_DESCRIPTION_IS2_FILES_IS2";
        public const string FILESPEC_DESCRIPTION_SUPPORTED_FILES = "FILESPEC_DESCRIPTION_SUPPORTED_FILES";
        public const string FILESPEC_DESCRIPTION_JPG_BMP = "FILESPEC_DESCRIPTION_JPG_BMP";
        public const string FILESPEC_DESCRIPTION_JPEG_JPG_JPE_JPEG_JFIF = "FILESPEC_DESCRIPTION_JPEG_JPG_JPE_JPEG_JFIF";
        public const string FILESPEC_DESCRIPTION_PGM_FILES_PGM = "FILESPEC_DESCRIPTION_PGM_FILES_PGM";
        public const string FILESPEC_DESCRIPTION_PNG_PNG = "FILESPEC_DESCRIPTION_PNG_PNG";
        public const string FILESPEC_DESCRIPTION_PREFERENCES_FILES_XML = "FILESPEC_DESCRIPTION_PREFERENCES_FILES_XML";
        public const string FILESPEC_DESCRIPTION_REPORT_FILES_RDF = "FILESPEC_DESCRIPTION_REPORT_FILES_RDF";
        public const string FILESPEC_DESCRIPTION_RICH_TEXT_FORMAT_FILES_RTF = "FILESPEC_DESCRIPTION_RICH_TEXT_FORMAT_FILES_RTF";
        public const string FILESPEC_DESCRIPTION_TAB_SEPARATED_TXT = "FILESPEC_DESCRIPTION_TAB_SEPARATED_TXT";
        public const string FILESPEC_DESCRIPTION_BINARY_TEMPERATURE_DATA_SIZE_PREFIXED_FLOATS = "FILESPEC_DESCRIPTION_BINARY_TEMPERATURE_DATA_SIZE_PREFIXED_FLOATS";
        public const string FILESPEC_DESCRIPTION_TEXT_FILES = "FILESPEC_DESCRIPTION_TEXT_FILES";
        public const string FILESPEC_DESCRIPTION_TIFF_TIF_TIFF = "FILESPEC_DESCRIPTION_TIFF_TIF_TIFF";
        public const string FILESPEC_DESCRIPTION_WORKSPACE_FILES_ISW = "FILESPEC_DESCRIPTION_WORKSPACE_FILES_ISW";
        public const string FILESPEC_FILTERSPEC_ALL_FILES = "FILESPEC_FILTERSPEC_ALL_FILES";
        public const string FILESPEC_FILTERSPEC_AVI = "FILESPEC_FILTERSPEC_AVI";
        public const string FILESPEC_FILTERSPEC_BMP_DIB = "FILESPEC_FILTERSPEC_BMP_DIB";
        public const string FILESPEC_FILTERSPEC_BMP = "FILESPEC_FILTERSPEC_BMP";
        public const string FILESPEC_FILTERSPEC_BMP_DIB_JPG_JPEG_JPE_JFIF_PNG_GIF_TIF_TIFF = "FILESPEC_FILTERSPEC_BMP_DIB_JPG_JPEG_JPE_JFIF_PNG_GIF_TIF_TIFF";
        public const string FILESPEC_FILTERSPEC_CSV = "FILESPEC_FILTERSPEC_CSV";
        public const string FILESPEC_FILTERSPEC_GIF = "FILESPEC_FILTERSPEC_GIF";
        public const string FILESPEC_FILTERSPEC_HTM = "FILESPEC_FILTERSPEC_HTM";
        public const string FILESPEC_FILTERSPEC_IS2 = "FILESPEC_FILTERSPEC_IS2";
        public const string FILESPEC_FILTERSPEC_IS3 = "FILESPEC_FILTERSPEC_IS3";
        public const string FILESPEC_FILTERSPEC_ISW = "FILESPEC_FILTERSPEC_ISW";
        public const string FILESPEC_FILTERSPEC_JPG_JPE_JPEG_JFIF = "FILESPEC_FILTERSPEC_JPG_JPE_JPEG_JFIF";
        public const string FILESPEC_FILTERSPEC_PGM = "FILESPEC_FILTERSPEC_PGM";
        public const string FILESPEC_FILTERSPEC_RDF = "FILESPEC_FILTERSPEC_RDF";
        public const string FILESPEC_FILTERSPEC_RTF = "FILESPEC_FILTERSPEC_RTF";
        public const string FILESPEC_FILTERSPEC_TEXT_FILES = "FILESPEC_FILTERSPEC_TEXT_FILES";
        public const string FILESPEC_FILTERSPEC_TIF_TIFF = "FILESPEC_FILTERSPEC_TIF_TIFF";
        public const string FILESPEC_FILTERSPEC_XLS = "FILESPEC_FILTERSPEC_XLS";
        public const string FILESPEC_FILTERSPEC_XML = "FILESPEC_FILTERSPEC_XML";
        public const string FIND = "FIND";
        public const string FIND_NEXT = "FIND_NEXT";
        public const string FIND_WHAT_AMP = "FIND_WHAT_AMP";
        public const string FINDDIALOG = "FINDDIALOG";
        public const string FINISH = "FINISH";
        /// <summary>
        /// CleanPhraseID rewrites a leading "1st" into FIRST. "1st Floor" uppercases to "1ST
        /// FLOOR", loses its first three characters to become "FIRST FLOOR", and the space
        /// replacement gives "FIRST_FLOOR". The prefix test runs on the uppercased string, so "1ST
        /// floor" and "1st FLOOR" give the same key.
        /// </summary>
        public const string FIRST_FLOOR = "FIRST_FLOOR";
        public const string FIXTURE = "FIXTURE";
        public const string FLOOR = "FLOOR";
        public const string SELMETRA_THERMAL_IMAGE_FILE = "SELMETRA_THERMAL_IMAGE_FILE";
        public const string FORMAT = "FORMAT";
        public const string FROM_TI20_TI30_ELL = "FROM_TI20_TI30_ELL";
        public const string FULL_FRAME = "FULL_FRAME";
        public const string FULL_FRAME_TAG = "FULL_FRAME_TAG";
        public const string FUSE = "FUSE";
        public const string FUSION = "FUSION";
        public const string FUSION_DISPLAY_MODE = "FUSION_DISPLAY_MODE";
        public const string GARAGE = "GARAGE";
        public const string GATHERING_REQUIRED_INFORMATION = "GATHERING_REQUIRED_INFORMATION";
        public const string GENERATOR = "GENERATOR";
        public const string GRAPH = "GRAPH";
        public const string GRAYSCALE = "GRAYSCALE";
        public const string GRAYSCALE_INVERTED = "GRAYSCALE_INVERTED";
        public const string GRAYSCALE_INVERTED_TAG = "GRAYSCALE_INVERTED_TAG";
        public const string GRAYSCALE_TAG = "GRAYSCALE_TAG";
        public const string GREATER_THAN_15_MPH = "GREATER_THAN_15_MPH";
        public const string GREATER_THAN_7_MS = "GREATER_THAN_7_MS";
        public const string HEADER = "HEADER";
        public const string HEATER = "HEATER";
        public const string HELP = "HELP";
        public const string HIDE_ALL_MARKERS = "HIDE_ALL_MARKERS";
        public const string HIGH = "HIGH";
        public const string HIGH_CONTRAST = "HIGH_CONTRAST";
        public const string HIGH_CONTRAST_TAG = "HIGH_CONTRAST_TAG";
        public const string HIGH_TEMP = "HIGH_TEMP";
        public const string HISTOGRAM = "HISTOGRAM";
        public const string HISTOGRAM_TAG = "HISTOGRAM_TAG";
        public const string HOT = "HOT";
        public const string HOT_CURSOR = "HOT_CURSOR";
        public const string HOT_METAL = "HOT_METAL";
        public const string HOT_METAL_TAG = "HOT_METAL_TAG";
        public const string HOT_POINT = "HOT_POINT";
        public const string HVAC = "HVAC";
        public const string HYPERTEXT_HTML = "HYPERTEXT_HTML";
        public const string I_ACCEPT_THE_TERMS_IN_THE_LICENSE_AGREEMENT = "I_ACCEPT_THE_TERMS_IN_THE_LICENSE_AGREEMENT";
        public const string IMAGE_ALIGNMENT = "IMAGE_ALIGNMENT";
        public const string IMAGE_ANNOTATIONS_TABLE = "IMAGE_ANNOTATIONS_TABLE";
        public const string IMAGE_ANNOTATIONS_TABLE_TAG = "IMAGE_ANNOTATIONS_TABLE_TAG";
        public const string IMAGE_ATTRIBUTES = "IMAGE_ATTRIBUTES";
        public const string IMAGE_AVERAGE_TEMPERATURE = "IMAGE_AVERAGE_TEMPERATURE";
        public const string IMAGE_BACKGROUND_TEMPERATURE = "IMAGE_BACKGROUND_TEMPERATURE";
        public const string IMAGE_BACKGROUND_TEMPERATURE_TAG = "IMAGE_BACKGROUND_TEMPERATURE_TAG";
        public const string IMAGE_CALIBRATION_RANGE = "IMAGE_CALIBRATION_RANGE";
        public const string IMAGE_CALIBRATION_RANGE_TAG = "IMAGE_CALIBRATION_RANGE_TAG";
        public const string IMAGE_CAPTURE = "IMAGE_CAPTURE";
        public const string IMAGE_SAVE = "IMAGE_SAVE";
        public const string VIDEO_SAVED = "VIDEO_SAVED";
        public const string VIDEO_SAVE_CHANGES = "VIDEO_SAVE_CHANGES";
        public const string IMAGE_COMMENT = "IMAGE_COMMENT";
        public const string IMAGE_COMMENT_TAG = "IMAGE_COMMENT_TAG";
        public const string IMAGE_DATA = "IMAGE_DATA";
        public const string IMAGE_DATA_GROUP = "IMAGE_DATA_GROUP";
        public const string IMAGE_DATA_GROUP_TAG = "IMAGE_DATA_GROUP_TAG";
        public const string IMAGE_DATA_VALUE = "IMAGE_DATA_VALUE";
        public const string IMAGE_DISPLAY_SETTING = "IMAGE_DISPLAY_SETTING";
        public const string IMAGE_DISPLAY_SETTING_TAG = "IMAGE_DISPLAY_SETTING_TAG";
        public const string IMAGE_EMISSIVITY = "IMAGE_EMISSIVITY";
        public const string IMAGE_EMISSIVITY_TAG = "IMAGE_EMISSIVITY_TAG";
        public const string IMAGE_FILE_LOCATION = "IMAGE_FILE_LOCATION";
        public const string IMAGE_FILE_LOCATION_TAG = "IMAGE_FILE_LOCATION_TAG";
        public const string IMAGE_FORMAT = "IMAGE_FORMAT";
        public const string IMAGE_GRAPH = "IMAGE_GRAPH";
        public const string IMAGE_GRAPH_TAG = "IMAGE_GRAPH_TAG";
        public const string IMAGE_HEADER = "IMAGE_HEADER";
        public const string IMAGE_HEADER_TAG = "IMAGE_HEADER_TAG";
        public const string IMAGE_INFO = "IMAGE_INFO";
        public const string IMAGE_INFO_COMPARE_TABLE = "IMAGE_INFO_COMPARE_TABLE";
        public const string IMAGE_INFO_COMPARE_TABLE_TAG = "IMAGE_INFO_COMPARE_TABLE_TAG";
        public const string IMAGE_INFO_TABLE = "IMAGE_INFO_TABLE";
        public const string IMAGE_INFO_TABLE_SECTION = "IMAGE_INFO_TABLE_SECTION";
        public const string IMAGE_INFO_TABLE_SECTION_TAG = "IMAGE_INFO_TABLE_SECTION_TAG";
        public const string IMAGE_INFO_TABLE_TAG = "IMAGE_INFO_TABLE_TAG";
        public const string IMAGE_MARKER_TABLE = "IMAGE_MARKER_TABLE";
        public const string IMAGE_MARKER_TABLE_TAG = "IMAGE_MARKER_TABLE_TAG";
        public const string IMAGE_MEMORY_CLEARED = "IMAGE_MEMORY_CLEARED";
        public const string IMAGE_MEMORY_IN_THE_CAMERA_CAN_NOW_BE_CLEARED_WOULD_YOU_LIKE_TO_PROCEED = "IMAGE_MEMORY_IN_THE_CAMERA_CAN_NOW_BE_CLEARED_WOULD_YOU_LIKE_TO_PROCEED";
        public const string IMAGE_NAME = "IMAGE_NAME";
        public const string IMAGE_NAME_TAG = "IMAGE_NAME_TAG";
        public const string IMAGE_RANGE = "IMAGE_RANGE";
        public const string IMAGE_RANGE_TAG = "IMAGE_RANGE_TAG";
        public const string IMAGE_SECTION = "IMAGE_SECTION";
        public const string IMAGE_SECTION_TAG = "IMAGE_SECTION_TAG";
        public const string IMAGE_SETTINGS = "IMAGE_SETTINGS";
        public const string IMAGE_STAYS_FIXED_EVEN_WHEN_TEMPERATURES_CHANGE = "IMAGE_STAYS_FIXED_EVEN_WHEN_TEMPERATURES_CHANGE";
        public const string IMAGE_TIME = "IMAGE_TIME";
        public const string IMAGE_TIME_TAG = "IMAGE_TIME_TAG";
        public const string IMAGE_TIME_TIMEONLY = "IMAGE_TIME_TIMEONLY";
        public const string IMAGE_TIME_TIMEONLY_TAG = "IMAGE_TIME_TIMEONLY_TAG";
        public const string IMAGE_TIME_DATEONLY = "IMAGE_TIME_DATEONLY";
        public const string IMAGE_TIME_DATEONLY_TAG = "IMAGE_TIME_DATEONLY_TAG";
        public const string SEVERITY_TABLE = "SEVERITY_TABLE";
        public const string SEVERITY_DEFINITION_SECTION = "SEVERITY_DEFINITION_SECTION";
        public const string SEVERITY_DEFINITION_TABLE = "SEVERITY_DEFINITION_TABLE";
        public const string LABEL_SEVERITY_DEFINITIONS = "LABEL_SEVERITY_DEFINITIONS";
        public const string LABEL_SEVERITY_DEFINITIONS_TAG = "LABEL_SEVERITY_DEFINITIONS_TAG";
        public const string SEVERITY_DEFINITIONS = "SEVERITY_DEFINITIONS";
        public const string SEVERITY_DESCRIPTION = "SEVERITY_DESCRIPTION";
        public const string OFFICE_NOT_INSTALLED = "OFFICE_NOT_INSTALLED";
        public const string PAGE_NUMBERS_MIGHT_BE_INCORRECT = "PAGE_NUMBERS_MIGHT_BE_INCORRECT";
        public const string IMAGES = "IMAGES";
        public const string IMMEDIATE = "IMMEDIATE";
        public const string IMPORT_COLLECTIONS_INTO_A_NEW_WORKSPACE = "IMPORT_COLLECTIONS_INTO_A_NEW_WORKSPACE";
        public const string IMPORT_ELL = "IMPORT_ELL";
        public const string IMPORT_ENTIRE_COLLECTION_WHEN_DOUBLE_CLICKED = "IMPORT_ENTIRE_COLLECTION_WHEN_DOUBLE_CLICKED";
        public const string IMPORT_TI20_TI30_IMAGES = "IMPORT_TI20_TI30_IMAGES";
        public const string IMPORT_TI20_TI30_IMAGES_ELL = "IMPORT_TI20_TI30_IMAGES_ELL";
        public const string INCLUDE = "INCLUDE";
        public const string INCLUDE_ANNOTATIONS_TABLE = "INCLUDE_ANNOTATIONS_TABLE";
        public const string INCLUDE_DATE_TIME_STAMP = "INCLUDE_DATE_TIME_STAMP";
        public const string INCLUDE_GRAPH = "INCLUDE_GRAPH";
        public const string INCLUDE_IMAGE_INFO = "INCLUDE_IMAGE_INFO";
        public const string INCLUDE_INFRARED_REFERENCE = "INCLUDE_INFRARED_REFERENCE";
        public const string INCLUDE_MAIN_IMAGE = "INCLUDE_MAIN_IMAGE";
        public const string INCLUDE_MARKER_TABLE = "INCLUDE_MARKER_TABLE";
        public const string INCLUDE_MARKERS = "INCLUDE_MARKERS";
        public const string INCLUDE_PALETTE = "INCLUDE_PALETTE";
        public const string INCLUDE_REPORT_SUMMARY = "INCLUDE_REPORT_SUMMARY";
        public const string INCLUDE_SCALE = "INCLUDE_SCALE";
        public const string INCLUDE_TABLE_OF_CONTENTS = "INCLUDE_TABLE_OF_CONTENTS";
        public const string INCLUDE_TITLE_PAGE = "INCLUDE_TITLE_PAGE";
        public const string INCLUDE_VISIBLE_REFERENCE = "INCLUDE_VISIBLE_REFERENCE";
        public const string INCLUDE_INSPECTION_SUMMARY = "INCLUDE_INSPECTION_SUMMARY";
        public const string INCLUDE_IR_PHOTONOTES = "INCLUDE_IR_PHOTONOTES";
        public const string INCLUDE_WATERMARK = "INCLUDE_WATERMARK";
        public const string INCORRECT_FILE = "INCORRECT_FILE";
        public const string INDOOR_AIR_TEMPERATURE = "INDOOR_AIR_TEMPERATURE";
        public const string INDOOR_RELATIVE_HUMIDITY = "INDOOR_RELATIVE_HUMIDITY";
        public const string INFO = "INFO";
        /// <summary>
        /// GetString maps the camel-case name "InfraredOnly" to this key by hand, because
        /// uppercasing it gives "INFRAREDONLY" without the underscore. Unlike the "ViewSettings"
        /// case, the text read through this mapping is returned as stored, with no underscore
        /// replacement.
        /// </summary>
        public const string INFRARED_ONLY = "INFRARED_ONLY";
        public const string INFRARED_REFERENCE_IMAGE = "INFRARED_REFERENCE_IMAGE";
        public const string INFRARED_REPORT = "INFRARED_REPORT";
        public const string INSIDE = "INSIDE";
        public const string INSIGHT_CAMERA_CLEAR_ALL_IMAGES = "INSIGHT_CAMERA_CLEAR_ALL_IMAGES";
        public const string INSIGHT_IMAGES = "INSIGHT_IMAGES";
        public const string INSIGHT_SETTINGS = "INSIGHT_SETTINGS";
        public const string INSPECTED_BY = "INSPECTED_BY";
        public const string INSPECTION_DATE = "INSPECTION_DATE";
        public const string INSPECTION_DATE_AND_TIME = "INSPECTION_DATE_AND_TIME";
        public const string INSPECTION_SUMMARY = "INSPECTION_SUMMARY";
        public const string INSPECTION_SUMMARY_SECTION = "INSPECTION_SUMMARY_SECTION";
        public const string INSPECTION_SUMMARY_TABLE = "INSPECTION_SUMMARY_TABLE";
        public const string INSTALL = "INSTALL";
        public const string INSTALL_LOCATION = "INSTALL_LOCATION";
        public const string INSTALLATION_CANCEL = "INSTALLATION_CANCEL";
        public const string INSTALLED_MODULES = "INSTALLED_MODULES";
        public const string INSULATION = "INSULATION";
        public const string IR = "IR";
        public const string IR_IMAGE_COMMENTS = "IR_IMAGE_COMMENTS";
        public const string IR_IMAGE_TITLE = "IR_IMAGE_TITLE";
        public const string IR_SENSOR_SIZE = "IR_SENSOR_SIZE";
        public const string IRFUSION = "IRFUSION";
        public const string IRONBOW = "IRONBOW";
        public const string IRONBOW_TAG = "IRONBOW_TAG";
        public const string ISOTHERM = "ISOTHERM";
        public const string ISOTHERM_COLOR = "ISOTHERM_COLOR";
        public const string ITALIC = "ITALIC";
        public const string ITEM = "ITEM";
        public const string JPG = "JPG";
        public const string JPG_TAG = "JPG_TAG";
        public const string KEEP_DATA_TABLES_TOGETHER = "KEEP_DATA_TABLES_TOGETHER";
        public const string KELVIN = "KELVIN";
        public const string KELVIN_TAG = "KELVIN_TAG";
        public const string KITCHEN = "KITCHEN";
        public const string LABEL = "LABEL";
        public const string LABEL_AMBIENT_AIR_TEMP = "LABEL_AMBIENT_AIR_TEMP";
        public const string LABEL_AREA_TAG = "LABEL_AREA_TAG";
        public const string LABEL_CAMERA_MANUFACTURER = "LABEL_CAMERA_MANUFACTURER";
        public const string LABEL_CAMERA_TAG = "LABEL_CAMERA_TAG";
        public const string LABEL_COMPASS = "LABEL_COMPASS";
        public const string LABEL_DESCRIPTION_TAG = "LABEL_DESCRIPTION_TAG";
        public const string LABEL_DEW_POINT_INSIDE_TAG = "LABEL_DEW_POINT_INSIDE_TAG";
        public const string LABEL_EMISSIVITY_TAG = "LABEL_EMISSIVITY_TAG";
        public const string LABEL_EQUIPMENT_NAME_TAG = "LABEL_EQUIPMENT_NAME_TAG";
        public const string LABEL_EQUIPMENT_TAG = "LABEL_EQUIPMENT_TAG";
        public const string LABEL_EXCEPTION_TEMPERATURE = "LABEL_EXCEPTION_TEMPERATURE";
        public const string LABEL_GRAPH = "LABEL_GRAPH";
        public const string LABEL_GRAPH_TAG = "LABEL_GRAPH_TAG";
        public const string LABEL_IMAGE_INFO = "LABEL_IMAGE_INFO";
        public const string LABEL_IMAGE_INFO_TAG = "LABEL_IMAGE_INFO_TAG";
        public const string LABEL_INDOOR_AIR_TEMPERATURE_TAG = "LABEL_INDOOR_AIR_TEMPERATURE_TAG";
        public const string LABEL_INDOOR_RELATIVE_HUMIDITY_TAG = "LABEL_INDOOR_RELATIVE_HUMIDITY_TAG";
        public const string LABEL_INSPECTED_BY_TAG = "LABEL_INSPECTED_BY_TAG";
        public const string LABEL_INSPECTION_DATE_TAG = "LABEL_INSPECTION_DATE_TAG";
        public const string LABEL_INSPECTION_SUMMARY = "LABEL_INSPECTION_SUMMARY";
        public const string LABEL_SEVERITY_TAG = "LABEL_SEVERITY_TAG";
        public const string LABEL_LOAD_PERCENT_TAG = "LABEL_LOAD_PERCENT_TAG";
        public const string LABEL_LOCATION_TAG = "LABEL_LOCATION_TAG";
        public const string LABEL_MAIN_IMAGE_ANNOTATIONS = "LABEL_MAIN_IMAGE_ANNOTATIONS";
        public const string LABEL_MAIN_IMAGE_ANNOTATIONS_TAG = "LABEL_MAIN_IMAGE_ANNOTATIONS_TAG";
        public const string LABEL_MAIN_IMAGE_MARKERS = "LABEL_MAIN_IMAGE_MARKERS";
        public const string LABEL_MAIN_IMAGE_MARKERS_TAG = "LABEL_MAIN_IMAGE_MARKERS_TAG";
        public const string LABEL_MAX_RATED_LOAD_TAG = "LABEL_MAX_RATED_LOAD_TAG";
        public const string LABEL_OUTDOOR_AIR_TEMPERATURE_TAG = "LABEL_OUTDOOR_AIR_TEMPERATURE_TAG";
        public const string LABEL_OUTDOOR_RELATIVE_HUMIDITY_TAG = "LABEL_OUTDOOR_RELATIVE_HUMIDITY_TAG";
        public const string LABEL_PLACEMENT = "LABEL_PLACEMENT";
        public const string LABEL_POTENTIAL_PROBLEM_TAG = "LABEL_POTENTIAL_PROBLEM_TAG";
        public const string LABEL_PREPARED_FOR_TAG = "LABEL_PREPARED_FOR_TAG";
        public const string LABEL_PROBLEM_TAG = "LABEL_PROBLEM_TAG";
        public const string LABEL_RECOMMENDED_ACTION_TAG = "LABEL_RECOMMENDED_ACTION_TAG";
        public const string LABEL_REFERENCE_ANNOTATIONS = "LABEL_REFERENCE_ANNOTATIONS";
        public const string LABEL_REFERENCE_ANNOTATIONS_TAG = "LABEL_REFERENCE_ANNOTATIONS_TAG";
        public const string LABEL_REFERENCE_MARKERS = "LABEL_REFERENCE_MARKERS";
        public const string LABEL_REFERENCE_MARKERS_TAG = "LABEL_REFERENCE_MARKERS_TAG";
        public const string LABEL_REFERENCE_TAG = "LABEL_REFERENCE_TAG";
        public const string LABEL_REFLECTED_TEMPERATURE_TAG = "LABEL_REFLECTED_TEMPERATURE_TAG";
        public const string LABEL_REPAIR_PRIORITY_TAG = "LABEL_REPAIR_PRIORITY_TAG";
        public const string LABEL_SUMMARY = "LABEL_SUMMARY";
        public const string LABEL_SUMMARY_TABLE = "LABEL_SUMMARY_TABLE";
        public const string LABEL_SUMMARY_TABLE_TAG = "LABEL_SUMMARY_TABLE_TAG";
        public const string LABEL_SUMMARY_TAG = "LABEL_SUMMARY_TAG";
        public const string LABEL_VISIBLE_LIGHT_IMAGE = "LABEL_VISIBLE_LIGHT_IMAGE";
        public const string LABEL_VISIBLE_LIGHT_IMAGE_TAG = "LABEL_VISIBLE_LIGHT_IMAGE_TAG";
        public const string LABEL_WEATHER_CONDITIONS_TAG = "LABEL_WEATHER_CONDITIONS_TAG";
        public const string LABEL_WIND_SPEED_TAG = "LABEL_WIND_SPEED_TAG";
        public const string LANGUAGE = "LANGUAGE";
        public const string LANGUAGE_NAME_TAG = "LANGUAGE_NAME_TAG";
        public const string LATER = "LATER";
        public const string LAUNDRY_ROOM = "LAUNDRY_ROOM";
        public const string LAYOUT = "LAYOUT";
        public const string LENS_DESCRIPTION = "LENS_DESCRIPTION";
        public const string LENS_DESCRIPTION_CAP = "LENS_DESCRIPTION_CAP";
        public const string LENS_DESCRIPTION_TAG = "LENS_DESCRIPTION_TAG";
        public const string LENS_SERIAL = "LENS_SERIAL";
        public const string LENS_SERIAL_NUMBER = "LENS_SERIAL_NUMBER";
        public const string LENS_SERIAL_NUMBER_TAG = "LENS_SERIAL_NUMBER_TAG";
        public const string LESS_THAN_2_MS = "LESS_THAN_2_MS";
        public const string LESS_THAN_5_MPH = "LESS_THAN_5_MPH";
        public const string LICENSE_AGREEMENT = "LICENSE_AGREEMENT";
        public const string LINE = "LINE";
        public const string LINE_TAG = "LINE_TAG";
        /// <summary>
        /// "Load %" follows the trailing-sign path in CleanPhraseID: it becomes "LOAD_%", then
        /// "LOAD__percent_", then "LOAD_percent_", and the uppercase and trim give "LOAD_PERCENT".
        /// "% Load" gives "PERCENT_LOAD" instead, so word order decides which key is produced.
        /// </summary>
        public const string LOAD_PERCENT = "LOAD_PERCENT";
        public const string LOAD_PERCENT_COLON = "LOAD_PERCENT_COLON";
        public const string LOCATION = "LOCATION";
        public const string LOW = "LOW";
        public const string LOW_TEMP = "LOW_TEMP";
        public const string MAIN_IMAGE = "MAIN_IMAGE";
        public const string MAIN_IMAGE_ANNOTATIONS = "MAIN_IMAGE_ANNOTATIONS";
        public const string MAIN_IMAGE_MARKERS = "MAIN_IMAGE_MARKERS";
        public const string MAIN_IMAGE_TAG = "MAIN_IMAGE_TAG";
        public const string MANUFACTURER = "MANUFACTURER";
        public const string MANY = "MANY";
        public const string MARKER_ATTRIBUTES = "MARKER_ATTRIBUTES";
        public const string MARKER_DATA = "MARKER_DATA";
        public const string MARKER_PREFIX_AREA = "MARKER_PREFIX_AREA";
        public const string MARKER_PREFIX_LINE = "MARKER_PREFIX_LINE";
        public const string MARKER_PREFIX_POINT = "MARKER_PREFIX_POINT";
        public const string MARKER_TABLE = "MARKER_TABLE";
        public const string MARKERS = "MARKERS";
        public const string MARKERS_ONLY = "MARKERS_ONLY";
        public const string MASTER_BATHROOM = "MASTER_BATHROOM";
        public const string MASTER_BEDROOM = "MASTER_BEDROOM";
        public const string MATCH_CASE = "MATCH_CASE";
        public const string MATCH_INFRARED_SIZE = "MATCH_INFRARED_SIZE";
        public const string MATCH_INFRARED_SIZE_TAG = "MATCH_INFRARED_SIZE_TAG";
        public const string MATCH_WHOLE_WORD_ONLY_AMP = "MATCH_WHOLE_WORD_ONLY_AMP";
        public const string MAX = "MAX";
        public const string MAX_PERCENT_1 = "MAX_PERCENT_1";
        public const string MAX_RATED_LOAD = "MAX_RATED_LOAD";
        public const string MAX_TEMP = "MAX_TEMP";
        public const string MAX_TEMPERATURE = "MAX_TEMPERATURE";
        public const string MAXIMUM = "MAXIMUM";
        public const string MEDIUM = "MEDIUM";
        public const string MENU_ITEM_ALL_IMAGES = "MENU_ITEM_ALL_IMAGES";
        public const string MENU_ITEM_ALL_IMAGES_ELL = "MENU_ITEM_ALL_IMAGES_ELL";
        public const string MENU_ITEM_ARRANGE_ICONS = "MENU_ITEM_ARRANGE_ICONS";
        public const string MENU_ITEM_CASCADE = "MENU_ITEM_CASCADE";
        public const string MENU_ITEM_CHECK_FOR_UPDATES = "MENU_ITEM_CHECK_FOR_UPDATES";
        public const string MENU_ITEM_CLOSE_ALL_AMP = "MENU_ITEM_CLOSE_ALL_AMP";
        public const string MENU_ITEM_CLOSE_IMAGE = "MENU_ITEM_CLOSE_IMAGE";
        public const string MENU_ITEM_CONTENTS_ELL = "MENU_ITEM_CONTENTS_ELL";
        public const string MENU_ITEM_COPY = "MENU_ITEM_COPY";
        public const string MENU_ITEM_DATA = "MENU_ITEM_DATA";
        public const string MENU_ITEM_DELETE_SELECTED_ITEM = "MENU_ITEM_DELETE_SELECTED_ITEM";
        public const string MENU_ITEM_DOWNLOAD = "MENU_ITEM_DOWNLOAD";
        public const string MENU_ITEM_EDIT = "MENU_ITEM_EDIT";
        public const string MENU_ITEM_EDIT_ELL = "MENU_ITEM_EDIT_ELL";
        public const string MENU_ITEM_EDIT_SELECTED_ITEM_ELL = "MENU_ITEM_EDIT_SELECTED_ITEM_ELL";
        public const string MENU_ITEM_EXIT = "MENU_ITEM_EXIT";
        public const string MENU_ITEM_EXPORT_ALL_ELL = "MENU_ITEM_EXPORT_ALL_ELL";
        public const string MENU_ITEM_EXPORT_ELL = "MENU_ITEM_EXPORT_ELL";
        public const string MENU_ITEM_FILE = "MENU_ITEM_FILE";
        public const string MENU_ITEM_GRAPH = "MENU_ITEM_GRAPH";
        public const string MENU_ITEM_HELP = "MENU_ITEM_HELP";
        public const string MENU_ITEM_IMAGE = "MENU_ITEM_IMAGE";
        public const string MENU_ITEM_IMAGE_ELL = "MENU_ITEM_IMAGE_ELL";
        public const string MENU_ITEM_IMAGE_INFO = "MENU_ITEM_IMAGE_INFO";
        public const string MENU_ITEM_INDEX_ELL = "MENU_ITEM_INDEX_ELL";
        public const string MENU_ITEM_LEAVE_FEEDBACK_ON_WEBSITE = "MENU_ITEM_LEAVE_FEEDBACK_ON_WEBSITE";
        public const string MENU_ITEM_MANUAL = "MENU_ITEM_MANUAL";
        public const string MENU_ITEM_MOVE_SELECTED_ITEM_DOWN = "MENU_ITEM_MOVE_SELECTED_ITEM_DOWN";
        public const string MENU_ITEM_MOVE_SELECTED_ITEM_UP = "MENU_ITEM_MOVE_SELECTED_ITEM_UP";
        public const string MENU_ITEM_NEW = "MENU_ITEM_NEW";
        public const string MENU_ITEM_NEW_ANNOTATION = "MENU_ITEM_NEW_ANNOTATION";
        public const string MENU_ITEM_NEW_CATEGORY = "MENU_ITEM_NEW_CATEGORY";
        public const string MENU_ITEM_NEW_WORKSPACE = "MENU_ITEM_NEW_WORKSPACE";
        public const string MENU_ITEM_OPEN = "MENU_ITEM_OPEN";
        public const string MENU_ITEM_OPEN_ALL_IMAGES = "MENU_ITEM_OPEN_ALL_IMAGES";
        public const string MENU_ITEM_OPEN_ALL_IMAGES_IN_REPORT = "MENU_ITEM_OPEN_ALL_IMAGES_IN_REPORT";
        public const string MENU_ITEM_OPEN_ELL = "MENU_ITEM_OPEN_ELL";
        public const string MENU_ITEM_OPEN_FILE = "MENU_ITEM_OPEN_FILE";
        public const string MENU_ITEM_OPEN_IMAGE = "MENU_ITEM_OPEN_IMAGE";
        public const string MENU_ITEM_OPEN_IMAGE_FILE = "MENU_ITEM_OPEN_IMAGE_FILE";
        public const string MENU_ITEM_OPEN_IMAGES = "MENU_ITEM_OPEN_IMAGES";
        public const string MENU_ITEM_OPEN_LEGACY_REPORT_ELL_AMP = "MENU_ITEM_OPEN_LEGACY_REPORT_ELL_AMP";
        public const string MENU_ITEM_OPEN_LEGACY_REPORTS_ELL = "MENU_ITEM_OPEN_LEGACY_REPORTS_ELL";
        public const string MENU_ITEM_OPEN_NEW = "MENU_ITEM_OPEN_NEW";
        public const string MENU_ITEM_OPEN_NEW_ELL = "MENU_ITEM_OPEN_NEW_ELL";
        public const string MENU_ITEM_OPEN_REPORT = "MENU_ITEM_OPEN_REPORT";
        public const string MENU_ITEM_OPEN_WORKSPACE = "MENU_ITEM_OPEN_WORKSPACE";
        public const string MENU_ITEM_OPEN_WORKSPACE_ELL = "MENU_ITEM_OPEN_WORKSPACE_ELL";
        public const string MENU_ITEM_PREFERENCES_ELL = "MENU_ITEM_PREFERENCES_ELL";
        public const string MENU_ITEM_QUICK_REPORT = "MENU_ITEM_QUICK_REPORT";
        public const string MENU_ITEM_QUICK_REPORT_SETTINGS_ELL = "MENU_ITEM_QUICK_REPORT_SETTINGS_ELL";
        public const string MENU_ITEM_REGISTER_THERMAL_IMAGER_ELL = "MENU_ITEM_REGISTER_THERMAL_IMAGER_ELL";
        public const string MENU_ITEM_REMOVE_AMP = "MENU_ITEM_REMOVE_AMP";
        public const string MENU_ITEM_REPORT = "MENU_ITEM_REPORT";
        public const string MENU_ITEM_SAVE = "MENU_ITEM_SAVE";
        public const string MENU_ITEM_SAVE_ACTIVE_IMAGE = "MENU_ITEM_SAVE_ACTIVE_IMAGE";
        public const string MENU_ITEM_SAVE_ALL_AMP = "MENU_ITEM_SAVE_ALL_AMP";
        public const string MENU_ITEM_SAVE_ALL_IMAGES = "MENU_ITEM_SAVE_ALL_IMAGES";
        public const string MENU_ITEM_SAVE_AMP = "MENU_ITEM_SAVE_AMP";
        public const string MENU_ITEM_SAVE_AS = "MENU_ITEM_SAVE_AS";
        public const string MENU_ITEM_SAVE_AS_ELL = "MENU_ITEM_SAVE_AS_ELL";
        public const string MENU_ITEM_SAVE_AS_ELL_AMP = "MENU_ITEM_SAVE_AS_ELL_AMP";
        public const string MENU_ITEM_SAVE_ASCII = "MENU_ITEM_SAVE_ASCII";
        public const string MENU_ITEM_SAVE_WORKSPACE = "MENU_ITEM_SAVE_WORKSPACE";
        public const string MENU_ITEM_SAVE_WORKSPACE_AS_ELL = "MENU_ITEM_SAVE_WORKSPACE_AS_ELL";
        public const string MENU_ITEM_SEARCH_ELL = "MENU_ITEM_SEARCH_ELL";
        public const string MENU_ITEM_TECHNICAL_SUPPORT_ELL = "MENU_ITEM_TECHNICAL_SUPPORT_ELL";
        public const string MENU_ITEM_THUMBNAIL = "MENU_ITEM_THUMBNAIL";
        public const string MENU_ITEM_TILE = "MENU_ITEM_TILE";
        public const string MENU_ITEM_TOOLS = "MENU_ITEM_TOOLS";
        public const string MENU_ITEM_VIEW = "MENU_ITEM_VIEW";
        public const string MENU_ITEM_VIEW_DATA = "MENU_ITEM_VIEW_DATA";
        public const string MENU_ITEM_VIEW_GRAPH = "MENU_ITEM_VIEW_GRAPH";
        public const string MENU_ITEM_VIEW_IMAGE_INFO = "MENU_ITEM_VIEW_IMAGE_INFO";
        public const string MENU_ITEM_VIEW_VISIBLE = "MENU_ITEM_VIEW_VISIBLE";
        public const string MENU_ITEM_VIEW_IRPHOTONOTES = "MENU_ITEM_VIEW_IRPHOTONOTES";
        public const string MENU_ITEM_VISIBLE = "MENU_ITEM_VISIBLE";
        public const string MENU_ITEM_WINDOW = "MENU_ITEM_WINDOW";
        public const string MENU_ITEM_WIZARD_ELL = "MENU_ITEM_WIZARD_ELL";
        public const string MENU_ITEM_ZOOM = "MENU_ITEM_ZOOM";
        public const string MESSAGE_A_FIRMWARE_UPDATE_IS_AVAILABLE = "MESSAGE_A_FIRMWARE_UPDATE_IS_AVAILABLE";
        public const string MESSAGE_A_FIRMWARE_UPDATE_IS_AVAILABLE_GEMINI = "MESSAGE_A_FIRMWARE_UPDATE_IS_AVAILABLE_GEMINI";
        public const string MESSAGE_A_FIRMWARE_UPDATE_IS_AVAILABLE_UPDATE_SMARTVIEW_FIRST = "MESSAGE_A_FIRMWARE_UPDATE_IS_AVAILABLE_UPDATE_SMARTVIEW_FIRST";
        public const string MESSAGE_ARE_YOU_SURE_YOU_WANT_TO_DELETE_ALL_IMAGES_FROM_THE_CAMERA = "MESSAGE_ARE_YOU_SURE_YOU_WANT_TO_DELETE_ALL_IMAGES_FROM_THE_CAMERA";
        public const string MESSAGE_CONFIRM_DELETE = "MESSAGE_CONFIRM_DELETE";
        public const string MESSAGE_COULD_NOT_OPEN_THE_FOLLOWING_FILE_S = "MESSAGE_COULD_NOT_OPEN_THE_FOLLOWING_FILE_S";
        public const string MESSAGE_COULD_NOT_SAVE_FILE = "MESSAGE_COULD_NOT_SAVE_FILE";
        public const string MESSAGE_COULD_NOT_SAVE_FILE_PERCENT_1 = "MESSAGE_COULD_NOT_SAVE_FILE_PERCENT_1";
        public const string MESSAGE_COULD_NOT_SAVE_THE_FOLLOWING_FILE_S = "MESSAGE_COULD_NOT_SAVE_THE_FOLLOWING_FILE_S";
        public const string MESSAGE_COULD_NOT_SAVE_WORKSPACE_FILE_PERCENT_1 = "MESSAGE_COULD_NOT_SAVE_WORKSPACE_FILE_PERCENT_1";
        public const string MESSAGE_DELETE_ALL = "MESSAGE_DELETE_ALL";
        public const string MESSAGE_DELETING_OF_FILES = "MESSAGE_DELETING_OF_FILES";
        public const string MESSAGE_DOWNLOADING_AND_DELETING_OF_FILES = "MESSAGE_DOWNLOADING_AND_DELETING_OF_FILES";
        public const string MESSAGE_DOWNLOADING_OF_FILES = "MESSAGE_DOWNLOADING_OF_FILES";
        public const string MESSAGE_ENTER_IMAGE_COMMENTS_HERE = "MESSAGE_ENTER_IMAGE_COMMENTS_HERE";
        public const string MESSAGE_ENTER_IMAGE_HEADER_HERE = "MESSAGE_ENTER_IMAGE_HEADER_HERE";
        public const string MESSAGE_FAILED_TO_UPLOAD_FIRMWARE = "MESSAGE_FAILED_TO_UPLOAD_FIRMWARE";
        public const string MESSAGE_IF_YOU_CAN_PROVIDE_ADDITIONAL_DETAILS = "MESSAGE_IF_YOU_CAN_PROVIDE_ADDITIONAL_DETAILS";
        public const string MESSAGE_LOST_USB_COMMUNICATION = "MESSAGE_LOST_USB_COMMUNICATION";
        public const string MESSAGE_MARKERS_OF_PRIMARYTYPE_CANNOT_BE_DELETED = "MESSAGE_MARKERS_OF_PRIMARYTYPE_CANNOT_BE_DELETED";
        public const string MESSAGE_NEWER_VERSION_ALREADY_INSTALLED = "MESSAGE_NEWER_VERSION_ALREADY_INSTALLED";
        public const string MESSAGE_PLEASE_CHOOSE_ANOTHER_FOLDER = "MESSAGE_PLEASE_CHOOSE_ANOTHER_FOLDER";
        public const string MESSAGE_PLEASE_RESTART_CAMERA = "MESSAGE_PLEASE_RESTART_CAMERA";
        public const string MESSAGE_PLEASE_WAIT = "MESSAGE_PLEASE_WAIT";
        public const string MESSAGE_SELECT_A_FOLDER_TO_DOWNLOAD_IMAGES_INTO = "MESSAGE_SELECT_A_FOLDER_TO_DOWNLOAD_IMAGES_INTO";
        public const string MESSAGE_SMARTVIEW_IS_UNABLE_TO_LOCATE_ANY_COM_PORT = "MESSAGE_SMARTVIEW_IS_UNABLE_TO_LOCATE_ANY_COM_PORT";
        public const string MESSAGE_THE_ARGUMENTS_SPECIFIED_WERE_NOT_FOUND_OR_ARE_INCORRECT = "MESSAGE_THE_ARGUMENTS_SPECIFIED_WERE_NOT_FOUND_OR_ARE_INCORRECT";
        public const string MESSAGE_THE_COMM_PORT_FOUND_DOES_NOT_MATCH_THE_DEFAULT_COMM_PORT_SELECTED_IN_PREFERENCES_WOULD_YOU_LIKE_TO_SET_THIS_AS_YOUR_DEFAULT_COMM_PORT = "MESSAGE_THE_COMM_PORT_FOUND_DOES_NOT_MATCH_THE_DEFAULT_COMM_PORT_SELECTED_IN_PREFERENCES_WOULD_YOU_LIKE_TO_SET_THIS_AS_YOUR_DEFAULT_COMM_PORT";
        public const string MESSAGE_THE_DIRECTORY_SELECTED_IS_WRITE_PROTECTED = "MESSAGE_THE_DIRECTORY_SELECTED_IS_WRITE_PROTECTED";
        public const string MESSAGE_THE_EMISSIVITY_FOR_THIS_MARKER_COMES_FROM_THE_MAIN_IMAGE_IN_ORDER_TO_VIEW_THE_EFFECT_OF_CHANGING_EMISSIVITY_AT_THIS_POINT_PLACE_A_CUSTOM_POINT_MARKER_IN_THE_SAME_LOCATION_AND_CHANGE_THE_EMISSIVITY_ON_THAT_MARKER = "MESSAGE_THE_EMISSIVITY_FOR_THIS_MARKER_COMES_FROM_THE_MAIN_IMAGE_IN_ORDER_TO_VIEW_THE_EFFECT_OF_CHANGING_EMISSIVITY_AT_THIS_POINT_PLACE_A_CUSTOM_POINT_MARKER_IN_THE_SAME_LOCATION_AND_CHANGE_THE_EMISSIVITY_ON_THAT_MARKER";
        public const string MESSAGE_THE_FILE_PATH_PERCENT_1_DOES_NOT_EXIST = "MESSAGE_THE_FILE_PATH_PERCENT_1_DOES_NOT_EXIST";
        public const string MESSAGE_THE_FILES_MAY_BE_WRITE_PROTECTED_OR_IN_USE_OR_THE_FOLDER_MAY_NOT_EXIST = "MESSAGE_THE_FILES_MAY_BE_WRITE_PROTECTED_OR_IN_USE_OR_THE_FOLDER_MAY_NOT_EXIST";
        public const string MESSAGE_THE_FIRMWARE_UPDATE_FINISHED = "MESSAGE_THE_FIRMWARE_UPDATE_FINISHED";
        public const string MESSAGE_THE_FIRMWARE_UPDATE_FINISHING = "MESSAGE_THE_FIRMWARE_UPDATE_FINISHING";
        public const string MESSAGE_THE_FOLLOWING_FILES_COULD_NOT_BE_EXPORTED = "MESSAGE_THE_FOLLOWING_FILES_COULD_NOT_BE_EXPORTED";
        public const string MESSAGE_THE_FOLLOWING_FILES_COULD_NOT_BE_SAVED = "MESSAGE_THE_FOLLOWING_FILES_COULD_NOT_BE_SAVED";
        public const string MESSAGE_THE_IMAGE_CACHE_SPECIFIED_DOES_NOT_EXIST_OR_IS_INVALID = "MESSAGE_THE_IMAGE_CACHE_SPECIFIED_DOES_NOT_EXIST_OR_IS_INVALID";
        public const string MESSAGE_THE_INSIGHT_CAMERA_TIME_OR_DATE_IS_DIFFERENT_THAN_YOUR_PERSONAL_COMPUTER_SET_CAMERA_TIME_AND_DATE_TO_MATCH_YOUR_PC = "MESSAGE_THE_INSIGHT_CAMERA_TIME_OR_DATE_IS_DIFFERENT_THAN_YOUR_PERSONAL_COMPUTER_SET_CAMERA_TIME_AND_DATE_TO_MATCH_YOUR_PC";
        public const string MESSAGE_THE_IR_IMAGE_FILE_SPECIFIED_WAS_NOT_FOUND_OR_WAS_INCORRECT = "MESSAGE_THE_IR_IMAGE_FILE_SPECIFIED_WAS_NOT_FOUND_OR_WAS_INCORRECT";
        public const string MESSAGE_THE_IS2_FILE_SPECIFIED_DOES_NOT_EXIST_OR_IS_INVALID = "MESSAGE_THE_IS2_FILE_SPECIFIED_DOES_NOT_EXIST_OR_IS_INVALID";
        public const string MESSAGE_THE_LANGUAGE_CHANGE_WILL_TAKE_EFFECT_THE_NEXT_TIME_SMARTVIEW_IS_STARTED = "MESSAGE_THE_LANGUAGE_CHANGE_WILL_TAKE_EFFECT_THE_NEXT_TIME_SMARTVIEW_IS_STARTED";
        public const string MESSAGE_THE_LOCATION_TO_SAVE_THE_OUTPUT_FILE_TO_IS_NOT_VALID = "MESSAGE_THE_LOCATION_TO_SAVE_THE_OUTPUT_FILE_TO_IS_NOT_VALID";
        public const string MESSAGE_THE_RENDERING_ENGINE_DOES_NOT_EXIST_OR_IS_INVALID = "MESSAGE_THE_RENDERING_ENGINE_DOES_NOT_EXIST_OR_IS_INVALID";
        public const string MESSAGE_THE_REQUEST_NAME_WAS_NOT_SPECIFIED_OR_IS_INCORRECT = "MESSAGE_THE_REQUEST_NAME_WAS_NOT_SPECIFIED_OR_IS_INCORRECT";
        public const string MESSAGE_THE_ROMULUS_URL_FILE_IS_NOT_FORMATED_CORRECTLY = "MESSAGE_THE_ROMULUS_URL_FILE_IS_NOT_FORMATED_CORRECTLY";
        public const string MESSAGE_THE_TABLE_IS_ROTATED_TO_FIT_INTO_256_COLUMNS = "MESSAGE_THE_TABLE_IS_ROTATED_TO_FIT_INTO_256_COLUMNS";
        public const string MESSAGE_THE_TEMPLATE_FILE_SPECIFIED_DOES_NOT_EXIST_OR_IS_INVALID = "MESSAGE_THE_TEMPLATE_FILE_SPECIFIED_DOES_NOT_EXIST_OR_IS_INVALID";
        public const string MESSAGE_THE_TEMPLATE_FILE_SPECIFIED_IS_CURRENTLY_IN_USE = "MESSAGE_THE_TEMPLATE_FILE_SPECIFIED_IS_CURRENTLY_IN_USE";
        public const string MESSAGE_THERE_IS_NO_SELECTED_MARKER_TO_DELETE = "MESSAGE_THERE_IS_NO_SELECTED_MARKER_TO_DELETE";
        public const string MESSAGE_THERE_ARE_NO_FILES_TO_DELETE_ON_THE_SD_CARD = "MESSAGE_THERE_ARE_NO_FILES_TO_DELETE_ON_THE_SD_CARD";
        public const string MESSAGE_THERE_ARE_NO_FILES_TO_DOWNLOAD_AND_THEN_DELETE_ON_THE_SD_CARD = "MESSAGE_THERE_ARE_NO_FILES_TO_DOWNLOAD_AND_THEN_DELETE_ON_THE_SD_CARD";
        public const string MESSAGE_THERE_ARE_NO_FILES_TO_DOWNLOAD_ON_THE_SD_CARD = "MESSAGE_THERE_ARE_NO_FILES_TO_DOWNLOAD_ON_THE_SD_CARD";
        public const string MESSAGE_THERE_ARE_NO_IMAGES_IN_THE_CAMERA = "MESSAGE_THERE_ARE_NO_IMAGES_IN_THE_CAMERA";
        public const string MESSAGE_THERE_ARE_NO_MARKERS_TO_EXPORT = "MESSAGE_THERE_ARE_NO_MARKERS_TO_EXPORT";
        public const string MESSAGE_THERE_WAS_AN_ERROR_CONNECTING_TO_THE_IMAGER = "MESSAGE_THERE_WAS_AN_ERROR_CONNECTING_TO_THE_IMAGER";
        public const string MESSAGE_THERE_WERE_NOT_ENOUGH_RESOURCES_TO_EXPORT_THIS_REPORT_TO_RTF_TRY_EXPORTING_TO_A_DIFFERENT_FORMAT_OR_USE_FEWER_IMAGES_PER_REPORT_PLEASE_SHUT_DOWN_AND_RESTART_SMARTVIEW_TO_FREE_UP_ADDITIONAL_MEMORY = "MESSAGE_THERE_WERE_NOT_ENOUGH_RESOURCES_TO_EXPORT_THIS_REPORT_TO_RTF_TRY_EXPORTING_TO_A_DIFFERENT_FORMAT_OR_USE_FEWER_IMAGES_PER_REPORT_PLEASE_SHUT_DOWN_AND_RESTART_SMARTVIEW_TO_FREE_UP_ADDITIONAL_MEMORY";
        public const string MESSAGE_THIS_FILE_DOES_NOT_APPEAR_TO_BE_AN_ANNOTATIONS_FILE = "MESSAGE_THIS_FILE_DOES_NOT_APPEAR_TO_BE_AN_ANNOTATIONS_FILE";
        public const string MESSAGE_THIS_IMAGE_HAS_NO_RADIOMETRIC_DATA = "MESSAGE_THIS_IMAGE_HAS_NO_RADIOMETRIC_DATA";
        public const string MESSAGE_THIS_IMAGE_IS_PART_OF_A_FUSION_IMAGE_IT_CANNOT_BE_REMOVED = "MESSAGE_THIS_IMAGE_IS_PART_OF_A_FUSION_IMAGE_IT_CANNOT_BE_REMOVED";
        public const string MESSAGE_AN_IMAGE_CANNOT_REFER_TO_ITSELF = "MESSAGE_AN_IMAGE_CANNOT_REFER_TO_ITSELF";
        public const string MESSAGE_THIS_WILL_CLEAR_ALL_IMAGES_WITHOUT_DOWNLOADING_THEM_FIRST = "MESSAGE_THIS_WILL_CLEAR_ALL_IMAGES_WITHOUT_DOWNLOADING_THEM_FIRST";
        public const string MESSAGE_UNABLE_TO_CONNECT_TO_CAMERA = "MESSAGE_UNABLE_TO_CONNECT_TO_CAMERA";
        public const string MESSAGE_UNABLE_TO_CREATE_DIRECTORY_IN_FOLDER = "MESSAGE_UNABLE_TO_CREATE_DIRECTORY_IN_FOLDER";
        public const string MESSAGE_UNABLE_TO_DELETE_IMAGES_FROM_THE_CAMERA = "MESSAGE_UNABLE_TO_DELETE_IMAGES_FROM_THE_CAMERA";
        public const string MESSAGE_UNABLE_TO_DOWNLOAD_AND_THEN_DELETE_IMAGES_FROM_THE_CAMERA = "MESSAGE_UNABLE_TO_DOWNLOAD_AND_THEN_DELETE_IMAGES_FROM_THE_CAMERA";
        public const string MESSAGE_UNABLE_TO_DOWNLOAD_IMAGES_FROM_THE_CAMERA = "MESSAGE_UNABLE_TO_DOWNLOAD_IMAGES_FROM_THE_CAMERA";
        public const string MESSAGE_USER_ACCOUNT_NEEDS_WINDOWS_ADMINISTRATOR_PRIVILEGES_TO_INSTALL_SMARTVIEW = "MESSAGE_USER_ACCOUNT_NEEDS_WINDOWS_ADMINISTRATOR_PRIVILEGES_TO_INSTALL_SMARTVIEW";
        public const string MESSAGE_USER_ACCOUNT_NEEDS_WINDOWS_ADMINISTRATOR_PRIVILEGES_TO_INSTALL_WEB_UPDATES = "MESSAGE_USER_ACCOUNT_NEEDS_WINDOWS_ADMINISTRATOR_PRIVILEGES_TO_INSTALL_WEB_UPDATES";
        public const string MESSAGE_WINDOWS_ADMINISTRATOR_PRIVILEGES_ARE_REQUIRED = "MESSAGE_WINDOWS_ADMINISTRATOR_PRIVILEGES_ARE_REQUIRED";
        public const string MICROSOFT_EXCEL = "MICROSOFT_EXCEL";
        public const string MIN = "MIN";
        public const string MIN_PERCENT_1 = "MIN_PERCENT_1";
        public const string MIN_TEMP = "MIN_TEMP";
        public const string MIN_TEMPERATURE = "MIN_TEMPERATURE";
        public const string MINIMUM = "MINIMUM";
        public const string MOISTURE = "MOISTURE";
        public const string MOLD = "MOLD";
        public const string MONITOR = "MONITOR";
        public const string MONITOR_FOR_24_HOURS = "MONITOR_FOR_24_HOURS";
        public const string MONITOR_WEEKLY = "MONITOR_WEEKLY";
        public const string MOTOR = "MOTOR";
        public const string MOVE_DOWN_AMP = "MOVE_DOWN_AMP";
        public const string MOVE_UP_AMP = "MOVE_UP_AMP";
        public const string MS_WORD_DOCX = "MS_WORD_DOCX";
        public const string MSG_COULD_NOT_CONNECT = "MSG_COULD_NOT_CONNECT";
        public const string MSG_MESSAGE_SENT_SUCCESSFULLY = "MSG_MESSAGE_SENT_SUCCESSFULLY";
        public const string MSG_NOT_SENT = "MSG_NOT_SENT";
        public const string NAME = "NAME";
        public const string NEW_ANNOTATION = "NEW_ANNOTATION";
        public const string NEW_CATEGORY = "NEW_CATEGORY";
        public const string NEW_COLOR_ELL = "NEW_COLOR_ELL";
        public const string NEW_FONT_ELL = "NEW_FONT_ELL";
        public const string NEW_UPDATES_AVAILABLE_STR = "NEW_UPDATES_AVAILABLE_STR";
        public const string NEXT = "NEXT";
        public const string NEXT_SCHEDULED_INSPECTION = "NEXT_SCHEDULED_INSPECTION";
        public const string NO = "NO";
        public const string NO_ALL = "NO_ALL";
        public const string NO_AUDIO_PLAYBACK_DEVICE_AVAILABLE = "NO_AUDIO_PLAYBACK_DEVICE_AVAILABLE";
        public const string NO_OPEN_FILES_CAN_BE_EDITED = "NO_OPEN_FILES_CAN_BE_EDITED";
        public const string NO_PROBLEM = "NO_PROBLEM";
        public const string NONE = "NONE";
        public const string NORTH = "NORTH";
        public const string NOT_CONNECTED = "NOT_CONNECTED";
        public const string NOTE = "NOTE";
        public const string NOW = "NOW";
        /// <summary>
        /// A bare placeholder shows why CleanPhraseID trims underscores at the end. "#1" becomes
        /// "_num_1", the uppercase gives "_NUM_1", and the trim of the leading '_' leaves "NUM_1".
        /// Without that trim the result would start with an underscore and match none of these
        /// keys.
        /// </summary>
        public const string NUM_1 = "NUM_1";
        public const string NUM_2 = "NUM_2";
        public const string NUM_3 = "NUM_3";
        public const string NUM_4 = "NUM_4";
        public const string NUMBER_PAGES = "NUMBER_PAGES";
        public const string OCA_VERSION = "OCA_VERSION";
        public const string OCA_VERSION_TAG = "OCA_VERSION_TAG";
        public const string OFFICE = "OFFICE";
        public const string OK = "OK";
        public const string ONE = "ONE";
        public const string ONE_OR_MORE_IMAGES_FAILED_TO_DOWNLOAD_PLEASE_VERIFY_COMMUNICATION_SETTINGS_AND_TRY_AGAIN = "ONE_OR_MORE_IMAGES_FAILED_TO_DOWNLOAD_PLEASE_VERIFY_COMMUNICATION_SETTINGS_AND_TRY_AGAIN";
        public const string OPERATOR_NAME = "OPERATOR_NAME";
        public const string OPERATOR_NUM_1 = "OPERATOR_NUM_1";
        public const string OPERATOR_NUM_2 = "OPERATOR_NUM_2";
        public const string OPERATOR_NUM_3 = "OPERATOR_NUM_3";
        public const string OTHER = "OTHER";
        public const string OUTDOOR_AIR_TEMPERATURE = "OUTDOOR_AIR_TEMPERATURE";
        public const string OUTDOOR_RELATIVE_HUMIDITY = "OUTDOOR_RELATIVE_HUMIDITY";
        public const string OUTPUT_FORMATS = "OUTPUT_FORMATS";
        public const string OUTSIDE = "OUTSIDE";
        public const string OVERLOAD = "OVERLOAD";
        public const string OVERRIDE_PRIMARY_COLOR = "OVERRIDE_PRIMARY_COLOR";
        public const string OVERRIDE_SECONDARY_COLOR = "OVERRIDE_SECONDARY_COLOR";
        public const string PAGE_BREAK = "PAGE_BREAK";
        public const string PAGE_BREAK_TAG = "PAGE_BREAK_TAG";
        public const string PAGE_FOOTER_LABEL = "PAGE_FOOTER_LABEL";
        public const string PAGE_FOOTER_TAG = "PAGE_FOOTER_TAG";
        public const string PAGE_HEADER_LABEL = "PAGE_HEADER_LABEL";
        public const string PAGE_HEADER_TAG = "PAGE_HEADER_TAG";
        public const string PALETTE = "PALETTE";
        public const string PALETTE_TAG = "PALETTE_TAG";
        public const string PASTE = "PASTE";
        public const string PASTE_ANNOTATIONS = "PASTE_ANNOTATIONS";
        public const string PASTE_ANNOTATIONS_TO_ALL_IMAGES = "PASTE_ANNOTATIONS_TO_ALL_IMAGES";
        public const string PDF = "PDF";
        public const string PDF_AND_MS_WORD_DOCX = "PDF_AND_MS_WORD_DOCX";
        public const string PERCENT_1_DOES_NOT_APPEAR_TO_BE_A_VALID_WORKSPACE_FILE = "PERCENT_1_DOES_NOT_APPEAR_TO_BE_A_VALID_WORKSPACE_FILE";
        public const string PERCENT_1_FILE_S_EXPORTED = "PERCENT_1_FILE_S_EXPORTED";
        /// <summary>
        /// With the placeholder first, CleanPhraseID depends on its trim. "%1 Info" becomes
        /// "%1_INFO", then "_percent_1_INFO", then "_PERCENT_1_INFO" after the uppercase, and the
        /// leading underscore is trimmed to give "PERCENT_1_INFO".
        /// </summary>
        public const string PERCENT_1_INFO = "PERCENT_1_INFO";
        public const string PERCENT_1_IS_READ_ONLY = "PERCENT_1_IS_READ_ONLY";
        public const string PERCENT_1_MULTISELECT = "PERCENT_1_MULTISELECT";
        public const string PERCENT_1_PROPERTIES = "PERCENT_1_PROPERTIES";
        public const string PERCENT_1_SINGLE_SELECT = "PERCENT_1_SINGLE_SELECT";
        /// <summary>
        /// With placeholders at both ends, CleanPhraseID again relies on its final trim. "%1 to %2"
        /// uppercases to "%1 TO %2", and the spaces give "%1_TO_%2". The signs give
        /// "_percent_1_TO__percent_2", and the collapse gives "_percent_1_TO_percent_2".
        /// Uppercasing and trimming the leading underscore return "PERCENT_1_TO_PERCENT_2".
        /// </summary>
        public const string PERCENT_1_TO_PERCENT_2 = "PERCENT_1_TO_PERCENT_2";
        public const string IR_PHOTONOTES_TM = "IR_PHOTONOTES_TM";
        public const string IR_PHOTONOTES = "IR_PHOTONOTES";
        public const string IR_PHOTONOTE_TAG = "IR_PHOTONOTE_TAG";
        public const string PHRASE_ID = "PHRASE_ID";
        public const string PICTURE_IN_PICTURE = "PICTURE_IN_PICTURE";
        public const string PICTURE_IN_PICTURE_TAG = "PICTURE_IN_PICTURE_TAG";
        public const string PLEASE_CHECK_COMMUNICATION_SETTINGS_AND_TRY_AGAIN = "PLEASE_CHECK_COMMUNICATION_SETTINGS_AND_TRY_AGAIN";
        public const string PLEASE_SELECT_A_VALID_REPORT_TEMPLATE_DIRECTORY = "PLEASE_SELECT_A_VALID_REPORT_TEMPLATE_DIRECTORY";
        public const string PLEASE_WAIT_WHILE_WINDOWS_CONFIGURES = "PLEASE_WAIT_WHILE_WINDOWS_CONFIGURES";
        public const string PLUGINS_DESCRIPTION_FLEXCAM = "PLUGINS_DESCRIPTION_FLEXCAM";
        public const string PLUGINS_DESCRIPTION_INSIGHT = "PLUGINS_DESCRIPTION_INSIGHT";
        public const string PLUGINS_DESCRIPTION_IRTHERMOMETER = "PLUGINS_DESCRIPTION_IRTHERMOMETER";
        public const string PLUGINS_DESCRIPTION_NEMESIS = "PLUGINS_DESCRIPTION_NEMESIS";
        public const string PLUGINS_DESCRIPTION_ROMULUS = "PLUGINS_DESCRIPTION_ROMULUS";
        public const string PLUGINS_DESCRIPTION_COMBOTOOL = "PLUGINS_DESCRIPTION_COMBOTOOL";
        public const string PLUGINS_DESCRIPTION_PTI120 = "PLUGINS_DESCRIPTION_PTI120";
        public const string PLUGINS_DESCRIPTION_PHANTOM = "PLUGINS_DESCRIPTION_PHANTOM";
        public const string PLUGINS_DESCRIPTION_TI20_30 = "PLUGINS_DESCRIPTION_TI20_30";
        public const string PLUGINS_DESCRIPTION_VIDEO = "PLUGINS_DESCRIPTION_VIDEO";
        public const string PLUGINS_DESCRIPTION_VISIBLE_LIGHT = "PLUGINS_DESCRIPTION_VISIBLE_LIGHT";
        public const string PLUGINS_FILE_SELECTION_DESCRIPTION_VIDEO = "PLUGINS_FILE_SELECTION_DESCRIPTION_VIDEO";
        public const string PLUGINS_FILE_SELECTION_DESCRIPTION_IR_VIDEO = "PLUGINS_FILE_SELECTION_DESCRIPTION_IR_VIDEO";
        public const string PLUGINS_FILE_SELECTION_DESCRIPTION_VISIBLE_LIGHT = "PLUGINS_FILE_SELECTION_DESCRIPTION_VISIBLE_LIGHT";
        public const string PLUGINS_NAME_FLEXCAM = "PLUGINS_NAME_FLEXCAM";
        public const string PLUGINS_NAME_INSIGHT = "PLUGINS_NAME_INSIGHT";
        public const string PLUGINS_NAME_IRTHERMOMETER = "PLUGINS_NAME_IRTHERMOMETER";
        public const string PLUGINS_NAME_NEMESIS = "PLUGINS_NAME_NEMESIS";
        public const string PLUGINS_NAME_OPENACCESS = "PLUGINS_NAME_OPENACCESS";
        public const string PLUGINS_NAME_ROMULUS = "PLUGINS_NAME_ROMULUS";
        public const string PLUGINS_NAME_PTI120 = "PLUGINS_NAME_PTI120";
        public const string PLUGINS_NAME_COMBOTOOL = "PLUGINS_NAME_COMBOTOOL";
        public const string PLUGINS_NAME_GEMINI = "PLUGINS_NAME_GEMINI";
        public const string PLUGINS_NAME_PHANTOM = "PLUGINS_NAME_PHANTOM";
        public const string PLUGINS_NAME_TI20_30 = "PLUGINS_NAME_TI20_30";
        public const string PLUGINS_NAME_VIDEO = "PLUGINS_NAME_VIDEO";
        public const string PLUGINS_NAME_VISIBLE_LIGHT = "PLUGINS_NAME_VISIBLE_LIGHT";
        public const string PLUMBING = "PLUMBING";
        public const string PNG = "PNG";
        public const string PNG_TAG = "PNG_TAG";
        public const string POINT_MARKER_TABLE = "POINT_MARKER_TABLE";
        public const string POINTS = "POINTS";
        public const string POTENTIAL_PROBLEM = "POTENTIAL_PROBLEM";
        public const string PREFERENCES = "PREFERENCES";
        public const string PREPARED_FOR = "PREPARED_FOR";
        public const string PREPARING_TO_DOWNLOAD_IMAGES_ELL = "PREPARING_TO_DOWNLOAD_IMAGES_ELL";
        public const string PREPARING_TO_INSTALL = "PREPARING_TO_INSTALL";
        public const string PRINTING = "PRINTING";
        public const string PRINTINGSTATUS = "PRINTINGSTATUS";
        public const string PROBLEM = "PROBLEM";
        public const string PROCESSING_IMAGE_PERCENT_1_OF_PERCENT_2 = "PROCESSING_IMAGE_PERCENT_1_OF_PERCENT_2";
        public const string PROFILE = "PROFILE";
        public const string PROFILE_SETTINGS = "PROFILE_SETTINGS";
        public const string PROFILE_TYPE = "PROFILE_TYPE";
        public const string PROFILE_TYPE_TAG = "PROFILE_TYPE_TAG";
        public const string PROGRAM_IS_UP_TO_DATE_STR = "PROGRAM_IS_UP_TO_DATE_STR";
        public const string PROGRESS = "PROGRESS";
        public const string PROMPT_ARE_YOU_SURE_YOU_WANT_TO_DELETE_ANNOTATION_PERCENT_1 = "PROMPT_ARE_YOU_SURE_YOU_WANT_TO_DELETE_ANNOTATION_PERCENT_1";
        public const string PROMPT_ARE_YOU_SURE_YOU_WANT_TO_DELETE_CATEGORY_PERCENT_1_AND_ALL_OF_ITS_ANNOTATIONS = "PROMPT_ARE_YOU_SURE_YOU_WANT_TO_DELETE_CATEGORY_PERCENT_1_AND_ALL_OF_ITS_ANNOTATIONS";
        public const string PROMPT_ARE_YOU_SURE_YOU_WANT_TO_DELETE_VOICE_ANNOTATION = "PROMPT_ARE_YOU_SURE_YOU_WANT_TO_DELETE_VOICE_ANNOTATION";
        public const string PUMP = "PUMP";
        public const string QUERY_SAVE_CHANGES_TO_FILENAME = "QUERY_SAVE_CHANGES_TO_FILENAME";
        public const string QUICK_REPORT_ON_ALL_IMAGES = "QUICK_REPORT_ON_ALL_IMAGES";
        public const string QUICK_REPORT_SETTINGS = "QUICK_REPORT_SETTINGS";
        public const string RAINBOW = "RAINBOW";
        public const string RAINBOW_TAG = "RAINBOW_TAG";
        public const string RANGE = "RANGE";
        public const string RECOMMENDATION = "RECOMMENDATION";
        public const string RECOMMENDED_ACTION = "RECOMMENDED_ACTION";
        public const string REDBLUE = "REDBLUE";
        public const string REFERENCE = "REFERENCE";
        public const string REFERENCE_IMAGE_ANNOTATIONS = "REFERENCE_IMAGE_ANNOTATIONS";
        public const string REFERENCE_IMAGE_COMMENT = "REFERENCE_IMAGE_COMMENT";
        public const string REFERENCE_IMAGE_COMMENT_TAG = "REFERENCE_IMAGE_COMMENT_TAG";
        public const string REFERENCE_IMAGE_MARKERS = "REFERENCE_IMAGE_MARKERS";
        public const string REFERENCE_IMAGE_SECTION = "REFERENCE_IMAGE_SECTION";
        public const string REFERENCE_IMAGE_SECTION_IR_TAG = "REFERENCE_IMAGE_SECTION_IR_TAG";
        public const string REFERENCE_IMAGE_SECTION_TAG = "REFERENCE_IMAGE_SECTION_TAG";
        public const string REFERENCE_IMAGE_SECTION_VISIBLE_TAG = "REFERENCE_IMAGE_SECTION_VISIBLE_TAG";
        public const string REFERENCE_IMAGE_SECTION_IRPHOTONOTE_TAG = "REFERENCE_IMAGE_SECTION_IRPHOTONOTE_TAG";
        /// <summary>
        /// GetTranslation's fallback appends exactly "_TAG", so the input
        /// "REFERENCE_IMAGE_SECTION_IRPHOTONOTE" can resolve to the _TAG key but never to TAG1 or
        /// TAG2. These numbered variants, and the numbered REFERENCE_INFRARED tags further down,
        /// can be reached only by passing their full IDs.
        /// </summary>
        public const string REFERENCE_IMAGE_SECTION_IRPHOTONOTE_TAG1 = "REFERENCE_IMAGE_SECTION_IRPHOTONOTE_TAG1";
        public const string REFERENCE_IMAGE_SECTION_IRPHOTONOTE_TAG2 = "REFERENCE_IMAGE_SECTION_IRPHOTONOTE_TAG2";
        public const string LABEL_IMAGE_SECTION = "LABEL_IMAGE_SECTION";
        public const string REFERENCE_IMAGES = "REFERENCE_IMAGES";
        public const string REFERENCE_INFRARED = "REFERENCE_INFRARED";
        public const string REFERENCE_INFRARED_TAG = "REFERENCE_INFRARED_TAG";
        public const string REFERENCE_INFRARED_TAG1 = "REFERENCE_INFRARED_TAG1";
        public const string REFERENCE_INFRARED_TAG2 = "REFERENCE_INFRARED_TAG2";
        public const string REFERENCE_MARKERS = "REFERENCE_MARKERS";
        public const string REFERENCE_TAG = "REFERENCE_TAG";
        public const string REFERENCE_VISIBLE = "REFERENCE_VISIBLE";
        public const string REFERENCE_VISIBLE_TAG = "REFERENCE_VISIBLE_TAG";
        public const string REFLECTED_TEMPERATURE = "REFLECTED_TEMPERATURE";
        public const string REGISTER_THERMAL_IMAGER_ELL = "REGISTER_THERMAL_IMAGER_ELL";
        public const string RELATIVE_HUMIDITY = "RELATIVE_HUMIDITY";
        public const string REMOVE_EXISTING_ANNOTATIONS_WHEN_PASTING_SELECTING_NO_WILL_APPEND_TO_EXISTING_ANNOTATIONS = "REMOVE_EXISTING_ANNOTATIONS_WHEN_PASTING_SELECTING_NO_WILL_APPEND_TO_EXISTING_ANNOTATIONS";
        public const string REMOVE_FROM_TABLE = "REMOVE_FROM_TABLE";
        public const string REPAIR_PRIORITY = "REPAIR_PRIORITY";
        public const string REPLACE = "REPLACE";
        public const string REPLACE_COMPONENT = "REPLACE_COMPONENT";
        public const string REPORT_DATE = "REPORT_DATE";
        public const string REPORT_DATE_TAG = "REPORT_DATE_TAG";
        public const string REPORT_SUBTITLE_LABEL = "REPORT_SUBTITLE_LABEL";
        public const string REPORT_SUBTITLE_TAG = "REPORT_SUBTITLE_TAG";
        public const string REPORT_SUMMARY_TABLE = "REPORT_SUMMARY_TABLE";
        public const string REPORT_SUMMARY_TEXT = "REPORT_SUMMARY_TEXT";
        public const string REPORT_TEMPLATE_DIRECTORY = "REPORT_TEMPLATE_DIRECTORY";
        public const string REPORT_TITLE_LABEL = "REPORT_TITLE_LABEL";
        public const string REPORT_TITLE_TAG = "REPORT_TITLE_TAG";
        public const string REPORT_WIZARD = "REPORT_WIZARD";
        public const string REPORTBROWSER = "REPORTBROWSER";
        public const string REPORTS = "REPORTS";
        public const string REPORTS_TAB = "REPORTS_TAB";
        public const string REPORTSEARCH = "REPORTSEARCH";
        public const string RESCALE_LEVEL_SPAN_AMP = "RESCALE_LEVEL_SPAN_AMP";
        public const string RICH_TEXT_RTF_WORD_COMPATIBLE = "RICH_TEXT_RTF_WORD_COMPATIBLE";
        public const string ROOF = "ROOF";
        public const string ROTATE_LEFT = "ROTATE_LEFT";
        public const string ROTATE_RIGHT = "ROTATE_RIGHT";
        public const string SATURATION = "SATURATION";
        public const string SAVE = "SAVE";
        public const string SAVE_FILE_PERCENT_1 = "SAVE_FILE_PERCENT_1";
        public const string SAVE_FORMAT = "SAVE_FORMAT";
        public const string SAVE_FORMAT_TAG = "SAVE_FORMAT_TAG";
        public const string SAVE_NEW_AS = "SAVE_NEW_AS";
        public const string SAVE_NEW_AS_ELL = "SAVE_NEW_AS_ELL";
        public const string SAVE_REPORT = "SAVE_REPORT";
        public const string SAVE_WORKSPACE = "SAVE_WORKSPACE";
        public const string SAVE_WORKSPACE_AS = "SAVE_WORKSPACE_AS";
        public const string SCHEDULE_MAINTENANCE = "SCHEDULE_MAINTENANCE";
        public const string SEARCH_FOR_IMAGE_FILES = "SEARCH_FOR_IMAGE_FILES";
        public const string SEARCHING_FOR_CAMERA_ELL = "SEARCHING_FOR_CAMERA_ELL";
        /// <summary>
        /// This key is the target of CleanPhraseID's "2nd" rewrite, which builds its prefix from
        /// the SECOND constant. If that constant's value changed, "2nd Floor" would stop producing
        /// this key even though this constant itself is unchanged.
        /// </summary>
        public const string SECOND_FLOOR = "SECOND_FLOOR";
        public const string SELECT = "SELECT";
        public const string SELECT_A_FOLDER_TO_INSTALL_SMART_VIEW_INTO = "SELECT_A_FOLDER_TO_INSTALL_SMART_VIEW_INTO";
        public const string SELECT_A_VISIBLE_LIGHT_IMAGE = "SELECT_A_VISIBLE_LIGHT_IMAGE";
        public const string SELECT_AN_IR_PHOTONOTE_IMAGE = "SELECT_AN_IR_PHOTONOTE_IMAGE";
        public const string SELECT_ALL = "SELECT_ALL";
        public const string SELECT_AN_INFRARED_IMAGE = "SELECT_AN_INFRARED_IMAGE";
        public const string SELECT_DEFAULT_COMM_PORT = "SELECT_DEFAULT_COMM_PORT";
        public const string SELECT_IMAGES = "SELECT_IMAGES";
        public const string SELECT_REPORT_TEMPLATE = "SELECT_REPORT_TEMPLATE";
        public const string SELECT_SAMPLE_IMAGE = "SELECT_SAMPLE_IMAGE";
        public const string SELECTED_FILE_IS_NOT_AN_ISI_REPORT_FILE = "SELECTED_FILE_IS_NOT_AN_ISI_REPORT_FILE";
        public const string SETTINGS_FILE = "SETTINGS_FILE";
        public const string SETTINGS_FILE_LABEL = "SETTINGS_FILE_LABEL";
        public const string SEVERITY = "SEVERITY";
        public const string SEVERITY_COLON = "SEVERITY_COLON";
        public const string IMAGE_SEVERITY = "IMAGE_SEVERITY";
        public const string IMAGE_SEVERITY_TAG = "IMAGE_SEVERITY_TAG";
        public const string SHAPE_MARKER_TABLE = "SHAPE_MARKER_TABLE";
        public const string SHOW_COLOR_BAR = "SHOW_COLOR_BAR";
        public const string SHOW_COLOR_BAR_TAG = "SHOW_COLOR_BAR_TAG";
        public const string SHRINK_LARGE_REPORT_IMAGES = "SHRINK_LARGE_REPORT_IMAGES";
        public const string SIDING = "SIDING";
        public const string SINGLE_FILE = "SINGLE_FILE";
        public const string SKY_CONDITION = "SKY_CONDITION";
        public const string SOUTH = "SOUTH";
        public const string STANDARD = "STANDARD";
        public const string STANDARD_DEVIATION = "STANDARD_DEVIATION";
        public const string STATS = "STATS";
        public const string STATUS_ERROR_TROUBLE_WRITING_TEMPORARY_FILE = "STATUS_ERROR_TROUBLE_WRITING_TEMPORARY_FILE";
        public const string STATUS_ERROR_INSUFFICIENT_DISK_SPACE_FOR_TEMPORARY_FILES = "STATUS_ERROR_INSUFFICIENT_DISK_SPACE_FOR_TEMPORARY_FILES";
        public const string STATUS_ERROR_UNABLE_TO_OPEN_CORRUPTED_FILE = "STATUS_ERROR_UNABLE_TO_OPEN_CORRUPTED_FILE";
        public const string STATUS_ERROR_X = "STATUS_ERROR_X";
        public const string STD_DEV = "STD_DEV";
        public const string STDEV = "STDEV";
        public const string STEAM_TRAP = "STEAM_TRAP";
        public const string STR_CRITICAL_ERROR = "STR_CRITICAL_ERROR";
        public const string STR_ERROR = "STR_ERROR";
        public const string STR_ERROR_REPORT_CONFIRMATION = "STR_ERROR_REPORT_CONFIRMATION";
        public const string SUCCESSFULLY_CONNECTED_TO_CAMERA_ON_PERCENT_1 = "SUCCESSFULLY_CONNECTED_TO_CAMERA_ON_PERCENT_1";
        public const string SUMMARY = "SUMMARY";
        public const string SUMMARY_SECTION = "SUMMARY_SECTION";
        public const string SUMMARY_SECTION_TAG = "SUMMARY_SECTION_TAG";
        public const string SUMMARY_TABLE = "SUMMARY_TABLE";
        public const string SUMMARY_TABLE_TAG = "SUMMARY_TABLE_TAG";
        public const string SUMMARY_TAG = "SUMMARY_TAG";
        public const string SURFACE = "SURFACE";
        public const string SURFACE_TAG = "SURFACE_TAG";
        public const string SURFACE_TRANSLATED = "SURFACE_TRANSLATED";
        public const string SURFACE_TRANSLATED_TAG = "SURFACE_TRANSLATED_TAG";
        public const string SWITCH = "SWITCH";
        public const string TABLE_OF_CONTENTS = "TABLE_OF_CONTENTS";
        public const string TABLE_OF_CONTENTS_SECTION = "TABLE_OF_CONTENTS_SECTION";
        public const string TABLE_OF_CONTENTS_SECTION_TAG = "TABLE_OF_CONTENTS_SECTION_TAG";
        public const string TABLE_OF_CONTENTS_TAG = "TABLE_OF_CONTENTS_TAG";
        public const string TABLEOFCONTENTS = "TABLEOFCONTENTS";
        public const string TEMPERATURE = "TEMPERATURE";
        public const string TEMPERATURE_DATA_AMP = "TEMPERATURE_DATA_AMP";
        public const string TEMPERATURE_DISPLAY_PRECISION = "TEMPERATURE_DISPLAY_PRECISION";
        public const string TEMPERATURE_RANGE_FORMAT = "TEMPERATURE_RANGE_FORMAT";
        public const string TEMPERATURE_UNIT = "TEMPERATURE_UNIT";
        public const string TEMPLATE_CHANGES_PROMPT = "TEMPLATE_CHANGES_PROMPT";
        public const string THERMAL_IMAGE_CHARACTERISTICS = "THERMAL_IMAGE_CHARACTERISTICS";
        public const string THERMAL_IMAGE_DETAILS = "THERMAL_IMAGE_DETAILS";
        public const string THERMAL_IMAGE_FILE = "THERMAL_IMAGE_FILE";
        public const string THERMAL_IMAGER_MODEL = "THERMAL_IMAGER_MODEL";
        /// <summary>
        /// A leading "3rd" is rewritten into THIRD. "3rd floor" uppercases to "3RD FLOOR", becomes
        /// "THIRD FLOOR" once the three-character prefix is removed, and ends as "THIRD_FLOOR". The
        /// prefix test has no word boundary, so any input starting with those three characters is
        /// rewritten the same way.
        /// </summary>
        public const string THIRD_FLOOR = "THIRD_FLOOR";
        public const string THUMBNAIL_TABLE = "THUMBNAIL_TABLE";
        public const string THUMBNAIL_TABLE_TAG = "THUMBNAIL_TABLE_TAG";
        public const string THUMBNAIL_VIEW = "THUMBNAIL_VIEW";
        public const string THUMBNAILS = "THUMBNAILS";
        public const string THUMBNAILS_OF_SELECTED_IMAGES = "THUMBNAILS_OF_SELECTED_IMAGES";
        public const string TIGHTEN_CONNECTION = "TIGHTEN_CONNECTION";
        public const string TIME_FRAME_CATEGORY = "TIME_FRAME_CATEGORY";
        public const string TIME_REMAINING_INSERT_SECONDS = "TIME_REMAINING_INSERT_SECONDS";
        public const string TITLE = "TITLE";
        public const string TITLE_PAGE = "TITLE_PAGE";
        public const string TITLE_PAGE_IMAGE = "TITLE_PAGE_IMAGE";
        public const string TITLE_PAGE_IMAGE_TAG = "TITLE_PAGE_IMAGE_TAG";
        public const string TITLE_PAGE_SECTION = "TITLE_PAGE_SECTION";
        public const string TITLE_PAGE_SECTION_TAG = "TITLE_PAGE_SECTION_TAG";
        public const string TOOLTIP_CREATE_NEW_ANNOTATION = "TOOLTIP_CREATE_NEW_ANNOTATION";
        public const string TOOLTIP_CREATE_NEW_CATEGORY = "TOOLTIP_CREATE_NEW_CATEGORY";
        public const string TOOLTIP_CREATE_NEW_EMPTY_ANNOTATIONS_FILE = "TOOLTIP_CREATE_NEW_EMPTY_ANNOTATIONS_FILE";
        public const string TOOLTIP_DELETE_THE_SELECTED_CATEGORY_OR_ANNOTATION = "TOOLTIP_DELETE_THE_SELECTED_CATEGORY_OR_ANNOTATION";
        public const string TOOLTIP_DRAW_ARROW_MARKERS = "TOOLTIP_DRAW_ARROW_MARKERS";
        public const string TOOLTIP_DRAW_ELLIPSE_MARKERS = "TOOLTIP_DRAW_ELLIPSE_MARKERS";
        public const string TOOLTIP_DRAW_LINE_MARKERS = "TOOLTIP_DRAW_LINE_MARKERS";
        public const string TOOLTIP_DRAW_POINT_MARKERS = "TOOLTIP_DRAW_POINT_MARKERS";
        public const string TOOLTIP_DRAW_POLYGON_MARKERS = "TOOLTIP_DRAW_POLYGON_MARKERS";
        public const string TOOLTIP_DRAW_RECTANGLE_MARKERS = "TOOLTIP_DRAW_RECTANGLE_MARKERS";
        public const string TOOLTIP_EDIT_THE_SELECTED_CATEGORY_OR_ANNOTATION = "TOOLTIP_EDIT_THE_SELECTED_CATEGORY_OR_ANNOTATION";
        public const string TOOLTIP_MOVE_THE_SELECTED_CATEGORY_OR_ANNOTATION_DOWN = "TOOLTIP_MOVE_THE_SELECTED_CATEGORY_OR_ANNOTATION_DOWN";
        public const string TOOLTIP_MOVE_THE_SELECTED_CATEGORY_OR_ANNOTATION_UP = "TOOLTIP_MOVE_THE_SELECTED_CATEGORY_OR_ANNOTATION_UP";
        public const string TOOLTIP_MOVIE_EXPORT_TO_IS2 = "TOOLTIP_MOVIE_EXPORT_TO_IS2";
        public const string TOOLTIP_MOVIE_GOTO_BEGINNING = "TOOLTIP_MOVIE_GOTO_BEGINNING";
        public const string TOOLTIP_MOVIE_GOTO_END = "TOOLTIP_MOVIE_GOTO_END";
        public const string TOOLTIP_MOVIE_PLAYPAUSE = "TOOLTIP_MOVIE_PLAYPAUSE";
        public const string TOOLTIP_MOVIE_BACK_1_FRAME = "TOOLTIP_MOVIE_BACK_1_FRAME";
        public const string TOOLTIP_MOVIE_FORWARD_1_FRAME = "TOOLTIP_MOVIE_FORWARD_1_FRAME";
        public const string TOOLTIP_MOVIE_SPEED_UP = "TOOLTIP_MOVIE_SPEED_UP";
        public const string TOOLTIP_MOVIE_SLOW_DOWN = "TOOLTIP_MOVIE_SLOW_DOWN";
        public const string TOOLTIP_MOVIE_VOLUME = "TOOLTIP_MOVIE_VOLUME";
        public const string TOOLTIP_OPEN_ANNOTATIONS_FILE = "TOOLTIP_OPEN_ANNOTATIONS_FILE";
        public const string TOOLTIP_SAVE_ANNOTATIONS_FILE = "TOOLTIP_SAVE_ANNOTATIONS_FILE";
        public const string TOOLTIP_SELECT_MARKERS = "TOOLTIP_SELECT_MARKERS";
        public const string TRANSFORMER = "TRANSFORMER";
        public const string TRANSMISSION = "TRANSMISSION";
        public const string TRANSMISSION_COLON = "TRANSMISSION_COLON";
        public const string TRANSMISSION_CORRECTION = "TRANSMISSION_CORRECTION";
        public const string TYPE = "TYPE";
        public const string ULTRACONTRAST = "ULTRACONTRAST";
        public const string UNABLE_TO_COMMUNICATE_WITH_CAMERA_PLEASE_CHECK_COMMUNICATION_SETTINGS_AND_TRY_AGAIN = "UNABLE_TO_COMMUNICATE_WITH_CAMERA_PLEASE_CHECK_COMMUNICATION_SETTINGS_AND_TRY_AGAIN";
        public const string UNABLE_TO_CONNECT_TO_CAMERA = "UNABLE_TO_CONNECT_TO_CAMERA";
        public const string UNABLE_TO_GET_TIME_AND_DATE_FROM_CAMERA_PLEASE_CHECK_COMMUNICATION_SETTINGS_AND_TRY_AGAIN = "UNABLE_TO_GET_TIME_AND_DATE_FROM_CAMERA_PLEASE_CHECK_COMMUNICATION_SETTINGS_AND_TRY_AGAIN";
        public const string UNIT = "UNIT";
        public const string UNIT_SYMBOL_C = "UNIT_SYMBOL_C";
        public const string UNIT_SYMBOL_F = "UNIT_SYMBOL_F";
        public const string UNIT_SYMBOL_K = "UNIT_SYMBOL_K";
        public const string UNITS = "UNITS";
        public const string UNITS_TAG = "UNITS_TAG";
        public const string UNKNOWN = "UNKNOWN";
        public const string UNNAMED = "UNNAMED";
        public const string UNRECOGNIZED_IMAGE = "UNRECOGNIZED_IMAGE";
        public const string UNRECOGNIZED_LANGUAGE_OR_LANGUAGE_NOT_FOUND_IN_TEMPLATE_FILE = "UNRECOGNIZED_LANGUAGE_OR_LANGUAGE_NOT_FOUND_IN_TEMPLATE_FILE";
        public const string UP = "UP";
        public const string UPDATING = "UPDATING";
        public const string USE_VIEW_SETTINGS = "USE_VIEW_SETTINGS";
        public const string VALVE = "VALVE";
        public const string VERSION_PERCENT_1 = "VERSION_PERCENT_1";
        public const string VIEW = "VIEW";
        public const string VIEW_REPORT_UPON_GENERATION = "VIEW_REPORT_UPON_GENERATION";
        /// <summary>
        /// GetString reaches this key from "ViewSettings" and then replaces every '_' in the
        /// returned text with a space. Calling GetString("VIEW_SETTINGS") instead hits the first
        /// key check and returns the stored text unchanged. The two spellings can therefore give
        /// different strings for the same phrase.
        /// </summary>
        public const string VIEW_SETTINGS = "VIEW_SETTINGS";
        public const string VIEW_SETTINGS_TAG = "VIEW_SETTINGS_TAG";
        public const string VISIBLE = "VISIBLE";
        public const string VISIBLE_LIGHT_IMAGE = "VISIBLE_LIGHT_IMAGE";
        /// <summary>
        /// GetString reaches this key from "VisibleLightOnly". Its uppercase form,
        /// "VISIBLELIGHTONLY", has no underscores, so it misses the first key check, and only the
        /// switch case maps it here.
        /// </summary>
        public const string VISIBLE_LIGHT_ONLY = "VISIBLE_LIGHT_ONLY";
        public const string VISIBLE_LIGHT_REFERENCE_IMAGE = "VISIBLE_LIGHT_REFERENCE_IMAGE";
        public const string IR_FUSION_LIGHT_REFERENCE_IMAGE = "IR_FUSION_LIGHT_REFERENCE_IMAGE";
        public const string VISIBLE_TAG = "VISIBLE_TAG";
        public const string VL_SENSOR_SIZE = "VL_SENSOR_SIZE";
        public const string VOICE_ANNOTATION = "VOICE_ANNOTATION";
        public const string VOICE_ANNOTATION_CAN_NOT_BE_IMPORTED_FROM_THE_SELECTED_AUDIO_FILE = "VOICE_ANNOTATION_CAN_NOT_BE_IMPORTED_FROM_THE_SELECTED_AUDIO_FILE";
        public const string WALL = "WALL";
        public const string WEATHER_CONDITIONS = "WEATHER_CONDITIONS";
        public const string WEB_UPDATE = "WEB_UPDATE";
        public const string WEST = "WEST";
        /// <summary>
        /// Unlike the other hand-mapped names, "WhiteBlack" uppercases with the English culture to
        /// exactly "WHITEBLACK". GetString's first key check therefore already finds this entry
        /// whenever the current language table holds it.
        /// </summary>
        public const string WHITEBLACK = "WHITEBLACK";
        public const string WIND_SPEED = "WIND_SPEED";
        public const string WINDOW = "WINDOW";
        public const string WINDOWS_SORT_METHOD = "WINDOWS_SORT_METHOD";
        public const string WORKSPACE_FILE_PERCENT_1_DOES_NOT_EXIST = "WORKSPACE_FILE_PERCENT_1_DOES_NOT_EXIST";
        public const string WOULD_YOU_LIKE_TO_COPY_THESE_ANNOTATIONS_TO_ALL_OPEN_IMAGES = "WOULD_YOU_LIKE_TO_COPY_THESE_ANNOTATIONS_TO_ALL_OPEN_IMAGES";
        public const string WU_TRYING_TO_CONNECT = "WU_TRYING_TO_CONNECT";
        public const string X_PROFILE = "X_PROFILE";
        public const string X_PROFILE_TAG = "X_PROFILE_TAG";
        public const string Y_PROFILE = "Y_PROFILE";
        public const string Y_PROFILE_TAG = "Y_PROFILE_TAG";
        public const string YES = "YES";
        public const string YES_ALL = "YES_ALL";
        public const string ZERO = "ZERO";
        public const string ZOOM_LEVEL = "ZOOM_LEVEL";
        public const string MESSAGE_PLEASE_CHECK_THE_SD_CARD = "MESSAGE_PLEASE_CHECK_THE_SD_CARD";
        public const string MESSAGE_THERE_IS_A_PROBLEM_COMMUNICATING_WITH_THE_CAMERA = "MESSAGE_THERE_IS_A_PROBLEM_COMMUNICATING_WITH_THE_CAMERA";
        public const string MESSAGE_INSTALL_VIDEO_CODEC = "MESSAGE_INSTALL_VIDEO_CODEC";
        public const string MESSAGE_INSTALL_VIDEO_DRIVER = "MESSAGE_INSTALL_VIDEO_DRIVER";
        public const string VIDEO_CODEC_URL = "VIDEO_CODEC_URL";
        public const string REMOTE_DISPLAY = "REMOTE_DISPLAY";
        public const string DOWNLOAD_NEW = "DOWNLOAD_NEW";
        public const string DOWNLOAD_ALL = "DOWNLOAD_ALL";
        public const string DOWNLOAD_ALL_DELETE = "DOWNLOAD_ALL_DELETE";
        public const string DELETE_ALL = "DELETE_ALL";
        public const string RESTORE_FACTORY_SETTINGS = "RESTORE_FACTORY_SETTINGS";
        public const string UPDATE_FIRMWARE = "UPDATE_FIRMWARE";
        public const string LANGUAGE_DECIMAL_CODE = "LANGUAGE_DECIMAL_CODE";
        public const string SMARTVIEW_INSTALLER = "SMARTVIEW_INSTALLER";
        public const string INSTALL_THESE_COMPONENTS = "INSTALL_THESE_COMPONENTS";
        public const string SKIP = "SKIP";
        public const string UNINSTALL = "UNINSTALL";
        public const string INSTALLING_WAIT_THIS_OPERATION_COULD_TAKE_SOME_TIME = "INSTALLING_WAIT_THIS_OPERATION_COULD_TAKE_SOME_TIME";
        public const string INSTALLED = "INSTALLED";
        public const string UNINSTALLING_WAIT_THIS_OPERATION_COULD_TAKE_SOME_TIME = "UNINSTALLING_WAIT_THIS_OPERATION_COULD_TAKE_SOME_TIME";
        public const string FAILED_TO_INSTALL_CONTINUE_WITH_OTHERS_COMPONENTS = "FAILED_TO_INSTALL_CONTINUE_WITH_OTHERS_COMPONENTS";
        /// <summary>
        /// These few IDs are mixed case. GetTranslationStatic tries the ID as given and then its
        /// uppercase form in the chosen language, but its English fallback uses only the ID as
        /// given. GetString checks only the uppercase form in the chosen language and only the
        /// unchanged form in English. Which path finds these phrases therefore depends on the
        /// casing the tables use for them.
        /// </summary>
        public const string SmartView_INSTALLED_SUCCESSFULLY = "SmartView_INSTALLED_SUCCESSFULLY";
        public const string SmartView_IS_ALREADY_INSTALLED = "SmartView_IS_ALREADY_INSTALLED";
        public const string TO_CONTINUE_THE_INSTALLATION_YOU_MUST_RESTART_YOUR_COMPUTER_RESTART_NOW = "TO_CONTINUE_THE_INSTALLATION_YOU_MUST_RESTART_YOUR_COMPUTER_RESTART_NOW";
        public const string SmartView_UNINSTALLED_SUCCESSFULLY = "SmartView_UNINSTALLED_SUCCESSFULLY";
        public const string SmartView_IS_NOT_INSTALLED = "SmartView_IS_NOT_INSTALLED";
        public const string PLAY = "PLAY";
        public const string PAUSE = "PAUSE";
        public const string STOP = "STOP";
        public const string STEP_FORWARD = "STEP_FORWARD";
        public const string STEP_BACKWARD = "STEP_BACKWARD";
        public const string DISPLAY_GRAPHICS = "DISPLAY_GRAPHICS";
        public const string CAMERA_CONTROL = "CAMERA_CONTROL";
        public const string CAMERA_NO_COLON = "CAMERA_NO_COLON";
        public const string DOWNLOAD_LOG_TITLE = "DOWNLOAD_LOG_TITLE";
        public const string DOWNLOAD_LOG_H1 = "DOWNLOAD_LOG_H1";
        public const string DOWNLOAD_LOG_DOWNLOAD_DATE = "DOWNLOAD_LOG_DOWNLOAD_DATE";
        public const string DOWNLOAD_LOG_SERIAL_NUMBER = "DOWNLOAD_LOG_SERIAL_NUMBER";
        public const string DOWNLOAD_LOG_FILE_DATE = "DOWNLOAD_LOG_FILE_DATE";
        public const string DOWNLOAD_LOG_SOURCE_FILENAME = "DOWNLOAD_LOG_SOURCE_FILENAME";
        public const string DOWNLOAD_LOG_TARGET_FILENAME = "DOWNLOAD_LOG_TARGET_FILENAME";
        public const string DOWNLOAD_LOG_FILE_SIZE = "DOWNLOAD_LOG_FILE_SIZE";
        public const string DOWNLOAD_LOG_DOWNLOAD_STATUS = "DOWNLOAD_LOG_DOWNLOAD_STATUS";
        public const string DOWNLOAD_STATUS_SUCCESS = "DOWNLOAD_STATUS_SUCCESS";
        public const string DOWNLOAD_STATUS_CONFLICT = "DOWNLOAD_STATUS_CONFLICT";
        public const string DOWNLOAD_STATUS_DUPLICATE = "DOWNLOAD_STATUS_DUPLICATE";
        public const string MESSAGE_MEDIA_NON_WRITEABLE = "MESSAGE_MEDIA_NON_WRITEABLE";
        public const string MESSAGE_VIDEO_PLAYBACK_ERROR_INSTRUCTION = "MESSAGE_VIDEO_PLAYBACK_ERROR_INSTRUCTION";
        public const string MESSAGE_INSTRUCTION_INSTALL_CODEC = "MESSAGE_INSTRUCTION_INSTALL_CODEC";
        public const string MESSAGE_INSTRUCTION_MEDIA_PLAYER = "MESSAGE_INSTRUCTION_MEDIA_PLAYER";
        public const string MESSAGE_TRADEMARK_MICROSOFT = "MESSAGE_TRADEMARK_MICROSOFT";
        public const string MESSAGE_TRADEMARK_WINDOWS = "MESSAGE_TRADEMARK_WINDOWS";
        public const string MESSAGE_FILE_OPERATION_FILE_ALREADY_OPEN = "MESSAGE_FILE_OPERATION_FILE_ALREADY_OPEN";
        public const string MESSAGE_FILE_OPERATION_FAILED_TOO_MANY_FILES = "MESSAGE_FILE_OPERATION_FAILED_TOO_MANY_FILES";
        public const string MOVIE_IMAGES_ARE_NOT_VALID_IR_REFERENCE_IMAGES = "MOVIE_IMAGES_ARE_NOT_VALID_IR_REFERENCE_IMAGES";
        public const string SMARTVIEW_LABEL_DO_NOT_TRANSLATE = "SMARTVIEW_LABEL_DO_NOT_TRANSLATE";
        public const string TEMPLATE_MANAGER = "TEMPLATE_MANAGER";
        public const string MSWORD_TEMPLATE_TAG_DESIGN = "MSWORD_TEMPLATE_TAG_DESIGN";
        public const string MSWORD_TEMPLATE_ATTRIBUTES = "MSWORD_TEMPLATE_ATTRIBUTES";
        public const string MSWORD_TEMPLATE_AVAILABLE_ATTRIBUTES = "MSWORD_TEMPLATE_AVAILABLE_ATTRIBUTES";
        public const string VALUE = "VALUE";
        public const string MSWORD_TEMPLATE_ASSIGNEDATTRIBUTES = "MSWORD_TEMPLATE_ASSIGNEDATTRIBUTES";
        public const string ADD_MODIFY = "ADD_MODIFY";
        public const string CHOOSE_XSD_FILE = "CHOOSE_XSD_FILE";
        public const string SELECT_XML_TAG = "SELECT_XML_TAG";
        public const string SELECT_XSD_FILE_PATH = "SELECT_XSD_FILE_PATH";
        public const string CHOOSE_ELEMENTS = "CHOOSE_ELEMENTS";
        public const string CHOOSE_CHILD_ELEMENTS = "CHOOSE_CHILD_ELEMENTS";
        public const string MSWORD_TEMPLATE_HELPLABEL = "MSWORD_TEMPLATE_HELPLABEL";
        public const string REPORT_TEMPLATE_CONVERSION = "REPORT_TEMPLATE_CONVERSION";
        public const string REPORT_TEMPLATE_FILES_REQUIRING_CONVERSION = "REPORT_TEMPLATE_FILES_REQUIRING_CONVERSION";
        public const string SELECT_REPORT_TEMPLATE_SOURCE_FOLDER = "SELECT_REPORT_TEMPLATE_SOURCE_FOLDER";
        public const string SELECT_REPORT_TEMPLATE_DESTINATION_FOLDER = "SELECT_REPORT_TEMPLATE_DESTINATION_FOLDER";
        public const string OVERWRITE_EXISTING_REPORT_TEMPLATE_FILES = "OVERWRITE_EXISTING_REPORT_TEMPLATE_FILES";
        public const string CONVERT_TEMPLATE_FILES = "CONVERT_TEMPLATE_FILES";
        public const string UNABLE_TO_CONVERT_REPORT_TEMPLATE_FILE = "UNABLE_TO_CONVERT_REPORT_TEMPLATE_FILE";
        public const string REPORT_TEMPLATE_SOURCE_FOLDER_CAN_NOT_BE_BLANK = "REPORT_TEMPLATE_SOURCE_FOLDER_CAN_NOT_BE_BLANK";
        public const string REPORT_TEMPLATE_SOURCE_FOLDER_MUST_EXIST = "REPORT_TEMPLATE_SOURCE_FOLDER_MUST_EXIST";
        public const string REPORT_TEMPLATE_DESTINATION_FOLDER_CAN_NOT_BE_BLANK = "REPORT_TEMPLATE_DESTINATION_FOLDER_CAN_NOT_BE_BLANK";
        public const string REPORT_TEMPLATE_DESTINATION_FOLDER_MUST_EXIST = "REPORT_TEMPLATE_DESTINATION_FOLDER_MUST_EXIST";
        public const string REPORT_TEMPLATE_DESTINATION_FOLDER_MUST_NOT_BE_READ_ONLY = "REPORT_TEMPLATE_DESTINATION_FOLDER_MUST_NOT_BE_READ_ONLY";
        public const string REPORT_TEMPLATE_DESTINATION_FILE_IS_READ_ONLY = "REPORT_TEMPLATE_DESTINATION_FILE_IS_READ_ONLY";
        public const string CONVERT_REPORT_TEMPLATE_FILES = "CONVERT_REPORT_TEMPLATE_FILES";
        public const string REPORT_TEMPLATE_FILES_CONVERTED_SUCCESSFULLY = "REPORT_TEMPLATE_FILES_CONVERTED_SUCCESSFULLY";
        public const string TREND = "TREND";
        public const string START_TREND_ANALYSIS = "START_TREND_ANALYSIS";
        public const string EDIT_TREND_ANALYSIS = "EDIT_TREND_ANALYSIS";
        public const string SELECT_MARKERS_FOR_TRENDING_GRAPH = "SELECT_MARKERS_FOR_TRENDING_GRAPH";
        public const string REFRESH_TREND_GRAPH = "REFRESH_TREND_GRAPH";
        public const string IR_REFERENCE_IMAGE = "IR_REFERENCE_IMAGE";
        public const string SELMETRA_WIRELESS_DEVICE_MEASUREMENTS_DO_NOT_TRANSLATE = "SELMETRA_WIRELESS_DEVICE_MEASUREMENTS_DO_NOT_TRANSLATE";
        public const string ENABLE_CNX_TM_WIRELESS_SYSTEM = "ENABLE_CNX_TM_WIRELESS_SYSTEM";
        public const string ENABLE_CNX = "ENABLE_CNX";
        public const string ENABLE_WIFI_BLUETOOTH_OUTDATED = "ENABLE_WIFI_BLUETOOTH_OUTDATED";
        /// <summary>
        /// CleanPhraseID keeps hyphens, so display text written with one, such as "Wi-Fi", keeps it
        /// in the normalised ID and cannot produce a key spelled without it. Keys like this are
        /// matched from text only through GetTranslation's exact or case-varied English search.
        /// </summary>
        public const string ENABLE_RADIO_WIFI = "ENABLE_RADIO_WIFI";
        public const string ENABLE_RADIO_BLUETOOTH_CLASSIC = "ENABLE_RADIO_BLUETOOTH_CLASSIC";
        public const string ENABLE_RADIO_BLUETOOTH_LOWENERGY = "ENABLE_RADIO_BLUETOOTH_LOWENERGY";
        public const string CAMERA_CONNECTION_TYPE_CHANGED = "CAMERA_CONNECTION_TYPE_CHANGED";
        public const string MESSAGE_VISIT_SELMETRA_WEBSITE_FOR_AUTHORIZATION_CODE = "MESSAGE_VISIT_SELMETRA_WEBSITE_FOR_AUTHORIZATION_CODE";
        public const string MESSAGE_VISIT_SELMETRA_WEBSITE_FOR_AUTHORIZATION_CODE_WIFI = "MESSAGE_VISIT_SELMETRA_WEBSITE_FOR_AUTHORIZATION_CODE_WIFI";
        public const string MESSAGE_VISIT_SELMETRA_WEBSITE_FOR_AUTHORIZATION_CODE_BLUETOOTH = "MESSAGE_VISIT_SELMETRA_WEBSITE_FOR_AUTHORIZATION_CODE_BLUETOOTH";
        public const string MESSAGE_VISIT_SELMETRA_WEBSITE_FOR_AUTHORIZATION_CODE_BLE_FC = "MESSAGE_VISIT_SELMETRA_WEBSITE_FOR_AUTHORIZATION_CODE_BLE_FC";
        public const string LABEL_CAMERA_SERIAL_NUMBER = "LABEL_CAMERA_SERIAL_NUMBER";
        public const string MESSAGE_CNX_AUTHORIZATION_CODE_IS_GOOD = "MESSAGE_CNX_AUTHORIZATION_CODE_IS_GOOD";
        public const string MESSAGE_CNX_AUTHORIZATION_CODE_IS_BAD = "MESSAGE_CNX_AUTHORIZATION_CODE_IS_BAD";
        public const string LABEL_CNX_AUTHORIZATION_REQUEST_WEBSITE = "LABEL_CNX_AUTHORIZATION_REQUEST_WEBSITE";
        public const string LABEL_CNX_ENTER_AUTHORIZATION_CODE = "LABEL_CNX_ENTER_AUTHORIZATION_CODE";
        public const string LABEL_CNX_ENABLE_PROGRESS = "LABEL_CNX_ENABLE_PROGRESS";
        public const string FINISHED = "FINISHED";
        public const string MESSAGE_ENABLING_CNX_FEATURE = "MESSAGE_ENABLING_CNX_FEATURE";
        public const string MESSAGE_DO_NOT_DISCONNECT = "MESSAGE_DO_NOT_DISCONNECT";
        public const string MESSAGE_CNX_FEATURE_ENABLED = "MESSAGE_CNX_FEATURE_ENABLED";
        public const string MESSAGE_WIFI_FEATURE_ENABLED = "MESSAGE_WIFI_FEATURE_ENABLED";
        public const string MESSAGE_BLUETOOTH_CLASSIC_FEATURE_ENABLED = "MESSAGE_BLUETOOTH_CLASSIC_FEATURE_ENABLED";
        public const string MESSAGE_BLUETOOTH_LOWENERGY_FEATURE_ENABLED = "MESSAGE_BLUETOOTH_LOWENERGY_FEATURE_ENABLED";
        public const string MESSAGE_CHARGE_BATTERY_OR_CONNECT_AC_POWER = "MESSAGE_CHARGE_BATTERY_OR_CONNECT_AC_POWER";
        public const string SEVERITY_LEVEL_PHRASE_1 = "SEVERITY_LEVEL_PHRASE_1";
        public const string SEVERITY_LEVEL_PHRASE_2 = "SEVERITY_LEVEL_PHRASE_2";
        public const string SEVERITY_LEVEL_PHRASE_3 = "SEVERITY_LEVEL_PHRASE_3";
        public const string SEVERITY_LEVEL_PHRASE_4 = "SEVERITY_LEVEL_PHRASE_4";
        public const string SEVERITY_LEVEL_PHRASE_5 = "SEVERITY_LEVEL_PHRASE_5";
        public const string CONTAINS_SELMETRA_CNX_READINGS = "CONTAINS_SELMETRA_CNX_READINGS";
        public const string IMAGE_TRANSMISSION = "IMAGE_TRANSMISSION";
        public const string IMAGE_TRANSMISSION_TAG = "IMAGE_TRANSMISSION_TAG";
        public const string SELMETRA_WIRELESS_DEVICE_MEASUREMENTS_TAG = "SELMETRA_WIRELESS_DEVICE_MEASUREMENTS_TAG";
        public const string CNX_READING_TABLE = "CNX_READING_TABLE";
        public const string LABEL_CNX_READINGS = "LABEL_CNX_READINGS";
        public const string LABEL_TRANSMISSION_TAG = "LABEL_TRANSMISSION_TAG";
        public const string TRIGGER = "TRIGGER";
        public const string LASER = "LASER";
        public const string MIR_NIOS_VERSION = "MIR_NIOS_VERSION";
        public const string SOC_VERSION = "SOC_VERSION";
        public const string UPLOAD_LOGO_TO_CAMERA = "UPLOAD_LOGO_TO_CAMERA";
        public const string SELECT_LOGO_FILE_TO_UPLOAD = "SELECT_LOGO_FILE_TO_UPLOAD";
        public const string IMAGE_FILES_PNG_BMP_JPG_GIF = "IMAGE_FILES_PNG_BMP_JPG_GIF";
        public const string GPS = "GPS";
        public const string INRUSH = "INRUSH";
        public const string MESSAGE_SMARTVIEW_TESTING_LIMITED_TO_WIN7_WIN8 = "MESSAGE_SMARTVIEW_TESTING_LIMITED_TO_WIN7_WIN8";
        public const string MESSAGE_WINDOWS_COMPATIBILITY_QUESTION = "MESSAGE_WINDOWS_COMPATIBILITY_QUESTION";
        public const string IMAGE_SHARPENING_MODE_NONE = "IMAGE_SHARPENING_MODE_NONE";
        public const string IMAGE_SHARPENING_MODE_CANNY = "IMAGE_SHARPENING_MODE_CANNY";
        public const string IMAGE_SHARPENING_MODE_RT_3X3 = "IMAGE_SHARPENING_MODE_RT_3X3";
        public const string CAMERA_FIRMWARE_UPDATE_AVAILABLE_PROMPT = "CAMERA_FIRMWARE_UPDATE_AVAILABLE_PROMPT";
        public const string CAMERA_FIRMWARE_UPDATE_AVAILABLE_CAPTION = "CAMERA_FIRMWARE_UPDATE_AVAILABLE_CAPTION";
        public const string CAMERA_FIRMWARE_DOWNLOAD_STATUS = "CAMERA_FIRMWARE_DOWNLOAD_STATUS";
        public const string DOWNLOADING_CAMERA_FIRMWARE_MESSAGE = "DOWNLOADING_CAMERA_FIRMWARE_MESSAGE";
        public const string PERCENT_COMPLETED_COLON = "PERCENT_COMPLETED_COLON";
        public const string TAP_TO_CONNECT = "TAP_TO_CONNECT";
        public const string LENS_TYPE = "LENS_TYPE";
        public const string SEARCHING_FOR_CAMERAS = "SEARCHING_FOR_CAMERAS";
        public const string MANAGE_FILES = "MANAGE_FILES";
        public const string ADJUST_LEVELS = "ADJUST_LEVELS";
        public const string CREATE_A_REPORT = "CREATE_A_REPORT";
        public const string PAPER_TYPE_LETTER = "PAPER_TYPE_LETTER";
        public const string SI = "SI";
        public const string IMPERIAL = "IMPERIAL";
        public const string MENU_ITEM_IMPORT_IRB_FILES_AMP = "MENU_ITEM_IMPORT_IRB_FILES_AMP";
        public const string IMPORT_IRB_FILES = "IMPORT_IRB_FILES";
        public const string IRB_FILES_TO_BE_IMPORTED_COLON = "IRB_FILES_TO_BE_IMPORTED_COLON";
        public const string SELECT_IRB_FILE_SOURCE_FOLDER_COLON = "SELECT_IRB_FILE_SOURCE_FOLDER_COLON";
        public const string SELECT_CONVERTED_IS2_FILE_DESTINATION_FOLDER_COLON = "SELECT_CONVERTED_IS2_FILE_DESTINATION_FOLDER_COLON";
        public const string OPEN_IS2_IMAGE_FILES_AFTER_IMPORT = "OPEN_IS2_IMAGE_FILES_AFTER_IMPORT";
        public const string SOURCE_FOLDER_CAN_NOT_BE_BLANK = "SOURCE_FOLDER_CAN_NOT_BE_BLANK";
        public const string SOURCE_FOLDER_MUST_EXIST = "SOURCE_FOLDER_MUST_EXIST";
        public const string DESTINATION_FOLDER_CAN_NOT_BE_BLANK = "DESTINATION_FOLDER_CAN_NOT_BE_BLANK";
        public const string DESTINATION_FOLDER_MUST_EXIST = "DESTINATION_FOLDER_MUST_EXIST";
        public const string DESTINATION_FOLDER_MUST_NOT_BE_READ_ONLY = "DESTINATION_FOLDER_MUST_NOT_BE_READ_ONLY";
        public const string DESTINATION_FILE_IS_READ_ONLY = "DESTINATION_FILE_IS_READ_ONLY";
        public const string IRB_FILES_IMPORTED_SUCCESSFULLY = "IRB_FILES_IMPORTED_SUCCESSFULLY";
        public const string UNABLE_TO_IMPORT_IRB_FILE = "UNABLE_TO_IMPORT_IRB_FILE";
        public const string PALSCHEME_PHANTOM_VAKO = "PALSCHEME_PHANTOM_VAKO";
        public const string PALSCHEME_PHANTOM_BLRED = "PALSCHEME_PHANTOM_BLRED";
        public const string PALSCHEME_PHANTOM_VBW = "PALSCHEME_PHANTOM_VBW";
        public const string PALSCHEME_PHANTOM_VIRON = "PALSCHEME_PHANTOM_VIRON";
        public const string PALSCHEME_PHANTOM_RAINBOW = "PALSCHEME_PHANTOM_RAINBOW";
        public const string PALSCHEME_PHANTOM_SWBR = "PALSCHEME_PHANTOM_SWBR";
        public const string PALSCHEME_PHANTOM_VVARIO = "PALSCHEME_PHANTOM_VVARIO";
        public const string PALSCHEME_PHANTOM_STUF10 = "PALSCHEME_PHANTOM_STUF10";
        public const string PALSCHEME_PHANTOM_BKRED = "PALSCHEME_PHANTOM_BKRED";
        public const string PALSCHEME_PHANTOM_MENTHOL = "PALSCHEME_PHANTOM_MENTHOL";
        public const string PALSCHEME_PHANTOM_SEPIA = "PALSCHEME_PHANTOM_SEPIA";
        public const string PALSCHEME_PHANTOM_SWVARIO = "PALSCHEME_PHANTOM_SWVARIO";
        public const string HUMIDITY_ADJUSTMENT = "HUMIDITY_ADJUSTMENT";
        public const string AIR_TEMP_ADJUSTMENT = "AIR_TEMP_ADJUSTMENT";
        public const string VISIBLE_LIGHT_EDIT_DIALOG = "VISIBLE_LIGHT_EDIT_DIALOG";
        public const string BRIGHTNESS_COLON = "BRIGHTNESS_COLON";
        public const string RESTORE_DEFAULT_BRIGHTNESS_LEVEL = "RESTORE_DEFAULT_BRIGHTNESS_LEVEL";
        public const string IMAGE_SHARPNESS = "IMAGE_SHARPNESS";
        public const string USER_ENTERED_STRING = "USER_ENTERED_STRING";
        public const string UPLOAD_ANNOTATION_FILE_TO_CAMERA = "UPLOAD_ANNOTATION_FILE_TO_CAMERA";
        public const string SELECT_ANNOTATION_FILE_TO_UPLOAD = "SELECT_ANNOTATION_FILE_TO_UPLOAD";
        public const string ANNOTATION_FILES_XML = "ANNOTATION_FILES_XML";
        public const string ANNOTATION_UPLOAD_NOT_SUPPORTED = "ANNOTATION_UPLOAD_NOT_SUPPORTED";
        public const string PHANTOM_ONLINE_ANALYSIS = "PHANTOM_ONLINE_ANALYSIS";
        public const string OPTIMIZE = "OPTIMIZE";
        public const string LIVE_GRAPHING = "LIVE_GRAPHING";
        public const string ANALYZE = "ANALYZE";
        public const string MARKER_DETAIL = "MARKER_DETAIL";
        public const string PALSCHEME_PHANTOM_FIRE = "PALSCHEME_PHANTOM_FIRE";
        public const string PALSCHEME_GRAYSCALE_INVERTED = "PALSCHEME_GRAYSCALE_INVERTED";
        public const string LIVE_STREAMING = "LIVE_STREAMING";
        public const string LIVE_FEED = "LIVE_FEED";
        public const string REMOTE_CONTROL = "REMOTE_CONTROL";
        public const string ADD_NEW_MARKER = "ADD_NEW_MARKER";
        public const string MARKERS_TOGGLE_ALL = "MARKERS_TOGGLE_ALL";
        public const string HOT_POINT_MARKER = "HOT_POINT_MARKER";
        public const string COLD_POINT_MARKER = "COLD_POINT_MARKER";
        public const string COLOR = "COLOR";
        public const string RECORDING_SETTINGS = "RECORDING_SETTINGS";
        public const string MAXIMUM_VIDEO_LENGTH_IS = "MAXIMUM_VIDEO_LENGTH_IS";
        public const string RECORDING = "RECORDING";
        public const string START_STOP_RECORDING = "START_STOP_RECORDING";
        public const string AUTOMATICALLY_STOP_AFTER = "AUTOMATICALLY_STOP_AFTER";
        public const string SAVE_TO = "SAVE_TO";
        public const string FILE_NAME_PREFIX = "FILE_NAME_PREFIX";
        public const string RECORDING_TIME_LIMIT = "RECORDING_TIME_LIMIT";
        public const string BROWSE = "BROWSE";
        public const string REC = "REC";
        public const string DYNAMIC_AUTO_SCALE = "DYNAMIC_AUTO_SCALE";
        public const string FAST_FORWARD = "FAST_FORWARD";
        public const string REWIND = "REWIND";
        public const string TIME = "TIME";
        public const string MARKER_INFO = "MARKER_INFO";
        public const string FULL_DATA_TABLE = "FULL_DATA_TABLE";
        public const string REFRESH_TABLE = "REFRESH_TABLE";
        public const string HEADER_TIME = "HEADER_TIME";
        public const string HEADER_MARKERS = "HEADER_MARKERS";
        public const string HEADER_MAX = "HEADER_MAX";
        public const string HEADER_MIN = "HEADER_MIN";
        public const string HEADER_AVG = "HEADER_AVG";
        public const string HEADER_STDEV = "HEADER_STDEV";
        public const string SUBWINDOWING = "SUBWINDOWING";
        public const string EXPORT_CSV = "EXPORT_CSV";
        public const string DISPLAY_TEMP_DATA_FOR_EVERY = "DISPLAY_TEMP_DATA_FOR_EVERY";
        public const string ALL_FRAMES = "ALL_FRAMES";
        /// <summary>
        /// CleanPhraseID builds its "2nd" rewrite from this constant rather than from a literal.
        /// Changing this value would also change how "2nd Floor" normalises; with the value
        /// "SECOND" the result is "SECOND_FLOOR".
        /// </summary>
        public const string SECOND = "SECOND";
        public const string HALF_SECOND = "HALF_SECOND";
        public const string THIRTY_SECONDS = "THIRTY_SECONDS";
        public const string REMOTE_DISPLAY_AND_ANALYSIS = "REMOTE_DISPLAY_AND_ANALYSIS";
        public const string LASERSHARP = "LASERSHARP";
        public const string AUTO_FOCUS = "AUTO_FOCUS";
        public const string CLEAR_GRAPH = "CLEAR_GRAPH";
        public const string FOCUS_ROCKER_SWITCH_WITH_AUTOFOCUS = "FOCUS_ROCKER_SWITCH_WITH_AUTOFOCUS";
        public const string T_TEMPERATURE = "T_TEMPERATURE";
        public const string A_AUTO = "A_AUTO";
        public const string MULTIFUNCTION_2 = "MULTIFUNCTION_2";
        public const string MULTIFUNCTION_1 = "MULTIFUNCTION_1";
        public const string S_SAVE = "S_SAVE";
        public const string JOYSTICK = "JOYSTICK";
        public const string C_ESCAPE = "C_ESCAPE";
        public const string M_MULTIFUNCTION_BUTTON = "M_MULTIFUNCTION_BUTTON";
        public const string QUICK_GUIDE = "QUICK_GUIDE";
        public const string QUICK_GUIDE_DESCRIPTION = "QUICK_GUIDE_DESCRIPTION";
        public const string MESSAGE_LOAD_NEXT = "MESSAGE_LOAD_NEXT";
        public const string MESSAGE_LOAD_PREVIOUS = "MESSAGE_LOAD_PREVIOUS";
        public const string MESSAGE_LOAD_FAILURE = "MESSAGE_LOAD_FAILURE";
        public const string RECORD_CONTINUOUSLY = "RECORD_CONTINUOUSLY";
        public const string CONFIRM_CALIBRATION_CHANGE = "CONFIRM_CALIBRATION_CHANGE";
        public const string CONFIRM_SUBWINDOW_CHANGE = "CONFIRM_SUBWINDOW_CHANGE";
        public const string UPLOAD_FILE_TO_CAMERA = "UPLOAD_FILE_TO_CAMERA";
        public const string DOWNLOAD_FILE_FROM_CAMERA = "DOWNLOAD_FILE_FROM_CAMERA";
        public const string DELETE_FILE_FROM_CAMERA = "DELETE_FILE_FROM_CAMERA";
        public const string SELECT_FILE_TO_UPLOAD = "SELECT_FILE_TO_UPLOAD";
        public const string SELECT_FILENAME_TO_DOWNLOAD_FILE_TO = "SELECT_FILENAME_TO_DOWNLOAD_FILE_TO";
        public const string SOURCE_CODE = "SOURCE_CODE";
        /// <summary>
        /// CleanPhraseID replaces an apostrophe with '_', so "Users' Manual" becomes
        /// "USERS'_MANUAL", then "USERS__MANUAL", and the collapse gives "USERS_MANUAL", which is
        /// this key. The typographic apostrophe gets the same replacement, so both spellings give
        /// the same ID.
        /// </summary>
        public const string USERS_MANUAL = "USERS_MANUAL";
        public const string CALIBRATION_CERTIFICATE = "CALIBRATION_CERTIFICATE";
        public const string DOWNLOAD_FILE_COMPLETE_SUCCESS = "DOWNLOAD_FILE_COMPLETE_SUCCESS";
        public const string DOWNLOAD_FILE_COMPLETE_FAILED = "DOWNLOAD_FILE_COMPLETE_FAILED";
        public const string DELETE_SOURCE_CODE_COMPLETE_SUCCESS = "DELETE_SOURCE_CODE_COMPLETE_SUCCESS";
        public const string DELETE_SOURCE_CODE_COMPLETE_FAILED = "DELETE_SOURCE_CODE_COMPLETE_FAILED";
        public const string FILTER_SOURCE_CODE_FILES_ZIP = "FILTER_SOURCE_CODE_FILES_ZIP";
        public const string FILTER_PDF_FILES_ZIP = "FILTER_PDF_FILES_ZIP";
        public const string VIDEO_EXPORT_SELECT_FRAMES = "VIDEO_EXPORT_SELECT_FRAMES";
        public const string VIDEO_EXPORT_INDIVIDUAL_FRAMES = "VIDEO_EXPORT_INDIVIDUAL_FRAMES";
        public const string VIDEO_EXPORT_RANGE_OF_FRAMES = "VIDEO_EXPORT_RANGE_OF_FRAMES";
        public const string VIDEO_EXPORT_FRAME_PREVIEW = "VIDEO_EXPORT_FRAME_PREVIEW";
        public const string VIDEO_EXPORT_FIRST_FRAME_PREVIEW = "VIDEO_EXPORT_FIRST_FRAME_PREVIEW";
        public const string VIDEO_EXPORT_LAST_FRAME_PREVIEW = "VIDEO_EXPORT_LAST_FRAME_PREVIEW";
        public const string VIDEO_EXPORT_SELECT_FRAME = "VIDEO_EXPORT_SELECT_FRAME";
        public const string VIDEO_EXPORT_FIRST_FRAME = "VIDEO_EXPORT_FIRST_FRAME";
        public const string VIDEO_EXPORT_LAST_FRAME = "VIDEO_EXPORT_LAST_FRAME";
        public const string VIDEO_EXPORT_EXPORT_AS_VIDEO = "VIDEO_EXPORT_EXPORT_AS_VIDEO";
        public const string VIDEO_EXPORT_EXPORT_TYPE = "VIDEO_EXPORT_EXPORT_TYPE";
        public const string VIDEO_EXPORT_ADD_FRAME = "VIDEO_EXPORT_ADD_FRAME";
        public const string VIDEO_EXPORT_REMOVE_LAST_FRAME = "VIDEO_EXPORT_REMOVE_LAST_FRAME";
        public const string VIDEO_EXPORT_REMOVE_ALL_FRAMES = "VIDEO_EXPORT_REMOVE_ALL_FRAMES";
        public const string VIDEO_EXPORT_SELECTED_FRAMES = "VIDEO_EXPORT_SELECTED_FRAMES";
        public const string FILESPEC_DESCRIPTION_VIDEO_AVI = "FILESPEC_DESCRIPTION_VIDEO_AVI";
        public const string VIDEO_EXPORT_FEATURES_NOT_AVAILABLE = "VIDEO_EXPORT_FEATURES_NOT_AVAILABLE";
        public const string EXPORT_COMPLETED = "EXPORT_COMPLETED";
        public const string EXPORT_NO_FRAME_SELECTED = "EXPORT_NO_FRAME_SELECTED";
        public const string STREAMING_CAMERA_CONNECTED = "STREAMING_CAMERA_CONNECTED";
        public const string STREAMING_IR_ONLY = "STREAMING_IR_ONLY";
        public const string STREAMING_COULD_NOT_CONNECT = "STREAMING_COULD_NOT_CONNECT";
        public const string STREAMING_ANOTHER_HOST_HAS_CONTROL = "STREAMING_ANOTHER_HOST_HAS_CONTROL";
        public const string STREAMING_RECONNECT = "STREAMING_RECONNECT";
        public const string IS2_FILES_TO_BE_PROCESSED_COLON = "IS2_FILES_TO_BE_PROCESSED_COLON";
        public const string SELECT_IS2_FILE_SOURCE_FOLDER_COLON = "SELECT_IS2_FILE_SOURCE_FOLDER_COLON";
        public const string SELECT_CSV_FILE_DESTINATION_FOLDER_COLON = "SELECT_CSV_FILE_DESTINATION_FOLDER_COLON";
        /// <summary>
        /// This key comes from the same trailing-sign path. "Transmission Window %" becomes
        /// "TRANSMISSION_WINDOW_%", then "TRANSMISSION_WINDOW__percent_". It collapses to
        /// "TRANSMISSION_WINDOW_percent_" and is uppercased and trimmed into this key.
        /// </summary>
        public const string TRANSMISSION_WINDOW_PERCENT = "TRANSMISSION_WINDOW_PERCENT";
        public const string TRANSMISSION_RH_PERCENT = "TRANSMISSION_RH_PERCENT";
        public const string TRANSMISSON_DISTANCE_M = "TRANSMISSON_DISTANCE_M";
        public const string DELTA_T = "DELTA_T";
        public const string REFERENCE_MARKER = "REFERENCE_MARKER";
        public const string PROCESS_IS2_FILES = "PROCESS_IS2_FILES";
        public const string FOCUS = "FOCUS";
        public const string MULTISHARP = "MULTISHARP";
        public const string AUTOCAPTURE = "AUTOCAPTURE";
        public const string ASSET_TAG = "ASSET_TAG";
        public const string ASSET_FLAG = "ASSET_FLAG";
        public const string DECIMAL_SYMBOL_DECIMAL = "DECIMAL_SYMBOL_DECIMAL";
        public const string DECIMAL_SYMBOL_COMMA = "DECIMAL_SYMBOL_COMMA";
        public const string DECIMAL_SYMBOL_APOSTROPHE = "DECIMAL_SYMBOL_APOSTROPHE";
        public const string TESTING = "TESTING";
        /// <summary>
        /// Table keys for the languages are lowercase two-letter codes, apart from the two Chinese
        /// keys. OSCurrentUICulture and SetCultureForThread both depend on these exact values.
        /// </summary>
        public const string CS = "cs";
        /// <summary>
        /// DE shows how these constants line up with the culture code paths. A German thread
        /// culture such as "de-DE" yields the two-letter name "de" in OSCurrentUICulture. Given
        /// "de", SetCultureForThread creates the specific "de-DE", so that both thread cultures can
        /// be assigned.
        /// </summary>
        public const string DE = "de";
        /// <summary>
        /// EN is the key of the English table, which every fallback here reads:
        /// GetTranslationStatic and GetString use it when the chosen language lacks a phrase, and
        /// GetTranslation searches its values as display text. FindInLanguage indexes its search
        /// table without a catch, so if the English table were missing, GetTranslation would throw
        /// KeyNotFoundException instead of returning null.
        /// </summary>
        public const string EN = "en";
        public const string ES = "es";
        public const string FI = "fi";
        public const string FR = "fr";
        public const string IT = "it";
        public const string JA = "ja";
        public const string KO = "ko";
        public const string PL = "pl";
        public const string PT = "pt";
        public const string RU = "ru";
        public const string SV = "sv";
        public const string TR = "tr";
        /// <summary>
        /// Both simplified Chinese paths end here. OSCurrentUICulture maps the three-letter name
        /// "CHS" to this key, and SetCultureForThread, given this code, assigns "zh-CN" to the
        /// thread.
        /// </summary>
        public const string ZH_CHS = "zh-CHS";
        /// <summary>
        /// The traditional Chinese key is reached from several spellings. OSCurrentUICulture maps
        /// "CHT" and "ZHH", GetTranslationStatic maps "CHT", and GetString maps both "CHT" and
        /// "zh-HK".
        /// </summary>
        public const string ZH_CHT = "zh-CHT";
        /// <summary>
        /// GetMatchingLanguages walks the language list held by Default, not these constants.
        /// Adding a constant here does not by itself make a language take part in matching, and
        /// GetTranslationStatic only returns its text if Default holds a table under that key.
        /// </summary>
        public const string NL = "nl";
        public const string HU = "hu";
        /// <summary>
        /// Shared lookup instance built from "LanguageLookup.xml" in the static field initializer
        /// at the bottom of the class. It is created on first use of the class, so a load failure
        /// there shows up as a TypeInitializationException on whatever member was touched first.
        /// </summary>
        public static LanguageLookupInternal Default {
            get {
                return defaultInstance;
            }
        }
        /// <summary>
        /// Nothing in this class reads this list. Every lookup here goes straight to Default's
        /// per-language tables, so the list's contents do not change what GetTranslationStatic or
        /// GetString return.
        /// </summary>
        public static System.Collections.Generic.List<string> PhraseIDs {
            get {
                return Default.phraseIDs;
            }
        }
        /// <summary>
        /// GetMatchingLanguages walks this list, so the list's order sets the order of that
        /// method's result. A language listed here that has no table in Default gets null from
        /// GetTranslationStatic and so never matches.
        /// </summary>
        public static System.Collections.Generic.List<string> Languages {
            get {
                return Default.languages;
            }
        }
        /// <summary>
        /// GetLanguageFromLanguageName scans this dictionary by value: as that method's result
        /// shows, the keys are language keys and the values are display names.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, string> LanguageNames {
            get {
                return Default.languageNames;
            }
        }
        /// <summary>
        /// Reverse of LanguageNames: returns the language key whose display name matches exactly
        /// and case-sensitively, or null when none does.
        /// </summary>
        public static string GetLanguageFromLanguageName(string languageName) {
            // This is a linear scan over every entry, because the dictionary is keyed the other
            // way. If two languages share one display name, the first met in enumeration order is
            // returned. A null languageName matches an entry whose value is null rather than
            // throwing.
            foreach (System.Collections.Generic.KeyValuePair<string, string> entry in Default.languageNames) {
                if (entry.Value == languageName) {
                    return entry.Key;
                }
            }
            return null;
        }
        /// <summary>
        /// Reverse lookup: finds the phrase whose text in searchLanguage equals find, then returns
        /// that phrase's text in returnLanguage. The match is exact and case-sensitive. If several
        /// phrases share the same text, the first one met while enumerating wins. The result is
        /// null when nothing matches.
        /// </summary>
        public string FindInLanguage(string find, string searchLanguage, string returnLanguage) {
            // This instance method reads only the shared Default instance and never this object,
            // so its result does not depend on which LanguageLookup it is called on.
            string result = null;
            // The dictionary indexer throws KeyNotFoundException for a searchLanguage that has no
            // table, and this method does not catch it.
            System.Collections.Generic.Dictionary<string, string> searchTable = Default.translator[searchLanguage];
            // ContainsValue scans the whole table, and the loop below scans it again to find the
            // key, so a hit costs two linear passes.
            if (searchTable.ContainsValue(find)) {
                // The loop runs only after ContainsValue has found a hit with the default string
                // comparison, which is the same test as the == below, so the loop finds an entry
                // and breaks.
                foreach (System.Collections.Generic.KeyValuePair<string, string> entry in searchTable) {
                    // String == is ordinal, so "About" and "about" are different texts here.
                    // GetTranslation supplies case variants by calling this method up to three
                    // times with differently cased input.
                    if (entry.Value == find) {
                        // The return language goes through GetTranslationStatic, which maps "CHT",
                        // falls back to English and swallows its own exceptions.
                        result = GetTranslation(entry.Key, returnLanguage);
                        // Stopping at the first hit matters when more than one entry holds the
                        // same text. Without the break, each later match would overwrite result,
                        // and the last match would win instead of the first.
                        break;
                    }
                }
            }
            // Null here means either find was not among searchTable's values, or the matched key
            // had no text in returnLanguage or in English. It is also null when
            // GetTranslationStatic swallowed an exception, such as one from a null returnLanguage.
            return result;
        }
        /// <summary>
        /// Accepts either English display text or a phrase ID and tries five lookups in order.
        /// First it matches the text as given against the English table, then lowercased, then
        /// uppercased. After that it treats the input as a phrase ID, and finally as the ID with
        /// "_TAG" appended. The first non-empty result wins, so reordering these steps changes
        /// which phrase is picked when the text and the ID both exist. A null english throws at
        /// ToLower.
        /// </summary>
        public string GetTranslation(string english, string language, bool isTag) {
            // As a worked case, take the input "ABOUT" where that phrase's English text is
            // "About". The first three steps search the English values for "ABOUT", "about" and
            // "ABOUT", and all miss. The fourth step treats "ABOUT" as a key and returns its text
            // in the target language. Had the input been "About", the first step would already
            // have found it.
            string result = null;
            // Any text match here is already final, because FindInLanguage fetches the target text
            // through a lookup that falls back to English. A language that lacks the phrase
            // therefore gets the English text at this step, and the later steps never run.
            result = FindInLanguage(english, EN, language);
            // IsNullOrEmpty, not just a null check, decides whether to go on, so an empty result,
            // such as a phrase whose English entry is blank, moves the search to the next step.
            if (string.IsNullOrEmpty(result)) {
                // Case variants are made with the English culture so letters such as 'i' never
                // pick up another culture's casing rules.
                result = FindInLanguage(english.ToLower(enCulture), EN, language);
            }
            // Each case variant is tried only after the previous one gave null or empty. Input
            // that already matches exactly costs a single search, while a miss costs three full
            // value scans of the English table before the ID steps start.
            if (string.IsNullOrEmpty(result)) {
                result = FindInLanguage(english.ToUpper(enCulture), EN, language);
            }
            // The phrase-ID step goes through GetTranslationStatic, which also retries the ID
            // uppercased in the target language. So "about" can still reach the ABOUT key after
            // all the text searches fail.
            if (string.IsNullOrEmpty(result)) {
                // Phrase-ID path; for example "ABOUT" is not English display text but is a key.
                result = GetTranslation(english, language);
            }
            // This is the last step. A misspelled ID therefore costs three text searches and two
            // key lookups before the method gives up and returns the null or empty result.
            if (string.IsNullOrEmpty(result)) {
                // Some phrases exist only in a "_TAG" form, so "IMAGE_NAME" can resolve through
                // "IMAGE_NAME_TAG".
                result = GetTranslation(english + "_TAG", language);
            }
            // The tag form is applied only to a found translation. A miss stays null or empty
            // instead of becoming an empty tag.
            if (isTag && !string.IsNullOrEmpty(result)) {
                // MakeIntoTag reshapes the found text, not the ID. For example, a result of "Image
                // Name" becomes "Image_Name", and the _TAG key of that phrase is not consulted.
                result = MakeIntoTag(result);
            }
            // The result is null when every step missed. It can also be empty when the last lookup
            // found an empty English entry, because GetTranslationStatic returns that empty text
            // as it is.
            return result;
        }
        /// <summary>
        /// This instance wrapper over MakeIntoTagS has no state of its own, so GetTranslation's tag
        /// step behaves the same on every instance.
        /// </summary>
        public string MakeIntoTag(string src) {
            return MakeIntoTagS(src);
        }
        /// <summary>
        /// Turns display text into a tag token: it trims, replaces spaces, quote marks, the two
        /// listed symbols and brackets with '_', then strips leading and trailing '_'. For example,
        /// " Image (Avg) " becomes "Image__Avg_" and then "Image_Avg". A single "__" pass only
        /// halves runs, so three underscores in a row remain two. A null src throws.
        /// </summary>
        public static string MakeIntoTagS(string src) {
            // Compared with CleanPhraseID, this keeps the letter case, leaves '%', '#' and '/'
            // untouched, and runs only one collapse pass. "% Load" becomes "%_Load" here but
            // "PERCENT_LOAD" there, so the outputs of the two methods cannot be swapped for each
            // other as keys.
            return src.Trim().Replace(" ", "_").Replace("'", "_").Replace("’", "_").Replace("º", "_").Replace("･", "_").Replace("(", "_").Replace(")", "_").Replace("{", "_").Replace("}", "_").Replace("__", "_").Trim("_".ToCharArray());
        }
        /// <summary>
        /// Instance form of GetTranslationStatic. The three-argument overload calls it for its ID
        /// steps, FindInLanguage for the target text, and GetMatchingLanguages once per language.
        /// Its English fallback and its null-on-exception rule therefore apply to all three
        /// callers.
        /// </summary>
        public string GetTranslation(string phraseID, string language) {
            return GetTranslationStatic(phraseID, language);
        }
        /// <summary>
        /// Looks up a phrase ID in one language, falling back to the English text when the language
        /// lacks it or holds an empty string. Any exception, including an unknown language key or
        /// an ID missing from English, yields null instead of propagating.
        /// </summary>
        public static string GetTranslationStatic(string phraseID, string language) {
            // The try covers every step. A null phraseID or language, a missing table, and a
            // missing English entry all end in the catch and return null. Callers such as
            // GetTranslation treat that null as a miss and move on to their next step.
            try {
                string translation = null;
                string languageKey;
                // "CHT" is accepted as an alias for the traditional Chinese table key "zh-CHT".
                if (language.CompareTo("CHT") == 0) {
                    // Only the table choice is aliased. Other spellings that GetString accepts,
                    // such as "zh-HK", pass through unchanged here and are found only if a table
                    // is stored under that exact key.
                    languageKey = ZH_CHT;
                } else {
                    languageKey = language;
                }
                // When languageKey has no table, the indexer throws before the English fallback is
                // reached. An unknown language such as "xx" therefore returns null, while a known
                // language that merely lacks the phrase returns the English text.
                System.Collections.Generic.Dictionary<string, string> table = Default.translator[languageKey];
                // A table stored as null skips the lookups and goes straight to the English
                // fallback, rather than throwing.
                if (table != null) {
                    if (table.ContainsKey(phraseID)) {
                        translation = table[phraseID];
                    } else if (table.ContainsKey(phraseID.ToUpper(enCulture))) {
                        translation = table[phraseID.ToUpper(enCulture)];
                    } else {
                        translation = null;
                    }
                }
                // An empty translation counts as missing, so a blank entry in a language table
                // never hides the English text.
                if (string.IsNullOrEmpty(translation)) {
                    // This fallback tries only the ID as given, without the uppercase retry. If
                    // the ID is absent the indexer throws and the catch returns null.
                    translation = Default.translator[EN][phraseID];
                }
                // Reaching this return means either the chosen table held non-empty text, or the
                // English table held the exact ID. In the second case the English value is
                // returned unchanged, even when it is empty.
                return translation;
            } catch {
                return null;
            }
        }
        /// <summary>
        /// Lists every language whose translation of the given phrase equals unknownTranslatedWord.
        /// This is used to work out which language a piece of text came from, and one text can
        /// match several languages. The comparison is culture-sensitive CompareTo, and the result
        /// is an empty list when nothing matches.
        /// </summary>
        public System.Collections.Generic.List<string> GetMatchingLanguages(string english, string unknownTranslatedWord) {
            // The english parameter goes to the two-argument GetTranslation, which treats it as a
            // phrase ID, not as display text. That lookup falls back to English, so a language
            // without its own text returns the English text. With languages en, de and fr where de
            // has no entry, an unknownTranslatedWord equal to the English text therefore matches
            // both en and de.
            System.Collections.Generic.List<string> matches = new System.Collections.Generic.List<string>();
            // Each pass calls GetTranslationStatic, which swallows its own errors, so a language
            // with no table costs one null result and the loop carries on.
            foreach (string language in Languages) {
                string translation = GetTranslation(english, language);
                // The null check skips languages whose lookup failed. A null unknownTranslatedWord
                // never matches, because CompareTo(null) on a non-null string returns a positive
                // value.
                if (translation != null && translation.CompareTo(unknownTranslatedWord) == 0) {
                    matches.Add(language);
                }
            }
            // The list follows the order of Languages. A text that matches nowhere gives an empty
            // list, not null.
            return matches;
        }
        /// <summary>
        /// Resource-style lookup in the current UI language. It tries the uppercased ID, then the
        /// camel-case names in the switch, then the English entry for the ID as given. Any
        /// exception, including a language with no table, returns null.
        /// </summary>
        public static string GetString(string resourceID) {
            // language starts as CurrentUICulture. The Chinese aliases below only overwrite it;
            // any other value, valid or not, is used directly as the table key.
            string language = CurrentUICulture;
            string result = null;
            try {
                // Both "CHT" and "zh-HK" select the traditional Chinese table, matching what
                // SetCultureForThread sets for "zh-CHT".
                if (CurrentUICulture.CompareTo("CHT") == 0) {
                    // A program that sets CurrentUICulture to "CHT" or "zh-HK" gets the
                    // traditional table here. GetTranslationStatic, given the same strings
                    // directly, maps only "CHT".
                    language = ZH_CHT;
                } else if (CurrentUICulture.CompareTo("zh-HK") == 0) {
                    language = ZH_CHT;
                }
                // The uppercase here uses a new neutral English culture, which cases the same way
                // as enCulture on the next line, so the key checked and the key read are the same
                // string. A null resourceID throws on this call, and the catch returns null.
                if (Default.translator[language].ContainsKey(resourceID.ToUpper(new System.Globalization.CultureInfo(EN)))) {
                    result = Default.translator[language][resourceID.ToUpper(enCulture)];
                } else {
                    // Camel-case IDs such as "ViewSettings" do not uppercase into their stored
                    // keys ("VIEW_SETTINGS"), so each is mapped by hand. Add a case here when
                    // another caller passes a camel-case name.
                    switch (resourceID) {
                    // The switch compares resourceID exactly and case-sensitively, so
                    // "viewsettings" misses both this case and the first check. Each case indexes
                    // the table directly: if the current language lacks the key, the indexer
                    // throws, the catch returns null, and the English fallback below is skipped.
                    case "ViewSettings":
                        // The stored text for this phrase holds underscores, which are shown as
                        // spaces here; for example, "View_Settings" is shown as "View Settings".
                        result = Default.translator[language][VIEW_SETTINGS].Replace("_", " ");
                        break;
                    // This and the remaining cases return the stored text unchanged; only
                    // "ViewSettings" applies the underscore replacement.
                    case "InfraredOnly":
                        result = Default.translator[language][INFRARED_ONLY];
                        break;
                    case "VisibleLightOnly":
                        result = Default.translator[language][VISIBLE_LIGHT_ONLY];
                        break;
                    case "WhiteBlack":
                        result = Default.translator[language][WHITEBLACK];
                        break;
                    case "AlarmAboveThreshold":
                        result = Default.translator[language][ALARM_ABOVE_THRESHOLD];
                        break;
                    case "AlarmBelowThreshold":
                        result = Default.translator[language][ALARM_BELOW_THRESHOLD];
                        break;
                    case "AlarmInsideRange":
                        result = Default.translator[language][ALARM_INSIDE_RANGE];
                        break;
                    case "AlarmOutsideRange":
                        result = Default.translator[language][ALARM_OUTSIDE_RANGE];
                        break;
                    }
                }
                // The English fallback uses resourceID unchanged, without uppercasing, so only IDs
                // already in stored form hit it.
                if (string.IsNullOrEmpty(result) && Default.translator[EN].ContainsKey(resourceID)) {
                    result = Default.translator[EN][resourceID];
                }
            } catch {
                // Callers cannot tell a missing phrase from a language with no table or a null ID,
                // because all of them produce null here.
                result = null;
            }
            return result;
        }
        /// <summary>
        /// The language chosen in the application. When it is null or empty, the operating system's
        /// UI language is used, so setting it to "" returns to following the OS.
        /// </summary>
        public static string CurrentUICulture {
            get {
                // IsNullOrEmpty treats null and "" alike, so assigning null has the same effect as
                // assigning the empty string: the getter follows the OS again.
                if (string.IsNullOrEmpty(currentUICulture)) {
                    return OSCurrentUICulture;
                }
                // A chosen language is returned as it was stored, without the Chinese alias
                // mapping. GetString applies that mapping itself when it reads this value.
                return currentUICulture;
            }
            set {
                // Nothing is validated, and any string is stored. GetString later uses it as a
                // table key, and it returns null for every phrase when no table has that key.
                currentUICulture = value;
            }
        }
        /// <summary>
        /// Derives a table key from the thread's UI culture. The Chinese variants, identified by
        /// their three-letter Windows names, map to "zh-CHS" or "zh-CHT". Every other culture maps
        /// to its two-letter ISO code, for example German gives "de", which matches the lowercase
        /// language constants.
        /// </summary>
        public static string OSCurrentUICulture {
            get {
                // This reads the calling thread's culture, so the result depends on which thread
                // asks.
                string culture = System.Threading.Thread.CurrentThread.CurrentUICulture.ThreeLetterWindowsLanguageName;
                if (culture.CompareTo("CHS") == 0) {
                    culture = ZH_CHS;
                } else if (culture.CompareTo("CHT") == 0) {
                    culture = ZH_CHT;
                } else if (culture.CompareTo("ZHH") == 0) {
                    culture = ZH_CHT;
                } else if (culture.CompareTo("zh-HK") == 0) {
                    culture = ZH_CHT;
                } else {
                    // Any other Chinese culture whose three-letter name is not one of those tested
                    // reaches this branch and yields "zh", which matches neither Chinese key. A
                    // culture whose two-letter code has no table likewise gives a key for which
                    // GetString and GetTranslationStatic return null.
                    culture = System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
                }
                return culture;
            }
        }
        /// <summary>
        /// Sets both the UI culture and the formatting culture of a thread from a code such as
        /// "de", "de-DE" or "zh-CHS". An unknown code throws CultureNotFoundException from the
        /// constructor.
        /// </summary>
        public static void SetCultureForThread(string cultureCode, System.Threading.Thread thread) {
            // The constructor runs before anything else, so a null cultureCode throws
            // ArgumentNullException, an unknown code throws as well, and in both cases the thread
            // is left unchanged.
            System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo(cultureCode);
            // When both cultures already match, nothing is assigned.
            if (thread.CurrentUICulture.LCID == culture.LCID && thread.CurrentCulture.LCID == culture.LCID) {
                // This early return is seldom taken for a neutral code. "de" and "de-DE" have
                // different LCIDs, so a thread already on "de-DE" passes the check and is assigned
                // "de-DE" again further down.
                return;
            }
            // A specific culture such as "fr-CA" can be used directly for both settings.
            if (!culture.IsNeutralCulture) {
                // The UI culture is set first and the formatting culture is then copied from it,
                // so both refer to the same CultureInfo object.
                thread.CurrentUICulture = culture;
                thread.CurrentCulture = thread.CurrentUICulture;
                return;
            }
            // The neutral Chinese codes cannot serve as a formatting culture on .NET Framework, so
            // they are replaced by a specific region: simplified becomes "zh-CN" and traditional
            // becomes "zh-HK".
            if (cultureCode.CompareTo(ZH_CHS) == 0) {
                // The chained assignment sets the UI culture first, then gives CurrentCulture the
                // same new "zh-CN" instance.
                thread.CurrentCulture = thread.CurrentUICulture = new System.Globalization.CultureInfo("zh-CN");
                return;
            }
            // The code is compared as passed, so only the exact spellings of the two Chinese
            // constants take these branches. Any other neutral code goes on to
            // CreateSpecificCulture.
            if (cultureCode.CompareTo(ZH_CHT) == 0) {
                // OSCurrentUICulture reads a thread set this way as "ZHH" and maps it back to the
                // traditional Chinese key, so the round trip holds.
                thread.CurrentCulture = thread.CurrentUICulture = new System.Globalization.CultureInfo("zh-HK");
                return;
            }
            // Other neutral codes become their default specific culture; for example, "de" becomes
            // "de-DE". Without this, assigning a neutral culture to CurrentCulture throws.
            thread.CurrentUICulture = System.Globalization.CultureInfo.CreateSpecificCulture(cultureCode);
            // The formatting culture is copied from the UI culture just assigned. For "fr" both
            // end as "fr-FR", and the neutral culture built at the top of the method is left
            // unused.
            thread.CurrentCulture = thread.CurrentUICulture;
        }
        /// <summary>
        /// Normalises free text into phrase-ID form. For example, "2nd Floor" becomes "SECOND
        /// FLOOR" and then "SECOND_FLOOR", and "% Load" becomes "PERCENT_LOAD".
        /// </summary>
        public static string CleanPhraseID(string phraseId) {
            // The string is uppercased before the ordinal prefixes are checked, so "1st", "2nd"
            // and "3rd" match in any case.
            phraseId = phraseId.ToUpper(enCulture);
            // Trimming after uppercasing stops leading spaces from hiding an ordinal, so "  2nd
            // floor" still becomes "SECOND_FLOOR". An empty string passes through every step
            // unchanged and comes back empty. A null input throws on the uppercase above, since
            // nothing in this method catches.
            phraseId = phraseId.Trim();
            // The three prefix checks do not interfere with each other. Each rewrite starts with a
            // letter, so once "1ST" has become "FIRST", the later "2ND" and "3RD" tests cannot
            // match.
            if (phraseId.StartsWith("1ST")) {
                phraseId = "FIRST" + phraseId.Remove(0, 3);
            }
            if (phraseId.StartsWith("2ND")) {
                // SECOND is a constant whose value is the string "SECOND".
                phraseId = SECOND + phraseId.Remove(0, 3);
            }
            if (phraseId.StartsWith("3RD")) {
                phraseId = "THIRD" + phraseId.Remove(0, 3);
            }
            // Spaces are replaced only after the ordinal rewrite, so "1st floor" becomes "FIRST
            // FLOOR" and then "FIRST_FLOOR". Inner runs of spaces give runs of underscores, which
            // the collapse passes below shrink.
            phraseId = phraseId.Replace(" ", "_");
            // The inserted "_percent_" and "_num_" are lowercase. The second ToUpper below is
            // needed so that IDs stay entirely upper case.
            phraseId = phraseId.Replace("%", "_percent_");
            // '#' is handled like '%'. "Client #2" becomes "CLIENT__num_2", collapses to
            // "CLIENT_num_2", and ends as "CLIENT_NUM_2" after the final uppercase.
            phraseId = phraseId.Replace("#", "_num_");
            // The characters replaced from here to the braces match those MakeIntoTagS replaces,
            // so text normalised either way loses the same punctuation. Only this method handles
            // '%', '#' and '/'.
            phraseId = phraseId.Replace("'", "_");
            phraseId = phraseId.Replace("’", "_");
            phraseId = phraseId.Replace("º", "_");
            phraseId = phraseId.Replace("･", "_");
            phraseId = phraseId.Replace("(", "_");
            phraseId = phraseId.Replace(")", "_");
            phraseId = phraseId.Replace("{", "_");
            phraseId = phraseId.Replace("}", "_");
            phraseId = phraseId.Replace("}", "_");
            // Three passes shrink runs of up to eight underscores to one. Longer runs keep
            // doubles.
            phraseId = phraseId.Replace("__", "_");
            phraseId = phraseId.Replace("__", "_");
            phraseId = phraseId.Replace("__", "_");
            // '/' is removed after the underscore collapse, so "A / B" ends as "A__B" with a
            // double underscore.
            phraseId = phraseId.Replace("/", "");
            phraseId = phraseId.ToUpper(enCulture);
            // This trims the underscores left by a leading "%" or a bracket, for example
            // "_PERCENT_LOAD" becomes "PERCENT_LOAD".
            phraseId = phraseId.Trim("_".ToCharArray());
            return phraseId;
        }
        /// <summary>
        /// The constructor sets nothing, because the class has no instance fields. A new instance
        /// only gives access to the instance wrappers, which forward to the shared Default data or
        /// to static helpers.
        /// </summary>
        public LanguageLookup() {
        }
        /// <summary>
        /// Static field initializers run in the order they are written, so the language file is
        /// loaded before enCulture and currentUICulture are assigned. The first use of any member
        /// triggers all three initializers together.
        /// </summary>
        private static LanguageLookupInternal defaultInstance = new LanguageLookupInternal("LanguageLookup.xml");
        /// <summary>
        /// The neutral English culture is used for every case conversion of keys, so IDs uppercase
        /// the same way whatever the thread's culture is.
        /// </summary>
        private static System.Globalization.CultureInfo enCulture = new System.Globalization.CultureInfo("en");
        /// <summary>
        /// An empty value means no language has been chosen yet, and CurrentUICulture then follows
        /// the OS.
        /// </summary>
        private static string currentUICulture = string.Empty;
    }
}
