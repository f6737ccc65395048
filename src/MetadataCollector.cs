/*
 * Runs the external exiftool executable over a batch of files and turns its tab-separated output
 * into one ImageMetadata per file. Run writes the names to a temporary argument file and
 * RunExifTool launches the tool on it. Every stdout and stderr line is collected into the static
 * CapturedOutput list, which ParseExiftoolOutput then groups into records. RunExifTool resets that
 * shared list, so the steps must run in this order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace EXIFLOG
{
  public static class MetadataCollector
  {
    private static List<string> CapturedOutput;
    /// <summary>
    /// The tool is looked up in the application's base directory, not on the PATH.
    /// </summary>
    private static readonly string ExifTool = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "exiftool.exe");
    public static List<ImageMetadata> Run(IEnumerable<string> filenames)
    {

      if (!File.Exists(ExifTool))
      {
        throw new ApplicationException("EXIFLOG requires a copy of exiftool.exe (with that name) in the same folder as EXIFLOG.exe.");
      }



      // Names are passed one per line through a file rather than on the command line; the finally
      // block removes that file even when starting the tool throws.
      var argFileName = Path.GetTempFileName();
      File.WriteAllLines(argFileName, filenames.ToArray());
      try
      {
        RunExifTool(argFileName);
      }
      finally
      {
        File.Delete(argFileName);
      }

      return ParseExiftoolOutput();

    }

    static void RunExifTool(string argFileName)
    {
      CapturedOutput = new List<string>();
      // -q quiets informational messages, -t requests tab-separated tag/value lines and -@ reads
      // arguments from the file, whose path is quoted so spaces survive.
      ProcessStartInfo p = new ProcessStartInfo(ExifTool, "-q -t -@ \"" + argFileName + "\"");
      p.CreateNoWindow = true;

      p.RedirectStandardOutput = true;
      p.RedirectStandardError = true;
      p.UseShellExecute = false;

      using (Process process = new Process { StartInfo = p })
      {
        process.OutputDataReceived += OutputHandler;
        process.ErrorDataReceived += OutputHandler;

        process.Start();
        // Both streams are read asynchronously before WaitForExit, so neither pipe buffer can fill
        // and stall the tool.
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        process.WaitForExit();
      }
    }


    private static void OutputHandler(object sendingProcess,
            DataReceivedEventArgs outLine)
    {

      // Data is null at end of stream. The parser skips null lines. Output and error lines arrive
      // on separate threads, so adds are locked.
      lock (CapturedOutput)
      {
        CapturedOutput.Add(outLine.Data);
      }

    }

    /// <summary>
    /// Only lines that split into exactly two tab-separated pieces count. A File Name tag starts a
    /// new record once the current one already has a name, and a repeated tag overwrites the
    /// earlier value. The last record is always added, so empty output yields one empty
    /// ImageMetadata.
    /// </summary>
    private static List<ImageMetadata> ParseExiftoolOutput()
    {
      var listOfMetadata = new List<ImageMetadata>();

      var currFile = new ImageMetadata();
      foreach (var line in CapturedOutput)
      {
        if (string.IsNullOrEmpty(line))
        {
          continue;
        }

        var pieces = line.Split('\t');
        if (pieces.Length != 2)
        {
          continue;
        }

        if (pieces[0] == "File Name")
        {
          if (currFile.ContainsKey("File Name"))
          {
            listOfMetadata.Add(currFile);
            currFile = new ImageMetadata();
          }
        }
        currFile[pieces[0]] = pieces[1];
      }
      listOfMetadata.Add(currFile);
      return listOfMetadata;
    } // ParseExiftoolOutput()

  } // MetadataCollector
}
