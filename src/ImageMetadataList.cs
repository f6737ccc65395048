/*
 * Builds a list of per-image metadata by running exiftool once over a batch of file paths and
 * parsing its tab-separated output. The constructor writes the paths to a temporary argument file,
 * runs the tool with stdout and stderr both feeding one captured line list, deletes the file, then
 * splits the lines into records.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;

namespace EXIFLOG
{
    internal class ImageMetadataList : List<ImageMetadata>
    {
        List<string> CapturedOutput;
        /// <summary>
        /// Resolved beside the application's base directory, not through PATH.
        /// </summary>
        static readonly string ExifTool = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "exiftool.exe");

        public ImageMetadataList(IEnumerable<string> filenames)
        {
            if (!File.Exists(ExifTool))
                throw new ApplicationException("EXIFLOG requires a copy of exiftool.exe (with that name) in the same folder as EXIFLOG.exe.");

            string tempFileName = Path.GetTempFileName();
            File.WriteAllLines(tempFileName, filenames.ToArray());

            // The temp file is deleted even if the run throws; parsing is then skipped because the
            // exception propagates.
            try           { RunExifTool(tempFileName); }
            finally       { File.Delete(tempFileName); }

            ParseExiftoolOutput();
        }

        #region Private methods

        private void RunExifTool(string argFileName)
        {
            CapturedOutput = new List<string>();

            var psi = new ProcessStartInfo(ExifTool, "-q -t -@ \"" + argFileName + "\"");
            psi.CreateNoWindow = true;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            psi.UseShellExecute = false;

            using (var process = new Process() { StartInfo = psi })
            {
                process.OutputDataReceived += new DataReceivedEventHandler(OutputHandler);
                process.ErrorDataReceived += new DataReceivedEventHandler(OutputHandler);

                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                process.WaitForExit();
            }
        }

        private void OutputHandler(object sendingProcess, DataReceivedEventArgs outLine)
        {
            // The stdout and stderr handlers can fire on different threads, so appends to the
            // shared list are serialized. End-of-stream null lines are added too and skipped
            // later.
            lock (CapturedOutput)
            {
                CapturedOutput.Add(outLine.Data);
            }
        }

        private void ParseExiftoolOutput() 
        { 
            var metadata = new ImageMetadata();

            foreach (var line in CapturedOutput)
            {
                if (string.IsNullOrEmpty(line)) continue;

                var sa = line.Split(new char[] { '\t' });

                // Lines without exactly one tab are dropped.
                if (sa.Length != 2) continue;

                // A repeated "File Name" starts the next file's record. For example, "File
                // Name\ta.jpg", "Make\tX", "File Name\tb.jpg" produce two records.
                if (sa[0] == "File Name" && metadata.ContainsKey("File Name"))
                {
                    this.Add(metadata);
                    metadata = new ImageMetadata();
                }

                metadata[sa[0]] = sa[1];
            }

            // The final record is always added, so empty output still yields one empty entry.
            this.Add(metadata);        
        }

        #endregion
    }
}
