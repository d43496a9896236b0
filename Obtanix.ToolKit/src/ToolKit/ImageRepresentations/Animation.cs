/*
 * Keeps a named list of frames that Json.NET and binary serialization can store. Listeners are
 * told through PropertyChanged when the name is set or the frame list changes. Every construction
 * path, deserialization included, hooks the list's CollectionChanged to FramesChanged, so adding,
 * removing or moving a frame reports Frames. Equality compares the name and every frame in order.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.ImageRepresentations
{
    /// <summary>
    /// A named sequence of pictures shown on buttons and images; a single picture is an animation
    /// of one frame. The tool's animation repository shares equal animations between controls.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class Animation : INotifyPropertyChanged, IEquatable<Animation>
    {
        [JsonProperty("Name")]
        private string _name;

        [JsonProperty("Frames")]
        private ObservableCollection<AnimationFrame> _frames = new ObservableCollection<AnimationFrame>();

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        [JsonConstructor]
        public Animation()
        {
            _frames.CollectionChanged += FramesChanged;
        }

        public Animation(ISerializableImage image, string name)
            : this()
        {
            _name = name;
            // A null image gives an animation with no frames, rather than one frame that holds
            // null.
            if (image != null)
            {
                _frames.Add(new AnimationFrame(image));
            }
        }

        /// <summary>
        /// Runs after either serializer has filled the fields. A missing or null Frames value gets
        /// an empty list, and unsubscribing before subscribing leaves exactly one handler, whether
        /// or not a constructor already hooked it.
        /// </summary>
        [OnDeserialized]
        private void Deserialized(StreamingContext context)
        {
            if (_frames == null)
            {
                _frames = new ObservableCollection<AnimationFrame>();
            }
            _frames.CollectionChanged -= FramesChanged;
            _frames.CollectionChanged += FramesChanged;
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name)));
            }
        }

        public ObservableCollection<AnimationFrame> Frames => _frames;

        /// <summary>
        /// Library images in the frames are replaced by the ones the installed libraries hold.
        /// </summary>
        public void AssignImageReferences(LibraryImageProvider libraryImageProvider)
        {
            foreach (var frame in _frames)
            {
                frame.AssignImageReference(libraryImageProvider);
            }
        }

        public bool Equals(Animation other)
        {
            // The count check is needed because Zip stops at the shorter list; frames [A, B]
            // against [A, B, C] would otherwise pass.
            return other != null && _name == other._name && _frames.Count == other._frames.Count
                   && _frames.Zip(other._frames, (a, b) => a.Equals(b)).All(equal => equal);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Animation);
        }

        public override int GetHashCode()
        {
            // Built only from the name and the frame count, which equal animations share; frame
            // contents are left to Equals.
            return (_name ?? string.Empty).GetHashCode() ^ _frames.Count;
        }

        public override string ToString()
        {
            return _name;
        }

        /// <summary>
        /// Changes inside a frame, such as a new DisplayTime, do not come through here; only
        /// changes to the list itself do.
        /// </summary>
        private void FramesChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Frames)));
        }
    }
}
