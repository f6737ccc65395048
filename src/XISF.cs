/*
 * Reads the XML header at the start of an XISF file with regular expressions, not an XML parser.
 * Decode and Dump read the same prefix: an 8-character signature that must start with "XISF", a
 * 32-bit header length, four skipped bytes, then that many header characters. Decode extracts
 * geometry, sample format, colour space, some properties and some FITS keywords as strings.
 * Description formats them as one line and returns "" on a non-XISF file or any exception, which
 * ImageMetadata uses as its format test. Dump returns the raw header with one tag per line.
 */
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace EXIFLOG
{
  /// <summary>
  /// XISF image file format
  /// https://www.pixinsight.com/xisf/doc/XISF-1.0-spec.pdf
  /// </summary>
  internal static class XISF
  {

    public static bool Decode(string filename,
      out string width, out string height, out string depth, out string bits, out string colorFormat,
      out string camera, out string exposure, out string iso, out string temp, out string readoutm,
      out string gain,out string offset,
       out string imagetype)
    {
      // Each output starts empty and is set only when its pattern matches. Later matches overwrite
      // earlier ones, so FITS EXPTIME, INSTRUME and BITPIX replace values taken from Image or
      // Property elements, and CCDTEMP wins over CCD-TEMP.
      imagetype = offset = gain = readoutm = temp= iso = exposure = colorFormat = camera = bits = depth = height = width = "";

      // Exceptions from reading or parsing escape Decode; Description catches them.
      using (var reader = new BinaryReader(new FileStream(filename, FileMode.Open, FileAccess.Read), Encoding.ASCII))
      {

        var sig = new string( reader.ReadChars(8));
        if (!sig.StartsWith("XISF"))
          return false;

        var headerlen = reader.ReadUInt32();
        reader.ReadBytes(4); // 4 zero bytes

        // ASCII decoding maps each byte to one character, so headerlen characters consume exactly
        // headerlen bytes.
        string header = new string(reader.ReadChars((int)headerlen));

        // e.g <Image geometry="1920:1080:3" sampleFormat="UInt16" colorSpace="RGB" imageType="Light" pixelStorage="Planar" location="attachment:4096:6220800">
        var img = Regex.Match(header, "<Image.+?geometry=\"(.+?)\"");
        if (img.Success)
        {
          string geo = img.Groups[1].Value; // e.g. 1920:1080:3
          // Geometry needs at least three colon-separated parts, or the indexing throws and
          // Description returns "".
          var dims = geo.Split(':');
          width = dims[0];
          height = dims[1];
          depth = dims[2];
        }
        img = Regex.Match(header, "<Image.+?sampleFormat=\"(.+?)\"");
        if (img.Success)
        {
          // "UInt16" becomes "16"; other formats, such as "Float32", pass through unchanged.
          bits = img.Groups[1].Value.Replace("UInt", "");
        }

        img = Regex.Match(header, "<Image.+?colorSpace=\"(.+?)\"");
        if (img.Success)
        {
          colorFormat = img.Groups[1].Value;
        }

        // KeyValue
        // <Property id="Instrument:ExposureTime" type="Float64" value="59.9999999999999" />
        img = Regex.Match(header, "<Property id=\"Instrument:ExposureTime\".*?value=\"(.+?)\"");
        if (img.Success)
        {
          exposure = img.Groups[1].Value;
        }

        img = Regex.Match(header, "<Property id=\"Instrument:Camera:ISOSpeed\".*?value=\"(.+?)\"");
        if (img.Success)
        {
          iso = img.Groups[1].Value;
        }

        // The camera name is taken from the element text between ">" and the next "<", not from a
        // value attribute.
        img = Regex.Match(header, "<Property id=\"Instrument:Camera:Name\".*?>(.+?)<");
        if (img.Success)
        {
          camera = img.Groups[1].Value;
        }


        // FITS:

        // XISF can also have "FITSKeyword" types, which need to be dequoted

        img = Regex.Match(header, "<FITSKeyword name=\"EXPTIME\".*?value=\"(.+?)\"");
        if (img.Success)
        {
          exposure = Dequote(img.Groups[1].Value);
        }

        img = Regex.Match(header, "<FITSKeyword name=\"INSTRUME\".*?value=\"(.+?)\"");
        if (img.Success)
        {
          camera = Dequote(img.Groups[1].Value);
        }

        img = Regex.Match(header, "<FITSKeyword name=\"BITPIX\".*?value=\"(.+?)\"");
        if (img.Success)
        {
          bits = Dequote(img.Groups[1].Value);
        }
        img= Regex.Match(header, "<FITSKeyword name=\"CCD\\-TEMP\".*?value=\"(.+?)\"");
        if (img.Success)
        {
          temp = Dequote(img.Groups[1].Value);
        }
        img = Regex.Match(header, "<FITSKeyword name=\"CCDTEMP\".*?value=\"(.+?)\"");
        if (img.Success)
        {
          temp = Dequote(img.Groups[1].Value);
        }
        img = Regex.Match(header, "<FITSKeyword name=\"GAIN\".*?value=\"(.+?)\"");
        if (img.Success)
        {
          gain = Dequote(img.Groups[1].Value);
        }
        img = Regex.Match(header, "<FITSKeyword name=\"OFFSET\".*?value=\"(.+?)\"");
        if (img.Success)
        {
          offset = Dequote(img.Groups[1].Value);
        }
        img = Regex.Match(header, "<FITSKeyword name=\"IMAGETYP\".*?value=\"(.+?)\"");
        if (img.Success)
        {
          // Image type and readout mode are shortened to word initials, so "Light Frame" gives
          // "LF".
          imagetype = Util.Initials(Dequote(img.Groups[1].Value));
        }
        img = Regex.Match(header, "<FITSKeyword name=\"READOUTM\".*?value=\"(.+?)\"");
        if (img.Success)
        {
          readoutm = Util.Initials(Dequote(img.Groups[1].Value));
        }

        return true;
      }
    }

    private static string Dequote(string s)
    {
      // Removes one pair of surrounding single quotes and trims the inside, so "'Light Frame '"
      // gives "Light Frame".
      if (s.StartsWith("'") && s.EndsWith("'"))
      {
        return s.Substring(1, s.Length - 2).Trim();
      }
      else return s;
    }

    public static string Dump(string filename)
    {
      using (var reader = new BinaryReader(new FileStream(filename, FileMode.Open, FileAccess.Read), Encoding.ASCII))
      {

        var sig = new string(reader.ReadChars(8));
        if (!sig.StartsWith("XISF"))
          return "";

        var headerlen = reader.ReadUInt32();
        reader.ReadBytes(4); // 4 zero bytes

        string header = new string(reader.ReadChars((int)headerlen));
        // A newline goes before every "<", putting each tag on its own line; Substring(1) drops
        // the first character, which is that leading newline when the header begins with "<".
        return header.Replace("<", "\n<").Substring(1);
      }
    }


    public static string Description(string filename)
    {
      try
      {
        string w, h, d, bits, colorFormat, camera, exp, iso, temp,gain,offset,readoutm,imagetype;
        if (Decode(filename, out w, out h, out d, out bits, out colorFormat, out camera, out exp, out iso, out temp, out readoutm,out gain,out offset,out imagetype))
        {
          // Without geometry only the camera name is returned; when that is empty too, callers
          // treat the file as unrecognised.
          if (w == "")
            return camera;
          // Exposure is right-aligned in 8 columns like the exposure column in
          // ImageMetadata.ToString, and optional fields follow only when non-empty: exposure "60"
          // with type "LF" starts "      60s LF 1920 x 1080 Bits:16".
          string result = exp.PadLeft(8) + "s";
          if (imagetype != "")
            result += " " + imagetype;
          result += " " + w + " x " + h + " Bits:" + bits + " " + camera;

          if (colorFormat != "")
          {
            result += " " + colorFormat;
          }
          if (iso != "")
          {
            result += " ISO:" + iso;
          }
          if (gain != "")
            result += " Gain:" + gain;
          if (offset != "")
            result += " Ofs:" + offset;
          if (readoutm != "")
          {
            result += " Mode:" + readoutm;
          }
          if (temp != "")
          {
            result += " Temp:" + temp + "C";
          }
          return result;
        }
        return "";
      }
      catch
      {
        return "";
      }
    }

  }
}
