using System.Collections.Generic;

namespace Obtanix.Can
{
    /// <summary>
    /// The receive filter of a channel whose adapter delivers every frame: admits all frames
    /// until the first Allow, then only the frames that match one of the allowed patterns.
    /// </summary>
    internal sealed class ReceiveFilter
    {
        readonly List<KeyValuePair<uint, uint>> _standard = new List<KeyValuePair<uint, uint>>();
        readonly List<KeyValuePair<uint, uint>> _extended = new List<KeyValuePair<uint, uint>>();
        volatile bool _isSet;

        public void Allow(uint idPattern, uint mask, bool isExtended)
        {
            lock (this)
            {
                (isExtended ? _extended : _standard).Add(new KeyValuePair<uint, uint>(idPattern & mask, mask));
                _isSet = true;
            }
        }

        public bool Admits(CanIdentifier identifier)
        {
            if (!_isSet)
                return true;
            lock (this)
            {
                foreach (var pattern in identifier.IsExtended ? _extended : _standard)
                {
                    if ((identifier.Value & pattern.Value) == pattern.Key)
                        return true;
                }
                return false;
            }
        }
    }
}
