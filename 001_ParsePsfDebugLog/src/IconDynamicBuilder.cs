/*
 * Builds a multi-size icon from a vector DrawingImage. Each requested size is rendered to a square
 * 32-bit bitmap, and the bitmaps are encoded as PNG and packed into ICO format in memory. That
 * stream is then decoded back into a BitmapFrame.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Linq;

public static class IconDynamicBuilder
{
    public static BitmapFrame FromDrawingImage(DrawingImage drawing, int[] sizes)
    {
        if (drawing == null) throw new ArgumentNullException("drawing");
        if (sizes == null || sizes.Length == 0) throw new ArgumentException("At least one size must be specified.", "sizes");

        // Rasterize for each size
        var bitmaps = sizes
            .Select(size => Rasterize(drawing, size))
            .ToList();

        // The stream is disposed on return, so the frame is decoded from it at once (OnLoad).
        using (var ms = new MemoryStream())
        {
            WriteIco(ms, bitmaps);
            ms.Position = 0;

            // Return as a Frame
            return BitmapFrame.Create(ms, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
        }
    }

    private static BitmapSource Rasterize(DrawingImage drawing, int size)
    {
        var image = new Image
        {
            Source = drawing,
            Width = size,
            Height = size,
            Stretch = Stretch.Uniform
        };
        // An element rendered to a bitmap needs layout first; Measure and Arrange give the Image
        // its size-by-size bounds.
        image.Measure(new Size(size, size));
        image.Arrange(new Rect(0, 0, size, size));
        // At 96 DPI one device-independent unit is one pixel, so the bitmap is exactly size pixels
        // square.
        var rtb = new RenderTargetBitmap(size, size, 96, 96, PixelFormats.Pbgra32);
        rtb.Render(image);
        // Freezing makes the bitmap read-only and usable from other threads.
        rtb.Freeze();
        return rtb;
    }
    private static void WriteIco(Stream stream, List<BitmapSource> images)
    {
        // leaveOpen is true, so disposing the writer leaves the MemoryStream open for reading.
        // BinaryWriter writes little-endian, the byte order ICO uses.
        using (var bw = new BinaryWriter(stream, System.Text.Encoding.UTF8, true))
        {
            // ICONDIR
            bw.Write((short)0); // reserved
            bw.Write((short)1); // type
            bw.Write((short)images.Count); // count

            // Each directory entry takes 16 bytes after the 6-byte header, so the first PNG starts
            // at 6 + 16 × count. Example: three sizes put it at byte 54.
            long dirPos = stream.Position;
            // Reserve directory entries
            for (int i = 0; i < images.Count; i++)
            {
                bw.Write((byte)0); // width placeholder
                bw.Write((byte)0); // height placeholder
                bw.Write((byte)0); // colors
                bw.Write((byte)0); // reserved
                bw.Write((short)1); // planes
                bw.Write((short)32); // bitcount
                bw.Write(0); // bytesInRes placeholder
                bw.Write(0); // offset placeholder
            }

            // Write PNG data for each image
            var pngs = new byte[images.Count][];
            var offsets = new int[images.Count];
            for (int i = 0; i < images.Count; i++)
            {
                using (var pngStream = new MemoryStream())
                {
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(images[i]));
                    encoder.Save(pngStream);
                    pngs[i] = pngStream.ToArray();
                }
            }
            for (int i = 0; i < images.Count; i++)
            {
                // The absolute offset of this PNG within the stream, stored as the entry's image
                // offset.
                offsets[i] = (int)stream.Position;
                bw.Write(pngs[i]);
            }

            // Update directory
            stream.Position = dirPos;
            for (int i = 0; i < images.Count; i++)
            {
                var img = images[i];
                int w = img.PixelWidth;
                // The dimension is held in one byte, with 0 standing for 256. The width is written
                // twice because Rasterize makes every bitmap square.
                bw.Write((byte)(w == 256 ? 0 : w));
                bw.Write((byte)(w == 256 ? 0 : w));
                bw.Write((byte)0);
                bw.Write((byte)0);
                bw.Write((short)1);
                bw.Write((short)32);
                // The entry's byte length is the size of its encoded PNG.
                bw.Write(pngs[i].Length);
                bw.Write(offsets[i]);
            }
        }
    }
}
