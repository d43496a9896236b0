/*
 * Pairs a value string with an Animation. Setting Animation raises AnimationChanged only when the
 * new value compares unequal to the current one, while the constructor sets the field directly and
 * raises nothing.
 */
using Obtanix.ToolKit.ImageRepresentations;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    public class ValueAnimationPairing
    {
        #region events

        public event System.Action AnimationChanged;

        #endregion events

        #region data

        private Animation _animation;

        #endregion data

        #region properties

        public string Value { get; }
        public Animation Animation
        {
            get => _animation;
            set
            {
                if (_animation != value)
                {
                    _animation = value;
                    AnimationChanged?.Invoke();
                }
            }
        }

        #endregion properties

        #region constructors

        public ValueAnimationPairing(string value, Animation animation)
        {
            Value = value;
            _animation = animation;
        }

        #endregion constructors
    }
}
