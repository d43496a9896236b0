/*
 * Reads a device's event list over SDO and sends commands to it for the base event-status
 * parameter. An update first uploads an Int32 state value. The full event array is uploaded only
 * when that value has changed or on the initial read, and it is parsed into EventRecord values. A
 * command is an SDO download of the command's invoke value. When the descriptor supports
 * selection, the event id is first downloaded to a selector object, and the command follows only
 * after that write succeeds.
 */
using System;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.CanOpen
{
    internal class EventStatusParameter : DataAccess.EventStatusParameter
    {
        /// <summary>
        /// This is the last state value read from the device. An equal value on a later read means
        /// the event array has not changed.
        /// </summary>
        private int _arrayState;
        private SdoUpload _readOperation;

        /// <summary>
        /// Holds the command while the selector write runs. It is set before the selector download
        /// and read in that download's callback.
        /// </summary>
        private EventStatusDescriptor.CommandDescriptor _executingCommand;

        private class EventRecord : IStructure
        {
            /// <summary>
            /// Reads one value per non-constant attribute, in descriptor order, so each record
            /// consumes stream bytes only for those attributes. Example: attributes A, constant B
            /// and C yield a record with two values.
            /// </summary>
            public EventRecord(EventStatusDescriptor descriptor, DataStream dataStream)
            {
                List<TextValue> valueList = new List<TextValue>();

                foreach (EventStatusDescriptor.AttributeDescriptor attributeDescriptor in descriptor.Attributes)
                {
                    if (attributeDescriptor.IsConstant)
                    {
                        continue;
                    }
                    valueList.Add(attributeDescriptor.DataTypeDescriptor.ReadValueFromStream(dataStream));
                }
                _value = valueList.ToArray();
            }

            private readonly TextValue[] _value;

            public TextValue[] Value
            {
                get { return _value; }
            }
        }

        public EventStatusParameter(Session session, EventStatusDescriptor descriptor)
            : base(session, descriptor)
        {
        }

        private Connection Connection
        {
            get
            {
                Session session = (Session)Session;
                return session.Connection;
            }
        }

        protected override void Command(EventStatusDescriptor.CommandDescriptor command, int eventId)
        {
            // Without selection, only commands that act on all events can run, and they skip the
            // selector write.
            if (!Descriptor.IsSelectionSupported)
            {
                if (command.IsCommandAll == false)
                {
                    throw new InvalidOperationException("Command with selected events not supported");
                }
                BeginCommand(command);
                return;
            }

            DataStream dataStream = new MemoryDataStream(true);
            dataStream.WriteInt32(eventId);
            _executingCommand = command;
            Connection.Send(new SdoDownload(Descriptor.SelectorCommunicationProperties.CANopenMultiplexor.Value, WriteSelectorFinished, dataStream));
        }

        protected override bool IsUpdating
        {
            get { return _readOperation != null; }
        }

        protected override void AbortReadRequest()
        {
            if (Session != null && Session.IsConnected)
            {
                Connection.Abort(_readOperation);
            }
            _readOperation = null;
        }

        private void WriteSelectorFinished(IMessageExchange sender, DataStream valueWritten)
        {
            // An aborted selector write ends the command silently. A failed one is logged and the
            // command is not sent.
            if (sender.Aborted)
            {
                return;
            }
            if (sender.DidSucceed == false)
            {
                Trace.WriteLine(GetType().Name + " Command selector write failed.");
                return;
            }
            BeginCommand(_executingCommand);
        }


        protected override void BeginCommand(EventStatusDescriptor.CommandDescriptor command)
        {
            DataStream dataStream = new MemoryDataStream(true);

            command.DataTypeDescriptor.WriteValueToStream(command.InvokeValue, dataStream);

            Connection.Send(new SdoDownload(Descriptor.CommandCommunicationProperties.CANopenMultiplexor.Value, CommandFinished, dataStream));
        }

        /// <summary>
        /// Unless the command was aborted, the parameter is read again afterwards, whether the
        /// command succeeded or not.
        /// </summary>
        private void CommandFinished(IMessageExchange sender, DataStream valueWritten)
        {
            if (sender.Aborted)
            {
                return;
            }
            if (sender.DidSucceed == false)
            {
                Trace.WriteLine(GetType().Name + " Command failed.");
            }
            UpdateValue();
        }

        protected override void BeginReadEventsState()
        {
            _readOperation = new SdoUpload(
                Descriptor.StateCommunicationProperties.CANopenMultiplexor.Value, EventsStateUpdated);

            Connection.Send(_readOperation);
        }

        private void EventsStateUpdated(IMessageExchange readOperation, DataStream dataStream)
        {
            if (FinishReadCommon(readOperation))
            {
                // Example: after the initial read, a previous state of 7 and a new read of 7
                // report "not changed" without fetching the array, while a read of 8 fetches it.
                int arrayState = dataStream.ReadInt32();

                if (IsInitialRead || arrayState != _arrayState)
                {
                    _arrayState = arrayState;

                    BeginReadEvents();
                }
                else
                {
                    SignalUpdated(false);
                }
            }
        }

        private void BeginReadEvents()
        {
            _readOperation = new SdoUpload(
                Descriptor.CommunicationProperties.CANopenMultiplexor.Value, EventsUpdated);

            Connection.Send(_readOperation);
        }

        /// <summary>
        /// Clears the tracked read first, so the parameter stops counting as updating whatever the
        /// outcome. Returns true only for a successful, unaborted read while status listeners
        /// exist.
        /// </summary>
        private bool FinishReadCommon(IMessageExchange readOperation)
        {
            _readOperation = null;

            if (readOperation.Aborted || !HasStatusChangedListeners)
            {
                return false;
            }

            if (!readOperation.DidSucceed)
            {
                Trace.WriteLine(GetType() + " failed to read array state or array.");
                return false;
            }
            return true;
        }

        private void EventsUpdated(IMessageExchange readOperation, DataStream dataStream)
        {
            if (FinishReadCommon(readOperation))
            {
                // The initial-read flag is cleared only after the array itself has been read.
                IsInitialRead = false;
                CreateEventRecords(dataStream);
                SignalUpdated(true);
            }
        }

        /// <summary>
        /// Replaces the list with records parsed until the stream ends. If parsing throws midway,
        /// the records parsed before the failure are kept and the error is logged.
        /// </summary>
        private void CreateEventRecords(DataStream dataStream)
        {
            Values.Clear();

            try
            {
                while ((dataStream.Position < dataStream.Length))
                {
                    Values.Add(new EventRecord(Descriptor, dataStream));
                }
            }
            catch (Exception)
            {
                Trace.WriteLine("Invalid event data for " + Descriptor.Name);
            }
        }
    }
}
