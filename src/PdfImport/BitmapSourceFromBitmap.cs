/*
 * Converts a GDI+ Bitmap into a WPF BitmapSource for data binding. It takes a GDI bitmap handle
 * from the source, builds the BitmapSource from that handle, and then frees the handle whether or
 * not the conversion succeeded.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;
using System.Globalization;

namespace Autodesk.AutoCAD.Underlay.PdfImport
{
  [ValueConversion(typeof(System.Drawing.Bitmap), typeof(BitmapSource))]
  public class BitmapSourceFromBitmap : IValueConverter
  {
    [DllImport("gdi32.dll")]
    private static extern bool DeleteObject(IntPtr hObject);

    public Object Convert(Object value, System.Type targetType, Object parameter, System.Globalization.CultureInfo culture)
    {
      System.Drawing.Bitmap source = value as System.Drawing.Bitmap;
      // Null or non-Bitmap input yields null, and no handle is created.
      if (source == null) return null;
      IntPtr hBitmap = IntPtr.Zero;
      try
      {
        hBitmap = source.GetHbitmap();
        return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty,
          BitmapSizeOptions.FromEmptyOptions());
      }
      catch (Exception)
      {
        // Any failure becomes null, so the binding gets no image instead of an exception.
        return null;
      }
      finally
      {
        // GetHbitmap allocates a GDI object that the caller must free, so skipping this would leak
        // one handle per conversion.
        if (hBitmap != IntPtr.Zero)
          DeleteObject(hBitmap);
      }
    }

    public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
    {
      throw new NotImplementedException("should not be called");
    }
  }
}
