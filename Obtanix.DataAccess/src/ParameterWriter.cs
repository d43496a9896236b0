/*
 * Copies values from source parameters to target parameters of the same name, with one write in
 * flight at a time. The constructor queues the non-null sources and calls WriteNext, which
 * dequeues until Write starts a write. That write's callback from WriteDone either calls WriteNext
 * again or ends with writeFailed. When the queue runs dry, writeFinished is raised. Both endings
 * call Dispose first, which empties the queue and drops the callbacks so neither fires twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Writes the values of a list of parameters to the parameters of the same names in a target
    /// document, one after another, starting at construction. A parameter the target lacks, or
    /// that is unvalued at the source, is skipped; the first refused write ends the writing with
    /// writeFailed. Disposing it stops after the write in progress.
    /// </summary>
    public partial class ParameterWriter : IDisposable
    {
        private readonly Queue<IParameter> _pending;
        private readonly IParameterDocument _target;
        private Action _writeFinished;
        private Action<string> _writeFailed;

        public ParameterWriter(List<IParameter> parameters, IParameterDocument targetParameterDocument, Action writeFinished, Action<string> writeFailed)
        {
            // Null entries are dropped here; an empty list reaches writeFinished before the
            // constructor returns.
            _pending = new Queue<IParameter>(parameters.Where(p => p != null));
            _target = targetParameterDocument;
            _writeFinished = writeFinished;
            _writeFailed = writeFailed;
            WriteNext();
        }

        public int RemainingCount => _pending.Count;

        public void Dispose()
        {
            _pending.Clear();
            _writeFinished = null;
            _writeFailed = null;
        }

        private void WriteNext()
        {
            // Unvalued sources, and sources Write cannot start, are passed over in this same loop.
            // A target that calls back at once, as the setting caches do, re-enters WriteNext
            // before Write returns true, and the nested call carries on with the queue.
            while (_pending.Count > 0)
            {
                var source = _pending.Dequeue();
                if (source.IsValued && Write(source))
                {
                    return;
                }
            }
            // The callback is read before Dispose, which sets the field to null.
            var finished = _writeFinished;
            Dispose();
            finished?.Invoke();
        }

        /// <summary>Starts the write of one parameter; false when there is nothing to write.</summary>
        private bool Write(IParameter source)
        {
            if (source is LookupTableParameter sourceTable)
            {
                var targetTable = _target.GetTableParameter(source.Name);
                if (targetTable == null)
                {
                    return false;
                }
                // A table is not written as a whole: its arrays go to the end of the queue in
                // reverse order and are written later as array parameters, so returning false
                // keeps the loop going.
                foreach (var array in sourceTable.Value.Arrays.Reverse())
                {
                    _pending.Enqueue(array);
                }
                return false;
            }
            if (source is IArrayParameter sourceArray)
            {
                var targetArray = _target.GetArrayParameter(source.Name);
                if (targetArray == null)
                {
                    return false;
                }
                targetArray.WriteValues(0, sourceArray.TextValue.Elements, WriteDone(source), null);
                return true;
            }
            if (source is IBasicParameter sourceBasic)
            {
                var targetBasic = _target.Parameter(source.Name);
                if (targetBasic == null)
                {
                    return false;
                }
                targetBasic.WriteValue(sourceBasic.TextValue, WriteDone(source), null);
                return true;
            }
            if (source is ILogicManagerParameter sourceLogic)
            {
                var targetLogic = _target.GetLogicManagerParameter(source.Name);
                if (targetLogic == null)
                {
                    return false;
                }
                targetLogic.WriteValue(sourceLogic.Value, WriteDone(source), null);
                return true;
            }
            if (source is StructureParameter sourceStructure)
            {
                var targetStructure = _target.GetStructureParameter(source.Name);
                if (targetStructure == null)
                {
                    return false;
                }
                targetStructure.WriteValue(sourceStructure.TextValue, WriteDone(source), null);
                return true;
            }
            return false;
        }

        private WriteFinishedDelegate WriteDone(IParameter source)
        {
            return succeeded =>
            {
                if (!succeeded)
                {
                    // Read before Dispose nulls it; the rest of the queue is dropped, so later
                    // parameters are not written.
                    var failed = _writeFailed;
                    Dispose();
                    failed?.Invoke("Writing " + source.Name + " failed.");
                    return;
                }
                WriteNext();
            };
        }
    }
}
