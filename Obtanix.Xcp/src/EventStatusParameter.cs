/*
 * Reads and commands an XCP event status parameter on top of the data-access base class. When the
 * descriptor supports selection, a command first writes the event id as a signed 32-bit integer to
 * the selector address and, once that succeeds, writes the command's invoke value to the command
 * address; the value is refreshed afterwards. A refresh reads a state word and an event count, and
 * reads the event records as an array of structures only on the first read or when the state has
 * changed. _readOperation and _writeOperation are each shared by the two steps of these chains, so
 * IsUpdating stays true across both reads.
 */
using System;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Xcp.Operation;
using SID = Obtanix.Sid;

namespace Obtanix.Xcp
{
    class EventStatusParameter : DataAccess.EventStatusParameter
    {
        private int _eventState;
        private int _eventCount;
        private ReadValue _readOperation;
        private WriteValue _writeOperation;
        private EventStatusDescriptor.CommandDescriptor _executingCommand;
        /// <summary>
        /// Type of the event id written to the selector address.
        /// </summary>
        private IntegerDescriptor _int32Descriptor = new IntegerDescriptor(32, true);

        /// <summary>
        /// Layout of the state block: a signed 32-bit state followed by a signed 16-bit event
        /// count.
        /// </summary>
        private StructureDescriptor _eventStateStructure = new StructureDescriptor(
            new IDataTypeDescriptor[]
                {
                    new IntegerDescriptor(32, true),
                    new IntegerDescriptor(16, true)
                });

        public EventStatusParameter(Session session, EventStatusDescriptor descriptor)
            : base(session, descriptor)
        {
        }

        protected override bool IsUpdating => _readOperation != null;

        private Connection Connection => ((Session)Session).Connection;

        protected override void AbortReadRequest()
        {
            AbortOperation(_readOperation);
            _readOperation = null;
        }

        protected override void Command(EventStatusDescriptor.CommandDescriptor command, int eventId)
        {
            if (!Descriptor.IsSelectionSupported)
            {	// then command cannot include specific event id
                // Without selection, only commands that apply to all events can be sent, and they
                // go straight to the command address.
                if (!command.IsCommandAll)
                {
                    throw new InvalidOperationException("Command with selected events not supported");
                }
                BeginCommand(command);
                return;
            }
            // Kept so that WriteSelectorFinished can send this command once the selector has been
            // written.
            _executingCommand = command;
            _writeOperation = new WriteValue(Descriptor.SelectorCommunicationProperties.XcpAddress.Value,
                                             Connection.IsLittleEndian,
                                             Connection.MaximumBlockSize,
                                             Connection.MinimumBlockSeperationTime,
                                             new SID.TextValue(eventId.ToString()),
                                             _int32Descriptor,
                                             WriteSelectorFinished);
            Connection.Execute(_writeOperation);
        }

        private void WriteSelectorFinished(XcpOperation writeOperation)
        {
            if (_writeOperation == null) return;
            _writeOperation = null;
            if (!writeOperation.DidSucceed)
            {
                System.Diagnostics.Trace.WriteLine(GetType().Name + " Command selector write failed.", GetType().Assembly.FullName);
                // A failed selector write ends the chain: the command is not sent and no refresh
                // follows.
                return;
            }
            BeginCommand(_executingCommand);
        }

        protected override void BeginCommand(EventStatusDescriptor.CommandDescriptor command)
        {
            _writeOperation = new WriteValue(Descriptor.CommandCommunicationProperties.XcpAddress.Value,
                                             Connection.IsLittleEndian,
                                             Connection.MaximumBlockSize,
                                             Connection.MinimumBlockSeperationTime,
                                             command.InvokeValue,
                                             command.DataTypeDescriptor,
                                             CommandFinished);
            Connection.Execute(_writeOperation);
        }

        private void CommandFinished(XcpOperation writeOperation)
        {
            if (_writeOperation == null) return;
            _writeOperation = null;
            System.Diagnostics.Trace.WriteLineIf(!writeOperation.DidSucceed, GetType().Name + " Command failed.", GetType().Assembly.FullName);
			// The refresh runs after the command whether or not the command succeeded.
			UpdateValue();
		}

        protected override void BeginReadEventsState()
        {
            _readOperation = new ReadValue(
                Descriptor.StateCommunicationProperties.XcpAddress.Value, _eventStateStructure, EventsStateUpdated);
            Connection.Execute(_readOperation);
        }

        private void EventsStateUpdated(XcpOperation readOperation)
        {
            if (_readOperation == null) return;
            if (!_readOperation.DidSucceed)
            {
                System.Diagnostics.Trace.WriteLine(GetType() + " failed to read array state.", "XCP");
                _readOperation = null;
                return;
            }
            var eventState = _readOperation.Value[0].AsInt();
            // For example, state 7 with count 3 after a previous state of 6 clears Values and
            // reads 3 records, while state 7 again only signals no change.
            if (IsInitialRead || eventState != _eventState)
            {
                IsInitialRead = false;
                _eventState = eventState;
                _eventCount = _readOperation.Value[1].AsInt();
                _readOperation = null;
                Values.Clear();
                // A count of zero leaves nothing to read, so the cleared list is reported as
                // changed.
                if (_eventCount > 0)
                {
                    ReadEvents();
                    return;
                }
                SignalUpdated(true);
                return;
            }
            _readOperation = null;
            SignalUpdated(false);
        }

        private void ReadEvents()
        {
            _readOperation = new ReadArray(Descriptor.CommunicationProperties.XcpAddress.Value,
                                           CreateStructureArrayDescriptor(),
                                           EventsUpdated);
            Connection.Execute(_readOperation);
        }

        private void EventsUpdated(XcpOperation readOperation)
        {
            // Without status-change listeners the records are discarded and no update is
            // signalled.
            if (!HasStatusChangedListeners)
            {
                Values.Clear();
                _readOperation = null;
                return;
            }
            if (_readOperation.DidSucceed)
            {
                // Each element of the array value becomes one Structure in Values, in the order
                // the device returned them.
                foreach (SID.TextValue values in CreateStructureArrayDescriptor().ExtractValues(_readOperation.Value))
                {
                    Values.Add(new Structure(values.Elements));
                }
                _readOperation = null;
            }
            else
            {
                System.Diagnostics.Trace.WriteLine(GetType() + " " + Descriptor.Name + " ReadArray failed.", "XCP");
				_readOperation = null;
                // A failed record read still signals a change, with an empty list.
                Values.Clear();
            }
            SignalUpdated(true);
        }

        /// <summary>
        /// Record layout: one field per non-constant attribute, in attribute order, repeated
        /// _eventCount times; constant attributes take no space in the read.
        /// </summary>
        private ArrayDescriptor CreateStructureArrayDescriptor()
        {
            var elementTypes = new List<IDataTypeDescriptor>();
            foreach (EventStatusDescriptor.AttributeDescriptor attribute in Descriptor.Attributes)
            {
                if (!attribute.IsConstant)
                {
                    elementTypes.Add(attribute.DataTypeDescriptor);
                }
            }
            return new ArrayDescriptor(new StructureDescriptor(elementTypes.ToArray()), _eventCount);
        }

        private void AbortOperation(XcpOperation operation)
        {
            // When disconnected the operation is not aborted or disposed here; the caller only
            // drops its reference.
            if (operation == null) return;
            if (Session != null && Session.IsConnected)
            {
                Connection.Abort(operation);
            }
        }
    }
}
