// Stand-in for the NotateXpress 8 annotation library (PegasusImaging.WinForms.NotateXpress8),
// which cannot be had here. A working replacement with only the members MDAS calls: annotation
// layers held in memory (name, description, visibility, selection, text elements, selected tool),
// saved to and loaded from a byte array in this stand-in's own format, copied and pasted between
// controllers through a process-wide clipboard, drawn on the view they are attached to and in
// ImageXView.Print, and burned into the image by Brand.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using PegasusImaging.WinForms.ImagXpress8;

namespace PegasusImaging.WinForms.NotateXpress8
{
    public enum AnnotationMode { Content, ReadOnly }
    public enum AnnotationTool { NX_TOOL_SELECT, NX_TOOL_RECTANGLE, NX_TOOL_ELLIPSE, NX_TOOL_TEXT, NX_TOOL_LINE, NX_TOOL_FREEHAND }
    public enum TextJustification { Left, Center, Right }
    public enum BackStyle { Opaque, Transparent }

    public class LoadOptions { }

    public class SaveOptions
    {
        public bool AllLayers { get; set; }
        public Layer SaveLayer { get; set; }
    }

    public class TextTool
    {
        public Rectangle BoundingRectangle { get; set; }
        public TextJustification TextJustification { get; set; }
        public Color TextColor { get; set; } = Color.Black;
        public BackStyle BackStyle { get; set; }
        public string Text { get; set; } = "";
        public Font TextFont { get; set; } = new Font(FontFamily.GenericSansSerif, 12);
        internal bool Selected;

        internal void Draw(Graphics graphics, PointF origin, SizeF scale)
        {
            var rect = new RectangleF(origin.X + BoundingRectangle.X * scale.Width, origin.Y + BoundingRectangle.Y * scale.Height,
                BoundingRectangle.Width * scale.Width, BoundingRectangle.Height * scale.Height);
            if (BackStyle == BackStyle.Opaque) graphics.FillRectangle(Brushes.White, rect);
            var format = new StringFormat
            {
                Alignment = TextJustification == TextJustification.Center ? StringAlignment.Center
                    : TextJustification == TextJustification.Right ? StringAlignment.Far : StringAlignment.Near,
            };
            using (var font = new Font(TextFont.FontFamily, Math.Max(1f, TextFont.Size * Math.Min(scale.Width, scale.Height)), TextFont.Style))
            using (var brush = new SolidBrush(TextColor))
                graphics.DrawString(Text, font, brush, rect, format);
        }
    }

    /// <summary>
    /// Holds only TextTool elements in this stub, whereas NotateXpress elements can be rectangles,
    /// ellipses, lines, freehand and other annotation types too.
    /// </summary>
    public class ElementCollection : IEnumerable<TextTool>
    {
        internal readonly List<TextTool> Items = new List<TextTool>();

        public int Count => Items.Count;
        public TextTool this[int index] => Items[index];
        public void Add(TextTool element) { Items.Add(element); }
        public void SelectAll(bool selected) { foreach (var element in Items) element.Selected = selected; }
        public IEnumerator<TextTool> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ImageToolbarDefaults
    {
        public IntPtr DibHandle { get; set; }
    }

    public class Toolbar
    {
        public AnnotationTool Selected { get; set; }
        public ImageToolbarDefaults ImageToolbarDefaults { get; } = new ImageToolbarDefaults();
    }

    public class Layer
    {
        internal LayerCollection Owner;

        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public bool Active { get; set; }
        public bool Visible { get; set; } = true;
        public ElementCollection Elements { get; } = new ElementCollection();
        public Toolbar Toolbar { get; } = new Toolbar();

        public void Select()
        {
            if (Owner != null) Owner.SelectedLayer = this;
        }

        /// <summary>Puts a copy of the layer on the clipboard, from where any controller can paste it.</summary>
        public void Copy()
        {
            LayerCollection.Clipboard = LayerCollection.Write(new[] { this });
        }
    }

    public class LayerCollection : IEnumerable<Layer>
    {
        internal static byte[] Clipboard;
        readonly List<Layer> items = new List<Layer>();
        internal Layer SelectedLayer;
        readonly NotateXpress owner;

        internal LayerCollection(NotateXpress owner) { this.owner = owner; }

        public int Count => items.Count;
        public Layer this[int index] => items[index];
        public bool IsPasteAvailable => Clipboard != null;

        public void Add(Layer layer)
        {
            layer.Owner = this;
            items.Add(layer);
        }

        public void Remove(Layer layer)
        {
            items.Remove(layer);
            if (SelectedLayer == layer) SelectedLayer = null;
        }

        public Layer Selected() => SelectedLayer;

        public void Paste()
        {
            if (Clipboard == null) return;
            foreach (var layer in Read(Clipboard)) Add(layer);
        }

