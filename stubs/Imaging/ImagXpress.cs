// Stand-in for the ImagXpress 8 imaging library (PegasusImaging.WinForms.ImagXpress8), which
// cannot be had here. A working replacement on System.Drawing with only the members MDAS calls:
// an image loaded from a stream, its size, a view that shows it with its annotation layers,
// printing onto a Graphics, and saving as JPEG.
// Own member: ImageX.DibHandle is the handle this stand-in gives a page image, for the callers that
// take an image handle (NotateXpress.ClientWindow, SSXBarcode's reader.Analyze).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace PegasusImaging.WinForms.ImagXpress8
{
    public enum AutoResizeType { BestFit, ResizeImage, CropImage }
    public enum BorderType { None, SingleLine, ThickLine }
    public enum ImageXFormat { Bmp, Jpeg, Png }

    public class ImageXData
    {
        internal ImageXData(Size size) { Width = size.Width; Height = size.Height; }
        public int Width { get; }
        public int Height { get; }
    }

    public class ImageX : IDisposable
    {
        static readonly Dictionary<IntPtr, ImageX> handles = new Dictionary<IntPtr, ImageX>();
        static int lastHandle;

        internal Bitmap Bitmap;

        ImageX(Bitmap bitmap)
        {
            Bitmap = bitmap;
            lock (handles)
            {
                DibHandle = new IntPtr(++lastHandle);
                handles[DibHandle] = this;
            }
        }

        public static ImageX FromStream(Stream stream)
        {
            using (var image = Image.FromStream(stream))
                return new ImageX(new Bitmap(image));
        }

        /// <summary>This stand-in's handle for the image (see the top of this file).</summary>
        public IntPtr DibHandle { get; }

        public ImageXData ImageXData => new ImageXData(Bitmap.Size);

        internal static ImageX FromDibHandle(IntPtr handle)
        {
            lock (handles)
                return handles.TryGetValue(handle, out ImageX image) ? image : null;
        }

        public void Save(string fileName, SaveOptions options)
        {
            var format = options.Format == ImageXFormat.Jpeg ? ImageFormat.Jpeg : options.Format == ImageXFormat.Png ? ImageFormat.Png : ImageFormat.Bmp;
            Bitmap.Save(fileName, format);
        }

        public void Dispose()
        {
            lock (handles) handles.Remove(DibHandle);
            Bitmap.Dispose();
        }
    }

    /// <summary>Holds the image an operation works on.</summary>
    public class Processor
    {
        public ImageX Image { get; set; }
    }

    public class AnnotationSaveOptions
    {
        public bool Save { get; set; }
    }

    public class SaveOptions
    {
        public ImageXFormat Format { get; set; }
        public AnnotationSaveOptions Annotations { get; } = new AnnotationSaveOptions();
    }

    /// <summary>Shows an image, scaled to the view, with the annotation layers attached to the view.</summary>
    public class ImageXView : Control
    {
        static readonly Dictionary<IntPtr, ImageXView> views = new Dictionary<IntPtr, ImageXView>();
        ImageX image;

        public ImageXView()
        {
            DoubleBuffered = true;
            BackColor = SystemColors.Window;
        }

        public ImageX Image
        {
            get { return image; }
            set { image = value; Invalidate(); }
        }
        public AutoResizeType AutoResize { get; set; }
        public BorderType BorderType { get; set; }
        public BorderStyle BorderStyle { get; set; }

        internal static ImageX ImageOf(IntPtr handle)
        {
            lock (views)
                if (views.TryGetValue(handle, out ImageXView view)) return view.Image;
            return ImageX.FromDibHandle(handle);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            lock (views) views[Handle] = this;
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            lock (views) views.Remove(Handle);
            base.OnHandleDestroyed(e);
        }

        /// <summary>Draws the image and its visible annotation layers into the bounds.</summary>
        public void Print(Graphics graphics, Rectangle bounds)
        {
            if (image == null) return;
            graphics.DrawImage(image.Bitmap, bounds);
            var scale = new SizeF((float)bounds.Width / image.Bitmap.Width, (float)bounds.Height / image.Bitmap.Height);
            NotateXpress8.NotateXpress.DrawLayersOf(IsHandleCreated ? Handle : IntPtr.Zero, image.DibHandle, graphics, bounds.Location, scale);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (image != null) Print(e.Graphics, ClientRectangle);
            if (BorderType != BorderType.None)
                ControlPaint.DrawBorder(e.Graphics, ClientRectangle, Color.Black, BorderType == BorderType.ThickLine ? ButtonBorderStyle.Outset : ButtonBorderStyle.Solid);
        }
    }
}
