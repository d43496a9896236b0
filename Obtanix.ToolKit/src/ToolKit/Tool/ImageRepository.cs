/*
 * Keeps a list of shareable images and hands back an existing entry instead of storing a second
 * one when an added image matches by reference or by ImageEquals. Add stores a clone renamed
 * through GetUniqueName, while FindEquivalentImage and ReplaceImagesWith store the given instances
 * as they are. Lookups and removal go by exact name, and the first match wins. The list is written
 * under "_images" for binary formatting and as "Images" for JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.ToolKit.ImageRepresentations;
using Obtanix.ToolKit.Tool.Serialization;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class ImageRepository : ISerializable
    {
        [JsonConstructor]
        public ImageRepository()
        {
        }
        
        public ImageRepository(SerializationInfo info, StreamingContext context)
        {
            ToolKitDocumentSerializationContext toolkitContext = context.Context as ToolKitDocumentSerializationContext;
            // Documents older than version 67 hold concrete SerializableImage objects. These wait
            // in _legacyDeserializedImages until the context raises DeserializationFinished.
            // Without a toolkit context the current format is assumed.
            if ( toolkitContext != null && toolkitContext.Version < 67 )
            {
                _legacyDeserializedImages = info.Get<List<SerializableImage>>("_images");
                toolkitContext.DeserializationFinished += BinaryDeserializationFinished;
            }
            else
            {
                _images = info.Get<List<ISerializableImage>>("_images");
            }
        }

        private void BinaryDeserializationFinished(DocumentSerializationContext obj)
        {
            // Casts each legacy image to the interface. Until this runs, _images is still the
            // empty list from its initializer.
            _images = _legacyDeserializedImages.ConvertAll(image => (ISerializableImage)image);
        }
        
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_images", _images);
        }

        private List<SerializableImage> _legacyDeserializedImages = new List<SerializableImage>();
        
        [JsonProperty(PropertyName = "Images")]
        private List<ISerializableImage> _images = new List<ISerializableImage>();
        public delegate void Action(ISerializableImage image);

        public void Clear() 
            => _images.Clear();

        /// <summary>
        /// The copy is shallow: the new repository gets its own list, but that list holds the same
        /// image instances.
        /// </summary>
        public ImageRepository Clone()
        {
            ImageRepository repo = new ImageRepository();
            foreach (ISerializableImage image in _images)
            {
                repo._images.Add(image);
            }
            return repo;
        }

        public void ForEach(Action action)
        {
            foreach (ISerializableImage image in _images)
            {
                action(image);
            }
        }

        /// <summary>
        /// Callers must use the returned image, which may be an already stored equivalent rather
        /// than newImage. For example, if "Logo" is stored and an unequal image named "Logo" is
        /// added, a clone named "Logo1" is stored and returned.
        /// </summary>
        public ISerializableImage Add(ISerializableImage newImage)
        {
            if ( Contains(newImage) ) return newImage;

            // Don't add a duplicate
            foreach (ISerializableImage image in _images)
            {
                if (newImage.ImageEquals(image))
                    return image;
            }

            ISerializableImage newSharedImage = newImage.Clone(GetUniqueName(newImage.Name));
            _images.Add(newSharedImage);
            return newSharedImage;
        }

        public void ReplaceImagesWith(ImageRepository other)
        {
            Clear();
            // References are copied without cloning or renaming. If other is this repository,
            // Clear empties it first, so it ends up empty.
            other.ForEach(image => _images.Add(image));
        }

        public bool Contains(ISerializableImage image)
            => _images.FirstOrDefault(serializableImage => serializableImage == image) != null;

        public bool Contains(string imageName) 
            => _images.FirstOrDefault(serializableImage => serializableImage.Name.Equals(imageName)) != null;

        public ISerializableImage GetImage(string name) 
            => _images.FirstOrDefault(serializableImage => serializableImage.Name.Equals(name));

        public void Remove(string name)
        {
            if (!Contains(name))
                return;

            // Only the first image with that name is removed.
            _images.Remove(_images.First(repoImage => repoImage.Name.Equals(name)));

        }

        /// <summary>
        /// Stores the image itself, with no clone and no unique name, when nothing equivalent
        /// exists. Null input returns null and adds nothing.
        /// </summary>
        private ISerializableImage FindOrAddEquivalentImage(ISerializableImage image)
        {
            if ( image == null )
                return null;
            ISerializableImage existingImage = _images.FirstOrDefault(serializableImage => serializableImage.ImageEquals(image));
            if ( existingImage == null )
            {   // so we don't need to create a clone at this point
                _images.Add(image);
                return image;
            }
            return existingImage;
        }

        public ISerializableImage FindEquivalentImage(ISerializableImage image)
            => FindOrAddEquivalentImage(image);

        private string GetUniqueName(string name)
        {
            string uniqueName = name;
            // Numbers are appended to the original name until a free one is found. For example,
            // with "Icon" and "Icon1" taken, the result is "Icon2". Names are compared with
            // case-sensitive string.Equals.
            if (Contains(name))
            {
                int i = 1;
                while (Contains(uniqueName + i))
                    i++;
                uniqueName += i;
            }
            return uniqueName;
        }
    }
}
