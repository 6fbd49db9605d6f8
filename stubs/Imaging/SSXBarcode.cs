// Stand-in for the SSXBarcode 4 barcode library (PegasusImaging.WinForms.SSXBarcode4), which
// cannot be had here. Only the members MDAS calls; the barcodes of a page are decoded for real by
// the ZXing.Net package. Analyze takes the page image's handle: the ImageX.DibHandle this
// stand-in's ImagXpress gives the image, as an int.
using System;
using System.Drawing;
using System.Linq;
using PegasusImaging.WinForms.ImagXpress8;
using ZXing;
using ZXing.Common;

namespace PegasusImaging.WinForms.SSXBarcode4
{
    public class Result
    {
        internal Result(string value) { BarcodeValue = value; }
        public string BarcodeValue { get; }
    }

    public class BarcodeReader
    {
        public int MaximumBarcodes { get; set; } = 1;
        /// <summary>The part of the page to search; an empty rectangle means the whole page.</summary>
        public Rectangle Area { get; set; }
        public bool ReturnPossibleBarcodes { get; set; }

        /// <summary>The barcodes of the page, in the order the reader finds them, up to MaximumBarcodes.</summary>
        public Result[] Analyze(int hDIB)
        {
            var image = ImageX.FromDibHandle(new IntPtr(hDIB));
            if (image == null) throw new ArgumentException("No image has this handle.", nameof(hDIB));
            var area = Area.Width > 0 && Area.Height > 0 ? Area : new Rectangle(Point.Empty, image.Bitmap.Size);
            using (var page = image.Bitmap.Clone(area, image.Bitmap.PixelFormat))
            {
                var reader = new ZXing.BarcodeReader { AutoRotate = true, Options = new DecodingOptions { TryHarder = true } };
                var found = reader.DecodeMultiple(page) ?? new ZXing.Result[0];
                return found.Take(MaximumBarcodes).Select(r => new Result(r.Text)).ToArray();
            }
        }
    }

    public class SSXBarcode : IDisposable
    {
        public BarcodeReader reader { get; } = new BarcodeReader();

        public void Dispose() { }
    }
}
