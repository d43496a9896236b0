/*
 * Tracks one request and its reply: the request becomes a Request packet at construction, Send
 * writes it and starts the timeout clock, and a stored reply is later handed to the exchange
 * unless it was aborted.
 */
using System;
using System.IO;
using System.Diagnostics;
using Obtanix.DataAccess;
using Obtanix.Utility;


namespace Obtanix.Servlink.Tcp
{
   public sealed class SentMessageExchange
   {
      public SentMessageExchange(IMessageExchange exchange, int timeoutDuration)
      {
         _exchange  = exchange;
         _timeoutDuration = timeoutDuration;
         _outPacket = Packet.CreateMessage(ExchangeRequestAsByteArray);
      }

      /// <summary>
      /// Before Send the deadline is the default DateTime, so an unsent exchange counts as timed
      /// out; a stored reply means never timed out. Example: sent at T with 2000 ms, it times out
      /// from T+2 s.
      /// </summary>
      public bool IsTimedout { get {   return _replyDataStream == null && DateTime.Now.CompareTo( _timeoutTime ) >= 0; } }

      public void Send(Stream output)
      {
         try
         {
            _outPacket.WriteTo(output);
            // Set only after a successful write.
            _timeoutTime = DateTime.Now.AddMilliseconds( _timeoutDuration );
         }
         catch (IOException error)
         {
            // Keeps the original as inner exception.
            throw new IOException( GetType() + ".send( ) failure", error );
         }
      }

      public void StoreReply(DataStream replyDataStream)
      {
         _replyDataStream = replyDataStream;
      }

      public void DeliverReply()
      {
         if (_exchange.Aborted)
         {
            return;
         }

         _exchange.ReadReplyFrom(_replyDataStream);
         // Unread bytes mean the exchange read less than arrived; this is only traced.
         if (_replyDataStream.Length > _replyDataStream.Position)
         {
            Trace.WriteLine("Reply was longer than expected");
         }
      }

      public override string ToString()
      {
         return _exchange.ToString();
      }

      /// <summary>
      /// Runs the exchange's request writer on each read; the constructor reads it once.
      /// </summary>
      private byte[] ExchangeRequestAsByteArray
      {
         get
         {
            var stream = new MemoryDataStream(false, true);
            _exchange.WriteRequestTo(stream);
            return stream.EncodedData;
         }
      }

      private readonly IMessageExchange _exchange;
      private DateTime _timeoutTime;
      private readonly int _timeoutDuration;
      private readonly Packet _outPacket;
      private DataStream _replyDataStream;
   }
}
