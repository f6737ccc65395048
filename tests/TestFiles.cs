/*
 * Writes minimal FITS, SER and XISF files into a fresh temporary folder and keeps their paths and
 * the summary text each is expected to give. Tests run one at a time, since some change the
 * current folder and culture and move files.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EXIFLOG
{
  // Small FITS, SER and XISF files made for the tests, in a temp folder.
  internal static class TestFiles
  {
    /// <summary>
    /// Static initializers run in textual order, so this folder exists before the sample files
    /// below are written into it.
    /// </summary>
    public static readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "exiflog-" + Guid.NewGuid())).FullName;

    public static string Fits(string name, params string[] cards)
    {
      // Each card is padded to 80 columns and the header to one 2880-byte block; PadRight leaves a
      // longer header unpadded.
      var header = string.Concat(cards.Select(c => c.PadRight(80)));
      return Write(name, Encoding.ASCII.GetBytes(header.PadRight(2880)));
    }

    public static string Ser(string name, int color, int bits, string camera)
    {
      var stream = new MemoryStream();
      var writer = new BinaryWriter(stream, Encoding.ASCII);
      writer.Write(Encoding.ASCII.GetBytes("LUCAM-RECORDER"));
      // After the 14-byte ID come seven 32-bit integers; the second is the color and the fourth to
      // seventh are width 640, height 480, bits and 250 frames.
      foreach (int i in new[] { 0, color, 0, 640, 480, bits, 250 }) writer.Write(i);
      // Three zero-padded 40-byte text fields, with the camera name in the middle one.
      foreach (string s in new[] { "", camera, "" }) writer.Write(Encoding.ASCII.GetBytes(s.PadRight(40, '\0')));
      writer.Write(638000000000000000L);
      writer.Write(638000000000000000L);
      return Write(name, stream.ToArray());
    }

    public static string Xisf(string name, string xml)
    {
      var stream = new MemoryStream();
      var writer = new BinaryWriter(stream, Encoding.ASCII);
      writer.Write(Encoding.ASCII.GetBytes("XISF0100"));
      // The header length counts characters, which equals bytes only for ASCII XML.
      writer.Write((uint)xml.Length);
      writer.Write(0);
      writer.Write(Encoding.ASCII.GetBytes(xml));
      return Write(name, stream.ToArray());
    }

    public static string Line(string key, string value)
    {
      // Mirrors the log's field lines: key right-aligned in 40 columns, then " : ".
      return key.PadLeft(40) + " : " + value;
    }

    public static string Write(string name, byte[] data)
    {
      string path = Path.Combine(Folder, name);
      File.WriteAllBytes(path, data);
      return path;
    }

    public static readonly string M31 = Fits("m31.fits", "SIMPLE  =                    T", "BITPIX  =                   16", "NAXIS   =                    2",
      "NAXIS1  =                    4", "NAXIS2  =                    2", "EXPTIME =         3.000000E+01 / seconds",
      "INSTRUME= 'ZWO ASI294MC Pro'", "IMAGETYP= 'Light Frame'", "ISOSPEED= 'ISO800  '", "CCD-TEMP=                -10.5", "END");

    public static readonly string Jupiter = Ser("jupiter.ser", 100, 8, "QHY5III462C");

    public static readonly string Dark = Xisf("dark.xisf", "<?xml version=\"1.0\"?><xisf version=\"1.0\">"
      + "<Image geometry=\"1920:1080:3\" sampleFormat=\"UInt16\" colorSpace=\"RGB\">"
      + "<FITSKeyword name=\"EXPTIME\" value=\"60\" comment=\"\"/><FITSKeyword name=\"INSTRUME\" value=\"'Canon EOS 6D '\" comment=\"\"/>"
      + "<FITSKeyword name=\"IMAGETYP\" value=\"'Dark Frame'\" comment=\"\"/></Image></xisf>");

    public const string M31Description = "      30s LF 4 x 2 Bits:16 ZWO ASI294MC Pro ISO:800 Temp:-10.5C";
    public const string JupiterDescription = " 640 x 480  Bits:24    250 frames  RGB QHY5III462C";
    public const string DarkDescription = "      60s DF 1920 x 1080 Bits:16 Canon EOS 6D RGB";
  }
}
