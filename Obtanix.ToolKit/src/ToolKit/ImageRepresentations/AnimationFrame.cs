/*
 * Describes one frame of an animation: an image with an optional display time and rotation, saved
 * through its opted-in JSON fields. Each setter raises PropertyChanged with its property's name,
 * even when the value is unchanged. AssignImageReference writes the field directly and raises
 * nothing. Two frames are equal when their times and angles match and their pictures are the same
 * object or hold the same bytes.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.ImageRepresentations
{
    /// <summary>
    /// One picture of an animation, shown for DisplayTime milliseconds (for ever when not set) and
    /// turned by RotationAngle degrees.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class AnimationFrame : INotifyPropertyChanged, IEquatable<AnimationFrame>
    {
        [JsonProperty("Image")]
        private ISerializableImage _image;

        [JsonProperty("DisplayTime")]
        private int? _displayTime;

        [JsonProperty("RotationAngle")]
        private double? _rotationAngle;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        [JsonConstructor]
        private AnimationFrame()
        {
        }

        public AnimationFrame(ISerializableImage image, int? displayTime = null, double? rotationAngle = null)
        {
            _image = image;
            _displayTime = displayTime;
            _rotationAngle = rotationAngle;
        }

        public ISerializableImage Image
        {
            get { return _image; }
            set
            {
                _image = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Image)));
            }
        }

        public int? DisplayTime
        {
            get { return _displayTime; }
            set
            {
                _displayTime = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DisplayTime)));
            }
        }

        public double? RotationAngle
        {
            get { return _rotationAngle; }
            set
            {
                _rotationAngle = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RotationAngle)));
            }
        }

        /// <summary>
        /// A library image is swapped for the library's current drawing of it.
        /// </summary>
        internal void AssignImageReference(LibraryImageProvider libraryImageProvider)
        {
            // With no provider, or no image, the frame is left as it is.
            if (libraryImageProvider != null && _image != null)
            {
                _image = libraryImageProvider.GetImage(_image);
            }
        }

        public bool Equals(AnimationFrame other)
        {
            // This is a nullable comparison: null equals null but not 0, so a frame with no
            // display time differs from one with 0. ImageEquals ignores the images' names.
            return other != null && _displayTime == other._displayTime && _rotationAngle == other._rotationAngle
                   && (ReferenceEquals(_image, other._image) || (_image != null && _image.ImageEquals(other._image)));
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as AnimationFrame);
        }

        public override int GetHashCode()
        {
            // The image is left out of the hash. For example, DisplayTime 500 with no rotation
            // gives 500 ^ 0 = 500, and so does the same timing with any picture.
            return (_displayTime ?? 0) ^ (_rotationAngle ?? 0).GetHashCode();
        }
    }
}
