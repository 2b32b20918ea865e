using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Shared.Enums;
using Shared.FlatDatabase;
using Shared.Network.Interfaces;
using Shared.Services;
using Disconnect = Shared.Network.Common.Disconnect;

namespace Shared.Network;

/// <summary>
/// One end of a TCP link that carries packets, used by the client and by the server alike.
/// Packets to send are queued and written by a send thread; frames that arrive are read by a
/// receive thread and kept until <see cref="Process()"/>, which runs on the owner's thread (the
/// frame loop), reads them into packets and hands each to <see cref="ProcessPacket"/>. The link is
/// closed when nothing arrives for <see cref="INetworkSettings.TimeOutDuration"/>.
/// </summary>
public class Connection
{
    /// <summary>Per connection type and packet type, its public Process method (null when none).</summary>
    private static readonly ConcurrentDictionary<(Type, Type), MethodInfo> Handlers = new();

    public TimeService TimeService { get; }
    public LogService LogService { get; }
    public DiagnosticService DiagnosticService { get; }
    public INetworkSettings Settings { get; }
    public TcpClient Client { get; }
    public DbContext Context { get; }

    /// <summary>False once the link has failed or <see cref="Disconnect()"/> has run.</summary>
    public bool IsConnected => !_disconnected && !_failed;

    /// <summary>When the link is dropped unless a frame arrives first.</summary>
    public DateTime TimeOutTime => new(Interlocked.Read(ref _timeOutTicks));

    private readonly NetworkStream _stream;
    private readonly BlockingCollection<byte[]> _sendQueue = new();
    private readonly ConcurrentQueue<byte[]> _receiveQueue = new();
    private readonly object _writeLock = new();
    private long _timeOutTicks;
    private volatile bool _failed;
    private bool _disconnected;

    public Connection(TimeService timeService, LogService logService, DiagnosticService diagnosticService, INetworkSettings settings, TcpClient client, DbContext context)
    {
        TimeService = timeService;
        LogService = logService;
        DiagnosticService = diagnosticService;
        Settings = settings;
        Client = client;
        Context = context;

        client.NoDelay = true;
        _stream = client.GetStream();
        ResetTimeOut();

        new Thread(ReceiveLoop) { IsBackground = true, Name = "Connection receive" }.Start();
        new Thread(SendLoop) { IsBackground = true, Name = "Connection send" }.Start();
    }

    private void ResetTimeOut()
    {
        Interlocked.Exchange(ref _timeOutTicks, (TimeService.CurrentTime + Settings.TimeOutDuration).Ticks);
    }

    /// <summary>Queues a packet for the send thread. Ignored once the link is down.</summary>
    public void Enqueue(IPacket packet)
    {
        if (!IsConnected) return;

        byte[] frame = PacketSerializer.Serialize(packet);
        try
        {
            _sendQueue.Add(frame);
        }
        catch (InvalidOperationException)
        {
            // The queue was closed by a disconnect on another thread.
        }
    }

    /// <summary>
    /// Hands every frame received so far to <see cref="ProcessPacket"/>, then drops the link if it
    /// failed or stayed silent past its time-out. Call it from the thread that owns the connection.
    /// </summary>
    public void Process()
    {
        while (!_disconnected && _receiveQueue.TryDequeue(out byte[] frame))
            ProcessPacket(PacketSerializer.Deserialize(frame, Context), false);

        if (_disconnected) return;

        if (_failed)
        {
            Disconnect();
            return;
        }

        if (TimeService.CurrentTime >= TimeOutTime)
            SendDisconnect(new Disconnect { Reason = DisconnectReason.NoActivity });
    }

    /// <summary>
    /// Runs this connection's public <c>Process(T)</c> method for the packet's exact type.
    /// <paramref name="handled"/> says that something else (the client's scene) takes the packet
    /// too, so a packet with no handler anywhere is logged.
    /// </summary>
    public virtual void ProcessPacket(IPacket p, bool handled)
    {
        Type packetType = p.GetType();
        MethodInfo method = Handlers.GetOrAdd((GetType(), packetType), key => key.Item1.GetMethods(BindingFlags.Public | BindingFlags.Instance)
            .FirstOrDefault(m => m.Name == nameof(Process) && m.GetParameters() is { Length: 1 } parameters && parameters[0].ParameterType == key.Item2));

        if (method == null)
        {
            if (!handled)
                LogService.AddLog($"Unhandled packet: {packetType.Name}");
            return;
        }

        try
        {
            method.Invoke(this, [p]);
        }
        catch (TargetInvocationException ex)
        {
            ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
        }
    }

    /// <summary>Sends the packet at once, ahead of anything still queued, then disconnects.</summary>
    public void SendDisconnect(Disconnect p)
    {
        if (IsConnected)
        {
            try
            {
                byte[] frame = PacketSerializer.Serialize(p);
                lock (_writeLock)
                    _stream.Write(frame, 0, frame.Length);
            }
            catch (Exception ex) when (ex is IOException or ObjectDisposedException or SocketException)
            {
                // The other end is already gone.
            }
        }

        Disconnect();
    }

    /// <summary>Closes the link and drops whatever is queued. Safe to call more than once.</summary>
    protected virtual void Disconnect()
    {
        if (_disconnected) return;
        _disconnected = true;

        _sendQueue.CompleteAdding();
        Client.Close();
    }

    private void SendLoop()
    {
        try
        {
            foreach (byte[] frame in _sendQueue.GetConsumingEnumerable())
            {
                lock (_writeLock)
                    _stream.Write(frame, 0, frame.Length);
            }
        }
        catch (Exception ex) when (ex is IOException or ObjectDisposedException or SocketException or InvalidOperationException)
        {
            _failed = true;
        }
    }

    private void ReceiveLoop()
    {
        byte[] lengthBuffer = new byte[4];
        try
        {
            while (true)
            {
                if (!ReadExactly(lengthBuffer)) break;

                byte[] frame = new byte[BitConverter.ToInt32(lengthBuffer, 0)];
                if (!ReadExactly(frame)) break;

                _receiveQueue.Enqueue(frame);
                ResetTimeOut();
            }
        }
        catch (Exception ex) when (ex is IOException or ObjectDisposedException or SocketException or InvalidOperationException)
        {
        }

        // The other end closed the link, or it broke; Process() finishes the disconnect.
        _failed = true;
    }

    /// <summary>Fills the buffer from the stream; false when the stream ends first.</summary>
    private bool ReadExactly(byte[] buffer)
    {
        int offset = 0;
        while (offset < buffer.Length)
        {
            int read = _stream.Read(buffer, offset, buffer.Length - offset);
            if (read == 0) return false;
            offset += read;
        }
        return true;
    }
}
