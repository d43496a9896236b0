using System;
using System.Diagnostics;
using System.Threading;

using System.Net.Sockets;
using System.Timers;
using System.IO;

using static Obtanix.Tcp.NetworkProperties;
using Obtanix.Utility;

namespace Obtanix.Xcp.Tcp
{
  /// <summary>
  /// Each packet has a 4-byte header: a 16-bit little-endian length, then a 16-bit counter. Incoming
  /// bytes go one at a time through _inputAction, which switches between header and payload.
  /// </summary>
  class TransportChannel : ITransportChannel
  {

    readonly DeviceIdentifier        _deviceId;
    readonly SynchronizationContext _synchronizingObject;

    Socket              _socket;
    NetworkStream       _networkStream;

    // Step for building layer 4 packet - Obtanix Packet
    Action<byte>        _inputAction;
    /// <summary>
    /// Dispose nulls this from another thread, and the reader loop polls it to know when to stop.
    /// </summary>
    volatile Thread     _readerThread;


    // Delegate and timer for connecting
    Action              _connectionEstablished;
    System.Timers.Timer _connectTimer;
    int                 _retries;


    // Header state
    uint                  _datasize;
    /// <summary>
    /// Little-endian, readable, so ProcessHeader can read the length back after four bytes.
    /// </summary>
    MemoryDataStream      _headerStream = new MemoryDataStream(HeaderLeastSignificantByteFirst, true);

    // Service data state
    MemoryStream          _serviceDataStream;


    #region Constants

    /// <summary>
    /// Specifically for the Obtanix protocol.
    /// </summary>
    const int MaximumRequestSize = 1024 * 4;

    /// <summary>
    /// Inside the NetworkStream.Write method, we cannot know when the device is
    /// gone and the send exceeds the IEEE TCP workarounds.
    /// The result is that we sit inside Write forever, blocked
    /// in the Socket.Winsock.send, keeping the Read thread from checking its condition.
    /// I don't believe this is implemented some other way because TCP/IP should protect
    /// us from this kind of far flung condition...
    /// </summary>
    const int SendTimeoutMillisec = 1000;


    /// <summary>
    /// Wait between failed connect attempts.
    /// </summary>
    const int ConnectRetryInterval = 2000;
    const int MaxConnectionRetries = 60;


    /// <summary>
    /// 4-byte Obtanix layer 4 protocol
    /// </summary>
    const int HeaderLength = 4;
    const bool HeaderLeastSignificantByteFirst = true;


    #endregion


    public TransportChannel(
      DeviceIdentifier    deviceId,
      SynchronizationContext synchronizingObject)
    {
      _deviceId  = deviceId;
      _synchronizingObject = synchronizingObject;
      _connectTimer = new System.Timers.Timer();
      // One attempt per Start; Elapsed runs on a thread-pool thread.
      _connectTimer.AutoReset = false;
      _connectTimer.Elapsed += ConnectTimerElapsed;
    }


    #region IDisposable Members

    public void Dispose()
    {
      _connectionEstablished = null;

      // The reader loop stops after its current read, and closing the socket below ends a blocked
      // read.
      _readerThread = null;
      _networkStream = null;
      if (_socket != null)
      {
        _socket.Close();
        _socket = null;
      }

      _connectTimer.Stop();
    } 

    #endregion


    public string Identifer 
    {
      get { return _deviceId.ToString(); }
    }


    public event TransportMessageReceived MessageReceived;
    public void Send(byte[] data)
    {
      // The length field is 16 bits, so the payload can be at most 65535 bytes.
      if (data.Length > ushort.MaxValue)
      {
        throw new ArgumentException("data exceeds maximum size limit");
      }


      MemoryDataStream buffer = new MemoryDataStream(HeaderLeastSignificantByteFirst, false);
      // Example: a 3-byte payload goes out as 03 00 00 00 followed by the three bytes.
      buffer.WriteUInt16((ushort)data.Length);
      // Write the counter
      buffer.WriteUInt16(0);
      buffer.EncodedStream.Write(data, 0, data.Length);
      
      // With SendTimeout set, a stalled send throws after about 1000 ms instead of blocking the
      // caller.
      _networkStream.Write(buffer.EncodedData, 0, (int)buffer.Length);
    }
    public SynchronizationContext SynchronizationContext
    {
      get { return _synchronizingObject; }
    }
    public void Connect(Action finished)
    {
      _connectionEstablished = finished;
      _retries = 0;
      // The first attempt fires almost at once; retries use ConnectRetryInterval.
      _connectTimer.Interval = 1.0;
      _connectTimer.Start();
    }

    public void Clear()
    {
    }

