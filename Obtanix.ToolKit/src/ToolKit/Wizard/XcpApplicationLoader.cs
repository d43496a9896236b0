/*
 * Runs an application load over an XCP session one operation at a time. Execute records each
 * operation and starts it on the connection, and every completion passes through Finish, which
 * drops results from a replaced operation or results that arrive after disposal. Program starts
 * programming at the first segment's address. WritePiece then walks the segments in pieces, and
 * each piece's completion starts the next one, so the image is written as a chain of callbacks
 * that carries the running total. Restart and CreateProgrammingLogin hand the work to the session
 * and to a login factory for it.
 */
using System;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using XcpCommand = Obtanix.Xcp.Command;
using XcpOperation = Obtanix.Xcp.Operation;
using XcpSession = Obtanix.Xcp.Session;

namespace Obtanix.ToolKit.Wizard
{
    /// <summary>
    /// The XCP operations an application load runs on a session: the slave's identification
    /// (GET_ID, text), whether it protects programming (GET_STATUS), and the programming itself:
    /// PROGRAM_START at the image's first address, then each segment written in pieces (SET_MTA
    /// with DOWNLOAD / DOWNLOAD_NEXT) with the bytes written so far reported after each piece,
    /// and the session's reset to restart it. Disposing aborts the operation under way.
    /// </summary>
    internal sealed class XcpApplicationLoader : IApplicationLoader
    {
        /// <summary>The bytes written by one operation, between two progress reports.</summary>
        private const int PieceSize = 256;

        /// <summary>
        /// Describes every written value as an unsigned 8-bit integer.
        /// </summary>
        private static readonly IDataTypeDescriptor ByteDescriptor = new IntegerDescriptor(8, false);

        private readonly XcpSession _session;
        /// <summary>
        /// Only the latest operation is kept; Finish compares results against it and Dispose aborts
        /// it.
        /// </summary>
        private XcpOperation.XcpOperation _operation;
        private bool _isDisposed;

        public XcpApplicationLoader(XcpSession session)
        {
            _session = session;
        }

        /// <summary>Whether the slave offers programming (the PGM resource in its CONNECT reply).</summary>
        public bool SupportsProgramming => _session.Connection != null && _session.Connection.SupportsApplicationLoading;

        public void ReadIdentification(Action<string> read, Action<string> failed)
        {
            XcpOperation.GetIdentification getIdentification = null;
            getIdentification = new XcpOperation.GetIdentification(XcpCommand.GetId.GetIdRequestIdType.AsciiText, operation =>
                Finish(operation, () => read(getIdentification.Identification), failed, "The device did not report its identification."));
            Execute(getIdentification, failed);
        }

        public void ReadProgrammingProtection(Action<bool> read, Action<string> failed)
        {
            var getStatus = new XcpCommand.GetStatus(_session.SidDocument.XcpApplicationProtocolConfiguration);
            // Programming counts as protected when the reported resource protection includes the
            // Pgm flag.
            Execute(new XcpOperation.SingleCommandOperation(getStatus, operation =>
                Finish(operation, () => read(getStatus.CurrentResourceProtection.HasFlag(XcpCommand.CurrentResourceProtection.Pgm)), failed,
                    "The device did not report its status.")), failed);
        }

        public IProgrammingSecurityLoginOperationFactory CreateProgrammingLogin()
        {
            return new Xcp.ProgrammingSecurityLoginOperationFactory(_session);
        }

        public void Restart(Action<SessionRequestResult> restarted)
        {
            _session.Reset(restarted);
        }

        /// <summary>Writes the application's segments; written gets the number of bytes written so far.</summary>
        public void Program(ApplicationFile application, Action<long> written, Action finished, Action<string> failed)
        {
            // Needs at least one segment; PROGRAM_START gets only the first segment's address, and
            // later segments are written at their own addresses.
            var first = application.Segments[0];
            // Writing begins only after the start succeeds, from segment 0, offset 0, total 0.
            Execute(new XcpOperation.StartProgramming(first.Address, operation =>
                Finish(operation, () => WritePiece(application, 0, 0, 0, written, finished, failed), failed,
                    "The device refused to start programming.")), failed);
        }

        public void Dispose()
        {
            _isDisposed = true;
            // Cleared before the abort, so a late completion fails Finish's identity check.
            var operation = _operation;
            _operation = null;
            if (operation != null)
            {
                _session.Connection?.Abort(operation);
            }
        }

        /// <summary>
        /// Example: a 600-byte segment at 0x1000 is written as 256 bytes at 0x1000, 256 at 0x1100
        /// and 88 at 0x1200, and written gets 256, 512 and 600; the next segment then starts at
        /// offset 0.
        /// </summary>
        private void WritePiece(ApplicationFile application, int segmentIndex, int offset, long total, Action<long> written, Action finished, Action<string> failed)
        {
            // Past the last segment, finished is called and nothing more is sent.
            if (segmentIndex == application.Segments.Count)
            {
                finished();
                return;
            }
            var segment = application.Segments[segmentIndex];
            // The end of a segment, or an empty segment, moves on to the next one without writing.
            if (offset >= segment.Data.Length)
            {
                WritePiece(application, segmentIndex + 1, 0, total, written, finished, failed);
                return;
            }

            int count = Math.Min(PieceSize, segment.Data.Length - offset);
            uint address = segment.Address + (uint)offset;
            // Each byte becomes a TextValue holding its decimal text, so 0xFF becomes "255".
            var values = segment.Data.Skip(offset).Take(count).Select(b => new TextValue(b.ToString())).ToArray();
            var connection = _session.Connection;
            // Checked here because the connection's byte order and block limits are read for the
            // write.
            if (connection == null)
            {
                failed("The connection to the device was lost.");
                return;
            }
            Execute(new XcpOperation.WriteArray(address, connection.IsLittleEndian, connection.MaximumBlockSize, connection.MinimumBlockSeperationTime,
                0, values, ByteDescriptor, operation => Finish(operation, () =>
                {
                    // Progress is reported only after the piece succeeds, and the new total is
                    // carried into the next call.
                    written(total + count);
                    WritePiece(application, segmentIndex, offset + count, total + count, written, finished, failed);
                }, failed, string.Format("The device refused the data at 0x{0:X8}.", address))), failed);
        }

        private void Execute(XcpOperation.XcpOperation operation, Action<string> failed)
        {
            var connection = _session.Connection;
            // After disposal the operation is dropped with no failure reported.
            if (_isDisposed)
            {
                return;
            }
            // A connection that is already disposed counts as lost too.
            if (connection == null || connection.IsDisposed)
            {
                failed("The connection to the device was lost.");
                return;
            }
            _operation = operation;
            connection.Execute(operation);
        }

        private void Finish(XcpOperation.XcpOperation operation, Action succeeded, Action<string> failed, string failure)
        {
            if (_isDisposed || operation != _operation)
            {
                return;
            }
            // Cleared before the callbacks run, so the next piece's Execute records its own
            // operation.
            _operation = null;
            if (operation.DidSucceed)
            {
                succeeded();
            }
            else
            {
                failed(failure);
            }
        }
    }
}
