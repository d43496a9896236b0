/*
 * Presents a structure setting as a parameter: its name and hidden flag come from the descriptor,
 * while its value, session, restrictions and write state all come from the value cache it is built
 * with. Writes go to the base class's scheduler, and the scheduled step calls the cache's write at
 * default priority. Comparison and search work on the whole value or on its elements, and export
 * writes nothing.
 */
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Obtanix.DataAccess.Formatters;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>A parameter made of fields, read and written as one value; its fields are also offered as structure field parameters.</summary>
    public partial class StructureParameter : ParameterBase
    {
        private readonly IStructureParameterValueCache _cache;

        /// <summary>
        /// The same cache is passed to the base and also kept here with its structure type, so the
        /// structure-specific members can reach it.
        /// </summary>
        public StructureParameter(IStructureParameterValueCache cache, StructureParameterDescriptor descriptor, ParameterWriteScheduler writeScheduler)
            : base(cache, writeScheduler)
        {
            _cache = cache;
            Descriptor = descriptor;
        }

        public IStructureParameterValueCache ValueCache => _cache;

        public StructureParameterDescriptor Descriptor { get; }

        public override ParameterName Name => Descriptor.Name;

        public override bool IsHidden => Descriptor.IsHidden;

        public override ISession Session => _cache.Session;

        public override bool IsValued => _cache.IsValued;

        public TextValue TextValue => _cache.TextValue;

        public override bool IsReadRestricted => _cache.IsReadRestricted;

        public override bool IsWriteRestricted => _cache.IsWriteRestricted;

        public override bool IsWriting => _cache.IsWriting;

        public override bool IsDifferentFromInitialValue
            => IsValued && Descriptor.InitialValue != null && !TextValue.Equals(Descriptor.InitialValue);

        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, object writeLock)
        {
            // ScheduleWrite gets the lock, a step that starts the cache write with the scheduler's
            // completion callback, and the caller's writeFinished.
            ScheduleWrite(writeLock,
                (grantedLock, done) => _cache.WriteValue(value, done, BasicParameterValueCache.DefaultPriority),
                writeFinished);
        }

        public void AddToPollingGroup(IParameterPollingGroup pollingGroup, object user)
        {
            pollingGroup.Add(this, user);
        }

        public void RemoveFromPollingGroup(IParameterPollingGroup pollingGroup, object user)
        {
            pollingGroup.Remove(this, user);
        }

        public override void AbortWriteRequest()
        {
            _cache.AbortWriteRequest();
        }

        public override void BeUnvalued()
        {
            _cache.BeUnvalued();
        }

        public override bool HasSameValueAs(IParameter other)
        {
            var otherStructure = other as StructureParameter;
            // Two parameters match only when both are structures and both are valued or both
            // unvalued; two unvalued structures count as the same.
            if (otherStructure == null || IsValued != otherStructure.IsValued)
            {
                return false;
            }
            return !IsValued || TextValue.Equals(otherStructure.TextValue);
        }

        public override string[] GetMatchingValues(Regex regex)
        {
            // Gives an empty array rather than touching a value that is absent or that the session
            // may not read.
            if (!IsValued || IsReadRestricted)
            {
                return new string[0];
            }
            // Each element is matched on its own text, so a pattern that fits one field returns
            // only that field's text, not the joined structure.
            return TextValue.Elements.Select(e => e.ToString()).Where(text => regex.IsMatch(text)).ToArray();
        }

        /// <summary>Structures are exported through their field parameters.</summary>
        public override void Export(IExportFormatter formatter, string numberFormat, CultureInfo cultureInfo)
        {
        }
    }
}
