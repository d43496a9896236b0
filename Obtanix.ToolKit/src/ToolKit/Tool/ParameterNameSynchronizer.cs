/*
 * Keeps a list of IParameterNameSynchronizer objects and subscribes to the SynchronizationRequsted
 * event of each one. When one of them raises that event, every other listed synchronizer is asked
 * to synchronize with it. Members added through the constructor or AddParameterNameSynchronizers
 * are subscribed at once. After deserialization, subscription waits until the
 * DocumentSerializationContext raises DeserializationFinished. Dispose and
 * RemoveParameterNameSynchronizer detach the handler again.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Obtanix.DataAccess.Serialization;
using Obtanix.DataSerialization;
using Obtanix.ToolKit.Interfaces;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Relays a name change from one synchronizer to all the others held in the list.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Serializable]
    public class ParameterNameSynchronizer : IDisposable, ISerializable
    {
        /// <summary>
        /// The list is the only serialized state. Json writes it under
        /// "ParameterNameSynchronizers", and the binary path writes it under the field name through
        /// GetObjectData.
        /// </summary>
        [JsonProperty("ParameterNameSynchronizers")]
        private readonly IList<IParameterNameSynchronizer> _parameterNameSynchronizers = new List<IParameterNameSynchronizer>();

        /// <summary>
        /// Duplicates in the given list are dropped, as in AddParameterNameSynchronizers.
        /// </summary>
        public ParameterNameSynchronizer(IList<IParameterNameSynchronizer> parameterNameSynchronizers)
        {
            AddParameterNameSynchronizers(parameterNameSynchronizers);
        }

        /// <summary>
        /// Json fills the list after construction, and handlers are attached later through
        /// Deserialized.
        /// </summary>
        [JsonConstructor]
        public ParameterNameSynchronizer()
        {
            
        }
        
        /// <summary>
        /// Each handler is detached before the list is cleared, because clearing first would leave
        /// the synchronizers still able to raise into this instance.
        /// </summary>
        public void Dispose()
        {
            foreach (IParameterNameSynchronizer synchronizer in _parameterNameSynchronizers)
            {
                synchronizer.SynchronizationRequsted -= SynchronizeParameterName;
            }
            _parameterNameSynchronizers.Clear();
        }

        #region Serialization

        /// <summary>
        /// This is the binary path, which reads back the list stored by GetObjectData.
        /// </summary>
        protected ParameterNameSynchronizer(SerializationInfo info, StreamingContext context)
        {
            this._parameterNameSynchronizers = info.Get<IList<IParameterNameSynchronizer>>(nameof(_parameterNameSynchronizers));
            // Handlers are attached only when the whole document finishes loading, not while the
            // list is still being read.
            FinishDeserialization(context);
        }

        [OnDeserialized]
        public void Deserialized(StreamingContext context)
        {
            // The Json path runs FinishDeserialization here; the binary path already calls it from
            // the serialization constructor.
            if (context.UsingJsonSerialization())
            {
                FinishDeserialization(context);
            }
        }

        /// <summary>
        /// If the context carries no DocumentSerializationContext, no handlers are attached, so the
        /// restored synchronizers relay nothing.
        /// </summary>
        private void FinishDeserialization(StreamingContext context)
        {
            var docContext = context.GetAdditionalContext<DocumentSerializationContext>();
            if(docContext != null)
            {
                docContext.DeserializationFinished += DeserializationFinished;
            }
        }

        private void DeserializationFinished(DocumentSerializationContext toolDocumentContext)
        {
            foreach (IParameterNameSynchronizer synchronizer in _parameterNameSynchronizers)
            {
                synchronizer.SynchronizationRequsted += SynchronizeParameterName;
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(nameof(_parameterNameSynchronizers), _parameterNameSynchronizers);
        }
        #endregion

        /// <summary>
        /// Returns the live list, so adding to it directly skips event subscription.
        /// </summary>
        public IList<IParameterNameSynchronizer> ParameterNameSynchronizers
        {
            get { return _parameterNameSynchronizers; }
        }

        public bool ContainsSynchronizers
        {
            get { return _parameterNameSynchronizers.Count > 0; }
        }
        
        public void AddParameterNameSynchronizers(IList<IParameterNameSynchronizer> parameterNameSynchronizers)
        {
            foreach (IParameterNameSynchronizer synchronizer in parameterNameSynchronizers)
            {
                // A synchronizer already listed is neither stored nor subscribed again.
                if (!_parameterNameSynchronizers.Contains(synchronizer))
                {
                    synchronizer.SynchronizationRequsted += SynchronizeParameterName;
                    _parameterNameSynchronizers.Add(synchronizer);
                }
            }
        }

        /// <summary>
        /// The handler is detached as well as the item removed, so the removed synchronizer no
        /// longer triggers relays.
        /// </summary>
        public void RemoveParameterNameSynchronizer(IParameterNameSynchronizer parameterNameSynchronizer)
        {
            parameterNameSynchronizer.SynchronizationRequsted -= SynchronizeParameterName;
            _parameterNameSynchronizers.Remove(parameterNameSynchronizer);
        }
        
        /// <summary>
        /// For example, with A, B and C listed, A raising the event leads to
        /// B.SynchronizeParameterName(A) and C.SynchronizeParameterName(A).
        /// </summary>
        private void SynchronizeParameterName(IParameterNameSynchronizer parameterNameSynchronizer)
        {
            foreach (IParameterNameSynchronizer synchronizer in _parameterNameSynchronizers)
            {
                // The requesting synchronizer is skipped so it is not asked to synchronize with
                // itself.
                if (!synchronizer.Equals(parameterNameSynchronizer))
                {
                    synchronizer.SynchronizeParameterName(parameterNameSynchronizer);
                }
            }
        }

    }
}
