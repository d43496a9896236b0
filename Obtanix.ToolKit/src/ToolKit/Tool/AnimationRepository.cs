/*
 * Keeps an ordered list of Animation objects that can be saved through Json.NET, which writes it
 * as "Animations", or through ISerializable, which uses the key "_animations". A deserialized or
 * cloned repository has no service provider. Its animations get their LibraryImageProvider
 * references only once SetServiceProvider is called. After that, Add wires each new animation as
 * it arrives.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Obtanix.ToolKit.ImageRepresentations;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
  [JsonObject(MemberSerialization.OptIn), Serializable]
  public class AnimationRepository : ISerializable
  {
    public delegate void Action(Animation animation);

    #region members
    private IServiceProvider _serviceProvider;

    [JsonProperty(PropertyName = "Animations")]
    private List<Animation> _animations = new List<Animation>();
    #endregion
    [JsonConstructor]
    public AnimationRepository()
    {
    }

    /// <summary>
    /// Restores only the list, so _serviceProvider stays null until SetServiceProvider runs.
    /// </summary>
    public AnimationRepository(SerializationInfo info, StreamingContext context)
    {
      this._animations = info.Get<List<Animation>>("_animations");
    }

    #region interface implementations
    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      info.AddValue("_animations", _animations);
    }

    public void SetServiceProvider(IServiceProvider serviceProvider)
    {
      this._serviceProvider = serviceProvider;
      // Animations added later through Add are wired there instead, as long as the provider is
      // already set.
      foreach (var animation in _animations)
      {
        animation.AssignImageReferences((LibraryImageProvider)_serviceProvider.GetService(typeof(LibraryImageProvider)));
      }
    }
    #endregion

    #region public interface
    public void Clear()
    {
      _animations.Clear();
    }

    public AnimationRepository Clone()
    {
      // Shallow copy: both repositories share the same Animation instances, and the clone gets no
      // service provider.
      AnimationRepository result = new AnimationRepository();
      foreach (var animation in _animations)
      {
        result._animations.Add(animation);
      }
      return result;
    }

    /// <summary>
    /// The action must not add or remove animations, because List enumeration throws on
    /// modification.
    /// </summary>
    public void ForEach(Action action)
    {
      foreach (var animation in _animations)
      {
        action(animation);
      }
    }

    /// <summary>
    /// Adds the provided animation iff it was not already in the list, and returns the resulting animation
    /// </summary>
    public Animation Add(Animation newAnimation)
    {
      // Identity check: the same instance is returned unchanged, without reassigning images.
      if (Contains(newAnimation))
        return newAnimation;

      if (_serviceProvider != null)
        newAnimation.AssignImageReferences((LibraryImageProvider)_serviceProvider.GetService(typeof(LibraryImageProvider)));

      // An equal but distinct animation already stored is returned in place of the new one. The
      // new one is not stored, although its image references were already assigned above.
      foreach (var animation in _animations)
      {
        if (newAnimation.Equals(animation))
        {
          return animation;
        }
      }

      _animations.Add(newAnimation);
      return newAnimation;
    }

    /// <summary>
    /// Immediately replaces all animations represented in this repository with other animations, 
    /// without informing the animations of their pending deletion.
    /// </summary>
    /// <param name="other"></param>
    public void ReplaceAnimationsWith(AnimationRepository other)
    {
      Clear();
      // Adds the other repository's instances directly and skips Add's identity and equality
      // checks.
      other.ForEach((animation) =>
      {
        _animations.Add(animation);
      });
    }

    public bool Contains(Animation animation)
    {
      return _animations.FirstOrDefault((animatedImage) => (object)animatedImage == (object)animation) != null;
    }

    /// <summary>
    /// Removes the specified animation from this repository iff it is controlled by this repository.
    /// </summary>
    /// <param name="animation"></param>
    public void Remove(Animation animation)
    {
      // Matches by reference and removes only the first occurrence. An unknown animation leaves
      // the list unchanged.
      var index = _animations.FindIndex((animatedImage) => (object)animatedImage == (object)animation);
      if (index >= 0)
      {
        _animations.RemoveAt(index);
      }
    }
    #endregion
  }
}
