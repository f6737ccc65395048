/*
 * Reads the fixed 178-byte header of a SER video file and formats it as one line. Decode rejects
 * short files and a wrong 14-character signature, then reads fields in file order and maps the
 * colour code through SERColorFormat. Description returns "" whenever Decode returns false, which
 * ImageMetadata uses as its SER test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;


namespace EXIFLOG
{
  /// <summary>
  /// SER animation file format
  /// </summary>
  internal static class SER
  {

    /// <summary>
    /// Colour codes missing from this table leave the format as "?".
    /// </summary>
    private static Dictionary<int, string> SERColorFormat = new Dictionary<int, string>()
      {
        // from https://en.wikipedia.org/wiki/Ser_file_format
        {0,"MONO"},

        {8,"RGGB"},
        {9,"GRBG"},
        {10,"GBRG"},
        {11,"BGGR"},

        {16,"CYYM"},
        {17,"YCMY"},
        {18,"YMCY"},
        {19,"MYYC"},

        {100,"RGB"},
        {101,"BGR"},
    };
    public static bool Decode(string filename, out string colorFormat, out int width, out int height,
        out int bits, out int frames, out string camera, out string observer, out string telescope,
        out DateTime timestamp, out DateTime timestampUTC)
    {
      // Outputs get defaults first, so a false return still leaves them defined. The minimum size
      // is the header length: 14 + 7×4 + 3×40 + 2×8 = 178 bytes.
      width = height = bits = frames = 0;
      telescope = observer = camera = "";
      timestamp = timestampUTC = DateTime.MinValue;
      colorFormat = "?";
      // # (14 bytes), LUCAM-RECORDER (14 bytes), LuID, ColorID, LittleEndian, ImageWidth, ImageHeight, PixelDepth, FrameCount, Observer (40 chars), Instrument (40 chars), Telescope (40 chars), DateTime (int64), DateTime UTC (int64)
      if (new FileInfo(filename).Length < 178)
        return false;

      using (var reader = new BinaryReader(new FileStream(filename, FileMode.Open, FileAccess.Read), Encoding.ASCII))
      {
        var sig = reader.ReadChars(14);
        if (new string(sig) != "LUCAM-RECORDER")
          return false;

        // The skipped integers are LuID and, after ColorID, LittleEndian; BinaryReader reads all
        // integers little-endian.
        reader.ReadInt32();
        var color = reader.ReadInt32();
        if (SERColorFormat.ContainsKey(color))
        {
          colorFormat = SERColorFormat[color];
        }
        reader.ReadInt32();
        width = reader.ReadInt32();
        height = reader.ReadInt32();
        bits = reader.ReadInt32();
        // Codes 100 and above, RGB and BGR in the table, carry three samples per pixel, so 8 bits
        // per sample is reported as 24.
        if (color >= 100)
          bits *= 3;
        frames = reader.ReadInt32();
        // Text fields are 40-byte blocks with NUL padding, which becomes spaces and is trimmed;
        // the camera field also loses its ASCOM markers.
        observer = new string(reader.ReadChars(40)).Replace("\0", " ").Trim();
        camera = new string(reader.ReadChars(40)).Replace("\0", " ").Replace("(ASCOM Camera)", "").Replace("ASCOM=", "").Trim();
        telescope = new string(reader.ReadChars(40)).Replace("\0", " ").Trim();
        // Timestamps are raw DateTime ticks. An out-of-range value throws, the error is swallowed
        // and MinValue remains; a failed local stamp also skips the UTC one, and Decode still
        // returns true.
        try
        {
          timestamp = new DateTime(reader.ReadInt64());
          timestampUTC = new DateTime(reader.ReadInt64());
        }
        catch { }
        return true;
      }
    }

    public static string Description(string filename)
    {
      string cf;
      int w, h, bits, frames;
      string camera, observer, telescope;
      DateTime t, tUTC;
      if (Decode(filename, out cf, out w, out h, out bits, out frames, out camera, out observer, out telescope, out t, out tUTC))
      {
        // Key=value text in observer or telescope is appended to the camera string, with a space
        // inserted between a digit and a following lowercase letter, so "gain=100exp=5" becomes
        // "gain=100 exp=5".
        camera = camera.Replace("temp=", " temp=");

        if (observer.Contains("="))
        {
          camera += " " + Regex.Replace(observer, "([0-9])([a-z])", "$1 $2");
        }

        if (telescope.Contains("="))
        {
          camera += " " + Regex.Replace(telescope, "([0-9])([a-z])", "$1 $2");
        }
        // Width 640, height 480, 8 bits, 500 frames, MONO and camera "Cam" give " 640 x 480
        // Bits:8    500 frames MONO Cam".
        return string.Format("{2,4} x {3,-4} Bits:{4}  {0,5} frames {1,4} {5}",
         frames, cf, w, h, bits, camera);
      }
      else
        return "";
    }
  }
}
