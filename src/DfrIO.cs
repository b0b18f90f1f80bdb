/*
 * Converts a DfrFile to and from a binary layout of blocks, each starting with a size-prefixed
 * key/value header. Writing lays down a main header with placeholder block addresses, then the
 * meta block, a reserved address table, an optional global correction, the shots and the per-image
 * corrections, and an end marker. It then seeks back to fill the header and the address table with
 * the stream positions it recorded along the way. Reading follows the header's addresses and
 * merges every block header into one dictionary. It then links each image to its shot and
 * correction by matching stored addresses against the positions where those records were read. The
 * major version of the file being read is kept in static fields that the settings readers check to
 * skip parts older files lack, so it must be set before any block is parsed.
 */
using Microsoft.UltraCam.Aerial.Managed;
using Microsoft.UltraCam.DragonFly.Managed;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Microsoft.UltraCam.Dfr.Managed
{
  /// <summary>
  /// Input and output for the Dfr file format.
  /// </summary>
  public static partial class DfrIO
  {
    #region Types
    /// <summary>
    /// The file format major version.
    /// </summary>
    private static readonly uint FILEVERSION_MAJOR = 3;
    /// <summary>
    /// The file format minor version
    /// </summary>
    private static readonly uint FILEVERSION_MINOR = 0;

    /// <summary>
    /// The version information of the file last read. It is needed to read the
    /// version dependent parts of the radiometric corrections.
    /// </summary>
    private static uint m_ReadFileVersionMajor = 0;
    /// <summary>
    /// Minor version of the last file read; the block readers only branch on the major, and this
    /// value appears only in the unsupported-version message.
    /// </summary>
    private static uint m_ReadFileVersionMinor = 0;

    private const string SIGN_KEY = "@SIGN";
    private const uint SIGN_VALUE = 1297236292u;
    /// <summary>
    /// Written as a uint right after the last correction record; FILE_SIZE is taken after it, so
    /// the marker counts toward the stored length.
    /// </summary>
    private const uint END_VALUE = 2857740885u;
    private const string VERSION_MAJOR_KEY = "@VERS_MAJOR";
    private const string VERSION_MINOR_KEY = "@VERS_MINOR";
    /// <summary>
    /// Total byte length of the file, compared against the stream length when reading.
    /// </summary>
    private const string FILESIZE_KEY = "@FILE_SIZE";
    /// <summary>
    /// Block keys hold absolute stream offsets; GLOBAL_BLOCK is present only when the file has a
    /// global correction.
    /// </summary>
    private const string META_BLOCK_KEY = "@META_BLOCK";
    private const string ADDR_BLOCK_KEY = "@ADDR_BLOCK";
    private const string GLOBAL_BLOCK_KEY = "@GLOBAL_BLOCK";
    private const string SHOTS_BLOCK_KEY = "@SHOTS_BLOCK";
    private const string RAD_BLOCK_KEY = "@RAD_BLOCK";
    /// <summary>
    /// Counts stored in the meta block header; the reader merges them into its header dictionary
    /// and uses them as loop bounds for channels and shots.
    /// </summary>
    private const string NUM_CHANNELS_KEY = "@NUM_CHANNELS";
    private const string NUM_SHOTS_KEY = "@NUM_SHOTS";
    #endregion

    #region Public Members

    /// <summary>
    /// Read DfrFile
    /// </summary>
    /// <param name="dfr">Resulting Dfr</param>
    /// <param name="dfrFileName">Target file name</param>
    public static void Read(out DfrFile dfr, string dfrFileName)
    {
      // Read replaces the caller's value with a new DfrFile, so fields not stored in the file keep
      // their constructor defaults.
      // The writer stores one byte per char, so the reader decodes each byte as one Latin-1 char.
      using var br = new BinaryReader(new FileStream(dfrFileName, FileMode.Open, FileAccess.Read), Encoding.Latin1);
      dfr = new DfrFile();
      // Parsing throws on a bad signature, version, missing block key, size mismatch or broken
      // address links; the using declaration still closes the stream in that case.
      br.Read(ref dfr);
      br.Close();
    }

    /// <summary>
    /// Write DfrFile
    /// </summary>
    /// <param name="dfr">Dfr to Write</param>
    /// <param name="dfrFileName">Target file name</param>
    public static void Write(DfrFile dfr, string dfrFileName)
    {
      // FileMode.Create truncates an existing file, so the stream length after writing equals the
      // FILE_SIZE recorded in the header.
      using var bw = new BinaryWriter(new FileStream(dfrFileName, FileMode.Create));
      // The written header therefore always carries format version 3.0, whatever version dfr held
      // before.
      dfr.VersionMajor = FILEVERSION_MAJOR;
      dfr.VersionMinor = FILEVERSION_MINOR;
      bw.Write(dfr);
      bw.Close();
    }

    #endregion

    #region Binary Reader Extensions

    /// <summary>
    /// Reads one char through the reader's encoding; the returned count is the width the caller
    /// states, not a measured one.
    /// </summary>
    private static uint Read(this BinaryReader reader, ref char property, uint bytesPerChar = 1)
    {
      property = reader.ReadChar();
      return bytesPerChar;
    }
    /// <summary>
    /// The array's length on entry sets how many chars are read, so the caller must allocate it to
    /// the expected size; the result is shorter if the stream ends first.
    /// </summary>
    private static uint Read(this BinaryReader reader, ref char[] property, uint bytesPerChar = 1)
    {
      property = reader.ReadChars(property.Length);
      return (uint)property.Length * bytesPerChar;
    }
    /// <summary>
    /// Primitive overloads return the fixed byte size of the value so callers can sum the bytes
    /// they consumed.
    /// </summary>
    private static uint Read(this BinaryReader reader, ref Int32 property)
    {
      property = reader.ReadInt32();
      return sizeof(Int32);
    }
    private static uint Read(this BinaryReader reader, ref Int64 property)
    {
      property = reader.ReadInt64();
      return sizeof(Int64);
    }
    private static uint Read(this BinaryReader reader, ref UInt32 property)
    {
      property = reader.ReadUInt32();
      return sizeof(UInt32);
    }
    private static uint Read(this BinaryReader reader, ref double property)
    {
      property = reader.ReadDouble();
      return sizeof(double);
    }
    private static uint Read(this BinaryReader reader, ref float property)
    {
      property = reader.ReadSingle();
      return sizeof(float);
    }
    /// <summary>
    /// Reads a uint byte count, then count / bytesPerChar chars; for example, a count of 5 with
    /// bytesPerChar 1 yields a five-char string and returns 9.
    /// </summary>
    private static uint Read(this BinaryReader reader, ref string property, int bytesPerChar)
    {
      uint numBytes = reader.ReadUInt32();
      property = new string(reader.ReadChars((int)numBytes / bytesPerChar));
      return numBytes + sizeof(UInt32);
    }

    /// <summary>
    /// Fixed-width string: reads exactly numChars chars with no length prefix and drops trailing
    /// NUL padding, so "AB\0\0" becomes "AB" and the call returns 4 for one byte per char.
    /// </summary>
    private static uint Read(this BinaryReader reader, ref string property, int numChars, int bytesPerChar)
    {
      property = new string(reader.ReadChars(numChars)).TrimEnd((char)0);

      return (uint)(numChars * bytesPerChar);
    }
    /// <summary>
    /// Enums are stored as uint and cast back as they are, so a number with no named member passes
    /// through unchanged.
    /// </summary>
    private static uint Read(this BinaryReader reader, ref DfRadiometry.Usage property)
    {
      property = (DfRadiometry.Usage)reader.ReadUInt32();
      return sizeof(UInt32);
    }
    private static uint Read(this BinaryReader reader, ref DfRadiometry.CurveType property)
    {
      property = (DfRadiometry.CurveType)reader.ReadUInt32();
      return sizeof(UInt32);
    }
    private static uint Read(this BinaryReader reader, ref DfrSplinePoint property)
    {
      property.Input = reader.ReadDouble();
      property.Output = reader.ReadDouble();
      return 2 * sizeof(double);
    }

    /// <summary>
    /// Layout is an Int32 count followed by 16-byte points; a count of 0 or below yields an empty
    /// list, and 3 points consume 4 + 48 = 52 bytes.
    /// </summary>
    private static uint Read(this BinaryReader reader, ref List<DfrSplinePoint> property)
    {
      int count = reader.ReadInt32();
      uint read = sizeof(int);
      property = new List<DfrSplinePoint>();
      for (int i = 0; i < count; i++)
      {
        var val = new DfrSplinePoint();
        read += reader.Read(ref val);
        property.Add(val);
      }
      return read;
    }

    /// <summary>
    /// Spline points follow only when the type is Spline, matching the writer; for other types
    /// SplinePoints keeps whatever it held.
    /// </summary>
    private static uint Read(this BinaryReader reader, ref Curve property)
    {
      uint read = 0;
      read += reader.Read(ref property.CurveType);
      if (property.CurveType == DfRadiometry.CurveType.Spline)
      {
        read += reader.Read(ref property.SplinePoints);
      }
      return read;
    }

    /// <summary>
    /// Int32 count followed by 4-byte floats; for example, 2 kernels take 4 + 8 = 12 bytes.
    /// </summary>
    private static uint Read(this BinaryReader reader, ref List<float> property)
    {
      int count = reader.ReadInt32();
      uint read = sizeof(int);
      property = new List<float>();
      for (int i = 0; i < count; i++)
      {
        float val = 0;
        read += reader.Read(ref val);
        property.Add(val);
      }
      return read;
    }

    private static uint Read(this BinaryReader reader, ref CameraType property)
    {
      property = (CameraType)reader.ReadUInt32();
      return sizeof(uint);
    }
    private static uint Read(this BinaryReader reader, ref InfoImageType property)
    {
      property = (InfoImageType)reader.ReadUInt32();
      return sizeof(uint);
    }
    /// <summary>
    /// Field order must match the Sharpening writer exactly: master kernel effect, kernel list,
    /// camera type, then info image type.
    /// </summary>
    private static uint Read(this BinaryReader reader, ref Sharpening property)
    {
      uint read = 0;
      read += reader.Read(ref property.KernelEffectMaster);
      read += reader.Read(ref property.Kernels);
      read += reader.Read(ref property.CameraType);
      read += reader.Read(ref property.InfoImageType);
      return read;
    }
    /// <summary>
    /// Five doubles in the fixed order K, E, A, Dt, Offset, 40 bytes in all.
    /// </summary>
    private static uint Read(this BinaryReader reader, ref MBC property)
    {
      property.K = reader.ReadDouble();
      property.E = reader.ReadDouble();
      property.A = reader.ReadDouble();
      property.Dt = reader.ReadDouble();
      property.Offset = reader.ReadDouble();
      return sizeof(double) * 5;
    }
    private static uint Read(this BinaryReader reader, ref Levels property)
    {
      property.Shadow = reader.ReadUInt32();
      property.Highlight = reader.ReadUInt32();
      return sizeof(uint) * 2;
    }
    private static uint Read(this BinaryReader reader, ref Gamma property)
    {
      property.GammaValue = reader.ReadDouble();
      return sizeof(double);
    }
    /// <summary>
    /// Sharpening is present only from major version 2 on, so this depends on
    /// m_ReadFileVersionMajor having been set from the current file's header; for a major 1 file
    /// the Sharpening field keeps its prior value.
    /// </summary>
    private static uint Read(this BinaryReader reader, ref DfrSettingsMaster property)
    {
      uint read = 0;
      read += reader.Read(ref property.Gamma);
      read += reader.Read(ref property.Levels);
      read += reader.Read(ref property.MBC);
      read += reader.Read(ref property.Curve);
      if (m_ReadFileVersionMajor >= 2)
      {
      read += reader.Read(ref property.Sharpening);
      }
      return read;
    }
    /// <summary>
    /// Same layout as the master settings without sharpening, for every file version.
    /// </summary>
    private static uint Read(this BinaryReader reader, ref DfrSettingsChannel property)
    {
      uint read = 0;
      read += reader.Read(ref property.Gamma);
      read += reader.Read(ref property.Levels);
      read += reader.Read(ref property.MBC);
      read += reader.Read(ref property.Curve);
      return read;
    }
    private static uint Read(this BinaryReader reader, ref bool value)
    {
      value = reader.ReadBoolean();
      return sizeof(bool);
    }
    /// <summary>
    /// Two length-prefixed one-byte strings, then numeric fields in a fixed order; each field's
    /// width follows from the overload its type selects, and the writer must emit the same
    /// sequence.
    /// </summary>
    private static uint Read(this BinaryReader reader, ref DfrShot property)
    {
      uint read = 0;
      read += reader.Read(ref property.ImageName, 1);
      read += reader.Read(ref property.CaptureTime, 1);
      read += reader.Read(ref property.Width);
      read += reader.Read(ref property.Height);
      read += reader.Read(ref property.Aperture);
      read += reader.Read(ref property.Exposure);
      read += reader.Read(ref property.SolarDirectionX);
      read += reader.Read(ref property.SolarDirectionY);
      read += reader.Read(ref property.SolarDirectionZ);
      read += reader.Read(ref property.ProjectionMatrixsR11);
      read += reader.Read(ref property.ProjectionMatrixsR12);
      read += reader.Read(ref property.ProjectionMatrixsR13);
      read += reader.Read(ref property.ProjectionMatrixsR14);
      read += reader.Read(ref property.ProjectionMatrixsR21);
      read += reader.Read(ref property.ProjectionMatrixsR22);
      read += reader.Read(ref property.ProjectionMatrixsR23);
      read += reader.Read(ref property.ProjectionMatrixsR24);
      read += reader.Read(ref property.ProjectionMatrixsR31);
      read += reader.Read(ref property.ProjectionMatrixsR32);
      read += reader.Read(ref property.ProjectionMatrixsR33);
      read += reader.Read(ref property.ProjectionMatrixsR34);
      return read;
    }
    /// <summary>
    /// Adds the header's entries to the dictionary passed in; the main reader reuses one
    /// dictionary, so all block headers pile into it, and Add throws if a key repeats.
    /// </summary>
    private static uint Read(this BinaryReader reader, ref Dictionary<string, uint> headerEntries)
    {
      uint headerSize = 0;
      uint readBytes = 0;
      var numEntries = 0u;
      // headerSize counts the size field itself and the entry count, so an empty header is 8 bytes
      // and one "@SIGN" entry makes it 8 + 13 = 21.
      readBytes += reader.Read(ref headerSize);
      readBytes += reader.Read(ref numEntries);

      for (uint i = 0; i < numEntries; i++)
      {
        string entryString = "";
        var entryCount = 0u;
        readBytes += reader.Read(ref entryString, 1);
        readBytes += reader.Read(ref entryCount);
        headerEntries.Add(entryString, entryCount);
      }

      // The bytes actually consumed must equal the stored size, which catches an entry table that
      // is cut short or longer than declared.
      if (readBytes != headerSize)
      {
        throw new Exception("Invalid Header size!");
      }
      return readBytes;
    }

    /// <summary>
    /// Channel blocks are read in channelMapping order and keyed by that usage, rebuilding the
    /// dictionary the writer serialized in the same order.
    /// </summary>
    private static uint Read(this BinaryReader reader, ref DfrRadiometricCorrection property, List<DfRadiometry.Usage> channelMapping)
    {
      uint read = 0;

      // Master
      property.MasterSettings = new DfrSettingsMaster();
      read += reader.Read(ref property.MasterSettings);

      foreach (var cm in channelMapping)
      {
        var channel = new DfrSettingsChannel();
        read += reader.Read(ref channel);
        property.ChannelSettings.Add(cm, channel);
      }
      // The two flags exist only from major version 3 on; for older files they keep their
      // defaults.
      if (m_ReadFileVersionMajor >= 3)
      {
      read += reader.Read(ref property.UseMbc);
      read += reader.Read(ref property.UseExpHazeWithoutMbc);
    }

      return read;
    }

    /// <summary>
    /// Read from open binary reader
    /// </summary>
    /// <param name="reader">open binary reader to stream</param>
    /// <param name="file">file to fill</param>
    private static void Read(this BinaryReader reader, ref DfrFile file)
    {
      uint read = 0;
      var channelMapping = new List<DfRadiometry.Usage>();
      var headerEntries = new Dictionary<string, uint>(); // generic header
      // Address maps link each image number to the stored shot and correction offsets, and the
      // position maps record where each record actually began; the two are joined at the end.
      var imageToShotAddr = new Dictionary<uint, uint>();
      var imageToRadAddr = new Dictionary<uint, uint>();
      var addrToShots = new Dictionary<uint, DfrShot>();
      var addrToRad = new Dictionary<uint, DfrRadiometricCorrection>();

      // The main header sits at offset 0 and holds the signature, version, file size and block
      // addresses.
      read += reader.Read(ref headerEntries);
      if (!(headerEntries.ContainsKey(SIGN_KEY) && headerEntries[SIGN_KEY] == SIGN_VALUE))
      {
        throw new Exception("Invalid file signature!");
      }
      if (!headerEntries.ContainsKey(VERSION_MAJOR_KEY) || !headerEntries.ContainsKey(VERSION_MINOR_KEY))
      {
        throw new Exception("Cannot find version informations");
      }
      file.VersionMajor = headerEntries[VERSION_MAJOR_KEY];
      file.VersionMinor = headerEntries[VERSION_MINOR_KEY];
      // Kept in statics before any block is parsed because the settings readers branch on the
      // major version.
      m_ReadFileVersionMajor = file.VersionMajor;
      m_ReadFileVersionMinor = file.VersionMinor;

      // Minor versions are not checked. Any major version up to FILEVERSION_MAJOR is accepted.
      if (m_ReadFileVersionMajor > FILEVERSION_MAJOR)
      {
        throw new Exception($"File version {m_ReadFileVersionMajor}.{m_ReadFileVersionMinor} not supported.");
      }
      if (!headerEntries.ContainsKey(META_BLOCK_KEY))
      {
        throw new Exception("Cannot find meta informations");
      }
      // Block addresses are absolute offsets from the start of the stream.
      reader.BaseStream.Seek(headerEntries[META_BLOCK_KEY], SeekOrigin.Begin);
      // The meta header adds NUM_CHANNELS and NUM_SHOTS to the same dictionary.
      read += reader.Read(ref headerEntries);
      if (!headerEntries.ContainsKey(NUM_CHANNELS_KEY))
      {
        throw new Exception("Unknown number of channels");
      }
      if (!headerEntries.ContainsKey(NUM_SHOTS_KEY))
      {
        throw new Exception("Unknown number of images");
      }

      read += reader.Read(ref file.Producer, 1);
      read += reader.Read(ref file.Description, 1);
      // NUM_CHANNELS and NUM_SHOTS come from the meta header merged into headerEntries.
      for (int i = 0; i < headerEntries[NUM_CHANNELS_KEY]; i++)
      {
        // The initial value is overwritten by the read.
        var val = DfRadiometry.Usage.Pan;
        read += reader.Read(ref val);
        channelMapping.Add(val);
      }
      file.ChannelMapping = channelMapping;

      if (!headerEntries.ContainsKey(ADDR_BLOCK_KEY))
      {
        throw new Exception("Cannot find address informations");
      }
      // The writer leaves the address block header empty, so this consumes only its 8 bytes.
      reader.BaseStream.Seek(headerEntries[ADDR_BLOCK_KEY], SeekOrigin.Begin);
      read += reader.Read(ref headerEntries);

      // Each entry is three uints: image number, shot address, correction address; a repeated
      // image number makes Add throw.
      for (int i = 0; i < headerEntries[NUM_SHOTS_KEY]; i++)
      {
        var imageNumber = 0u;
        var shotAddr = 0u;
        var radAddr = 0u;
        read += reader.Read(ref imageNumber);
        read += reader.Read(ref shotAddr);
        read += reader.Read(ref radAddr);
        imageToRadAddr.Add(imageNumber, radAddr);
        imageToShotAddr.Add(imageNumber, shotAddr);
      }
      // A missing GLOBAL_BLOCK key means the file has no global correction, so that field keeps
      // its constructor value.
      if (headerEntries.ContainsKey(GLOBAL_BLOCK_KEY))
      {
        reader.BaseStream.Seek(headerEntries[GLOBAL_BLOCK_KEY], SeekOrigin.Begin);
        read += reader.Read(ref headerEntries);

        file.GlobalRadiometricCorrection = new DfrRadiometricCorrection();
        read += reader.Read(ref file.GlobalRadiometricCorrection, channelMapping);
      }

      if (!headerEntries.ContainsKey(SHOTS_BLOCK_KEY))
      {
        throw new Exception("Cannot find shot informations");
      }
      reader.BaseStream.Seek(headerEntries[SHOTS_BLOCK_KEY], SeekOrigin.Begin);
      read += reader.Read(ref headerEntries);
      for (int i = 0; i < headerEntries[NUM_SHOTS_KEY]; i++)
      {
        var shot = new DfrShot();
        // The key is the position where this shot starts, which is the address the writer recorded
        // for it in the address block.
        addrToShots.Add((uint)reader.BaseStream.Position, shot);
        read += reader.Read(ref shot);
      }

      if (!headerEntries.ContainsKey(RAD_BLOCK_KEY))
      {
        throw new Exception("Cannot find rad informations");
      }
      reader.BaseStream.Seek(headerEntries[RAD_BLOCK_KEY], SeekOrigin.Begin);
      read += reader.Read(ref headerEntries);
      for (int i = 0; i < headerEntries[NUM_SHOTS_KEY]; i++)
      {
        var rad = new DfrRadiometricCorrection();
        // As with shots, the key is the start offset of this correction, matching the RAD_ADDR the
        // writer stored.
        addrToRad.Add((uint)reader.BaseStream.Position, rad);
        read += reader.Read(ref rad, channelMapping);
      }

      var endMarker = 0u;
      read += reader.Read(ref endMarker);
      if (!headerEntries.ContainsKey(FILESIZE_KEY))
      {
        throw new Exception("Cannot find file size information");
      }
      // The stored size was taken after the end marker, so it must equal the full stream length;
      // extra or missing bytes are rejected.
      if (reader.BaseStream.Length != headerEntries[FILESIZE_KEY])
      {
        throw new Exception("Invalid filesize!");
      }

      try
      {
        // A stored address that matches no record start raises KeyNotFoundException, which is
        // turned into a format error here; images are added in the key order of imageToRadAddr.
        foreach (var imageNumber in imageToRadAddr.Keys)
        {
          var image = new DfrImage();
          image.ImageNumber = imageNumber;
          image.DfrRadiometricCorrection = addrToRad[imageToRadAddr[imageNumber]];
          image.DfrShot = addrToShots[imageToShotAddr[imageNumber]];
          file.Images.Add(image);
        }
      }
      catch
      {
        throw new Exception("Invalid image addr links!");
      }
    }

    #endregion

    #region Binary Writer Extensions

    /// <summary>
    /// Writes a uint char count, then the chars; "AB" becomes 4 + 2 = 6 bytes, which matches the
    /// reader's byte count when bytesPerChar is 1.
    /// </summary>
    private static void Write(this BinaryWriter writer, string s, int bytesPerChar = 1)
    {
      writer.Write((uint)s.Length);
      writer.Write(s.ToCharArray(), bytesPerChar);
    }
    private static void Write(this BinaryWriter writer, char[] chars, int bytesPerChar = 1)
    {
      if (bytesPerChar == 1)
      {
        // Each char keeps only its low byte, so chars up to U+00FF survive the Latin-1 decoding on
        // read.
        var res = chars.Select(x => (byte)x).ToArray();
        writer.Write(res);
      }
      else if (bytesPerChar == 2)
      {
        writer.Write(chars);
      }
      else
      {
        throw new NotSupportedException("Only 1 and 2 byte Chars are currently supported");
      }
    }
    private static void Write(this BinaryWriter writer, char c, int bytesPerChar = 1)
    {
      if (bytesPerChar == 1)
        writer.Write((byte)c);
      else if (bytesPerChar == 2)
        writer.Write(c);
      else
      {
        throw new NotSupportedException("Only 1 and 2 byte Chars are currently supported");
      }
    }
    /// <summary>
    /// Enums are written as uint, the width the enum readers expect.
    /// </summary>
    private static void Write(this BinaryWriter writer, DfRadiometry.Usage property)
    {
      writer.Write((uint)property);
    }
    private static void Write(this BinaryWriter writer, DfRadiometry.CurveType property)
    {
      writer.Write((uint)property);
    }
    private static void Write(this BinaryWriter writer, DfrSplinePoint property)
    {
      writer.Write(property.Input);
      writer.Write(property.Output);
    }
    private static void Write(this BinaryWriter writer, List<DfrSplinePoint> property)
    {
      // The count is written as Int32, matching the reader's ReadInt32.
      writer.Write(property.Count);
      foreach (var v in property)
      {
        writer.Write(v);
      }
    }
    private static void Write(this BinaryWriter writer, Curve property)
    {
      // Spline points are written only for Spline curves, mirroring the reader.
      writer.Write(property.CurveType);

      if (property.CurveType == DfRadiometry.CurveType.Spline)
      {
        writer.Write(property.SplinePoints);
      }
    }
    private static void Write(this BinaryWriter writer, MBC property)
    {
      writer.Write(property.K);
      writer.Write(property.E);
      writer.Write(property.A);
      writer.Write(property.Dt);
      writer.Write(property.Offset);
    }
    private static void Write(this BinaryWriter writer, CameraType property)
    {
      writer.Write((uint)property);
    }
    private static void Write(this BinaryWriter writer, InfoImageType property)
    {
      writer.Write((uint)property);
    }
    private static void Write(this BinaryWriter writer, Sharpening property)
    {
      writer.Write(property.KernelEffectMaster);
      writer.Write(property.Kernels);
      writer.Write(property.CameraType);
      writer.Write(property.InfoImageType);
    }
    private static void Write(this BinaryWriter writer, List<float> property)
    {
      writer.Write(property.Count);
      foreach (var v in property)
      {
        writer.Write(v);
      }
    }
    private static void Write(this BinaryWriter writer, Levels property)
    {
      writer.Write(property.Shadow);
      writer.Write(property.Highlight);
    }
    private static void Write(this BinaryWriter writer, Gamma property)
    {
      writer.Write(property.GammaValue);
    }
    private static void Write(this BinaryWriter writer, DfrSettingsMaster property)
    {
      writer.Write(property.Gamma);
      writer.Write(property.Levels);
      writer.Write(property.MBC);
      writer.Write(property.Curve);
      // Sharpening is always written; the reader accepts it because written files carry major
      // version 3.
      writer.Write(property.Sharpening);
    }
    private static void Write(this BinaryWriter writer, bool property)
    {
      // This binds to BinaryWriter's own Write(bool), which writes one byte; instance methods take
      // precedence over extension methods, so the call does not recurse.
      writer.Write(property);
    }
    private static void Write(this BinaryWriter writer, DfrSettingsChannel property)
    {
      writer.Write(property.Gamma);
      writer.Write(property.Levels);
      writer.Write(property.MBC);
      writer.Write(property.Curve);
    }
    private static void Write(this BinaryWriter writer, DfrShot property)
    {
      // Order and types must match the DfrShot reader field for field.
      writer.Write(property.ImageName, 1);
      writer.Write(property.CaptureTime, 1);
      writer.Write(property.Width);
      writer.Write(property.Height);
      writer.Write(property.Aperture);
      writer.Write(property.Exposure);
      writer.Write(property.SolarDirectionX);
      writer.Write(property.SolarDirectionY);
      writer.Write(property.SolarDirectionZ);
      writer.Write(property.ProjectionMatrixsR11);
      writer.Write(property.ProjectionMatrixsR12);
      writer.Write(property.ProjectionMatrixsR13);
      writer.Write(property.ProjectionMatrixsR14);
      writer.Write(property.ProjectionMatrixsR21);
      writer.Write(property.ProjectionMatrixsR22);
      writer.Write(property.ProjectionMatrixsR23);
      writer.Write(property.ProjectionMatrixsR24);
      writer.Write(property.ProjectionMatrixsR31);
      writer.Write(property.ProjectionMatrixsR32);
      writer.Write(property.ProjectionMatrixsR33);
      writer.Write(property.ProjectionMatrixsR34);
    }
    /// <summary>
    /// Builds the entries in memory first so that their total size can be written before them.
    /// </summary>
    private static void Write(this BinaryWriter writer, Dictionary<string, uint> headerEntries)
    {
      // Write to Mem first, to calculate Header Size
      var memStream = new MemoryStream();
      var memWriter = new BinaryWriter(memStream);
      memWriter.Write(headerEntries.Count);
      foreach (var he in headerEntries)
      {
        memWriter.Write(he.Key, 1);
        memWriter.Write(he.Value);
      }

      // The + 4 covers the size field itself; for example, an empty dictionary gives a 4-byte
      // count in memory and a stored size of 8.
      writer.Write((uint)memStream.Length + 4);

      memStream.Seek(0, SeekOrigin.Begin);
      // Copies the buffered entries into the underlying stream right after the size field.
      memStream.CopyTo(writer.BaseStream);
      memWriter.Close();
    }
    private static void Write(this BinaryWriter writer, DfrRadiometricCorrection property, List<DfRadiometry.Usage> channelMapping)
    {
      /* (CORRECTION DATA, CHANNEL DATA)
       *  MASTER,
       *  CHANNELS ..., 
       *  USE_MBC 
       *  USE_EXP_HAZE_WITHOUT_MBC 
       */

      // MASTER
      writer.Write(property.MasterSettings);

      // CHANNELS
      foreach (var cm in channelMapping)
      {
        // Channels go out in channelMapping order; a mapped usage missing from ChannelSettings
        // throws KeyNotFoundException.
        writer.Write(property.ChannelSettings[cm]);
      }
      writer.Write(property.UseMbc);
      writer.Write(property.UseExpHazeWithoutMbc);
    }
    /// <summary>
    /// Writes the block header, then each shot, recording the position where each one begins; those
    /// positions become the SHOT_ADDR values and match the keys the reader builds.
    /// </summary>
    private static void Write(this BinaryWriter writer, Dictionary<uint, DfrShot> property, Dictionary<string, uint> headerEntries, out Dictionary<uint, uint> imageToAddr)
    {
      writer.Write(headerEntries);
      imageToAddr = new Dictionary<uint, uint>();
      foreach (KeyValuePair<uint, DfrShot> entry in property)
      {
        imageToAddr.Add(entry.Key, (uint)writer.BaseStream.Position);
        writer.Write(entry.Value);
      }
    }
    /// <summary>
    /// Same pattern as the shot writer, recording each correction's start offset for the RAD_ADDR
    /// column.
    /// </summary>
    private static void Write(this BinaryWriter writer, Dictionary<uint, DfrRadiometricCorrection> property, Dictionary<string, uint> headerEntries, List<DfRadiometry.Usage> channelMapping, out Dictionary<uint, uint> imageToAddr)
    {
      writer.Write(headerEntries);
      imageToAddr = new Dictionary<uint, uint>();
      foreach (KeyValuePair<uint, DfrRadiometricCorrection> entry in property)
      {
        imageToAddr.Add(entry.Key, (uint)writer.BaseStream.Position);
        writer.Write(entry.Value, channelMapping);
      }
    }
    /// <summary>
    /// Block addresses are known only after each block is written, so the header and address table
    /// are first written as placeholders and then overwritten in place once all positions are
    /// recorded.
    /// </summary>
    private static void Write(this BinaryWriter writer, DfrFile file)
    {
      /* (HEADER, META, ADDR, GLOBAL, SHOTS, RAD, END)
       *
       * [HEADER]
       * SIGN
       * VERSION_MAJOR
       * VERSION_MINOR
       * FILE SIZE    - Size of the File in Byte 
       * META_BLOCK   - Address of the META_BLOCK in Byte
       * ADDR_BLOCK   - Address of the ADDR_BLOCK in Byte
       * GLOBAL_BLOCK - Address of the GLOBAL_BLOCK in Byte (optional)
       * SHOTS_BLOCK  - Address of the SHOTS_BLOCK in Byte
       * RAD_BLOCK    - Address of the RAD_BLOCK in Byte
       *
       * [META]
       * NUM_CHANNELS
       * NUM_SHOTS
       * PRODUCER
       * DESCRIPTION
       * CHANNEL_i ...
       *
       * [ADDR]
       * IMAGE_NO_i SHOT_ADDR_i RAD_ADDR_i
       *
       * [GLOBAL]
       * global radiometric correction
       *
       * [SHOTS]
       * shot data for image i
       *
       * [RAD]
       * radiometric correction for image i
       */
      var headerEntries = new Dictionary<string, uint>();
      // HEADER    
      headerEntries[SIGN_KEY] = SIGN_VALUE;
      headerEntries[VERSION_MAJOR_KEY] = file.VersionMajor;
      headerEntries[VERSION_MINOR_KEY] = file.VersionMinor;
      // Placeholders have the same width as the final values, so rewriting the header later keeps
      // its byte size and does not spill into the META block.
      headerEntries[FILESIZE_KEY] = 0;
      headerEntries[META_BLOCK_KEY] = 0;
      headerEntries[ADDR_BLOCK_KEY] = 0;
      // The GLOBAL key exists only when there is a global correction; its presence tells both the
      // later write step and the reader that the block exists.
      if (file.GlobalRadiometricCorrection != null)
      {
        headerEntries[GLOBAL_BLOCK_KEY] = 0;
      }
      headerEntries[SHOTS_BLOCK_KEY] = 0;
      headerEntries[RAD_BLOCK_KEY] = 0;
      writer.Write(headerEntries);
      // The meta block begins right after the main header.
      headerEntries[META_BLOCK_KEY] = (uint)writer.BaseStream.Position;

      // META
      var metaEntries = new Dictionary<string, uint>();
      metaEntries[NUM_CHANNELS_KEY] = (uint)file.ChannelMapping.Count;
      metaEntries[NUM_SHOTS_KEY] = (uint)file.Images.Count;
      // The reader merges these counts into its own header dictionary.
      writer.Write(metaEntries);

      // Producer / Description
      writer.Write(file.Producer, 1);
      writer.Write(file.Description, 1);

      foreach (var cm in file.ChannelMapping)
      {
        writer.Write(cm);
      }

      // CREATE IMG ADDMAP
      headerEntries[ADDR_BLOCK_KEY] = (uint)writer.BaseStream.Position;
      // Empty 8-byte address header, rewritten identically at the end.
      writer.Write(new Dictionary<string, uint>());


      // Three 4-byte uints per image; 5 images reserve 60 zero bytes to be overwritten later.
      var addrMapSize = 3 * 4 * file.Images.Count;
      var addrMapPadding = new byte[addrMapSize]; // Reserved space for the address map -> (IMAGE_NO, SHOT_ADDR, RAD_ADDR) per image
      writer.Write(addrMapPadding);

      if (headerEntries.ContainsKey(GLOBAL_BLOCK_KEY))
      {
        headerEntries[GLOBAL_BLOCK_KEY] = (uint)writer.BaseStream.Position;

        // CORRECTION
        // Reset HEADER
        writer.Write(new Dictionary<string, uint>());
        writer.Write(file.GlobalRadiometricCorrection, file.ChannelMapping);
      }

      headerEntries[SHOTS_BLOCK_KEY] = (uint)writer.BaseStream.Position;
      // Keyed by image number; the resulting position map is joined with the correction map by the
      // same keys when the address table is filled.
      var shots = new Dictionary<uint, DfrShot>();
      foreach (var img in file.Images)
      {
        shots[img.ImageNumber] = img.DfrShot;
      }
      writer.Write(shots, new Dictionary<string, uint>(), out Dictionary<uint, uint> imgMap);

      // RAD
      headerEntries[RAD_BLOCK_KEY] = (uint)writer.BaseStream.Position;
      var corrs = new Dictionary<uint, DfrRadiometricCorrection>();
      foreach (var img in file.Images)
      {
        corrs[img.ImageNumber] = img.DfrRadiometricCorrection;
      }
      writer.Write(corrs, new Dictionary<string, uint>(), file.ChannelMapping, out Dictionary<uint, uint> radMap);

      // FINALIZE
      writer.Write(END_VALUE);
      // Taken after the end marker, so FILE_SIZE equals the full length the reader checks.
      headerEntries[FILESIZE_KEY] = (uint)writer.BaseStream.Position;
      writer.Seek(0, SeekOrigin.Begin);
      // Rewrites the header with real values; the same keys and fixed-width values keep it at the
      // length first written.
      writer.Write(headerEntries);

      // WRITE IMAGE MAP   
      writer.Seek((int)headerEntries[ADDR_BLOCK_KEY], SeekOrigin.Begin);
      writer.Write(new Dictionary<string, uint>());
      // One triple per image in imgMap's key order; the reader links records by address, so it
      // does not rely on this order.
      foreach (var img in imgMap.Keys)
      {
        writer.Write(img);
        writer.Write(imgMap[img]);
        writer.Write(radMap[img]);
      }
    }
    #endregion
  }
}
