/*
 * Checks the record list built from three sample headers in each of the three log layouts, the
 * lookup of exiftool.exe, the rules for a camera summary, and the FITS, SER and XISF header
 * readers called directly. Records are indexed by tag names such as "File Name".
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace EXIFLOG
{
  public class ImageMetadataTests
  {
    static ImageMetadataList Collect()
    {
      return new ImageMetadataList(new[] { TestFiles.M31, TestFiles.Jupiter, TestFiles.Dark });
    }

    [Fact]
    public void SummaryCarriesEachHeaderDescription()
    {
      var records = Collect();

      Assert.Equal(new[] { "m31.fits", "jupiter.ser", "dark.xisf" }, records.Select(r => r["File Name"]));
      string[] descriptions = { TestFiles.M31Description, TestFiles.JupiterDescription, TestFiles.DarkDescription };
      for (int i = 0; i < 3; i++)
      {
        // For example "2026:12:01 22:10:05+01:00" gives "2026-12-01", the form the summary starts
        // with.
        string date = records[i]["File Modification Date/Time"].Substring(0, 10).Replace(':', '-');
        Assert.Matches("^" + date + " \\d\\d:\\d\\d:\\d\\d  " + records[i]["File Name"] + " : ", records[i].ToString(false));
        Assert.EndsWith(" : " + descriptions[i], records[i].ToString(false));
        // With the name first, the name fills 40 columns before the date.
        Assert.StartsWith(records[i]["File Name"].PadRight(40) + " " + date, records[i].ToString(true));
        Assert.EndsWith("  " + descriptions[i], records[i].ToString(true));
      }
    }

    [Fact]
    public void SelectedViewHasReadFieldsAndHeaderData()
    {
      var records = Collect();

      var fits = records[0].ToSelectedStrings();
      Assert.Equal(TestFiles.Line("File Name", "m31.fits"), fits[0]);
      Assert.Contains(TestFiles.Line("Bitpix", "16"), fits);
      Assert.Contains(TestFiles.Line("Naxis 1", "4"), fits);
      // Only the SER and XISF records end with a Header data line; the FITS one has none.
      Assert.DoesNotContain(fits, l => l.Contains("Header data"));
      Assert.Equal(TestFiles.Line("Header data", TestFiles.JupiterDescription), records[1].ToSelectedStrings().Last());
      Assert.Equal(TestFiles.Line("Header data", TestFiles.DarkDescription), records[2].ToSelectedStrings().Last());
    }

    [Fact]
    public void AllViewDumpsHeaderInPlaceOfError()
    {
      var all = Collect()[2].ToAllStrings();

      Assert.Contains(TestFiles.Line("Directory", TestFiles.Folder), all);
      Assert.DoesNotContain(all, l => l.Contains("Unknown file type"));
      int first = all.IndexOf(TestFiles.Line("Header data", "<?xml version=\"1.0\"?>"));
      Assert.True(first > 0);
      // Continuation lines are indented 43 spaces: the 40-column key plus the 3 characters of " :
      // ".
      Assert.Equal(new string(' ', 43) + "<xisf version=\"1.0\">", all[first + 1]);
      Assert.Equal(new string(' ', 43) + "</xisf>", all.Last());
    }

    [Fact]
    public void ExiftoolIsFoundBesideTheProgramOnly()
    {
      string exiftool = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "exiftool.exe");
      // The current folder holds no exiftool.exe, so the first lookup succeeds only through the
      // program folder and the second fails once that copy is renamed.
      Environment.CurrentDirectory = TestFiles.Folder;
      try
      {
        Assert.Equal("m31.fits", new ImageMetadataList(new[] { TestFiles.M31 })[0]["File Name"]);
        File.Move(exiftool, exiftool + ".away");
        var e = Assert.Throws<ApplicationException>(() => new ImageMetadataList(new[] { TestFiles.M31 }));
        Assert.Equal("EXIFLOG requires a copy of exiftool.exe (with that name) in the same folder as EXIFLOG.exe.", e.Message);
      }
      finally
      {
        Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
        // Puts the program back for later tests even when an assertion failed.
        if (!File.Exists(exiftool)) File.Move(exiftool + ".away", exiftool);
      }
    }

    [Fact]
    public void CameraSummaryRules()
    {
      // Gives the record a real file at the Directory and File Name it names.
      File.WriteAllText(Path.Combine(TestFiles.Folder, "camera.jpg"), "not a header");
      var metadata = new ImageMetadata
      {
        { "File Name", "camera.jpg" }, { "Directory", TestFiles.Folder }, { "File Modification Date/Time", "2026:12:01 22:10:05+01:00" },
        { "Exposure Time", "30" }, { "Make", "NIKON CORPORATION" }, { "Model", "D850" }, { "Focal Length", "50.0 mm" }, { "F Number", "0.0" },
        { "ISO", "800" }, { "Long Exposure Noise Reduction", "Off" }, { "Long Exposure Noise Reduction 2", "On" },
        { "Electronic Front-Curtain Shutter", "On" }, { "GPS Latitude", "52 deg 30' 12.34\" N" }, { "GPS Longitude", "13 deg 24' 1.20\" E" },
      };
      // With F Number 0.0, focal length and aperture are left out; Make and Model give NIKON D850,
      // NR takes the second noise-reduction field, and both GPS fields give the position.
      Assert.Equal("2026-12-01 22:10:05  camera.jpg :       30s NIKON D850 ISO:800 NR:On EFCS:On GPS:N52°30'12.34\"E13°24'1.20\"", metadata.ToString(false));

      metadata["F Number"] = "5.6";
      metadata["Camera Model Name"] = "Nikon D850";
      metadata["Long Exposure Noise Reduction 2"] = "Off";
      metadata["Video Frame Count"] = "250";
      metadata["Frame Rate"] = "25";
      metadata.Remove("GPS Longitude");
      // Now Camera Model Name replaces Make and Model, focal length and f/5.6 appear, frames and
      // rate are added, NR:Off is dropped, and GPS goes with one coordinate missing.
      Assert.EndsWith("      30s Nikon D850 50.0mm f/5.6 250 frames 25 fps ISO:800 EFCS:On", metadata.ToString(false));
    }

    [Fact]
    public void HeaderReaderRules()
    {
      string odd = TestFiles.Fits("odd.fits", "SIMPLE = T");
      // A card without the fixed-column layout is reported as nonstandard by both readers.
      Assert.Equal("(Nonstandard FITS)", FITS.Description(odd));
      Assert.Equal("Nonstandard or proprietary FITS format.", FITS.Dump(odd));
      Assert.EndsWith("END".PadRight(80) + Environment.NewLine, FITS.Dump(TestFiles.M31));
      var culture = CultureInfo.CurrentCulture;
      // Under a culture with decimal commas the FITS numbers must still read as 30s and -10.5C.
      CultureInfo.CurrentCulture = new CultureInfo("de-DE");
      try
      {
        Assert.Equal(TestFiles.M31Description, FITS.Description(TestFiles.M31));
      }
      finally
      {
        CultureInfo.CurrentCulture = culture;
      }

      string mono = TestFiles.Ser("mono.ser", 0, 16, "ASCOM=ZWO ASI174MM (ASCOM Camera)");
      // Color 0 gives MONO and the ASCOM prefix and suffix are trimmed from the camera; Jupiter's
      // color 100 with 8 bits gives Bits:24 RGB instead.
      Assert.Equal(" 640 x 480  Bits:16    250 frames MONO ZWO ASI174MM", SER.Description(mono));
      // Each reader returns an empty string for a file of another kind.
      Assert.Equal("", SER.Description(TestFiles.M31));

      string bare = TestFiles.Xisf("bare.xisf", "<xisf><Property id=\"Instrument:Camera:Name\" type=\"String\">ASI2600MC</Property></xisf>");
      Assert.Equal("ASI2600MC", XISF.Description(bare));
      Assert.Equal("", XISF.Description(TestFiles.Jupiter));

      // Header files are only read, so one that is open elsewhere for reading still decodes.
      using (File.Open(TestFiles.Jupiter, FileMode.Open, FileAccess.Read, FileShare.Read))
      using (File.Open(TestFiles.Dark, FileMode.Open, FileAccess.Read, FileShare.Read))
      {
        Assert.Equal(TestFiles.JupiterDescription, SER.Description(TestFiles.Jupiter));
        Assert.Equal(TestFiles.DarkDescription, XISF.Description(TestFiles.Dark));
        Assert.EndsWith("</xisf>", XISF.Dump(TestFiles.Dark));
      }
    }
  }
}