        public byte[] SaveToByteArray(SaveOptions options)
        {
            var layers = options.AllLayers ? items.ToArray() : new[] { options.SaveLayer ?? SelectedLayer }.Where(l => l != null).ToArray();
            return Write(layers);
        }

        /// <summary>Adds the layers held in the bytes; the first one becomes the selected layer.</summary>
        public void FromByteArray(byte[] data, LoadOptions options)
        {
            var layers = Read(data);
            foreach (var layer in layers) Add(layer);
            if (layers.Count > 0) layers[0].Select();
        }

        /// <summary>Burns the visible layers into the image of the controller's client window.</summary>
        public void Brand(int bitDepth)
        {
            // bitDepth is ignored here, and the layers are drawn onto the bitmap at its own pixel
            // format, whereas NotateXpress brands at the bit depth given.
            var image = ImageXView.ImageOf(owner.ClientWindow);
            if (image == null) return;
            using (var graphics = Graphics.FromImage(image.Bitmap))
                foreach (var layer in items.Where(l => l.Visible))
                    foreach (var element in layer.Elements) element.Draw(graphics, PointF.Empty, new SizeF(1, 1));
        }

        internal static byte[] Write(IEnumerable<Layer> layers)
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write("NXLAYERS");
                var list = layers.ToList();
                writer.Write(list.Count);
                foreach (var layer in list)
                {
                    writer.Write(layer.Name ?? "");
                    writer.Write(layer.Description ?? "");
                    writer.Write(layer.Visible);
                    writer.Write(layer.Active);
                    writer.Write((int)layer.Toolbar.Selected);
                    writer.Write(layer.Elements.Count);
                    foreach (var element in layer.Elements)
                    {
                        var r = element.BoundingRectangle;
                        writer.Write(r.X); writer.Write(r.Y); writer.Write(r.Width); writer.Write(r.Height);
                        writer.Write(element.Text ?? "");
                        writer.Write(element.TextColor.ToArgb());
                        writer.Write(element.TextFont.FontFamily.Name);
                        writer.Write(element.TextFont.Size);
                        writer.Write((int)element.TextFont.Style);
                        writer.Write((int)element.TextJustification);
                        writer.Write((int)element.BackStyle);
                    }
                }
            }
            return stream.ToArray();
        }

        internal static List<Layer> Read(byte[] data)
        {
            var layers = new List<Layer>();
            using (var reader = new BinaryReader(new MemoryStream(data)))
            {
                if (reader.ReadString() != "NXLAYERS") throw new InvalidDataException("Not an annotation layer set.");
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    var layer = new Layer { Name = reader.ReadString(), Description = reader.ReadString(), Visible = reader.ReadBoolean(), Active = reader.ReadBoolean() };
                    layer.Toolbar.Selected = (AnnotationTool)reader.ReadInt32();
                    int elements = reader.ReadInt32();
                    for (int j = 0; j < elements; j++)
                    {
                        layer.Elements.Add(new TextTool
                        {
                            BoundingRectangle = new Rectangle(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32()),
                            Text = reader.ReadString(),
                            TextColor = Color.FromArgb(reader.ReadInt32()),
                            TextFont = new Font(reader.ReadString(), reader.ReadSingle(), (FontStyle)reader.ReadInt32()),
                            TextJustification = (TextJustification)reader.ReadInt32(),
                            BackStyle = (BackStyle)reader.ReadInt32(),
                        });
                    }
                    layers.Add(layer);
                }
            }
            return layers;
        }

        public IEnumerator<Layer> GetEnumerator() => items.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>An annotation controller attached to a view or an image through ClientWindow.</summary>
    public class NotateXpress : IDisposable
    {
        static readonly List<NotateXpress> live = new List<NotateXpress>();

        public NotateXpress()
        {
            Layers = new LayerCollection(this);
            lock (live) live.Add(this);
        }

        public IntPtr ClientWindow { get; set; }
        public bool ImagXpressSave { get; set; }
        public AnnotationMode InteractMode { get; set; }
        public LayerCollection Layers { get; }

        /// <summary>Draws the visible layers of every controller attached to the view or the image.</summary>
        internal static void DrawLayersOf(IntPtr view, IntPtr image, Graphics graphics, PointF origin, SizeF scale)
        {
            List<NotateXpress> attached;
            lock (live) attached = live.Where(n => n.ClientWindow != IntPtr.Zero && (n.ClientWindow == view || n.ClientWindow == image)).ToList();
            foreach (var controller in attached)
                foreach (var layer in controller.Layers.Where(l => l.Visible))
                    foreach (var element in layer.Elements) element.Draw(graphics, origin, scale);
        }

        public void Dispose()
        {
            lock (live) live.Remove(this);
        }
    }
}
