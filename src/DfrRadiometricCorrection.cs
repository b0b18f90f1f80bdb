using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UltraCam.DragonFly.Managed;

namespace Microsoft.UltraCam.Dfr.Managed
{
  /// <summary>
  /// Radiometric Correction object for the DFR file
  /// </summary>
  public class DfrRadiometricCorrection : ICloneable
  {
    /// <summary>
    /// Common settings
    /// </summary>
    public DfrSettingsMaster MasterSettings;
    /// <summary>
    /// Per-Channel settings
    /// </summary>
    public Dictionary<DfRadiometry.Usage, DfrSettingsChannel> ChannelSettings;
    /// <summary>
    /// Use MBC as per master settings
    /// </summary>
    public bool UseMbc;
    /// <summary>
    /// Use Exposure Haze correction without MBC.
    /// </summary>
    public bool UseExpHazeWithoutMbc;

    /// <summary>
    /// Constructor
    /// </summary>
    public DfrRadiometricCorrection()
    {
      MasterSettings = new DfrSettingsMaster();
      ChannelSettings = new Dictionary<DfRadiometry.Usage, DfrSettingsChannel>();
    }

    /// <summary>
    /// Reset radiometric correction
    /// </summary>
    /// <param name="gamma">reset gamma</param>
    /// <param name="curve">reset curve</param>
    /// <param name="levels">reset levels</param>
    public void Reset(bool gamma = true, bool curve = true, bool levels = true)
    {
      // Only master gamma, curve and levels are reset here. Master MBC is left unchanged.
      if (gamma)
        MasterSettings.Gamma = new Gamma();
      if (curve)
        MasterSettings.Curve = new Curve();
      if (levels)
        MasterSettings.Levels = new Levels();
      foreach (var v in ChannelSettings)
      {
        if (gamma)
          v.Value.Gamma = new Gamma();
        if (curve)
          v.Value.Curve = new Curve();
        if (levels)
          v.Value.Levels = new Levels();
        // Channel MBC is always cleared, regardless of the flags.
        v.Value.MBC = new MBC();
      }
    }

    /// <summary>
    /// Copies one radiometric correction object to another
    /// </summary>
    /// <param name="obj">target object</param>
    /// <param name="gamma">copy gamma</param>
    /// <param name="curve">copy curve</param>
    /// <param name="levels">copy levels</param>
    public void Copy(ref DfrRadiometricCorrection obj, bool gamma = true, bool curve = true, bool levels = true)
    {
      // When the channel counts differ, nothing is copied and no error is raised.
      if (obj.ChannelSettings.Count != ChannelSettings.Count)
        return;
      if (gamma)
        obj.MasterSettings.Gamma = (Gamma)MasterSettings.Gamma.Clone();
      if (curve)
        obj.MasterSettings.Curve = (Curve)MasterSettings.Curve.Clone();
      if (levels)
        obj.MasterSettings.Levels = (Levels)MasterSettings.Levels.Clone();
      var i = 0;
      // Channels are matched by enumeration position, not by usage key, so both dictionaries must
      // list their channels in the same order.
      foreach (var channel in ChannelSettings)
      {
        if (gamma)
          obj.ChannelSettings.ElementAt(i).Value.Gamma = (Gamma)channel.Value.Gamma.Clone();
        if (curve)
          obj.ChannelSettings.ElementAt(i).Value.Curve = (Curve)channel.Value.Curve.Clone();
        if (levels)
          obj.ChannelSettings.ElementAt(i).Value.Levels = (Levels)channel.Value.Levels.Clone();
        obj.ChannelSettings.ElementAt(i).Value.MBC = new MBC();
        i++;
      }
    }

    #region ToString

    /// <summary>
    /// ToString
    /// </summary>
    /// <returns>text representation</returns>
    public override string ToString()
    {
      string emissionChannelsStr = "";
      if (this.ChannelSettings != null)
      {
        foreach (var kvP in this.ChannelSettings)
        {
          emissionChannelsStr += kvP.Key.ToString() + ": " + kvP.Value.ToString();
        }
      }
      return string.Format("DfrRadCorr:\n MasterSettings       :  {0}\n ChannelSettings      : {1}\n Use MBC              : {2}\n Use ExpHazeWithoutMBC: {3}\n", this.MasterSettings.ToString(), emissionChannelsStr, this.UseMbc.ToString(), this.UseExpHazeWithoutMbc.ToString());
    }

    #endregion

    #region Clone

    /// <summary>
    /// Clone object
    /// </summary>
    /// <returns>the copy</returns>
    public object Clone()
    {
      // The constructor already creates empty settings. The master settings are replaced below and
      // the channels are added as clones.
      var clone = new DfrRadiometricCorrection();
      clone.MasterSettings = (DfrSettingsMaster)this.MasterSettings.Clone();
      foreach (var channel in ChannelSettings)
      {
        var set = (DfrSettingsChannel)channel.Value.Clone();
        clone.ChannelSettings.Add(channel.Key, set);
      }
      clone.UseMbc = this.UseMbc;
      clone.UseExpHazeWithoutMbc = this.UseExpHazeWithoutMbc;
      return clone;
    }

    #endregion

  }




}
