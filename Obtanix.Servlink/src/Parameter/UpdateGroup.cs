/*
 * Extends the base update group so BasicParameter values are polled in batches. While the device
 * supports multi-read, such parameters are gathered into MultiReadElement entries, and
 * UpdateParameters packs them into ReadMultipleValues requests sent at the group's priority. Other
 * values go through the base class's individual path, as do all values once a reply reports
 * multi-read unsupported. In-flight batched requests are tracked in two collections, one used for
 * aborting and one feeding UpdatesPending, and each reply removes itself from both before
 * completion is signalled.
 */
using System.Collections.Generic;
using System.Linq;
using Obtanix.Servlink.Request;
using Obtanix.DataAccess;

namespace Obtanix.Servlink.Parameter
{
	internal class UpdateGroup : DataAccess.UpdateGroup
	{
		public UpdateGroup(ISession session, int priority)
			: this(session, priority, null)
		{
		}

		public delegate int UpdateRateProviderDelegate();

		private readonly ICollection<ReadMultipleValues> _pendingMultipleValueReads = new List<ReadMultipleValues>();

		private readonly List<MultiReadElement> _multiReadElements = new List<MultiReadElement>();
		private readonly ISession _session;
		/// <summary>
		/// Starts true and is overwritten by every multi-read reply; once false, Add sends new
		/// parameters down the individual path.
		/// </summary>
		private bool _supportsMultiRead = true;
		/// <summary>
		/// Holds requests still awaiting a reply; a non-empty collection keeps UpdatesPending true.
		/// </summary>
		private ICollection<object> _pendingUpdates = new List<object>();

		public UpdateGroup(ISession session, int priority, System.Action<IUpdateGroup> updated)
			: base(priority, updated)
		{
			_session = session;
		}

		#region UpdateGroup overrides

		/// <summary>
		/// Batched and individually read parameters are combined, and Union drops any that appear
		/// in both.
		/// </summary>
		public override List<IUpdateValue> Parameters => _multiReadElements.Select(element => element.Parameter).Union(base.Parameters).ToList();

		public override void Add(IUpdateValue parameter, object user)
		{
			if (_supportsMultiRead && parameter is BasicParameter)
				AddMulti((BasicParameter)parameter, user);
			else
				AddIndividual(parameter, user);
		}

		private void AddMulti(BasicParameter parameter, object user)
		{
			// Does a requests already exist for the handle, if so add to it.
			if (_multiReadElements.Exists((MultiReadElement element) => element.AddUser(parameter, user)))
			{
				return;
			}

			// Otherwise create new element
			_multiReadElements.Add(new MultiReadElement(parameter, user));
		}

		public override void Remove(IUpdateValue parameter, object user)
		{
			var removed = false;

			// Iterates a snapshot because the matching element may be removed from the list inside
			// the loop.
			foreach (var element in _multiReadElements.ToArray())
			{
				removed = element.RemoveUser(parameter, user);
				// An element is disposed and dropped only when its last user is gone.
				if (removed && !element.IsBeingUsed)
				{
					_multiReadElements.Remove(element);
					element.Dispose();

					return;
				}
			}

			// If not found, remove from individualy read parameters
			if (!removed)
				RemoveFromUpdateNotificationRegistries(parameter, user);
		}

		public override void Clear()
		{
			// Aborting first empties both pending collections before the elements are disposed.
			AbortMultipleValueReads();

			_multiReadElements.ForEach(element => element.Dispose());
			_multiReadElements.Clear();
			_pendingUpdates.Clear();

			base.Clear();
		}

		public override bool IsEmpty => _multiReadElements.Count == 0 && base.IsEmpty;

		public override void AbortUpdate()
		{
			AbortMultipleValueReads();
			base.AbortUpdate();
		}

		public override void UpdateParameters()
		{
			// Nothing is sent while disconnected, including the base class's individual updates.
			if (!_session.IsConnected) return;

			UpdateGrouped();
			base.UpdateParameters();
		}

		protected override bool UpdatesPending => _pendingUpdates.Count > 0 || base.UpdatesPending;
		#endregion

		#region Grouped Parameter Updating
		private void AbortMultipleValueReads()
		{
			foreach (var pendingMultipleRead in _pendingMultipleValueReads.ToArray())
			{
				// The abort only reaches the connection while connected, but the tracking entries
				// are removed either way.
				if (_session.IsConnected)
					_session.Connection.AbortMessageExchange(pendingMultipleRead);

				_pendingUpdates.Remove(pendingMultipleRead);
				_pendingMultipleValueReads.Remove(pendingMultipleRead);
			}
		}

		private void UpdateGrouped()
		{
			if (_multiReadElements.Count <= 0) return;

			// Convert list to queue
			var multiReadQueue = new Queue<MultiReadElement>(_multiReadElements);

			// The queue itself is passed to Create on every pass, so the loop ends only as
			// elements are taken from it.
			while (multiReadQueue.Count > 0)
			{
				if (_session.Connection != null)
				{
					// Package Request
					var multipleValueRead = ReadMultipleValues.Create(multiReadQueue, _session.Connection, ReadMultiReplyReceived);

					// Transmit Request
					SendRequest(multipleValueRead);
				}
			}
		}

		private void SendRequest(ReadMultipleValues readMultipleValuesRequest)
		{
			// The pending-read entry lets AbortMultipleValueReads cancel the request; the
			// pending-update entry keeps UpdatesPending true until the reply.
			_pendingMultipleValueReads.Add(readMultipleValuesRequest);
			_session.Connection.Send(readMultipleValuesRequest, Priority);
			_pendingUpdates.Add(readMultipleValuesRequest);
		}

		private void ReadMultiReplyReceived(Request.Request request)
		{
			var readRequest = (ReadMultipleValues)request;

			_pendingUpdates.Remove(readRequest);
			// Remove from list of pending requests.
			_pendingMultipleValueReads.Remove(readRequest);

			// The most recent reply decides whether batching continues.
			_supportsMultiRead = readRequest.IsSupported;

			// If multiple requests are not supported, Add to list of individual requests
			if (!_supportsMultiRead)
				AddAndUpdateIndividually(ConvertMultiToIndividual());
			else
			{
				readRequest.SignalFinished(); // Do this first so the error count retrieved with the finished event is up to date

				// This runs after the reply has left _pendingUpdates, so the pending check
				// reflects only the requests still outstanding.
				TrySignalUpdateComplete();
			}
		}

		private IEnumerable<UpdateNotificationRegistry> ConvertMultiToIndividual()
		{
			// Any other batched reads still in flight are aborted, because their elements are
			// disposed below.
			AbortMultipleValueReads();

			// Convert to list of Parameters
			var updateNotificationRegistries = _multiReadElements.Select(ToUpdateNotificationRegistry).ToList();

			_multiReadElements.ForEach(element => element.Dispose());
			_multiReadElements.Clear();

			return updateNotificationRegistries;
		}

		private UpdateNotificationRegistry ToUpdateNotificationRegistry(MultiReadElement element)
		{
			// Each converted registry reports completion to the base UpdateFinished callback.
			return element.ToUpdateNotificationRegistry(UpdateFinished);
		}
		#endregion
	}
}
