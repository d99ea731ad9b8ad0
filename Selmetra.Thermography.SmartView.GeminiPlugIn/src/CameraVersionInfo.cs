/*
 * Wraps a caller-supplied map of component names to version strings and offers lookups for five
 * fixed keys. Each lookup returns null when the map is null or lacks its key; otherwise
 * VersionInfo.New parses the stored string again on every read. ToString lists each entry as "key
 * : value" on its own line.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Selmetra.Thermography.SmartView.GeminiPlugIn
{
  public class CameraVersionInfo
  {
    private Dictionary<String, String> _versions;

    protected CameraVersionInfo()
    {
    }
      
    /// <summary>
    /// Stores the given dictionary reference, not a copy, so later changes the caller makes to it
    /// show through the lookups.
    /// </summary>
    public static CameraVersionInfo New(Dictionary<String,String> versions)
    {
      return new CameraVersionInfo()
      {
       _versions = versions
      };
    }

    public Dictionary<String,String> Versions
    {
      get{return _versions;}
      set{_versions = value;}
    }

    public override string ToString()
    {
      StringBuilder result = new StringBuilder();
      // Unlike the lookups, ToString has no null check, so a null map throws here.
      foreach (String key in _versions.Keys)
      {
        result.AppendFormat("{0} : {1}", key, _versions[key]);
        result.AppendLine();
      }
      return result.ToString();
    }

    public VersionInfo SOCVersion
    {
      get
      {
        if (_versions != null)
        {
          // The key is matched with the dictionary's own comparer, which is case-sensitive unless
          // the caller built the map with a different one.
          String key = "SOC";
          if (_versions.ContainsKey(key))
          {
            return VersionInfo.New(_versions[key]);
          }
        }
        return null;
      }
    }

    public VersionInfo VideoFPGAVersion
    {
      get
      {
        if (_versions != null)
        {
          String key = "VIDEO FPGA";
          if (_versions.ContainsKey(key))
          {
            return VersionInfo.New(_versions[key]);
          }
        }
        return null;
      }
    }
    public VersionInfo EngineFPGAVersion
    {
      get
      {
        if (_versions != null)
        {
          String key = "ENGINE FPGA";
          if (_versions.ContainsKey(key))
          {
            return VersionInfo.New(_versions[key]);
          }
        }
        return null;
      }
    }
    public VersionInfo EngineNIOSVersion
    {
      get
      {
        if (_versions != null)
        {
          String key = "ENGINE NIOS";
          if (_versions.ContainsKey(key))
          {
            return VersionInfo.New(_versions[key]);
          }
        }
        return null;
      }
    }
    public VersionInfo VLIB_FPGA_Version
    {
      get
      {
        if (_versions != null)
        {
          String key = "VLIB FPGA";
          if (_versions.ContainsKey(key))
          {
            return VersionInfo.New(_versions[key]);
          }
        }
        return null;
      }
    }
  }
}
