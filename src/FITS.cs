/*
 * Reads the header of a FITS image file as fixed 80-character ASCII cards and turns selected
 * keyword values into strings. Decode walks the cards up to the one starting "END " and stores
 * size, bit depth, camera and exposure settings, each taken from the card by ValueFITS.
 * Description calls Decode and joins the non-empty values into one summary line. Dump returns the
 * raw cards instead. A file whose first card does not start "SIMPLE  =" is treated as not standard
 * FITS.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace EXIFLOG
{
  internal static class FITS
  {
    public static bool Decode(string filename, out string width, out string height, out string depth, out string bits, out string colorFormat, out string camera,
      out string exposure, out string iso, out string temp, out string readoutm, out string gain, out string offset, out string imagetype)
    {
      // depth starts at "1" so a two-axis image with no NAXIS3 card still reports one plane.
      depth = "1";
      imagetype = readoutm = gain = offset = temp = iso = exposure = colorFormat = camera = bits = height = width = "";
      using (BinaryReader br = new BinaryReader(new FileStream(filename, FileMode.Open, FileAccess.Read), Encoding.ASCII))
      {
        string line = new string(br.ReadChars(80));
        if (!line.StartsWith("SIMPLE  ="))
        {
          if (line.StartsWith("SIMPLE"))
          {
            camera = "(Nonstandard FITS)";
          }
          // This returns true with width still empty, so Description returns the camera text,
          // which is "(Nonstandard FITS)" or empty.
          return true;
        }

        while (!line.StartsWith("END "))
        {
          line = new string(br.ReadChars(80));
          // Only cards with '=' in column 9 hold values. Others, such as COMMENT or HISTORY, are
          // skipped.
          if (line[8] != '=') continue;
          if (line.StartsWith("NAXIS1"))
          {
            width = ValueFITS(line);
          }
          else if (line.StartsWith("NAXIS2"))
          {
            height = ValueFITS(line);
          }
          else if (line.StartsWith("NAXIS3"))
          {
            depth = ValueFITS(line);
          }
          else if (line.StartsWith("BITPIX"))
          {
            bits = ValueFITS(line);
          }
          else if (line.StartsWith("COLORSPC"))
          {
            colorFormat = ValueFITS(line);
          }
          else if (line.StartsWith("INSTRUME"))
          {
            camera = ValueFITS(line);
          }
          else if (line.StartsWith("EXPTIME"))
          {
            exposure = ValueFITS(line);
          }
          else if (line.StartsWith("ISOSPEED"))
          {
            iso = ValueFITS(line);
          }
          else if (line.StartsWith("CCD-TEMP"))
          {
            temp = ValueFITS(line);
          }
          else if (line.StartsWith("READOUTM"))
          {
            readoutm = Util.Initials(ValueFITS(line));
          }
          else if (line.StartsWith("GAIN"))
          {
            gain = ValueFITS(line);
          }
          else if (line.StartsWith("OFFSET"))
          {
            offset = ValueFITS(line);
          }
          else if (line.StartsWith("IMAGETYP"))
          {
            imagetype = Util.Initials(ValueFITS(line));
          }
          // This runs after every card, so a value like "ISO 800" becomes "800".
          iso = iso.Replace("ISO", "").Trim();
        }
      }
      return true;
    }
    private static string ValueFITS(string field) // handles both strings and numbers
    {
      // The value field begins after "= ", so cutting at index 9 keeps the space before the value,
      // which the quoted-string pattern expects.
      string text = field.Substring(9);
      // The greedy match runs to the last quote on the card, so "= 'Light Frame'  " yields "Light
      // Frame".
      Match m = Regex.Match(text, @"^\s'(.+)'");
      if (m.Success)
      {
        return m.Groups[1].Value.Trim();
      }
      // An unquoted value is the first non-space token. If it parses as a number it is rewritten
      // with at most four decimals, e.g. "3.000000E+01" becomes "30" and "0.123456" becomes
      // "0.1235".
      m = Regex.Match(text, @"^\s*(\S+)");
      if (m.Success)
      {
        string s = m.Groups[1].Value;
        if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) // canonical floating point
        {
          s = d.ToString("0.####", CultureInfo.InvariantCulture);
        }
        return s;
      }
      // A card with only blanks after the '=' gives an empty value.
      return "";
    }

    public static string Dump(string filename)
    {
      StringBuilder parts = new StringBuilder();
      using (BinaryReader br = new BinaryReader(new FileStream(filename, FileMode.Open, FileAccess.Read), Encoding.ASCII))
      {
        string line = new string(br.ReadChars(80));

        if (!line.StartsWith("SIMPLE  ="))
        {
          if (line.StartsWith("SIMPLE"))
          {
            return "Nonstandard or proprietary FITS format.";
          }
          return "";
        }


        while (!line.StartsWith("END "))
        {
          line = new string(br.ReadChars(80));
          // A zero-length read means end of file, which stops the loop when the header has no END
          // card.
          if (line.Length == 0) break;
          // The END card itself is appended, because the loop only tests the line at the top of
          // the next pass.
          parts.AppendLine(line);
        }

        return parts.ToString();
      }
    }

    public static string Description(string filename)
    {
      try
      {
        if (Decode(filename, out var width, out var height, out var depth, out var bits, out var colorFormat, out var camera,
             out var exposure, out var iso, out var temp, out var readoutm, out var gain, out var offset, out var imagetype))
        {
          if (width == "")
          {
            return camera;
          }

          // The exposure is right-aligned in eight characters, so "30" becomes "      30s" and
          // summary lines stay in columns.
          string s = exposure.PadLeft(8) + "s";
          if (imagetype != "") s += " " + imagetype;
          s += " " + width + " x " + height;
          s += " Bits:" + bits + " " + camera;
          if (colorFormat != "")
          {
            s += " " + colorFormat;
          }
          if (iso != "")
          {
            s += " ISO:" + iso;
          }
          if (gain != "") s += " Gain:" + gain;
          if (offset != "") s += " Ofs:" + offset;
          if (readoutm != "")
          {
            s += " Mode:" + readoutm;
          }
          if (temp != "")
          {
            s += " Temp:" + temp + "C";
          }
          return s;
        }
        return "";
      }
      catch
      {
        // Any exception from opening, reading or parsing gives an empty description.
        return "";
      }
    }
  }
}
