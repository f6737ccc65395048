/*
 * Holds one file's metadata as tag-name-to-value pairs and renders it three ways: every entry, the
 * fixed ordered SelectedKeys subset, or a one-line summary. When the Error entry reads "Unknown
 * file type" or "File format error", the two list renderers rebuild the file path from Directory
 * and File Name. They then ask SER, then FITS, then XISF for header text and use the first
 * non-empty answer. The one-line summary makes that same probe for every file, and when a probe
 * succeeds it returns after the date and name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace EXIFLOG
{
  /// <summary>
  /// Keys are the tag names exactly as MetadataCollector parses them, so every lookup here depends
  /// on those spellings.
  /// </summary>
  public class ImageMetadata : Dictionary<string, string>
  {
    // standard set:
    public static string[] SelectedKeys = { "File Name", "File Modification Date/Time", "Create Date", "Camera Model Name", "Model", "Image Size",
         "GPS Latitude", "GPS Longitude", "GPS Altitude", "Video Frame Count","Frame Rate", "Video Codec",  "Compressor ID",
          "Bit Depth", "Exposure Time", "F Number", "ISO",  "Focal Length", "Lens ID", "Lens Spec", "Long Exposure Noise Reduction",
        "Long Exposure Noise Reduction 2","High ISO Noise Reduction","Noise Reduction",  "Bitpix", "Naxis 1", "Naxis 2", "Object", "Observation Date", "Camera", "Ccdtemp", "Exptime",
    };

    // all fields in dictionary:
    public List<string> ToAllStrings()
    {
      List<string> result = new List<string>(100);
      foreach (string k in Keys)
      {
        // An "Unknown file type" error row is left out of the listing, while a "File format error"
        // row is kept; both cases still reach the header probe below.
        if (k == "Error" && this["Error"] == "Unknown file type") continue;
        // Keys are right-aligned to 40 characters so the " : " separators line up in one column;
        // longer keys push past it.
        result.Add(k.PadLeft(40) + " : " + this[k]);
      }
      if (ContainsKey("Error") &&

        (this["Error"] == "Unknown file type"
        || this["Error"] == "File format error")
        )
      {
        // Directory uses forward slashes, which are converted before Path.Combine; this branch
        // needs both Directory and File Name entries, since the indexer throws
        // KeyNotFoundException for a missing key.
        string dirname = this["Directory"].Replace('/', Path.DirectorySeparatorChar);
        string fullname = Path.Combine(dirname, this["File Name"]);
        // Each reader returns "" for a file that is not its format. For FITS and XISF a non-empty
        // Description serves only as the format test, and the full Dump text replaces it.
        string header = SER.Description(fullname);
        if (header == "")
        {
          header = FITS.Description(fullname);
          if (header != "")
            header = FITS.Dump(fullname);
        }
        if (header == "")
        {
          header = XISF.Description(fullname);
          if (header != "")
            header = XISF.Dump(fullname);
        }
        if (header != "")
        {
          // Multi-line header text becomes one labelled row plus continuation rows indented by 43
          // spaces, the width of a 40-character key plus " : ", so they align under the first
          // value.
          string[] lines = header.Split('\n');
          result.Add("Header data".PadLeft(40) + " : " + lines[0]);
          for (int i = 1; i < lines.Length; i++)
            result.Add(" ".PadLeft(40) + "   " + lines[i]);
        }
      }
      return result;

    }


    // selected fields in order:
    public List<string> ToSelectedStrings()
    {
      List<string> result = new List<string>(100);
      foreach (string k in SelectedKeys)
      {
        string value;
        // A missing key leaves value null, and null or empty values are skipped, so rows follow
        // SelectedKeys order with gaps closed.
        TryGetValue(k, out value);
        if (!string.IsNullOrEmpty(value)) result.Add(k.PadLeft(40) + " : " + value);
      }
      if (ContainsKey("Error") && 
        
        ( this["Error"] == "Unknown file type" 
        || this["Error"] == "File format error" )

        )
      {
        string dirname = this["Directory"].Replace('/', Path.DirectorySeparatorChar);
        string fullname = Path.Combine(dirname, this["File Name"]);
        // Unlike ToAllStrings, no Dump is called and the text is not split on newlines, so the
        // header is added as a single row.
        string header = SER.Description(fullname);
        if(header=="")
          header = FITS.Description(fullname);
        if (header == "")
          header = XISF.Description(fullname);
        if (header != "")
          result.Add("Header data".PadLeft(40) + " : " + header);
      }
      return result;

    }

    // summary
    public string ToString(bool fileNameFirst)
    {
      StringBuilder result = new StringBuilder();
      // With fileNameFirst the name is padded to 40 columns so the dates line up; otherwise the
      // name follows the date with " : ".
      if (fileNameFirst)
      {
        result.Append(this["File Name"].PadRight(40));
        result.Append(" ");
      }
      // Needs at least 19 characters. The first 19 are kept, and positions 4 and 7 become hyphens:
      // a value shaped like "YYYY:MM:DD hh:mm:ss+zone" gives "YYYY-MM-DD hh:mm:ss".
      string dt = this["File Modification Date/Time"].Substring(0, 19);
      char[] dtChars = dt.ToCharArray();
      dtChars[7] = '-';
      dtChars[4] = '-';
      result.Append(new string(dtChars) + "  ");
      if (!fileNameFirst)
      {
        result.Append(this["File Name"]);
        result.Append(" : ");
      }
      string dirname = this["Directory"].Replace('/', Path.DirectorySeparatorChar);
      string fullname = Path.Combine(dirname, this["File Name"]);
      // This probe runs for every file, not only for error entries; a recognised format returns
      // here, so none of the tags below are appended.
      string header = SER.Description(fullname);
      if (header == "")
        header = FITS.Description(fullname);
      if (header == "")
        header = XISF.Description(fullname);
      if (header != "")
      {
        result.Append(header);
        return result.ToString();
      }

      // Exposure is right-aligned in 8 columns before the "s" so that values line up across rows.
      if (ContainsKey("Exposure Time"))
        result.Append(this["Exposure Time"].PadLeft(8) + "s");

      // "6000x4000" becomes "6000 x 4000".
      if (ContainsKey("Image Size"))
        result.Append(" " + this["Image Size"].Replace("x", " x "));
      if (ContainsKey("Bit Depth"))
        result.Append(" Bits:" + this["Bit Depth"]);

      // Camera Model Name is preferred over Model.
      string cam = "";
      if (ContainsKey("Camera Model Name"))
      {
        cam = this["Camera Model Name"];
      }
      else if (ContainsKey("Model"))
      {
        cam = this["Model"];
      }

      string makename = "";
      if (ContainsKey("Make"))
      {
        // The first word of Make is prefixed unless the model already starts with it, ignoring
        // case. Make "Acme Imaging" with model "X100" gives "Acme X100", while model "ACME X100"
        // stays as is. With no Make, makename is "", StartsWith("") is true and cam is unchanged.
        makename = this["Make"].Split(' ')[0];
      }

      if (!cam.StartsWith(makename, StringComparison.OrdinalIgnoreCase))
      {
        cam = makename + " " + cam;
      }
      result.Append(" " + cam);
      // Lens data appears only when F Number exists and does not start with "0", so a value like
      // "0.0" prints nothing; focal length keeps its first word, so "50.0 mm" gives "50.0mm".
      if (ContainsKey("F Number") && !this["F Number"].StartsWith("0"))
      {
        if (ContainsKey("Focal Length"))
        {
          result.Append(" " + this["Focal Length"].Split(' ')[0] + "mm");
        }
        result.Append(" f/" + this["F Number"]);
      }
      if (ContainsKey("Video Frame Count"))
        result.Append(" " + this["Video Frame Count"].PadLeft(1) + " frames");
      if (ContainsKey("Frame Rate"))
        result.Append(" " + this["Frame Rate"].PadLeft(1) + " fps");

      // Video Codec wins over Compressor ID. A present but blank value becomes "?" so the Codec
      // label still appears, padded to at least four characters.
      string cod = "";
      if (ContainsKey("Video Codec"))
      {
        cod = this["Video Codec"];
        if (string.IsNullOrWhiteSpace(cod)) cod = "?";
      }
      else if (ContainsKey("Compressor ID"))
      {
        cod = this["Compressor ID"];
        if (string.IsNullOrWhiteSpace(cod)) cod = "?";
      }
      if (cod != "")
      {
        result.Append("  Codec:" + cod.PadRight(4));
      }

      if (ContainsKey("ISO"))
        result.Append(" ISO:" + this["ISO"]);
      string nr = "";
      if (ContainsKey("Long Exposure Noise Reduction"))
      {
        nr = this["Long Exposure Noise Reduction"];
      }
      // The second long-exposure tag replaces the first only when the first is "Off" and the
      // second is not.
      if (nr == "Off" && ContainsKey("Long Exposure Noise Reduction 2") && this["Long Exposure Noise Reduction 2"] != "Off")
      {

        nr = this["Long Exposure Noise Reduction 2"]; // DSLRs

      }
      // The generic tag is read only when the first long-exposure tag is absent or empty; "Off"
      // prints nothing.
      if (nr == "" && ContainsKey("Noise Reduction"))
      {
        nr = this["Noise Reduction"];
      }

      if (nr != "" && nr != "Off")
        result.Append(" NR:" + nr);


      // The first non-empty of four alternative tags is used, in the order shown; "Off" prints
      // nothing.
      string efcs = "";
      if (ContainsKey("Live View Shooting"))
      {
        efcs = this["Live View Shooting"];
      }
      if (efcs == "" && ContainsKey("Electronic Front-Curtain Shutter"))
      {
        efcs = this["Electronic Front-Curtain Shutter"];
      }
      if (efcs == "" && ContainsKey("Electronic Front Curtain Shutter"))
      {
        efcs = this["Electronic Front Curtain Shutter"];
      }
      if (efcs == "" && ContainsKey("Electronic Front Curtain"))
      {
        efcs = this["Electronic Front Curtain"];
      }

      if (efcs != "" && efcs != "Off")
        result.Append(" EFCS:" + efcs);

      // small cameras
      if (ContainsKey("Camera Temperature"))
        result.Append(" Temp:" + this["Camera Temperature"].Replace(" ", "").PadRight(1));

      if (ContainsKey("GPS Latitude") && ContainsKey("GPS Longitude"))
      {
        // Each coordinate must split into at least five space-separated parts. Parts 4, 0, 2 and 3
        // are reassembled, so 47 deg 22' 30.50" N becomes N47°22'30.50".
        string[] parts1 = this["GPS Latitude"].Split(' ');
        string[] parts2 = this["GPS Longitude"].Split(' ');
        result.Append(" GPS:");
        result.Append(parts1[4] + parts1[0] + "°" + parts1[2] + parts1[3]);
        result.Append(parts2[4] + parts2[0] + "°" + parts2[2] + parts2[3]);
      }
      return result.ToString();
    }

  } //ImageMetadata
}
