/*
 * Stores a raster picture as PNG bytes plus its width and height, and turns it back into a Bitmap
 * on demand. The Image constructor encodes through ToPng and leaves the name null. AsGreyscale
 * decodes the picture, recolours every pixel and re-encodes the result into a new instance with
 * the same name and size.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Newtonsoft.Json;

namespace Obtanix.ToolKit.ImageRepresentations
{
    /// <summary>
    /// A bitmap kept as PNG data with its pixel size.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class SerializableImage : SerializableImageBase
    {
        [JsonProperty("Width")]
        private int _width;

        [JsonProperty("Height")]
        private int _height;

        [JsonConstructor]
        private SerializableImage()
        {
        }

        public SerializableImage(byte[] data, string name, int width, int height)
            : base(data, name)
        {
            _width = width;
            _height = height;
        }

        /// <summary>
        /// image must not be null, because ToPng calls Save on it before the width and height are
        /// read.
        /// </summary>
        public SerializableImage(Image image)
            : this(ToPng(image), null, image.Width, image.Height)
        {
        }

        public override ImageType ImageType => ImageType.Raster;

        public int Width => _width;

        public int Height => _height;

        public Image Image
        {
            get
            {
                // Each read decodes a new Bitmap from the bytes, so callers get a fresh object
                // every time.
                using (var stream = new MemoryStream(Data))
                {
                    return new Bitmap(stream);
                }
            }
        }

        /// <summary>
        /// The same picture in shades of grey (luminance weights 0.299, 0.587, 0.114), alpha kept.
        /// </summary>
        public SerializableImage AsGreyscale
        {
            get
            {
                using (var source = new Bitmap(Image))
                {
                    for (int y = 0; y < source.Height; y++)
                    {
                        for (int x = 0; x < source.Width; x++)
                        {
                            Color color = source.GetPixel(x, y);
                            // For example, pure red (255, 0, 0) gives round(76.245) = 76, so the
                            // pixel becomes (A, 76, 76, 76).
                            int grey = (int)Math.Round(color.R * 0.299 + color.G * 0.587 + color.B * 0.114);
                            source.SetPixel(x, y, Color.FromArgb(color.A, grey, grey, grey));
                        }
                    }
                    // Width and height come from the stored fields, not from the bitmap.
                    return new SerializableImage(ToPng(source), Name, _width, _height);
                }
            }
        }

        public override ISerializableImage Clone(string name)
        {
            // The clone holds the same byte array as this image, not a copy.
            return new SerializableImage(Data, name, _width, _height);
        }

        private static byte[] ToPng(Image image)
        {
            using (var stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }
    }
}
