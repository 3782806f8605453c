using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

namespace DBASampleTool
{
  /// <summary>
  /// Derived control that can handle a byte array that should be converted into an image or text
  /// </summary>
  public class MyPictureBox : PictureBox
  {
    private byte[] blob = null;
    private TextBox txtBox = null;

    /// <summary>
    /// Image or byte array that can be assigned to the image box - it converts it into an image if possible
    /// </summary>
    public object ImageFromByteArray
    {
      get
      {
        // No data reads back as DBNull, never null.
        if (blob == null)
          return DBNull.Value;
        else
          return blob;
      }

      set
      {
        try
        {
          if ((value == DBNull.Value) || (value == null))
          {
            blob = null;
            ShowTextBox("Null");
            return;
          }

          if (value is Image)
          {
            MemoryStream saved = new MemoryStream();
            ((Image)value).Save(saved, ImageFormat.Png);
            // An Image is stored as PNG bytes, so the getter always returns a byte array.
            value = saved.ToArray();
          }

          blob = (byte[])value;
          // The stream stays open because a GDI+ image reads from its source stream for as long as
          // the image lives.
          MemoryStream ms = new MemoryStream(blob);
          Image image = Image.FromStream(ms, true);

          // The previous image is disposed before being replaced.
          if (Image != null)
            Image.Dispose();
          Image = image;
          if (txtBox != null)
            txtBox.Visible = false;
          this.Size = image.Size;
        } // try
        catch
        {
          // This is reached when the bytes do not decode as an image.
          ShowTextBox("Binary data (" + blob.Length.ToString("N0") + " bytes)");
        } // catch
      } // set
    } // ImageFromByteArray

    private void ShowTextBox(string text)
    {
      if (Image != null)
        Image.Dispose();
      Image = null;
      // The text box is created once and reused.
      if (txtBox == null)
      {
        txtBox = new TextBox();
        txtBox.Anchor = AnchorStyles.Top | AnchorStyles.Left;
        txtBox.Left = 0;
        txtBox.Top = 0;
        txtBox.Width = 200;
        txtBox.Height = 20;
        this.Controls.Add(txtBox);
        txtBox.ReadOnly = true;
        txtBox.BorderStyle = BorderStyle.None;
      } // if

      txtBox.Text = text;
      txtBox.Show();
    } // ShowTextBox
  } // class
}
