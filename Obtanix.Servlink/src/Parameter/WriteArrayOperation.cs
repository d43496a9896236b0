using System;
using System.Collections.Generic;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Servlink.Parameter
{
	/// <summary>
	/// Writes an array in consecutive requests sized to the connection's request byte limit,
	/// collecting what each request wrote.
	/// </summary>
	[Serializable]
	class WriteArrayOperation
	{
		public delegate void FinishedDelegate(bool didSucceed, uint beginIndex, TextValue[] values);

		public WriteArrayOperation(ISession session, uint handle, IDataTypeDescriptor descriptor, uint position, TextValue[] values, int priority, FinishedDelegate finished)
		{
			_session = session;
			_handle = handle;
			_descriptor = descriptor;
			_beginIndex = position;
			_values = values;
			_priority = priority;
			_finished = finished;

			WriteSubArray();
		}

		public void Abort()
		{
			if (_writeRequest != null && _session != null && _session.IsConnected)
			{
				_session.Connection.AbortMessageExchange(_writeRequest);
			}
			_writeRequest = null;
		}

		private void WriteSubArray()
		{
			// Sized by the element's bytes; for example a 400-byte value budget gives 100 four-byte
			// values or 50 doubles per request.
			var maxValuesPerRequest = Request.WriteArray.ValuesByteCountLimit(_session.Connection.RequestByteCountLimit)/_descriptor.ByteCount;
			var valuesToWrite = new TextValue[Math.Min(_values.Length - _currentIndex, maxValuesPerRequest)];
			Array.Copy(_values, _currentIndex, valuesToWrite, 0, valuesToWrite.Length);
			_writeRequest = new Request.WriteArray(_handle, _descriptor, _beginIndex + _currentIndex, valuesToWrite, ReplyReceived);
			_session.Connection.Send(_writeRequest, _priority);
		}

		private void ReplyReceived(Request.Request request)
		{
			// If the request  has already been aborted, or another request is in progress, abort processing of this one
			if (!ReferenceEquals(request, _writeRequest)) return;

			if (!_writeRequest.DidSucceed)
			{
				// On failure only the values from earlier successful batches are reported,
				// starting at the original position.
				_finished(false, _beginIndex, _valuesWritten.ToArray());
				return;
			}

			// Add values written and advance to next batch of values.
			for (uint indexTicker = 0; indexTicker < _writeRequest.Values.Length; ++indexTicker)
				_valuesWritten.Add(_writeRequest.Values[indexTicker]);

			// Advances by the count the reply holds, so each batch begins at _beginIndex plus the
			// values already written.
			_currentIndex += (uint)_writeRequest.Values.Length;

			// All was written if we have already written the entire array.
			if (_currentIndex >= _values.Length)
			{
				_finished(true, _beginIndex, _valuesWritten.ToArray());
				return;
			}

			// Write the next batch.
			WriteSubArray();
		}

		private readonly ISession _session;
		private readonly uint _handle;
		private readonly IDataTypeDescriptor _descriptor;
		private uint _currentIndex;
		private readonly uint _beginIndex;
		private readonly TextValue[] _values;
		private readonly List<TextValue> _valuesWritten = new List<TextValue>();
		private readonly FinishedDelegate _finished;
		private Request.WriteArray _writeRequest;
		private readonly int _priority;
	}
}
