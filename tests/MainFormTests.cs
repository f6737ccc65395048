/*
 * Drives the form as a user would: loads files through the constructor, switches the view box and
 * feeds a drop, then reads the log text.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace EXIFLOG
{
  public class MainFormTests
  {
    static TextBox Log(Form form)
    {
      // The text box is the only one placed directly on the form, since the other controls sit
      // inside the panel.
      return form.Controls.OfType<TextBox>().Single();
    }

    [Fact]
    public void ShowsSummaryThenOtherView()
    {
      using (var form = new MainForm(new[] { TestFiles.M31, TestFiles.Jupiter }))
      {
        var lines = Log(form).Lines;
        Assert.Equal(2, lines.Length);
        Assert.Matches("  m31.fits : " + TestFiles.M31Description + "$", lines[0]);
        Assert.Matches("  jupiter.ser : " + TestFiles.JupiterDescription + "$", lines[1]);

        // Setting the index raises SelectedIndexChanged, which reruns ShowLog in the
        // selected-fields view.
        form.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<ComboBox>().Single().SelectedIndex = 1;
        lines = Log(form).Lines;
        Assert.Contains(TestFiles.Line("Bitpix", "16"), lines);
        Assert.Contains(TestFiles.Line("Header data", TestFiles.JupiterDescription), lines);
        // Each record in this view ends with a blank line, so the line before the second record's
        // first line is empty.
        Assert.Equal("", lines[System.Array.IndexOf(lines, TestFiles.Line("File Name", "jupiter.ser")) - 1]);
      }
    }

    [Fact]
    public void LogsDroppedFile()
    {
      using (var form = new MainForm(new string[0]))
      {
        var drop = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { TestFiles.Dark }), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy);
        // OnDragDrop is protected, so reflection calls it to raise the DragDrop event the form
        // handles.
        typeof(Control).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { drop });

        Assert.EndsWith("  dark.xisf : " + TestFiles.DarkDescription, Log(form).Lines.Single());
      }
    }
  }
}