    void OpenSocket()
    {
      try
      {
        _socket = new Socket(
          AddressFamily.InterNetwork,
          SocketType.Stream,
          ProtocolType.Tcp);
        // Completion arrives on another thread in FinishConnecting.
        _socket.BeginConnect(
          _deviceId.Host,
          _deviceId.Port,
          FinishConnecting,
          null);
      }
      catch (SocketException)
      {
        // Synchronous socket errors also fall back to a timed retry.
        StartConnectTimer();
      }
    }


    void FinishConnecting(IAsyncResult result)
    {
      // Dispose clears this callback, so a connect completing after disposal is ignored.
      if (_connectionEstablished == null)
      {
        return;
      }

      bool reconnect = _socket.Connected;
      try
      {
        _socket.EndConnect(result);
        _socket.SendTimeout = SendTimeoutMillisec;
        // Disables Nagle batching so small command packets go out immediately.
        _socket.NoDelay = true;
        _networkStream = new NetworkStream(_socket);
        // Reads wait indefinitely; any timeout that still occurs is swallowed in Run.
        _networkStream.ReadTimeout = Int32.MaxValue;
        StartListeningToInput();
        // The reader starts before the callback so the reply to the first command cannot be
        // missed.
        _connectionEstablished();
      }
      catch (Exception e)
      {
        if (reconnect)
        {
          Trace.WriteLine(
            "TcpTransportChannel finish connecting failure" +
            "\n" + e.Message);
        }
        _socket.Close();
        _socket = null;
        StartConnectTimer();
      }
    }


    void StartConnectTimer()
    {
      // No retry after Dispose has cleared the callback.
      if ((_connectionEstablished == null) || (_retries > MaxConnectionRetries))
      {
        return;
      }

      _retries++;
      _connectTimer.Interval = ConnectRetryInterval;
      _connectTimer.Start();
    }


    void ConnectTimerElapsed(object source, ElapsedEventArgs args)
    {
      OpenSocket();
    }



    void StartListeningToInput()
    {
      _inputAction = ProcessHeader;
      _readerThread = new Thread(Run);
      _readerThread.Name = GetType().FullName + "_readerThread";
      _readerThread.IsBackground = true;
      _readerThread.Start();
    }


    void Run()
    {
      try
      {
        while (_readerThread != null)
        {
          try
          {
            int input = _networkStream.ReadByte();

            // The peer closed the stream. The thread ends without notifying anyone.
            if (input == -1)
            {
              // end of stream
              return;
            }

            _inputAction((byte)input);
          }
          catch (IOException e)
          {
            SocketException socketException = e.InnerException as SocketException;
            // Read timeouts keep the loop going; any other I/O error ends the thread.
            if ((socketException == null) ||
              (socketException.SocketErrorCode != SocketError.TimedOut))
            {
              throw;
            }
          }
        }
      }
      catch (ThreadInterruptedException)
      {
        // Thread closed
        // Do not reconnect
      }
      catch (IOException)
      {
        // exception that occurs when a connection is iterrupted
        // will attempt to reconnect
      }
      catch (Exception e)
      {
        Trace.WriteLine(e, "TCP");
        if (e.InnerException != null)
        {
          Trace.WriteLine(e.InnerException, "TCP");
        }
      }
    }


    void ProcessHeader(byte inValue)
    {
      _headerStream.WriteUInt8(inValue);
      // Example: header bytes 05 00 00 00 give _datasize 5, and the counter is read and discarded.
      if (_headerStream.Length == HeaderLength)
      {
        _headerStream.Position = 0;
        _datasize = _headerStream.ReadUInt16();
        _headerStream.ReadUInt16();
        // A new buffer per packet, because the finished one is handed off as an array.
        _serviceDataStream = new MemoryStream();
        _inputAction = ProcessServiceData;
        if (_datasize == 0)
        {
          // An empty payload completes the packet at once.
          _inputAction = ProcessHeader;
          _headerStream = new MemoryDataStream(HeaderLeastSignificantByteFirst, true);
          var data = new byte[0];
          _synchronizingObject.Post(
            delegate (object state)
            {
              if (MessageReceived != null)
              {
                MessageReceived(this, data);
              }
            },
            null);
        }
      }
    }

    void ProcessServiceData(byte inValue)
    {
      _serviceDataStream.WriteByte(inValue);
      if (_serviceDataStream.Length == _datasize)
      {
        _inputAction = ProcessHeader;
        // A new header stream, because the old one already holds four bytes.
        _headerStream = new MemoryDataStream(HeaderLeastSignificantByteFirst, true);

        // The array is taken on the reader thread, and MessageReceived is raised on the
        // synchronization context.
        var data = _serviceDataStream.ToArray();
        _synchronizingObject.Post(
          delegate (object state)
          {
            if (MessageReceived != null)
            {
              MessageReceived(this, data);
            }
          },
          null);       
      }
    }
  }
}
