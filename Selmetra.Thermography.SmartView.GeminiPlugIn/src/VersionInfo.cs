/*
 * Holds a three-part version number and compares two of them. New either takes the numbers
 * directly or splits a dotted string into up to three short fields. Strings containing a comma or
 * PLT, or with more than three dot-separated parts, keep only their text. Compare returns -1 when
 * the first argument is higher, 0 when they are equal and 1 otherwise, which orders newest first.
 */
using System.Linq;
using System;

namespace Selmetra.Thermography.SmartView.GeminiPlugIn
{
  public class VersionInfo
  {
    private short _major;
    private short _mid;
    private short _minor;
    /// <summary>
    /// True once numeric fields are set; Compare uses it to choose between numeric and text
    /// comparison.
    /// </summary>
    private bool _verionNumbersKnown = false;

    public short Major
    {
      get { return _major; }
    }
    public short Mid
    {
      get { return _mid; }
    }
    public short Minor
    {
      get { return _minor; }
    }

    /// <summary>
    /// Stays empty for the numeric New overload, which the text branch of Compare relies on.
    /// </summary>
    private String _versionString = String.Empty;

    protected VersionInfo()
    {
    }

    public static VersionInfo New(short major, short mid, short minor)
    {
      return new VersionInfo()
      { _major = major, _mid = mid, _minor = minor, _verionNumbersKnown = true };
    }
    public static VersionInfo New(String compositeHexValue)
    {
      VersionInfo result = new VersionInfo();
      result._versionString = compositeHexValue;

      // E.g. "2.10.3" gives 2, 10 and 3, while "2.x" gives 2, 0 and 0, because a failed TryParse
      // leaves 0; the result still counts as numeric.
      if (!compositeHexValue.Contains(",") && !compositeHexValue.Contains("PLT"))
      {
        String[] versionFields = null;
        try
        {
          versionFields = compositeHexValue.Split('.');
        } catch {}

        if (versionFields.Length > 0 && versionFields.Length <= 3)
        {
          short major = 0, mid = 0, minor = 0;

          if (versionFields.Length > 0)
          {
            short.TryParse(versionFields[0], out major);
          }
          if (versionFields.Length > 1)
          {
            short.TryParse(versionFields[1], out mid);
          }
          if (versionFields.Length > 2)
          {
            short.TryParse(versionFields[2], out minor);
          }
          result._major = major;
          result._mid = mid;
          result._minor = minor;
          result._verionNumbersKnown = true;
        }
      }
      return result;
    }

    public static int Compare(VersionInfo v1, VersionInfo v2)
    {
      // A numeric version sorts before a text-only one. 1 is also returned when either string is
      // empty.
      int result = 1;
      // Fields are compared major first, e.g. 2.10.0 against 2.9.5 returns -1 because the mid
      // fields decide.
      if (v1._verionNumbersKnown && v2._verionNumbersKnown)
      {
        if (v1.Major > v2.Major)
        {
          result = -1;
        }
        else if (v1.Major == v2.Major)
        {
          if (v1.Mid > v2.Mid)
          {
            result = -1;
          }
          else if (v1.Mid == v2.Mid)
          {
            if (v1.Minor > v2.Minor)
            {
              result = -1;
            }
            else if (v1.Minor == v2.Minor)
            {
              result = 0;
            }
          }
        }
      }
      else if (v1._verionNumbersKnown != v2._verionNumbersKnown)
      {
        result = v1._verionNumbersKnown ? -1 : 1;
      }
      else if (v1._versionString != String.Empty && v2._versionString != String.Empty)
      {
        // When both versions are text-only, String.Compare orders the raw strings by the current
        // culture.
        result = String.Compare(v1._versionString, v2._versionString);
      }
      return result;
    }
  }
}
