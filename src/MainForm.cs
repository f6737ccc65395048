/*
 * Shows a window that turns image files, given on the command line or dropped onto it, into
 * metadata records and prints them as text. Collect builds the record list and ShowLog rewrites
 * the whole log from it each time the view box or check box changes, so records is the state they
 * share.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace EXIFLOG
{
  internal class MainForm : Form
  {
    /// <summary>
    /// Replaced whole by each successful Collect; starts empty so ShowLog prints nothing before the
    /// first files arrive.
    /// </summary>
    List<ImageMetadata> records = new List<ImageMetadata>();
    TextBox log = new TextBox();
    ComboBox view = new ComboBox();
    CheckBox fileNameFirst = new CheckBox();

    public MainForm(string[] filenames)
    {
      Text = "EXIFLOG";
      Size = new Size(1000, 600);
      AllowDrop = true;

      log.Multiline = true;
      log.ReadOnly = true;
      log.WordWrap = false;
      log.ScrollBars = ScrollBars.Both;
      log.Font = new Font(FontFamily.GenericMonospace, 10);
      log.Dock = DockStyle.Fill;

      view.DropDownStyle = ComboBoxStyle.DropDownList;
      view.Items.AddRange(new object[] { "Summary", "Selected fields", "All fields" });
      view.SelectedIndex = 0;
      view.Width = 150;
      view.SelectedIndexChanged += (s, e) => ShowLog();

      fileNameFirst.Text = "File name first";
      fileNameFirst.AutoSize = true;
      fileNameFirst.CheckedChanged += (s, e) => ShowLog();

      var bar = new FlowLayoutPanel();
      bar.Dock = DockStyle.Top;
      bar.AutoSize = true;
      bar.Controls.Add(view);
      bar.Controls.Add(fileNameFirst);
      // The log is added before the bar so that docking places the bar at the top first and the
      // filled log takes only the space below it.
      Controls.Add(log);
      Controls.Add(bar);
      ActiveControl = view;

      DragEnter += (s, e) =>
      {
        // Other drag data leaves the effect at none, so the drop is refused.
        if (e.Data.GetDataPresent(DataFormats.FileDrop)) e.Effect = DragDropEffects.Copy;
      };
      DragDrop += (s, e) => Collect((string[])e.Data.GetData(DataFormats.FileDrop));

      if (filenames.Length > 0) Collect(filenames);
    }

    void Collect(string[] filenames)
    {
      try
      {
        // On failure the old records and the log stay as they were.
        records = new ImageMetadataList(filenames);
        ShowLog();
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message, Text);
      }
    }

    void ShowLog()
    {
      var lines = new List<string>();
      try
      {
        foreach (var metadata in records)
        {
          if (view.SelectedIndex == 0)
          {
            lines.Add(metadata.ToString(fileNameFirst.Checked));
            continue;
          }
          lines.AddRange(view.SelectedIndex == 1 ? metadata.ToSelectedStrings() : metadata.ToAllStrings());
          lines.Add("");
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message, Text);
      }
      // Runs after the catch, so lines gathered before an error are still shown.
      log.Lines = lines.ToArray();
    }
  }
}
