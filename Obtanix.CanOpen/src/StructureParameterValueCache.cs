/*
 * Caches one structure parameter by turning the base cache's reads and writes into SDO uploads and
 * downloads at the descriptor's CANopen multiplexor. Requests go through the owning Session's
 * connection. Each returned exchange is the handle the base class later checks for abort or
 * cancels. The callbacks decode the reply and report through FinishRead or FinishWrite.
 */
namespace Obtanix.CanOpen
{
   using Obtanix.Can;
   using Obtanix.DataAccess;
   using Obtanix.Sid;
   using Obtanix.Sid.Descriptors;
   using Obtanix.Utility;

   internal class StructureParameterValueCache : StructureParameterValueCache<IMessageExchange>
   {
      public StructureParameterValueCache(ISession session, StructureParameterDescriptor descriptor)
         : base(session, descriptor)  
      {
         // Rejecting descriptors without a multiplexor here lets BeginRead and BeginWrite use
         // .Value unchecked.
         if (!descriptor.Communication.CANopenMultiplexor.HasValue)
         {
            throw new System.ArgumentException("Parameter can't be created because descriptor doesn't include CANopen multiplexor value");
         }
      }       

      protected override IMessageExchange BeginWrite(TextValue value, int priority)
      {
         var valueStream = new MemoryDataStream(true, false);
         this.DataType.WriteValueToStream(value, valueStream);
         // Rewinds after serializing so the download sends the value from its first byte.
         valueStream.Position = 0;
         SdoDownload downloadRequest = new SdoDownload(this.Communication.CANopenMultiplexor.Value, WriteOperationFinished, valueStream);
         this.Connection.Send(downloadRequest, priority);
         return downloadRequest;
      }

      protected override IMessageExchange BeginRead(int priority)
      {
         SdoUpload read = new SdoUpload(this.Communication.CANopenMultiplexor.Value, ReadFinished);
         this.Connection.Send(read, priority);
         return read;
      }

      protected override bool IsAborted(IMessageExchange operation)
      {
         return operation.Aborted;
      }

      protected override void AbortOperation(IMessageExchange operation)
      {
         this.Connection.Abort(operation);
      }

      void ReadFinished(IMessageExchange read, DataStream dataStream)
      {
         // On failure nothing is decoded, and null is reported as the value.
         TextValue value = read.DidSucceed ? this.ValueFromStream(dataStream) : null;
         this.FinishRead(read, read.DidSucceed, value);
      }

      void WriteOperationFinished(IMessageExchange write, DataStream writtenValue)
      {
         var value = write.DidSucceed ? this.ValueFromStream(writtenValue) : null;
         this.FinishWrite(write, write.DidSucceed, value);
      }

      Connection Connection
      {
         get
         {
            // Resolved on each use, so requests reach the session's current connection after a
            // reconnect.
            return ((Session)this.Session).Connection;
         }
      }
   }
}
