/*
 * Starts an external kernel process, connects to it over two local TCP sockets, and turns its
 * messages into device state, measurement results and live camera frames. StartKernel ends any
 * running process of that name and launches a new one with licence and environment set up. It
 * waits until the process output reports stage 3, then opens a main socket for framed command
 * packets and an image socket for named binary payloads, each read by its own thread. Main-channel
 * frames are decoded by the native wrapper and handled on worker threads that update the shared
 * settings, the calibration flag and LastAesthetixResult, while the image thread fills the images
 * of that same result and the latest live frames. GetImage encodes those live frames for callers,
 * and StopKernel or the lifecycle shutdown sends a stop command, closes both sockets and waits for
 * the reader threads and the process to end.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Ioc;
using Jalsavo.SeltaVex.Services.Processes;
using Jalsavo.Sdk.Devices.Aesthetix.Business.DTOs;
using Jalsavo.Sdk.Devices.Aesthetix.Business.Errors;
using Jalsavo.Sdk.Devices.Aesthetix.Models;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Errors;
using RIL_Comms_Wrapper;
using SkiaSharp;

namespace Jalsavo.Sdk.Devices.Aesthetix.Business;

public partial class AesthetixKernelCommunications
{
    #region Singleton

    /// <summary>
    /// Created on the first read of Instance, under _lock. Only the instance returned by Instance
    /// is subscribed to lifecycle shutdown.
    /// </summary>
    private static AesthetixKernelCommunications? _instance;

    /// <summary>
    /// Guards only the lazy creation in Instance.
    /// </summary>
    private static readonly Lock _lock = new();

    /// <summary>
    /// Guards the aspec frame fields. ProcessImageCommunicationsCommand writes them under it on the
    /// image thread, and GetImage reads and encodes under it, so a caller never pairs a frame from
    /// one update with the size or time from another.
    /// </summary>
    private static readonly Lock _aspecLock = new();
    /// <summary>
    /// Same role as _aspecLock, for the spec frame fields.
    /// </summary>
    private static readonly Lock _specLock = new();

    #endregion

    /// <summary>
    /// Set once through the Lifecycle setter. The attributes let the field stay null until then
    /// without nullable warnings.
    /// </summary>
    [AllowNull]
    [MaybeNull]
    private static ILifecycle _lifecycle;

    // Holds the latest frame and tracking metadata
    private WriteableBitmap? _aspecImageLastFrame;
    /// <summary>
    /// UTC time of the last aspec frame. GetImage treats a frame older than 10 s as stale and
    /// returns a placeholder instead.
    /// </summary>
    private DateTimeOffset _aspecImageLastUpdateTime;
    /// <summary>
    /// Size copied from the last frame. GenerateStaleImage uses it for the placeholder and falls
    /// back to the bitmap's own size when it is zero or less.
    /// </summary>
    private int _aspecImageWidth;
    private int _aspecImageHeight;

    // Holds the latest frame and tracking metadata for spec
    private WriteableBitmap? _specImageLastFrame;
    /// <summary>
    /// Spec counterparts of the aspec time and size, written under _specLock and checked against
    /// the same 10 s stale limit in GetImage.
    /// </summary>
    private DateTimeOffset _specImageLastUpdateTime;
    private int _specImageWidth;
    private int _specImageHeight;

    /// <summary>
    /// Volatile because a worker thread sets it on CALIBRATION_RESPONSE while other threads poll it
    /// through CalibrationFinished.
    /// </summary>
    private volatile bool _calibrationFinished;

    /// <summary>
    /// Path of the licence copy under the settings folder, set by PrepareLicenseFile. It is passed
    /// to the kernel as an environment variable and is the target of a licence download.
    /// </summary>
    private string _halconLicenseFile;
    /// <summary>
    /// Command channel: SendData writes packets to it and WaitForMainData reads from it. A new
    /// socket replaces it on each StartCommunications.
    /// </summary>
    private Socket? _kernelMainSocket;

    /// <summary>
    /// Read when StartCommunications builds the endpoint, so a change only takes effect on the next
    /// start.
    /// </summary>
    public int KernelMainPort = 45681;

    /// <summary>
    /// Image channel. Only Wait_For_Image_Data reads it, and nothing is sent on it.
    /// </summary>
    private Socket? _kernelImageSocket;
    public const string KernelAddress = "127.0.0.1";
    private const int _kernelImagePort = 45680;

    /// <summary>
    /// Paths from the last StartKernel call, kept so FullStatusUpdateResponse can restart the
    /// kernel with the same arguments after a licence download.
    /// </summary>
    private string _applicationPath;
    private string _settingsPath;
    private string _logPath;

    /// <summary>
    /// Set true just before the process starts and false by KernelOutputReceived on the stage 3
    /// line. StartUpKernelProcess waits while it is true.
    /// </summary>
    private bool _kernelStarting;
    /// <summary>
    /// Set by KernelErrorOutputReceived on the first error line. It also ends the start wait, but
    /// without an exception.
    /// </summary>
    private bool _kernelError;

    /// <summary>
    /// Readable stage text set from kernel output lines. The start loop logs each change and
    /// restarts its timeout on it.
    /// </summary>
    public string KernelStage;
    
    public AesthetixKernelCommunications()
    {
        
    }

    /// <summary>
    /// Raised on the worker thread that handled the packet, so handlers cannot assume they run on a
    /// UI thread.
    /// </summary>
    public event EventHandler<Exception>? CommunicationError;
    /// <summary>
    /// Raised at the start of every StartCommunications call, before either socket connects.
    /// </summary>
    public event EventHandler? KernelStarting;
    /// <summary>
    /// Raised only when both sockets connected without error.
    /// </summary>
    public event EventHandler? KernelStarted;
    /// <summary>
    /// Raised from the process exit handler after KernelProcess has been cleared.
    /// </summary>
    public event EventHandler? KernelStopped;


    /// <summary>
    /// Only the first value is kept. Later assignments return without changing anything, so the
    /// shutdown handler is attached once at most.
    /// </summary>
    public static ILifecycle Lifecycle
    {
        set
        {
            if (_lifecycle != null)
            {
                return;
            }

            _lifecycle = value;

            // Reading Instance here creates the singleton if needed, so shutdown always targets
            // that instance.
            _lifecycle.Shutdown += Instance.LifecycleShutdown;
        }
    }

    /// <summary>
    /// Order: first the stop command and socket close, then up to 20 s for the process to exit by
    /// itself, then a kill, then one more second before returning to the lifecycle.
    /// </summary>
    private async Task LifecycleShutdown(object sender, EventArgs e)
    {
        // The argument true sends the stop command to the kernel before the sockets close.
        await StopCommunications(true);
        // With no kernel process there is nothing to wait for.
        if (!SpinWait.SpinUntil(() => KernelProcess?.HasExited != false, 20000))
        {
            // Reached only when the process still runs after the 20 s wait.
            KernelProcess?.Kill();
        }

        await Task.Delay(1000);
    }

    /// <summary>
    /// The lock makes the null check and the creation one step, so two first readers on different
    /// threads get the same instance.
    /// </summary>
    public static AesthetixKernelCommunications Instance
    {
        get
        {
            using Lock.Scope scope = _lock.EnterScope();
            _instance ??= new AesthetixKernelCommunications();

            return _instance;
        }
    }

    /// <summary>
    /// Both parts come from the last FULL_STATUS. StartUpKernelProcess resets the settings to a new
    /// empty object, so this stays false until the new kernel answers.
    /// </summary>
    public bool IsHardwareConnectedAndLoaded => IsHardwareConnected && !string.IsNullOrEmpty(SerialNumber);

    /// <summary>
    /// Replaced rather than updated in place, both by StartUpKernelProcess and by each FULL_STATUS
    /// response.
    /// </summary>
    public AesthetixDeviceSettings? AesthetixDeviceSettings { get; private set; }

    public bool IsHardwareConnected => AesthetixDeviceSettings?.IsHardwareConnected ?? false;

    public string? SerialNumber => AesthetixDeviceSettings?.SerialNumber;

    /// <summary>
    /// A MEASUREMENT START packet creates a new object. The FINISHED packet and the image channel
    /// then fill this same object.
    /// </summary>
    public CompositeResult? LastAesthetixResult { get; private set; }

    /// <summary>
    /// Set true by ProcessImageCommunicationsCommand after each aspec frame. No code in this class
    /// sets it back to false.
    /// </summary>
    public bool IsAspecImageUpdated { get; set; } = false;
    /// <summary>
    /// Spec counterpart, with the same rule.
    /// </summary>
    public bool IsSpecImageUpdated { get; set; } = false;
    public bool IsLiveViewActive { get; set; } = false;

    /// <summary>
    /// Wraps the volatile field. It is set true on CALIBRATION_RESPONSE and reset only by callers.
    /// </summary>
    public bool CalibrationFinished
    {
        get => _calibrationFinished;
        set => _calibrationFinished = value;
    }

    /// <summary>
    /// Set true at the end of FINISHED handling. This also happens when the image wait timed out,
    /// or when no START packet had created a result first.
    /// </summary>
    public bool MeasurementReceived { get; set; } = false;

    /// <summary>
    /// Each listed metric turns on one flag. Metrics not in the switch, and repeated ids, change
    /// nothing. For example Gloss plus ContrastHaze sets Gloss and Contrast and leaves the other
    /// flags as the new object has them. The flags go to the kernel as BSON.
    /// </summary>
    public void ConfigureDeviceForModule(ObservableCollection<MetricIds> metricIDs)
    {
        var json = new AesthetixMetricIdsJson();

        foreach (var id in metricIDs)
        {
            switch (id)
            {
                case MetricIds.Gloss:
                    json.Gloss = true;
                    break;
                case MetricIds.Grit:
                    json.Grit = true;
                    break;
                case MetricIds.VisualGloss:
                    json.VisualGloss = true;
                    break;
                case MetricIds.Sharpness:
                    json.Sharpness = true;
                    break;
                case MetricIds.Haze:
                    json.Haze = true;
                    break;
                case MetricIds.ContrastHaze:
                    json.Contrast = true;
                    break;
                case MetricIds.VisualContrast:
                    json.VisualContrast = true;
                    break;
                case MetricIds.VisualHaze:
                    json.VisualHaze = true;
                    break;
                case MetricIds.Surface:
                    json.SurfaceImage = true;
                    break;
                case MetricIds.Sparkle:
                    json.Sparkle = true;
                    break;
                case MetricIds.Cell:
                    json.Cell = true;
                    break;
                case MetricIds.Roughness:
                    json.Roughness = true;
                    break;
                case MetricIds.CrossCut:
                    json.CrossCut = true;
                    break;
                case MetricIds.Waviness:
                    json.Waviness = true;
                    break;
                case MetricIds.PciWaviness:
                    json.PciWaviness = true;
                    break;
                case MetricIds.Tension:
                    json.Tension = true;
                    break;
                case MetricIds.Spot:
                    json.Spot = true;
                    break;
                case MetricIds.ScratchLinear:
                    json.ScratchLinear = true;
                    break;
                case MetricIds.ScratchRadial:
                    json.ScratchRadial = true;
                    break;
            }
        }

        // The stream is read only after the writer's using block has disposed the writer, so the
        // whole document is written out. MemoryStream.ToArray still works after the stream is
        // closed.
        var stream = new MemoryStream();
        using (var dataWriter = new BsonDataWriter(stream))
        {
            new JsonSerializer().Serialize(dataWriter, json);
        }

        // Goes out only if the main socket has a local endpoint. Otherwise the byte-array SendData
        // does nothing and reports nothing.
        SendData(COMMAND.SETTINGS_REQUEST, SUBTYPE.PARAMETERS, stream.ToArray());
    }

    /// <summary>
    /// Holds the EndConnect exception of the last start, or null when that socket connected.
    /// StartKernel logs both values when the start fails.
    /// </summary>
    public Exception? KernelMainSocketErrorStatus { get; private set; }
    public Exception? KernelImageSocketErrorStatus { get; private set; }


    /// <summary>
    /// Both connects run at once, each gets a one-second wait, and then EndConnect completes or
    /// throws. A reader thread is started for each socket that connected, even when the other
    /// socket failed, so a false result can leave one reader running. The returned Task is already
    /// complete, because all the work runs synchronously.
    /// </summary>
    public Task<bool> StartCommunications()
    {
        KernelStarting?.Invoke(this, EventArgs.Empty);
        try
        {
            KernelMainSocketErrorStatus = null;
            KernelImageSocketErrorStatus = null;
            RLog.Info(
                $"Starting Aesthetix kernel communication. IP: {KernelAddress}, main port: {KernelMainPort}, image port: {_kernelImagePort}...");
            var mainEndPoint = new IPEndPoint(IPAddress.Parse(KernelAddress), KernelMainPort);

            var imageEndpoint = new IPEndPoint(IPAddress.Parse(KernelAddress), _kernelImagePort);

            // The sockets of an earlier start are released before new ones replace them.
            _kernelMainSocket?.Dispose();
            _kernelImageSocket?.Dispose();
            // New sockets are made on every start, because a socket disconnected with
            // Disconnect(false) cannot connect again.
            _kernelMainSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            _kernelImageSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            // Both connections begin before either wait, so the two attempts overlap.
            IAsyncResult result = _kernelMainSocket.BeginConnect(mainEndPoint, null, null);
            IAsyncResult imageResult = _kernelImageSocket.BeginConnect(imageEndpoint, null, null);

            // The wait result is ignored. If a connect is still pending after its second,
            // EndConnect below blocks until it finishes or fails.
            result.AsyncWaitHandle.WaitOne(1000, true);
            imageResult.AsyncWaitHandle.WaitOne(1000, true);

            try
            {
                _kernelMainSocket.EndConnect(result);
            }
            catch (Exception er)
            {
                KernelMainSocketErrorStatus = er;
            }

            // The reader starts only for a connected socket. Each reader sets its own status to
            // Running once it begins.
            if (_kernelMainSocket.Connected)
            {
                AsyncHelper.RunInThread(() => WaitForMainData(_kernelMainSocket));
            }

            try
            {
                _kernelImageSocket.EndConnect(imageResult);
            }
            catch (Exception er)
            {
                KernelImageSocketErrorStatus = er;
            }

            if (_kernelImageSocket.Connected)
            {
                AsyncHelper.RunInThread(() => Wait_For_Image_Data(_kernelImageSocket));
            }

            // If either is in error state fail
            if (KernelMainSocketErrorStatus != null || KernelImageSocketErrorStatus != null)
            {
                if (KernelMainSocketErrorStatus != null)
                {
                    RLog.Error(KernelMainSocketErrorStatus, "Aesthetix KernelMainSocket communication start failed.");
                }

                if (KernelImageSocketErrorStatus != null)
                {
                    RLog.Error(KernelImageSocketErrorStatus, "Aesthetix KernelImageSocket communication start failed.");
                }

                // KernelStarted is not raised on this path, and the error statuses stay set for
                // StartKernel to log.
                return Task.FromResult(false);
            }

            RLog.Info("Aesthetix kernel communication started successfully");

            KernelStarted?.Invoke(this, EventArgs.Empty);

            return Task.FromResult(true);
        }
        catch (Exception e)
        {
            // Any other exception during setup is logged and reported as false. KernelStarted is
            // not raised here either.
            RLog.Error(e, "Aesthetix kernel communication massively failed.");
            return Task.FromResult(false);
        }
    }


    /// <summary>
    /// Runs on a worker thread and returns when both readers report Stopped, or when each 60 s wait
    /// has run out. It does not dispose the sockets; StartCommunications does that on the next
    /// start.
    /// </summary>
    private async Task StopCommunications(bool shutdown)
    {
        await AsyncHelper.RunInThread(() =>
        {
            RLog.Info(
                $"Stopping Aesthetix Kernel communication. Shutdown: {shutdown}, IP: {KernelAddress}, main port: {KernelMainPort}, image port: {_kernelImagePort}...");

            if (shutdown)
            {
                // Sent before the sockets are shut down, because SendData needs the connected main
                // socket. The empty string gives a command with no data.
                SendData(COMMAND.SYSTEM_REQUEST, SUBTYPE.STOP, "");
            }

            if (_kernelMainSocket is { Connected: true })
            {
                // Stopping is set before the shutdown, so the reader loop condition fails once its
                // pending receive ends.
                MainCommsThreadActive = CommsStatus.Stopping;
                _kernelMainSocket.Shutdown(SocketShutdown.Both);
                // Disconnecting ends the receive the reader is blocked in, so its loop can see the
                // new status and its thread can exit.
                _kernelMainSocket.Disconnect(false);
            }

            if (_kernelImageSocket is { Connected: true })
            {
                ImageCommsThreadActive = CommsStatus.Stopping;
                _kernelImageSocket.Shutdown(SocketShutdown.Both);
                _kernelImageSocket.Disconnect(false);
            }

            // Explicitly waits for the threads to exit.
            SpinWait.SpinUntil(() => MainCommsThreadActive == CommsStatus.Stopped, 60000);
            // A socket that was not connected keeps its status, so a reader that was already
            // Stopped passes this wait at once.
            SpinWait.SpinUntil(() => ImageCommsThreadActive == CommsStatus.Stopped, 60000);

            RLog.Info("Aesthetix Kernel communication stopped.");
        });
    }

    private static int IpStringToIntConverter(string ipAddress)
    {
        var ips = ipAddress.Split('.');

        var bytes = new byte[ips.Length];

        var count = 0;
        foreach (var ipPart in ips)
        {
            bytes[count] = byte.Parse(ipPart);

            count++;
        }

        return BitConverter.ToInt32(bytes, 0);
    }

    /// <summary>
    /// The native parser fills this header through a pointer, so the field order and types fix the
    /// layout it writes to. WaitForMainData also uses the struct's size to strip the header from
    /// the decoded bytes, so adding, removing or retyping a field changes both.
    /// </summary>
    public struct ROI_Packet
    {
        public uint length;

        public uint sourceaddress;

        public uint targetaddress;

        /// <summary>
        /// char is two bytes in C#, so this field and each reserved field take two bytes of the
        /// layout.
        /// </summary>
        public char sequenceID;

        /// <summary>
        /// The enum fields are int-sized. ProcessCommunicationsCommand compares them directly with
        /// COMMAND and SUBTYPE members.
        /// </summary>
        public COMMAND command;

        public SUBTYPE subtype;

        public char reserved1;

        public char reserved2;

        public char reserved3;

        public char reserved4;

        public uint crc;
    }

    /// <summary>
    /// Holds a buffer whose length is fixed at creation. The object is also passed as the async
    /// state of each BeginReceive.
    /// </summary>
    internal class StateObject(int bufferLength)
    {
        internal readonly byte[] SBuffer = new byte[bufferLength];
    }

    /// <summary>
    /// Reads the bytes that are waiting and feeds them one at a time to the native decoder. For
    /// each complete frame it parses the header into an ROI_Packet and hands the header and payload
    /// to ProcessCommunicationsCommand on a new thread. Any exception ends the loop, and the status
    /// becomes Stopped.
    /// </summary>
    private Task WaitForMainData(Socket socket)
    {
        try
        {
            // The local endpoint is needed below to compute the address passed to the parser.
            if (socket.LocalEndPoint == null)
            {
                throw new Exception("Socket cannot be null");
            }

            RLog.Info("Aesthetix Main Communications Thread Starting");

            // StartCommunications does not wait for this line, so the status stays Stopped until
            // the thread actually reaches it.
            MainCommsThreadActive = CommsStatus.Running;

            // Collects decoded bytes across decoder calls until a frame is complete, and is
            // cleared after each dispatched frame.
            var input = new List<byte>();

            while (MainCommsThreadActive == CommsStatus.Running)
            {
                // Poll with a zero timeout returns true both for waiting data and for a closed
                // connection. A peek that returns zero bytes tells the two apart without consuming
                // any data.
                if (socket.Poll(0, SelectMode.SelectRead))
                {
                    var checkConn = new byte[1];

                    if (socket.Receive(checkConn, SocketFlags.Peek) == 0)
                    {
                        // Not awaited. Stopping runs on another thread and sets the status to
                        // Stopping if the socket still reports connected, which ends this loop. No
                        // stop command is sent on this path.
                        StopCommunications(false);
                    }
                }

                // Sized to the bytes already waiting. With none waiting, the buffer is empty and
                // the zero-length result is skipped below.
                var stateObject = new StateObject(socket.Available);

                var receiveResult = socket.BeginReceive(stateObject.SBuffer, 0, stateObject.SBuffer.Length,
                    SocketFlags.None, null, stateObject);
                // No timeout is given, so the thread blocks here between messages until the
                // receive completes or fails.
                var received = receiveResult.AsyncWaitHandle.WaitOne();

                if (!received)
                {
                    continue;
                }

                // EndReceive rethrows a failed read, which leaves the loop through the catch
                // below.
                var receivedLength = socket.EndReceive(receiveResult);

                if (receivedLength == 0)
                {
                    continue;
                }

                // Computed on each receive from the local address. With the loopback address this
                // is the same value SendData uses.
                var address = IpStringToIntConverter(((IPEndPoint)socket.LocalEndPoint).Address.ToString());

                // One byte shorter than the size the wrapper reports. Before each decode call the
                // received byte is written into its first position, and the decoded frame is read
                // back from the same buffer.
                var decodedBuffer = new byte[Comunications_Wrapper.Get_Kiss_Buffer_Size() - 1];

                unsafe
                {
                    fixed (byte* ptr = decodedBuffer)
                    {
                        // Iterates the whole buffer, whose length equals the number of bytes
                        // waiting when it was made.
                        foreach (var byteReceived in stateObject.SBuffer)
                        {
                            *ptr = byteReceived;

                            // The return values are handled as follows: 0 means the frame is not
                            // complete, -1 means the buffer content must be kept in input and the
                            // same byte decoded again, and a positive value is the total decoded
                            // length of the frame.
                            var decodedBufferLength =
                                Comunications_Wrapper.Decode_Message(ptr, 1);

                            // The full buffer goes into input first. Then the byte is written back
                            // and decoded again, because the buffer content now counts as
                            // consumed.
                            if (decodedBufferLength == -1)
                            {
                                input.AddRange(decodedBuffer);

                                *ptr = byteReceived;

                                decodedBufferLength =
                                    Comunications_Wrapper.Decode_Message(ptr, 1);
                            }

                            // Most bytes end here, while a frame is still being built.
                            if (decodedBufferLength == 0)
                            {
                                continue;
                            }

                            // Only the part beyond what input already holds is taken. For example,
                            // if a -1 moved 1000 bytes into input and the decoder now reports
                            // 1040, another 40 bytes are taken, giving 1040 in all.
                            input.AddRange(decodedBuffer.Take(decodedBufferLength - input.Count));

                            var inputPacket = new ROI_Packet();

                            // ToArray makes a copy that is pinned here. The parser reads the whole
                            // frame from it and writes the header fields into inputPacket.
                            fixed (byte* inputPtr = input.ToArray())
                            {
                                Comunications_Wrapper.Parse_TCP_IP_Commands(inputPtr, address, &inputPacket,
                                    decodedBufferLength);
                            }

                            // Removes the leading header bytes, counted as the struct size less
                            // four, and then the last four bytes, which leaves only the data
                            // between them for the handler.
                            input.RemoveRange(0, sizeof(ROI_Packet) - 4);

                            input.RemoveRange(input.Count - 4, 4);

                            // Copies are made before the closure, so the thread gets this frame's
                            // values and not the later contents of input or the loop state.
                            var packet = inputPacket;
                            var inputBytes = input.ToArray();

                            // Processed in its own thread so that longer commands do not block communications
                            AsyncHelper.RunInThread(() =>
                                ProcessCommunicationsCommand(packet, inputBytes));
                            // Cleared only after the payload was copied into inputBytes, so the
                            // next frame starts from an empty list.
                            input.Clear();
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception, including a read that fails after Disconnect, ends the thread. Only a
            // new StartCommunications starts another reader.
            RLog.Error(ex, "Aesthetix kernel communication error.");
        }

        // StopCommunications and StopKernel wait for this value.
        MainCommsThreadActive = CommsStatus.Stopped;
        RLog.Info("Aesthetix main communication thread stopped.");

        return Task.CompletedTask;
    }

    /// <summary>
    /// A reader sets Running when it starts, StopCommunications sets Stopping, and a reader sets
    /// Stopped when it exits. The reader loops run only while their status is Running.
    /// </summary>
    public enum CommsStatus
    {
        Running = 0,

        Stopping = 1,

        Stopped = 2
    }

    /// <summary>
    /// A plain public field shared by the reader thread, StopCommunications and StopKernel, which
    /// poll it with SpinWait.
    /// </summary>
    public CommsStatus MainCommsThreadActive = CommsStatus.Stopped;

    public CommsStatus ImageCommsThreadActive = CommsStatus.Stopped;

    /// <summary>
    /// Starts true, is set false when a kernel process is launched, and becomes true again on
    /// process exit or on the first error line.
    /// </summary>
    public bool KernelClosed = true;

    /// <summary>
    /// Reads the image channel one framing byte at a time as a small state machine. A frame is
    /// !&lt;name&gt;[length], then exactly length payload bytes, then a carriage return. For
    /// example, !&lt;Hdr_Image&gt;[4096] followed by 4096 bytes and a carriage return hands
    /// "&lt;Hdr_Image&gt;" and the 4096-byte buffer to ProcessImageCommunicationsCommand. Bytes
    /// before a "&lt;" are dropped.
    /// </summary>
    private Task Wait_For_Image_Data(Socket socket)
    {
        // These flags record how far the current frame has been read. "!" clears them all, and
        // each marker sets one.
        var startPacketFound = false;
        var packetProcessed = false;
        var headerStarted = false;
        var lengthStarted = false;
        var payloadRead = false;

        // Collects the name with both angle brackets, such as <Sur_Image>, which is the form
        // ProcessImageCommunicationsCommand matches.
        var header = "";
        // Collects the "[" and the digits. The regex strips the bracket before the value is
        // parsed.
        var dataLenString = "";
        var headerFinished = false;
        var lengthFinished = false;
        try
        {
            ImageCommsThreadActive = CommsStatus.Running;
            // Single-byte buffer for the framing characters. The payload starts empty and is replaced by
            // a buffer of the announced length once the length is parsed.
            var framingByte = new StateObject(1);
            // An empty buffer, so a carriage return that comes before any payload passes zero
            // bytes on.
            var payload = new StateObject(0);

            while (ImageCommsThreadActive == CommsStatus.Running)
            {
                // The same closed-connection check as in the main reader.
                if (socket.Poll(0, SelectMode.SelectRead))
                {
                    var checkConn = new byte[1];

                    if (socket.Receive(checkConn, SocketFlags.Peek) == 0)
                    {
                        StopCommunications(false);
                    }
                }

                var framingReceive = socket.BeginReceive(framingByte.SBuffer, 0, framingByte.SBuffer.Length,
                    SocketFlags.None, null, framingByte);
                // Blocks until one byte arrives or the receive fails.
                var received = framingReceive.AsyncWaitHandle.WaitOne();

                if (received)
                {
                    // No byte means the kernel closed the socket, which ends the loop.
                    if (socket.EndReceive(framingReceive) == 0)
                    {
                        break;
                    }

                    //Process the start sequence

                    switch ((char)framingByte.SBuffer[0])
                    {
                        // A start marker resets all state, so a frame broken off by a failed read
                        // is dropped when the next frame begins.
                        case '!':
                            startPacketFound = true;
                            packetProcessed = false;
                            payloadRead = false;
                            headerStarted = false;
                            lengthStarted = false;
                            headerFinished = false;
                            lengthFinished = false;
                            dataLenString = "";
                            header = "";
                            break;
                        // "\r" hands over the current header and payload buffer. If no payload was
                        // read since the last frame, this is the previous buffer, or the empty
                        // starting one.
                        case '\r':
                            packetProcessed = true;
                            startPacketFound = false;
                            //Process the packet
                            ProcessImageCommunicationsCommand(header, payload.SBuffer);
                            break;
                        // The "<" itself is appended by the header check below, because
                        // headerStarted is already true by then.
                        case '<':
                            headerStarted = true;
                            break;
                        // The closing ">" is added here, because headerFinished is set in the same
                        // step and the generic header append below no longer runs.
                        case '>':
                            header += Encoding.UTF8.GetString(framingByte.SBuffer, 0, 1);
                            headerFinished = true;
                            break;
                        case '[':
                            lengthStarted = true;
                            //Build the length
                            break;
                        // After this marker, the check below reads the payload at once, within the
                        // same loop pass.
                        case ']':
                            lengthFinished = true;
                            break;
                    }

                    if (headerStarted && !headerFinished)
                    {
                        // Appends every byte from "<" up to the byte before ">".
                        header += Encoding.UTF8.GetString(framingByte.SBuffer, 0, 1);
                    }

                    // The "[" itself is appended here, because lengthStarted is set in the same step.
                    // "]" is not appended, because lengthFinished is already set when this check
                    // runs.
                    if (headerStarted & headerFinished & lengthStarted && !lengthFinished)
                    {
                        dataLenString += Encoding.UTF8.GetString(framingByte.SBuffer, 0, 1);
                    }

                    // Runs once per frame: payloadRead is set after the payload read and is cleared
                    // only by "!" or by the catch below.
                    if (startPacketFound & headerStarted & headerFinished & lengthStarted & lengthFinished & !payloadRead &
                        !packetProcessed)
                    {
                        //Get the data length for the buffer
                        try
                        {
                            // The regex keeps digits, spaces and hyphens, so "[128" becomes "128".
                            // An empty or malformed string makes int.Parse throw, and a negative
                            // value makes the buffer allocation throw. Both land in the catch and
                            // reset the frame state.
                            var dataLength = int.Parse(DataLengthRegex().Replace(dataLenString, ""));
                            var recv = 0;
                            // A new buffer for each frame, so a buffer already handed to
                            // ProcessImageCommunicationsCommand is never overwritten.
                            payload = new StateObject(dataLength);
                            // Reads until the announced length is filled, because one receive may
                            // return fewer bytes. Each wait is at most 3 s; a wait that runs out, or
                            // a closed socket, ends the read.
                            while (recv < dataLength)
                            {
                                var ret = socket.BeginReceive(payload.SBuffer, recv, dataLength - recv,
                                    SocketFlags.None, null, payload);
                                // A read that times out leaves the rest of the buffer as zeros.
                                // The frame is still passed on at the carriage return.
                                if (ret.AsyncWaitHandle.WaitOne(3000, true) == false)
                                {
                                    break;
                                }

                                // Zero bytes means the kernel closed the socket, so the read stops
                                // with the buffer only partly filled.
                                var count = socket.EndReceive(ret);
                                if (count == 0)
                                {
                                    break;
                                }

                                recv += count;
                            }

                            // Set even after a short read, so the frame is handed on with whatever
                            // arrived.
                            payloadRead = true;
                        }
                        catch
                        {
                            // The same reset as "!". The frame is abandoned, and later bytes start
                            // a new frame only after a "!" arrives.
                            startPacketFound = false;
                            packetProcessed = false;
                            payloadRead = false;
                            headerStarted = false;
                            lengthStarted = false;
                            headerFinished = false;
                            lengthFinished = false;
                            dataLenString = "";
                            header = "";
                        }
                    }
                }
            }
        }
        catch (Exception er)
        {
            // Any socket error, including one after Disconnect, ends the thread, and Stopped is
            // set below.
            RLog.Warning(er, "Error has caused Image Comms Thread to EXIT");
        }

        RLog.Info("Image Comms Thread EXIT");
        // StopCommunications waits for this value.
        ImageCommsThreadActive = CommsStatus.Stopped;

        return Task.CompletedTask;
    }


    /// <summary>
    /// Runs on its own worker thread for each frame, so several calls may run at the same time and
    /// touch LastAesthetixResult together. Exceptions are logged and not rethrown; the camera-error
    /// branch and device errors raise CommunicationError.
    /// </summary>
    private async Task ProcessCommunicationsCommand(ROI_Packet inputPacket, byte[] inputData)
    {
        // ERROR_CAMERA has the value 0, the same as NO_SUBTYPE, so any error response without a
        // subtype also takes this branch and returns before the switch.
        if (inputPacket is { command: COMMAND.ERROR_RESPONSE, subtype: SUBTYPE.ERROR_CAMERA })
        {
            var ex = new
                DeviceCommunicationException(AesthetixErrorCodes.E38UnableToCommunicateWithHardware,
                    "Unable to communicate with the cameras. The device may be unplugged. Please reconnect the device.",
                    ExceptionCategory.UserIo);
            CommunicationError?.Invoke(this, ex);


            return;
        }

        try
        {
            // Commands and subtypes that are not listed fall through without effect.
            switch (inputPacket.command)
            {
                case COMMAND.ACK:
                //This ack is to ack the ack...
                //There is nothing required for the ack to ack ack.
                //It just tells us that the data was received OK.
                    break;

                // The payload is ignored. Only the flag is set, for callers that poll
                // CalibrationFinished.
                case COMMAND.CALIBRATION_RESPONSE:
                    //This data is received after calibration.
                    CalibrationFinished = true;
                    break;

                case COMMAND.SETTINGS_RESPONSE:
                    switch (inputPacket.subtype)
                    {
                        case SUBTYPE.FULL_STATUS:
                            // Awaited here, so a licence update and kernel restart run on this
                            // worker thread and not on the main reader, which StopKernel waits
                            // for.
                            await FullStatusUpdateResponse(inputData);
                            break;
                    }

                    break;

                case COMMAND.MEASUREMENT_RESPONSE:
                    switch (inputPacket.subtype)
                    {
                        case SUBTYPE.START:
                            // Replaces the previous result, so images that arrive on the image
                            // channel after this go into the new object. Images sent before START
                            // are stored in the old object, or dropped if there was none.
                            LastAesthetixResult = new CompositeResult();

                            break;

                        case SUBTYPE.FINISHED:
                            try
                            {
                                // The values come from the BSON payload. The pictures named in
                                // ImageNames arrive on the image channel and are waited for below.
                                using (var reader = new BsonDataReader(new MemoryStream(inputData)))
                                {
                                    if (LastAesthetixResult != null)
                                    {
                                        // Reuse makes nested objects and lists in the payload fill
                                        // the instances already on the result instead of replacing
                                        // them. Members the payload does not mention keep their
                                        // current values.
                                        var jsonSerializer = new JsonSerializer
                                            { ObjectCreationHandling = ObjectCreationHandling.Reuse };
                                        jsonSerializer.Populate(reader, LastAesthetixResult);

                                        // Taken from the last FULL_STATUS, not from the
                                        // measurement payload.
                                        LastAesthetixResult.InstrumentSn = SerialNumber;

                                        // Polls every 10 ms for up to 20 s until each name in
                                        // ImageNames has its image set. In the pass where timer
                                        // reaches 20000, the names still missing are recorded and
                                        // logged, and the loop ends. For example, with Hdr_Image
                                        // and Sur_Image listed and Sur_Image arriving after 150
                                        // ms, the loop ends on about the sixteenth pass.
                                        var timer = 0;
                                        var finished = false;
                                        var fail = false;

                                        List<string> missingImages = new List<string>();

                                        while (!finished)
                                        {
                                            if (timer >= 20000)
                                            {
                                                fail = true;
                                            }

                                            finished = true;

                                            // With no ImageNames, finished stays true and the loop
                                            // ends on the first pass. Names that match no case
                                            // never hold it up.
                                            if (LastAesthetixResult?.ImageNames != null)
                                            {
                                                foreach (var image in LastAesthetixResult.ImageNames)
                                                {
                                                    switch (image)
                                                    {
                                                        case "Hdr_Image":
                                                            if (LastAesthetixResult.HdrImageOriginal == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(image);
                                                                }
                                                            }

                                                            break;
                                                        case "scratch_image":
                                                            if (LastAesthetixResult.ScratchImage == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(image);
                                                                }
                                                            }

                                                            break;
                                                        case "scratch_overlay":
                                                            if (LastAesthetixResult.ScratchOverlay == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(image);
                                                                }
                                                            }

                                                            break;
                                                        case "Sur_Image":
                                                            if (LastAesthetixResult.SurfaceImage == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(image);
                                                                }
                                                            }

                                                            break;
                                                        case "sparkle_albedo":
                                                            if (LastAesthetixResult.SparkleAlbedoImage == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(image);
                                                                }
                                                            }

                                                            break;
                                                        case "sparkle_reduced_0":
                                                            // Indexes 0 to 6 need the list to hold seven
                                                            // entries. A shorter list throws, the catch below
                                                            // logs it, and MeasurementReceived is not set.
                                                            if (LastAesthetixResult.LedSparkleImages[0] == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(image);
                                                                }
                                                            }

                                                            break;
                                                        case "sparkle_reduced_1":
                                                            if (LastAesthetixResult.LedSparkleImages[1] == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(image);
                                                                }
                                                            }

                                                            break;
                                                        case "sparkle_reduced_2":
                                                            if (LastAesthetixResult.LedSparkleImages[2] == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(image);
                                                                }
                                                            }

                                                            break;
                                                        case "sparkle_reduced_3":
                                                            if (LastAesthetixResult.LedSparkleImages[3] == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(image);
                                                                }
                                                            }

                                                            break;
                                                        case "sparkle_reduced_4":
                                                            if (LastAesthetixResult.LedSparkleImages[4] == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(image);
                                                                }
                                                            }

                                                            break;
                                                        case "sparkle_reduced_5":
                                                            if (LastAesthetixResult.LedSparkleImages[5] == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(image);
                                                                }
                                                            }

                                                            break;
                                                        case "sparkle_reduced_6":
                                                            if (LastAesthetixResult.LedSparkleImages[6] == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(image);
                                                                }
                                                            }

                                                            break;
                                                        case "sparkle_overlay_0":
                                                            if (LastAesthetixResult.LedSparkleOverlays[0] == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(image);
                                                                }
                                                            }

                                                            break;
                                                        case "sparkle_overlay_1":
                                                            if (LastAesthetixResult.LedSparkleOverlays[1] == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(image);
                                                                }
                                                            }

                                                            break;
                                                        case "sparkle_overlay_2":
                                                            if (LastAesthetixResult.LedSparkleOverlays[2] == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(image);
                                                                }
                                                            }

                                                            break;
                                                        case "sparkle_overlay_3":
                                                            if (LastAesthetixResult.LedSparkleOverlays[3] == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(image);
                                                                }
                                                            }

                                                            break;
                                                        case "sparkle_overlay_4":
                                                            if (LastAesthetixResult.LedSparkleOverlays[4] == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(image);
                                                                }
                                                            }

                                                            break;
                                                        case "sparkle_overlay_5":
                                                            if (LastAesthetixResult.LedSparkleOverlays[5] == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(image);
                                                                }
                                                            }

                                                            break;
                                                        case "sparkle_overlay_6":
                                                            if (LastAesthetixResult.LedSparkleOverlays[6] == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(image);
                                                                }
                                                            }

                                                            break;
                                                        case "Shape_Image":
                                                            if (LastAesthetixResult.ShapeImageOriginal == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(image);
                                                                }
                                                            }

                                                            break;
                                                        case "Cell_Overlay":
                                                            if (LastAesthetixResult.CellOverlay == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(image);
                                                                }
                                                            }

                                                            break;
                                                        case "Waviness_Image":
                                                            if (LastAesthetixResult.WavinessImage == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(image);
                                                                }
                                                            }

                                                            break;
                                                        case "Spot_Image":
                                                            if (LastAesthetixResult.SpotImage == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(image);
                                                                }
                                                            }

                                                            break;
                                                        case "Cross_Cut_Image":
                                                            if (LastAesthetixResult.CrossCutImage == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(image);
                                                                }
                                                            }

                                                            break;
                                                        case "CC_Full_Overlay":
                                                            if (LastAesthetixResult.CrossCutFullOverlay == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(image);
                                                                }
                                                            }

                                                            break;
                                                        case "CC_Found_Overlay":
                                                            if (LastAesthetixResult.CrossCutFoundOverlay == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(image);
                                                                }
                                                            }

                                                            break;
                                                    }
                                                }
                                            }

                                            // fail is checked after the scan, so the missing names
                                            // are collected before logging. The loop then breaks
                                            // without sleeping.
                                            if (fail)
                                            {
                                                RLog.Error(
                                                    $"Communications Measurement Timeout, Mia Images {string.Join(", ", missingImages)}");
                                                break;
                                            }

                                            // Blocks this worker thread instead of awaiting. Each
                                            // pass adds 10 to timer, so the limit counts sleeps,
                                            // not elapsed time.
                                            Thread.Sleep(10);
                                            timer += 10;
                                        }
                                    }
                                }

                                //convert float[,] to 1D float[]
                                if (LastAesthetixResult?.ShapeImageOriginal != null)
                                {
                                    // The float pixel data of the shape image, run through
                                    // Inverse_Data_Y_Axis with its pixel height, becomes the plot
                                    // heights. Rows and columns come from the image size, and min
                                    // and max come from the data.
                                    var plotData =
                                        SharedImageManipulation.Inverse_Data_Y_Axis(
                                            SharedImageManipulation
                                                .Get_Pixel_Data_As_Float(LastAesthetixResult.ShapeImageOriginal),
                                            LastAesthetixResult.ShapeImageOriginal.PixelHeight);

                                    LastAesthetixResult.Texture3DPlotData =
                                        new _3DPlotData(plotData)
                                        {
                                            //3D plot dimensions
                                            Rows = LastAesthetixResult.ShapeImageOriginal.PixelHeight,
                                            Columns = LastAesthetixResult.ShapeImageOriginal.PixelWidth
                                        };
                                    LastAesthetixResult.Texture3DPlotData.MaxValue =
                                        LastAesthetixResult.Texture3DPlotData.HeightData.Max();
                                    LastAesthetixResult.Texture3DPlotData.MinValue =
                                        LastAesthetixResult.Texture3DPlotData.HeightData.Min();
                                    LastAesthetixResult.Texture3DPlotData.PixelSizeX = 0.0091522; // 0.420/46, // Horizontal pixel resolution
                                    LastAesthetixResult.Texture3DPlotData.PixelSizeY = 0.0091522; // 0.420/46  // Vertical pixel resolution
                                }

                                // Both the HDR image and a gloss value are needed. Without either,
                                // no gloss plot is made.
                                if (LastAesthetixResult?.HdrImageOriginal != null)
                                {
                                    if (LastAesthetixResult.GlossValue != null)
                                    {
                                        var floatArray =
                                            SharedImageManipulation.Get_Pixel_Data_As_Float(LastAesthetixResult
                                                .HdrImageOriginal);

                                        //find max value
                                        float pixelDataMax = floatArray.Max();

                                        // Each pixel is scaled by GlossValue over the image
                                        // maximum, so the highest point becomes the gloss value.
                                        // With a maximum of 200 and a gloss of 90, a pixel of 200
                                        // becomes 90 and a pixel of 100 becomes 45.
                                        var flippedPixels =
                                            SharedImageManipulation
                                                .Inverse_Data_Y_Axis(
                                                    floatArray,
                                                    LastAesthetixResult.HdrImageOriginal.PixelHeight).Select(d =>
                                                    d * (float)(LastAesthetixResult.GlossValue / pixelDataMax))
                                                .ToArray();

                                        // Rows and columns come from the HDR image size. Min and
                                        // max are taken from the scaled data, so the max is the
                                        // gloss value up to float rounding.
                                        LastAesthetixResult.Gloss3DPlotData =
                                            new _3DPlotData(flippedPixels)
                                            {
                                                //3D plot dimensions
                                                Rows = LastAesthetixResult.HdrImageOriginal.PixelHeight,
                                                Columns = LastAesthetixResult.HdrImageOriginal.PixelWidth
                                            };
                                        LastAesthetixResult.Gloss3DPlotData.MaxValue =
                                            LastAesthetixResult.Gloss3DPlotData.HeightData.Max();
                                        LastAesthetixResult.Gloss3DPlotData.MinValue =
                                            LastAesthetixResult.Gloss3DPlotData.HeightData.Min();
                                        LastAesthetixResult.Gloss3DPlotData.PixelSizeX = 0.005; // Horizontal pixel resolution
                                        LastAesthetixResult.Gloss3DPlotData.PixelSizeY = 0.005; // Vertical pixel resolution
                                    }
                                }

                                // Reached after the plots, also when the image wait ended by
                                // timeout. Callers poll this flag.
                                MeasurementReceived = true;
                            }
                            catch (Exception ex)
                            {
                                // Errors in the payload, the wait or the plots are logged here and
                                // do not reach CommunicationError.
                                RLog.Error(ex, "Communications Measurement Error");
                            }

                            break;
                    }

                    break;

                case COMMAND.HARDWARE_RESPONSE:
                    switch (inputPacket.subtype)
                    {
                        case SUBTYPE.PERIOD:
                            // A PERIOD hardware response is only logged. Its data is not read.
                            RLog.Info("Device button pressed.");
                            break;
                    }

                    break;

                case COMMAND.ERROR_RESPONSE:
                    // Error responses other than the camera case are only logged. Several SUBTYPE
                    // names share a value, so the name printed for the subtype may be any of them.
                    RLog.Warning("Received error response: {command}, Subtype: {subtype}, Data length: {length}",
                        inputPacket.command, inputPacket.subtype, inputPacket.length);
                    break;

                default:
                    break;
            }
        }
        catch (Exception e)
        {
            RLog.Error(e, "Communications error in communications command tree.");
            // A device error here (a failed licence update or kernel restart) leaves the kernel
            // down, so the waiting callers are told.
            if (e is DeviceException)
            {
                CommunicationError?.Invoke(this, e);
            }
        }
    }

    /// <summary>
    /// Replaces AesthetixDeviceSettings with a new object filled from the BSON payload, trims the
    /// firmware text, and logs the new values next to any changed earlier ones. When hardware is
    /// connected but no licence is available, it stops the kernel. The first time, it downloads a
    /// licence and restarts the kernel; the second time, it throws.
    /// </summary>
    private async Task FullStatusUpdateResponse(byte[] inputData)
    {
        var stream = new MemoryStream(inputData);
        var reader = new BsonDataReader(stream);

        try
        {
            var serializer = new JsonSerializer();
            // The previous object is kept only to print before-values in the log.
            var previous = AesthetixDeviceSettings;

            // A fresh object, so no value from an earlier status carries into this one.
            AesthetixDeviceSettings = new AesthetixDeviceSettings();

            serializer.Populate(reader, AesthetixDeviceSettings);

            var firmwareVersion = AesthetixDeviceSettings.FirmwareVersion?.Trim();

            // Keeps only the text before the first space, so "x.y rc" becomes "x.y".
            if (!string.IsNullOrEmpty(firmwareVersion) && firmwareVersion.Contains(' '))
            {
                AesthetixDeviceSettings.FirmwareVersion = firmwareVersion.Split(' ')[0];
            }

            // Before-values for the serial number and hardware id appear only when they changed.
            // For the two flags, the suffix appears whenever the previous value was true.
            RLog.Info(
                "Aesthetix Status Update.\n\nSerial Number:      {SerialNumber}" +
                (!string.IsNullOrEmpty(previous?.SerialNumber) && previous.SerialNumber != AesthetixDeviceSettings.SerialNumber ? $" (before: {previous.SerialNumber})" : "") +
                "\nHardware ID:        {HardwareId}" +
                (!string.IsNullOrEmpty(previous?.HardwareIdentifier) && previous.HardwareIdentifier != AesthetixDeviceSettings.HardwareIdentifier ? $" (before: {previous.HardwareIdentifier})" : "") +
                "\nHardware connected: {HardwareConnected}" +
                (previous?.IsHardwareConnected == true ? $" (before: {previous.IsHardwareConnected})" : "") +
                "\nLicense available:  {LicenseAvailable}" +
                (previous?.LicenseAvailable == true ? $" (before: {previous.LicenseAvailable})" : "") +
                "\n",
                AesthetixDeviceSettings.SerialNumber ?? "-",
                AesthetixDeviceSettings.HardwareIdentifier ?? "-",
                AesthetixDeviceSettings.IsHardwareConnected.ToString(),
                AesthetixDeviceSettings.LicenseAvailable.ToString());

            // Both flags come from the payload just read.
            if (AesthetixDeviceSettings is { IsHardwareConnected: true, LicenseAvailable: false })
            {
                RLog.Warning("Hardware license not available, waiting for stopped communication thread...");
                // Runs before both branches, so the kernel is down whether or not an update
                // follows.
                await StopKernel();

                // Each normal start resets licenseCheckDownloadExecuted and the restart below
                // keeps it, so one download is tried per normal start.
                if (!licenseCheckDownloadExecuted)
                {
                    licenseCheckDownloadExecuted = true;
                    
                    RLog.Warning("Hardware license not available. Starting license update... ");
                    var licenseUpdater = new LicenseUpdater();

                    // The download targets the licence copy in the settings folder, which is the
                    // file the kernel is started with.
                    if (!await licenseUpdater.DownloadLatestLicenseFile(_halconLicenseFile))
                    {
                        // Thrown from inside a worker-thread handler. The caught exception is
                        // logged by ProcessCommunicationsCommand and raised as CommunicationError;
                        // it never reaches the caller of StartKernel.
                        throw new DeviceConnectException(AesthetixErrorCodes.E33UnableToUpdateLicense,
                            "Unable to update hardware license. Download did not succeed. Please check your internet connection and try again.",
                            ExceptionCategory.Configuration);
                    }

                    // restartAfterLicenseUpdate set to true keeps the download flag set. If the
                    // new licence still fails, the next status takes the else branch and throws.
                    await StartKernel(_applicationPath, _settingsPath, _logPath, true);
                }
                else
                {
                    throw new DeviceConnectException(AesthetixErrorCodes.E33UnableToUpdateLicense,
                        "License update failed. Please check the internet connection and restart the application. If it still fails, please contact Jalsavo Instruments support.",
                        ExceptionCategory.Configuration);
                }
            }
            else if (IsHardwareConnected && string.IsNullOrEmpty(SerialNumber))
            {
                // Only logged. IsHardwareConnectedAndLoaded stays false for this status.
                RLog.Error("Received hardware ready signal but serial number is empty.");
            }
        }
        finally
        {
            ((IDisposable)reader).Dispose();
        }
    }

    /// <summary>
    /// Stores a named payload from the image channel. Result images go into LastAesthetixResult,
    /// read once at the start, and only when both of its sparkle lists hold seven entries. The Spec
    /// and Aspec frames update the live-view fields under their locks whether or not a result
    /// exists.
    /// </summary>
    private void ProcessImageCommunicationsCommand(string identifier, byte[] input)
    {
        var lastResult = LastAesthetixResult;

        // With no result yet, or lists of another size, result images are dropped here without a
        // log entry.
        if (lastResult is
            { LedSparkleImages: not null, LedSparkleImages.Count: 7, LedSparkleOverlays: not null, LedSparkleOverlays.Count: 7 })
        {
            switch (identifier)
            {
                case "<scratch_image>":
                    // A null image from the decoder leaves the field unchanged, so the FINISHED
                    // wait keeps waiting for it.
                    var scratchImage = SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input);

                    if (scratchImage == null)
                    {
                        break;
                    }

                    // Frozen before it is stored, so other threads, such as the FINISHED handler,
                    // can read it.
                    scratchImage.Freeze();
                    lastResult.ScratchImage = scratchImage;
                    lastResult.ScratchImage.Freeze();

                    break;

                case "<scratch_overlay>":
                    var scratchOverlay =
                        SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input,
                            CustomBitmapPalettes.ScratchOverlayPalette);

                    if (scratchOverlay == null)
                    {
                        break;
                    }

                    scratchOverlay.Freeze();
                    lastResult.ScratchOverlay = scratchOverlay;

                    lastResult.ScratchOverlay.Freeze();

                    break;

                // The horizontal and vertical scratch overlays are stored, but the FINISHED wait
                // list has no case for them.
                case "<scratch_horizontal>":
                    var scratchHorizontalOverlay =
                        SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input,
                            CustomBitmapPalettes.ScratchHorizontalOverlayPalette);

                    if (scratchHorizontalOverlay == null)
                    {
                        break;
                    }

                    scratchHorizontalOverlay.Freeze();
                    lastResult.ScratchHorizontalOverlay = scratchHorizontalOverlay;

                    lastResult.ScratchHorizontalOverlay.Freeze();

                    break;

                case "<scratch_vertical>":
                    var scratchVerticalOverlay =
                        SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input,
                            CustomBitmapPalettes.ScratchVerticalOverlayPalette);

                    if (scratchVerticalOverlay == null)
                    {
                        break;
                    }

                    scratchVerticalOverlay.Freeze();
                    lastResult.ScratchVerticalOverlay = scratchVerticalOverlay;

                    lastResult.ScratchVerticalOverlay.Freeze();

                    break;

                case "<Sur_Image>":
                    var surfaceImage = SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input);

                    if (surfaceImage == null)
                    {
                        break;
                    }

                    // Cropped to a fixed region at offset 518, 517 with height 207 and width 180
                    // before storing.
                    surfaceImage = SharedImageManipulation.Crop_Image_Data(surfaceImage, cropX: 518, cropY: 517,
                        cropHeight: 207, cropWidth: 180);

                    surfaceImage.Freeze();

                    lastResult.SurfaceImage = surfaceImage;

                    lastResult.SurfaceImage.Freeze();

                    break;

                case "<sparkle_albedo>":
                    var sparkleAlbedoImage =
                        SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input);

                    if (sparkleAlbedoImage == null)
                    {
                        break;
                    }

                    sparkleAlbedoImage.Freeze();

                    lastResult.SparkleAlbedoImage = sparkleAlbedoImage;

                    lastResult.SparkleAlbedoImage.Freeze();

                    break;

                case "<sparkle_reduced_0>":
                    var sparkleReducedImage0 =
                        SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input);

                    if (sparkleReducedImage0 == null)
                    {
                        break;
                    }

                    sparkleReducedImage0.Freeze();

                    // The index matches the digit in the name. The seven-entry check above keeps
                    // indexes 0 to 6 in range.
                    lastResult.LedSparkleImages[0] = sparkleReducedImage0;

                    lastResult.LedSparkleImages[0]?.Freeze();

                    break;
                case "<sparkle_reduced_1>":
                    var sparkleReducedImage1 =
                        SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input);

                    if (sparkleReducedImage1 == null)
                    {
                        break;
                    }

                    sparkleReducedImage1.Freeze();

                    lastResult.LedSparkleImages[1] = sparkleReducedImage1;

                    lastResult.LedSparkleImages[1]?.Freeze();

                    break;
                case "<sparkle_reduced_2>":
                    var sparkleReducedImage2 =
                        SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input);

                    if (sparkleReducedImage2 == null)
                    {
                        break;
                    }

                    sparkleReducedImage2.Freeze();

                    lastResult.LedSparkleImages[2] = sparkleReducedImage2;

                    lastResult.LedSparkleImages[2]?.Freeze();

                    break;

                case "<sparkle_reduced_3>":
                    var sparkleReducedImage3 =
                        SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input);

                    if (sparkleReducedImage3 == null)
                    {
                        break;
                    }

                    sparkleReducedImage3.Freeze();

                    lastResult.LedSparkleImages[3] = sparkleReducedImage3;

                    lastResult.LedSparkleImages[3]?.Freeze();

                    break;
                case "<sparkle_reduced_4>":
                    var sparkleReducedImage4 =
                        SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input);

                    if (sparkleReducedImage4 == null)
                    {
                        break;
                    }

                    sparkleReducedImage4.Freeze();

                    lastResult.LedSparkleImages[4] = sparkleReducedImage4;

                    lastResult.LedSparkleImages[4]?.Freeze();

                    break;

                case "<sparkle_reduced_5>":
                    var sparkleReducedImage5 =
                        SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input);

                    if (sparkleReducedImage5 == null)
                    {
                        break;
                    }

                    sparkleReducedImage5.Freeze();

                    lastResult.LedSparkleImages[5] = sparkleReducedImage5;

                    lastResult.LedSparkleImages[5]?.Freeze();

                    break;

                case "<sparkle_reduced_6>":
                    var sparkleReducedImage6 =
                        SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input);

                    if (sparkleReducedImage6 == null)
                    {
                        break;
                    }

                    sparkleReducedImage6.Freeze();

                    lastResult.LedSparkleImages[6] = sparkleReducedImage6;

                    lastResult.LedSparkleImages[6]?.Freeze();

                    break;

                // All seven overlays share one palette. The index rule is the same as for the
                // reduced images.
                case "<sparkle_overlay_0>":
                    var sparkleOverlayImage0 =
                        SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input,
                            CustomBitmapPalettes.SparkleOverlayPalette);

                    if (sparkleOverlayImage0 == null)
                    {
                        break;
                    }

                    sparkleOverlayImage0.Freeze();

                    lastResult.LedSparkleOverlays[0] = sparkleOverlayImage0;

                    lastResult.LedSparkleOverlays[0]?.Freeze();

                    break;

                case "<sparkle_overlay_1>":
                    var sparkleOverlayImage1 =
                        SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input,
                            CustomBitmapPalettes.SparkleOverlayPalette);

                    if (sparkleOverlayImage1 == null)
                    {
                        break;
                    }

                    sparkleOverlayImage1.Freeze();

                    lastResult.LedSparkleOverlays[1] = sparkleOverlayImage1;

                    lastResult.LedSparkleOverlays[1]?.Freeze();

                    break;

                case "<sparkle_overlay_2>":
                    var sparkleOverlayImage2 =
                        SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input,
                            CustomBitmapPalettes.SparkleOverlayPalette);

                    if (sparkleOverlayImage2 == null)
                    {
                        break;
                    }

                    sparkleOverlayImage2.Freeze();

                    lastResult.LedSparkleOverlays[2] = sparkleOverlayImage2;

                    lastResult.LedSparkleOverlays[2]?.Freeze();

                    break;
                case "<sparkle_overlay_3>":
                    var sparkleOverlayImage3 =
                        SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input,
                            CustomBitmapPalettes.SparkleOverlayPalette);

                    if (sparkleOverlayImage3 == null)
                    {
                        break;
                    }

                    sparkleOverlayImage3.Freeze();

                    lastResult.LedSparkleOverlays[3] = sparkleOverlayImage3;

                    lastResult.LedSparkleOverlays[3]?.Freeze();

                    break;
                case "<sparkle_overlay_4>":
                    var sparkleOverlayImage4 =
                        SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input,
                            CustomBitmapPalettes.SparkleOverlayPalette);

                    if (sparkleOverlayImage4 == null)
                    {
                        break;
                    }

                    sparkleOverlayImage4.Freeze();

                    lastResult.LedSparkleOverlays[4] = sparkleOverlayImage4;

                    lastResult.LedSparkleOverlays[4]?.Freeze();

                    break;

                case "<sparkle_overlay_5>":
                    var sparkleOverlayImage5 =
                        SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input,
                            CustomBitmapPalettes.SparkleOverlayPalette);

                    if (sparkleOverlayImage5 == null)
                    {
                        break;
                    }

                    sparkleOverlayImage5.Freeze();

                    lastResult.LedSparkleOverlays[5] = sparkleOverlayImage5;

                    lastResult.LedSparkleOverlays[5]?.Freeze();

                    break;

                case "<sparkle_overlay_6>":
                    var sparkleOverlayImage6 =
                        SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input,
                            CustomBitmapPalettes.SparkleOverlayPalette);

                    if (sparkleOverlayImage6 == null)
                    {
                        break;
                    }

                    sparkleOverlayImage6.Freeze();

                    lastResult.LedSparkleOverlays[6] = sparkleOverlayImage6;

                    lastResult.LedSparkleOverlays[6]?.Freeze();

                    break;

                case "<Shape_Image>":
                    var shapeImage = SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input);

                    if (shapeImage == null)
                    {
                        break;
                    }

                    shapeImage.Freeze();

                    // Once the wait ends, the FINISHED handler builds the texture 3D plot from
                    // this image.
                    lastResult.ShapeImageOriginal = shapeImage;

                    lastResult.ShapeImageOriginal.Freeze();

                    break;

                case "<Cell_Overlay>":
                    var cellOverlay =
                        SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input,
                            CustomBitmapPalettes.ShapeFromShadePalette);

                    if (cellOverlay == null)
                    {
                        break;
                    }

                    cellOverlay.Freeze();

                    lastResult.CellOverlay = cellOverlay;

                    lastResult.CellOverlay.Freeze();

                    break;

                case "<Hdr_Image>":
                    var hdrImageOriginal = SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input);

                    if (hdrImageOriginal == null)
                    {
                        break;
                    }

                    hdrImageOriginal.Freeze();

                    // The FINISHED handler uses this for the gloss plot, scaled to GlossValue.
                    lastResult.HdrImageOriginal = hdrImageOriginal;

                    lastResult.HdrImageOriginal.Freeze();

                    break;
                case "<Waviness_Image>":
                    var wavinessImage = SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input);

                    if (wavinessImage == null)
                    {
                        break;
                    }

                    // Only the width is limited, to 1100. The other crop arguments keep the
                    // defaults of Crop_Image_Data.
                    wavinessImage = SharedImageManipulation.Crop_Image_Data(wavinessImage, cropWidth: 1100);

                    wavinessImage.Freeze();

                    lastResult.WavinessImage = wavinessImage;

                    lastResult.WavinessImage.Freeze();

                    break;
                case "<Spot_Image>":
                    var spotImage = SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input);

                    if (spotImage == null)
                    {
                        break;
                    }

                    // Cropped to height 850 and width 250, with the default origin of
                    // Crop_Image_Data.
                    spotImage =
                        SharedImageManipulation.Crop_Image_Data(spotImage, cropHeight: 850,
                            cropWidth: 250);

                    spotImage.Freeze();

                    lastResult.SpotImage = spotImage;

                    lastResult.SpotImage.Freeze();

                    break;

                case "<Cross_Cut_Image>":
                    var crossCutImage = SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input);

                    if (crossCutImage == null)
                    {
                        break;
                    }

                    crossCutImage.Freeze();

                    lastResult.CrossCutImage = crossCutImage;

                    lastResult.CrossCutImage.Freeze();

                    break;

                case "<CC_Full_Overlay>":
                    var crossCutFullOverlay =
                        SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input,
                            CustomBitmapPalettes.CrossCutFullOverlayPalette);

                    if (crossCutFullOverlay == null)
                    {
                        break;
                    }

                    crossCutFullOverlay.Freeze();

                    lastResult.CrossCutFullOverlay = crossCutFullOverlay;

                    lastResult.CrossCutFullOverlay.Freeze();

                    break;

                case "<CC_Found_Overlay>":
                    var crossCutFoundOverlay =
                        SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input,
                            CustomBitmapPalettes.CrossCutFoundOverlayPalette);

                    if (crossCutFoundOverlay == null)
                    {
                        break;
                    }

                    crossCutFoundOverlay.Freeze();

                    lastResult.CrossCutFoundOverlay = crossCutFoundOverlay;

                    lastResult.CrossCutFoundOverlay.Freeze();

                    break;
            }
        }

        // Checked separately from the result switch, so live frames are handled even when no
        // measurement is in progress.
        switch (identifier)
        {
            case "<Spec_Image>":
                // The first 16 bytes are a header read by the bitmap helper, and the pixels
                // follow.
                if (input.Length < 16)
                {
                    RLog.Warning("Input array is too small to contain a valid header.");
                    break;
                }

                var specHeader = input.AsSpan(0, 16);

                // Held while the bitmap is rebuilt, written and frozen and the size and time are
                // updated, so GetImage copies a matching set.
                lock (_specLock)
                {
                    // The helper gets the header and the previous frame. Its result becomes the
                    // frame written below.
                    _specImageLastFrame =
                        SharedImageManipulation.UpdateWritableBitmapPropertiesFromAesthetixByteArray(specHeader,
                            null, _specImageLastFrame);
                    
                    // Pixels from byte 16 onward are copied into the whole area, using the
                    // bitmap's own stride.
                    _specImageLastFrame.WritePixels(
                        new Int32Rect(0, 0, _specImageLastFrame.PixelWidth, _specImageLastFrame.PixelHeight),
                        input.AsSpan(16).ToArray(),
                        _specImageLastFrame.BackBufferStride, 0);

                    // Frozen so GetImage can encode it on the caller's thread.
                    _specImageLastFrame.Freeze();
                    
                    _specImageWidth = _specImageLastFrame.PixelWidth;
                    _specImageHeight = _specImageLastFrame.PixelHeight;
                    _specImageLastUpdateTime = DateTimeOffset.UtcNow;
                }

                // Set outside the lock, after the frame fields have been updated.
                IsSpecImageUpdated = true;
                break;
            case "<Aspec_Image>":
                if (input.Length < 16)
                {
                    RLog.Warning("Input array is too small to contain a valid header.");
                    break;
                }

                var aspecHeader = input.AsSpan(0, 16);
                lock (_aspecLock)
                {
                    _aspecImageLastFrame =
                        SharedImageManipulation.UpdateWritableBitmapPropertiesFromAesthetixByteArray(aspecHeader,
                            null, _aspecImageLastFrame);

                    _aspecImageLastFrame.WritePixels(
                        new Int32Rect(0, 0, _aspecImageLastFrame.PixelWidth, _aspecImageLastFrame.PixelHeight),
                        input.AsSpan(16).ToArray(),
                        _aspecImageLastFrame.BackBufferStride, 0);

                    _aspecImageLastFrame.Freeze();
                    
                    _aspecImageWidth = _aspecImageLastFrame.PixelWidth;
                    _aspecImageHeight = _aspecImageLastFrame.PixelHeight;
                    _aspecImageLastUpdateTime = DateTimeOffset.UtcNow;
                }

                IsAspecImageUpdated = true;

                break;
        }
    }

    /// <summary>
    /// Draws red X
    /// </summary>
    /// <param name="width"></param>
    /// <param name="height"></param>
    /// <returns></returns>
    private SKBitmap CreateStaleImagePlaceholder(int width, int height)
    {
        // Premultiplied RGBA, the same colour type used for resized copies. The caller owns the
        // bitmap and disposes it.
        var bitmap = new SKBitmap(width, height, SKColorType.Rgba8888, SKAlphaType.Premul);
        using var canvas = new SKCanvas(bitmap);

        canvas.Clear(SKColors.Black);

        using var paint = new SKPaint();
        paint.Color = SKColors.Red;
        paint.StrokeWidth = 5;
        paint.IsAntialias = true;
        paint.Style = SKPaintStyle.Stroke;
        // Two diagonals from corner to corner form the cross.
        canvas.DrawLine(0, 0, width, height, paint);
        canvas.DrawLine(width, 0, 0, height, paint);

        return bitmap;
    }

    /// <summary>
    /// Returns the latest spec or aspec frame as encoded bytes, together with the MIME type
    /// actually used. An unknown key, or no frame yet, gives an empty array. A frame older than 10
    /// s, or staleOverride, gives a black placeholder with a red cross at the frame's size. PNG at
    /// scale 1 is encoded directly from the frame; every other case goes through SkiaSharp.
    /// </summary>
    public (byte[] ImageBytes, string MimeType) GetImage(string sourceKey, string mimeType,
        double scaleFactor, double? quality, bool staleOverride = false)
    {
        // A null type means PNG. The comparisons below use the lower-cased value.
        var resolvedMimeType = mimeType?.ToLowerInvariant() ?? "image/png";

        WriteableBitmap? imageSource = null;
        // Assigned in both key branches, and the else returns, so the null-forgiving value is
        // never used.
        Lock lockObj = null!;
        DateTimeOffset updateTime;
        int imageWidth, imageHeight;

        // Key matching ignores case, so "ASPEC" and "Aspec" both work. Only the reference, time
        // and size are copied under the lock; encoding takes the lock again below.
        if (sourceKey.Equals("aspec", StringComparison.InvariantCultureIgnoreCase))
        {
            lockObj = _aspecLock;
            lock (lockObj)
            {
                imageSource = _aspecImageLastFrame;
                updateTime = _aspecImageLastUpdateTime;
                imageWidth = _aspecImageWidth;
                imageHeight = _aspecImageHeight;
            }
        }
        else if (sourceKey.Equals("spec", StringComparison.InvariantCultureIgnoreCase))
        {
            lockObj = _specLock;
            lock (lockObj)
            {
                imageSource = _specImageLastFrame;
                updateTime = _specImageLastUpdateTime;
                imageWidth = _specImageWidth;
                imageHeight = _specImageHeight;
            }
        }
        else
        {
            return ([], resolvedMimeType);
        }

        // Staleness is checked only for an existing frame: more than 10 000 ms since the last
        // update, measured in UTC.
        if (imageSource != null && (DateTimeOffset.UtcNow - updateTime).TotalMilliseconds > 10000)
        {
            staleOverride = true;
        }

        // No frame has arrived yet for this source.
        if (imageSource == null)
        {
            return ([], resolvedMimeType);
        }
        
        if (staleOverride)
        {
            return GenerateStaleImage(imageWidth, imageHeight, scaleFactor, quality, resolvedMimeType, imageSource);
        }

        // Held during encoding, so the image thread's next update of this source waits until
        // encoding ends.
        lock (lockObj)
        {
            // Optimize: skip SKBitmap creation and just return WritePng result if no scaling is needed and png
            if (Math.Abs(scaleFactor - 1.0) < 0.001 && resolvedMimeType == "image/png")
            {
                // Scale factors within 0.001 of 1 count as 1, so 1.0005 takes this path and 1.002
                // does not.
                using var pngStream = new MemoryStream();
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(imageSource));
                encoder.Save(pngStream);
                return (pngStream.ToArray(), "image/png");
            }

            // Convert WriteableBitmap (from backing image bytes) to SKBitmap
            // Ensure it's in Bgra32 format for SkiaSharp compatibility
            var width = imageSource.PixelWidth;
            var height = imageSource.PixelHeight;

            FormatConvertedBitmap convertedBitmap;
            // Both branches build the same Bgra32 conversion, so the pixel copy below always sees
            // four bytes per pixel.
            if (imageSource.Format != PixelFormats.Bgra32)
            {
                convertedBitmap = new FormatConvertedBitmap();
                convertedBitmap.BeginInit();
                convertedBitmap.Source = imageSource;
                convertedBitmap.DestinationFormat = PixelFormats.Bgra32;
                convertedBitmap.EndInit();
            }
            else
            {
                // Identity conversion or just use source snapshot
                // We take a snapshot via CopyPixels below, so source is enough
                convertedBitmap = new FormatConvertedBitmap();
                convertedBitmap.BeginInit();
                convertedBitmap.Source = imageSource;
                convertedBitmap.DestinationFormat = PixelFormats.Bgra32;
                convertedBitmap.EndInit();
            }

            // Copy pixels from conversion to pinned memory for SKBitmap
            var stride = width * 4;
            // Rows are packed at width times 4 bytes, so a 640 by 480 frame gives 1 228 800 bytes.
            var pixelData = new byte[height * stride];
            convertedBitmap.CopyPixels(pixelData, stride, 0);

            // Bgra8888 matches the byte order of the Bgra32 pixels copied in.
            using var skBitmap = new SKBitmap(width, height, SKColorType.Bgra8888, SKAlphaType.Premul);
            try
            {
                nint ptr = skBitmap.GetPixels();
                // Copies the packed rows straight into the bitmap's pixel memory.
                Marshal.Copy(pixelData, 0, ptr, pixelData.Length);

                // Resize if scale factor is not 1.0
                var shouldResize = Math.Abs(scaleFactor - 1.0) >= 0.001;
                var workingBitmap = skBitmap;

                if (shouldResize)
                {
                    // Sizes are truncated: 1280 by 1024 at 0.5 gives 640 by 512, and a width of
                    // 1001 at 0.5 gives 500.
                    var newWidth = (int)(width * scaleFactor);
                    var newHeight = (int)(height * scaleFactor);

                    var resizeInfo = new SKImageInfo(
                        newWidth,
                        newHeight,
                        SKColorType.Rgba8888,
                        SKAlphaType.Premul);

                    // Resize returns null on failure, which leads to an empty array.
                    var resized = skBitmap.Resize(resizeInfo,
                        new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Nearest));

                    if (resized == null)
                    {
                        return ([], resolvedMimeType);
                    }

                    workingBitmap = resized;
                }

                try
                {
                    using var image = SKImage.FromBitmap(workingBitmap);
                    SKData data;

                    // Encode based on MIME type
                    if (resolvedMimeType == "image/jpeg" || resolvedMimeType == "image/jpg")
                    {
                        // quality is a fraction. 0.9 gives 90, values at or below 0.01 give 1,
                        // values above 1 give 100, and no value gives 85.
                        var jpegQuality = quality.HasValue ? (int)Math.Clamp(quality.Value * 100, 1, 100) : 85;
                        data = image.Encode(SKEncodedImageFormat.Jpeg, jpegQuality);
                    }
                    else // Default to PNG
                    {
                        data = image.Encode(SKEncodedImageFormat.Png, 100);
                    }

                    using (data)
                    {
                        // image/jpg is reported as image/jpeg, and any type other than the two
                        // JPEG names is reported as image/png, because PNG is what was encoded.
                        var finalMimeType = resolvedMimeType switch
                        {
                            "image/jpg" => "image/jpeg",
                            "image/jpeg" => "image/jpeg",
                            _ => "image/png"
                        };

                        return (data.ToArray(), finalMimeType);
                    }
                }
                finally
                {
                    // Disposes only the resized copy. skBitmap is disposed by its using
                    // declaration.
                    if (shouldResize && workingBitmap != skBitmap)
                    {
                        workingBitmap?.Dispose();
                    }
                }
            }
            finally
            {
                // skBitmap is safe to dispose because it used entirely within the lock scope
                // and we either encoded it or discarded it
            }
        }
    }

    /// <summary>
    /// Builds the placeholder at the frame's stored size, or at the bitmap's own size when the
    /// stored one is zero or less. It then resizes and encodes the placeholder with the same scale,
    /// quality and MIME rules as GetImage.
    /// </summary>
    private (byte[] ImageBytes, string MimeType) GenerateStaleImage(int imageWidth, int imageHeight,
        double scaleFactor, double? quality, string targetMimeType, WriteableBitmap imageSource)
    {
        var width = imageWidth > 0 ? imageWidth : imageSource.PixelWidth;
        var height = imageHeight > 0 ? imageHeight : imageSource.PixelHeight;

        // Disposed on return. A resized copy is disposed in the finally below.
        using var placeholderBitmap = CreateStaleImagePlaceholder(width, height);

        var shouldResize = Math.Abs(scaleFactor - 1.0) >= 0.001;
        var workingBitmap = placeholderBitmap;

        if (shouldResize)
        {
            var newWidth = (int)(width * scaleFactor);
            var newHeight = (int)(height * scaleFactor);

            var resizeInfo = new SKImageInfo(
                newWidth,
                newHeight,
                SKColorType.Rgba8888,
                SKAlphaType.Premul);

            var resized = placeholderBitmap.Resize(resizeInfo,
                new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Nearest));

            // A failed resize gives an empty array with the requested type.
            if (resized == null)
            {
                return ([], targetMimeType);
            }

            workingBitmap = resized;
        }

        try
        {
            using var image = SKImage.FromBitmap(workingBitmap);
            SKData data;

            if (targetMimeType == "image/jpeg" || targetMimeType == "image/jpg")
            {
                var jpegQuality = quality.HasValue ? (int)Math.Clamp(quality.Value * 100, 1, 100) : 85;
                data = image.Encode(SKEncodedImageFormat.Jpeg, jpegQuality);
            }
            else
            {
                data = image.Encode(SKEncodedImageFormat.Png, 100);
            }

            using (data)
            {
                var finalMime = targetMimeType == "image/jpg" ? "image/jpeg" :
                    targetMimeType == "image/jpeg" ? "image/jpeg" : "image/png";
                return (data.ToArray(), finalMime);
            }
        }
        finally
        {
            if (shouldResize && workingBitmap != placeholderBitmap)
            {
                workingBitmap.Dispose();
            }
        }
    }

    /// <summary>
    /// Send command and data string  
    /// </summary>
    /// <param name="command"></param>
    /// <param name="subtype"></param>
    /// <param name="dataString"></param>
    public unsafe void SendData(COMMAND command, SUBTYPE subtype, string dataString)
    {
        // A socket that exists but is not connected makes the call log and return. With no socket
        // at all, the endpoint check below skips the send without a log entry.
        if (_kernelMainSocket != null && !_kernelMainSocket.Connected)
        {
            RLog.Warning(
                "Cannot send data while comms thread is not running. Command: {command}, Subtype: {subtype}", command,
                subtype);

            return;
        }

        if (_kernelMainSocket?.LocalEndPoint != null)
        {
            try
            {
                var dataStringArray = Encoding.UTF8.GetBytes(dataString);

                var address =
                    IpStringToIntConverter(((IPEndPoint)_kernelMainSocket.LocalEndPoint).Address.ToString());

                var sequenceId =
                    IpStringToIntConverter(((IPEndPoint)_kernelMainSocket.LocalEndPoint).Address.ToString());

                var bytes = new byte[0];

                if (dataStringArray.Length > 0)
                {
                    // The data goes at the start of a buffer with 100 spare bytes, and
                    // Generate_Command builds the packet in place in it. The whole buffer, 100
                    // bytes plus the data length, is then sent.
                    bytes = new byte[100 + dataStringArray.Length];
                    Array.Copy(dataStringArray, 0, bytes, 0, dataStringArray.Length);

                    fixed (byte* data = bytes)
                    {
                        Comunications_Wrapper.Generate_Command(address, sequenceId, (int)command,
                            (int)subtype, data, dataStringArray.Length);
                    }
                }
                else
                {
                    // Empty data still sends a 100-byte buffer, built for zero data bytes.
                    bytes = new byte[100];

                    fixed (byte* data = bytes)
                    {
                        Comunications_Wrapper.Generate_Command(address, sequenceId, (int)command,
                            (int)subtype, data, 0);
                    }
                }

                // A send failure is caught below and only logged, so callers get no signal that
                // the command did not go out.
                _kernelMainSocket.Send(bytes);
            }
            catch (Exception e)
            {
                RLog.Error(e, "Cannot send command and or data string");
            }
        }
    }

    /// <summary>
    /// Send command and data array 
    /// </summary>
    /// <param name="command"></param>
    /// <param name="subtype"></param>
    /// <param name="data"></param>
    public unsafe void SendData(COMMAND command, SUBTYPE subtype, byte[] data)
    {
        // Unlike the string overload, there is no Connected check here. A disconnected socket
        // makes Send throw, which is logged, and a null array also ends in the catch.
        if (_kernelMainSocket?.LocalEndPoint != null)
        {
            try
            {
                var address =
                    IpStringToIntConverter(((IPEndPoint)_kernelMainSocket.LocalEndPoint).Address.ToString());

                var sequenceId =
                    IpStringToIntConverter(((IPEndPoint)_kernelMainSocket.LocalEndPoint).Address.ToString());

                var bytes = new byte[0];

                if (data.Length > 0)
                {
                    bytes = new byte[100 + data.Length];
                    Array.Copy(data, 0, bytes, 0, data.Length);

                    fixed (byte* ptr = bytes)
                    {
                        Comunications_Wrapper.Generate_Command(address, sequenceId, (int)command,
                            (int)subtype, ptr, data.Length);
                    }
                }
                else
                {
                    bytes = new byte[100];

                    fixed (byte* ptr = bytes)
                    {
                        Comunications_Wrapper.Generate_Command(address, sequenceId, (int)command,
                            (int)subtype, ptr, 0);
                    }
                }

                _kernelMainSocket.Send(bytes);
            }
            catch (Exception e)
            {
                RLog.Error(e, "Cannot send command and or data array");
            }
        }
    }

    /// <summary>
    /// Matches every character that is not a digit, space or hyphen. Wait_For_Image_Data removes
    /// these before parsing a length.
    /// </summary>
    [GeneratedRegex("[^0-9 -]")]
    private static partial Regex DataLengthRegex();

    /// <summary>
    /// Set by StartUpKernelProcess and cleared by KernelProcessExited, so null means no kernel
    /// process started here is running.
    /// </summary>
    public ActiveProcess? KernelProcess { get; set; }

    /// <summary>
    /// If a kernel was started earlier in this process, waits up to 20 s, in 100 ms steps, for
    /// every process named Aesthetix to end, then kills any that are left. On a first start there
    /// is no wait, so a leftover process is killed at once. All errors are swallowed, so a failed
    /// kill does not stop the start that follows.
    /// </summary>
    private async Task StopExistingInstance()
    {
        try
        {
            var aesProcesses = Process.GetProcessesByName("Aesthetix").ToList();
            var stopwatch = new Stopwatch();
            stopwatch.Start();

            while (_kernelHasBeenStartedOnce && aesProcesses.Count > 0 && stopwatch.ElapsedMilliseconds < 20000)
            {
                await Task.Delay(100);
                // Each snapshot is disposed before a new one is taken, because Process objects
                // hold handles.
                aesProcesses.ForEach(p => p.Dispose());
                aesProcesses = Process.GetProcessesByName("Aesthetix").ToList();
            }

            stopwatch.Stop();

            foreach (var p in aesProcesses)
            {
                // HasExited is checked first, so a process that ended after the last snapshot is
                // not killed.
                if (!p.HasExited)
                {
                    Console.WriteLine($"Killing {p.ProcessName} ({p.Id})...");
                    p.Kill();
                }

                p.Dispose();
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Order: stop command and socket close, then up to 20 s more for the main reader, then the
    /// process wait and kill. KernelStopped comes from the exit handler, not from here.
    /// </summary>
    public async Task StopKernel()
    {
        await StopCommunications(true);

        // Usually passes at once, because StopCommunications has already waited for both readers.
        SpinWait.SpinUntil(() => MainCommsThreadActive == CommsStatus.Stopped, 20000);

        RLog.Info("Waiting for stopped Kernel executable...");
        await StopExistingInstance();

        RLog.Info("Aesthetix Kernel stopped.");
    }

    /// <summary>
    /// Starts the Aesthetix kernel as a child process and establishes the TCP communication layer.
    /// </summary>
    public async Task StartKernel(string applicationPath, string settingsPath, string logPath, bool restartAfterLicenseUpdate = false)
    {
        // Kept for the restart after a licence download in FullStatusUpdateResponse.
        _applicationPath = applicationPath;
        _settingsPath = settingsPath;
        _logPath = logPath;
        
        // Ends any process named Aesthetix before a new one is launched.
        await StopExistingInstance();

        // Returns once the kernel reports stage 3 or writes an error line. It throws on missing
        // files or on the start timeout, which skips the connection step.
        await StartUpKernelProcess(applicationPath, settingsPath, logPath, restartAfterLicenseUpdate);

        RLog.Info("Starting Aesthetix Kernel communication...");

        // On failure nothing is sent and nothing is thrown. The socket errors are only logged.
        if (await StartCommunications())
        {
            // FULL_STATUS is answered through FullStatusUpdateResponse, which fills
            // AesthetixDeviceSettings and may start a licence update.
            SendData(COMMAND.SETTINGS_REQUEST, SUBTYPE.FULL_STATUS, "");
            // The u8 literal gives UTF-8 bytes, which are sent through the byte-array overload.
            SendData(COMMAND.HARDWARE_REQUEST, SUBTYPE.PERIOD, "software"u8.ToArray());
        }
        else
        {
            RLog.Info("Aesthetix Kernel communication failed.");
            RLog.Info(KernelMainSocketErrorStatus?.ToString() ?? "");
            RLog.Info(KernelImageSocketErrorStatus?.ToString() ?? "");
        }
    }

    // Keeps track of whether or not the license was downloaded already in an attempt to avoid an endless loop if the downloaded license still doesn't open HALCON due to a bug in the kernel
    private bool licenseCheckDownloadExecuted = false;

    /// <summary>
    /// Launches the kernel with its licence, environment and arguments, then polls every 300 ms
    /// until the output reports stage 3 or an error line arrives.
    /// </summary>
    private async Task StartUpKernelProcess(string applicationPath, string settingsPath, string logPath, bool restartAfterLicenseUpdate = false)
    {
        // Static, so StopExistingInstance waits for old processes on every later start in this
        // process.
        _kernelHasBeenStartedOnce = true;
        // Reset so that values from an earlier kernel are not reported until the new one sends its
        // status.
        AesthetixDeviceSettings = new AesthetixDeviceSettings();

        // Clears the download flag on a normal start and keeps it on a restart after a download:
        // true &= false gives false, and true &= true stays true.
        licenseCheckDownloadExecuted &= restartAfterLicenseUpdate;

        var libPath = Path.Combine(applicationPath, "lib");
        string? halconRoot = null;

        // Uses the first lib subdirectory that holds a file named h-id, in the order
        // Directory.GetDirectories returns them.
        foreach (var dir in Directory.GetDirectories(libPath))
        {
            if (File.Exists(Path.Combine(dir, "h-id")))
            {
                halconRoot = dir;
                break;
            }
        }

        // No such directory means the kernel cannot be given its root, so the start stops here
        // before any process is launched.
        if (halconRoot == null)
        {
            throw new DeviceConnectException(AesthetixErrorCodes.E18HalconDirectoryNotFound,
                $"hlib not found in {libPath}.", 
                ExceptionCategory.DeviceEcosystem);
        }

        // Sets _halconLicenseFile, which the environment below needs.
        PrepareLicenseFile(settingsPath, halconRoot);

        // PATH in this dictionary lists only the runtime's bin folder under the found root.
        var env = new Dictionary<string, string>
        {
            { "HALCONROOT", halconRoot },
            { "HALCONARCH", "x64-win64" },
            { "HALCON_LICENSE_FILE", _halconLicenseFile },
            { "PATH", Path.Combine(halconRoot, "bin", "x64-win64") }
        };

        var runtimePath = Path.Combine(libPath, "AesthetixKernel", "bin");
        var exePath = Path.Combine(runtimePath, "Aesthetix.exe");
        // The executable is checked after the licence copy, so a missing executable still leaves
        // the licence copied.
        if (!File.Exists(exePath))
        {
            throw new DeviceConnectException(AesthetixErrorCodes.E19AesthetixExeNotFound,
                $"Aesthetix.exe not found in {runtimePath}.", 
                ExceptionCategory.DeviceEcosystem);
        }

        // A missing log folder is created. A null logPath means no log file argument.
        if (logPath != null && !Directory.Exists(logPath))
        {
            Directory.CreateDirectory(logPath);
        }

        // The file name starts with the UTC start time, so each start writes a new log file.
        var logFile = logPath != null
            ? Path.Combine(logPath, $"{DateTime.UtcNow:yyyyMMdd-HHmmss}-aex-kernel.log")
            : null;

        RLog.Info("Kernel log file: {LogFile}", logFile ?? "");

        // Four forms: the fixed -p argument always, -s with the settings path unless that path is
        // empty, and -e with the log file when there is one.
        var kernelArgs = settingsPath == ""
            ? string.IsNullOrEmpty(logFile)
                ? "-p password"
                : $"-p password -e \"{logFile}\""
            : string.IsNullOrEmpty(logPath)
                ? $"-p password -s \"{settingsPath}\""
                : $"-p password -s \"{settingsPath}\" -e \"{logFile}\"";
        // Reset before the launch, so the output and exit handlers of this start see fresh state.
        KernelClosed = false;
        _kernelStarting = true;
        _kernelError = false;
        KernelStage = "Initializing";

        var processService = Ioc.Resolve<IProcessesService>();
        // The output callbacks run as the process writes lines, and they drive KernelStage,
        // _kernelStarting and _kernelError.
        KernelProcess =
            processService.StartProcess(exePath, kernelArgs, runtimePath, env, true, KernelOutputReceived,
                KernelErrorOutputReceived);

        // KernelProcessExited clears KernelProcess and raises KernelStopped.
        KernelProcess.Exited += KernelProcessExited;

        var startedStopwatch = Stopwatch.StartNew();
        var previousKernelStage = "";
        // An error line ends the wait normally, so StartKernel goes on to try the connection.
        while (_kernelStarting && !_kernelError)
        {
            if (KernelStage != previousKernelStage)
            {
                RLog.Info("Aesthetix Kernel: " + KernelStage);
                previousKernelStage = KernelStage;
                // Restarted on each stage change, so the 300 s limit applies per stage. Stages
                // reported at 200 s and 450 s do not time out, even though the total passes 300 s.
                startedStopwatch.Restart();
            }

            if (startedStopwatch.ElapsedMilliseconds >= 300000)
            {
                RLog.Error($"Kernel start timeout after {startedStopwatch.ElapsedMilliseconds}ms.");
                // A process that has already exited is null here, so nothing is killed before the
                // throw.
                KernelProcess?.Kill();
                throw new DeviceConnectException(AesthetixErrorCodes.E32KernelStartTimeout,
                    $"The kernel did not start within the allotted time.",
                    ExceptionCategory.Timeout);
            }

            await Task.Delay(300);
        }

        startedStopwatch.Stop();
    }

    /// <summary>
    /// Makes sure the settings folder has a licences subfolder with a copy of the licence from the
    /// runtime. An existing copy is replaced only when the source is both newer and larger, so a
    /// newer file of the same size is left as it is. Without a source file nothing is copied, but
    /// the path is still set.
    /// </summary>
    private void PrepareLicenseFile(string settingsPath, string halconRoot)
    {
        var licensesDir = Path.Combine(settingsPath, "licenses");
        if (!Directory.Exists(licensesDir))
        {
            Directory.CreateDirectory(licensesDir);
        }

        _halconLicenseFile = Path.Combine(settingsPath, "licenses", "license_RIL_full.dat");

        var halconLicenseSource = Path.Combine(halconRoot, "license", "license_RIL_full.dat");

        if (File.Exists(halconLicenseSource))
        {
            if (File.Exists(_halconLicenseFile))
            {
                var sourceInfo = new FileInfo(halconLicenseSource);
                var destInfo = new FileInfo(_halconLicenseFile);

                // Both conditions must hold, so a newer but smaller source does not overwrite the
                // copy.
                if (sourceInfo.LastWriteTimeUtc > destInfo.LastWriteTimeUtc && sourceInfo.Length > destInfo.Length)
                {
                    File.Copy(halconLicenseSource, _halconLicenseFile, overwrite: true);
                }
            }
            else
            {
                File.Copy(halconLicenseSource, _halconLicenseFile, overwrite: true);
            }
        }
    }

    /// <summary>
    /// Unsubscribes before clearing KernelProcess, marks the kernel closed and raises KernelStopped
    /// on the thread that raises the process exit event.
    /// </summary>
    private void KernelProcessExited(object? o, EventArgs eventArgs)
    {
        if (KernelProcess != null)
        {
            KernelProcess.Exited -= KernelProcessExited;
        }

        KernelClosed = true;
        KernelProcess = null;
        KernelStopped?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The first non-empty error line during a run marks the start as failed, ends the process and
    /// sets KernelClosed, so later lines are ignored.
    /// </summary>
    private void KernelErrorOutputReceived(string line)
    {
        if (KernelClosed || string.IsNullOrEmpty(line))
        {
            return;
        }

        RLog.Error("Aesthetix error data received: {line}", line);

        // Read by the start loop in StartUpKernelProcess, which stops waiting once this is true.
        _kernelError = true;

        KernelProcess?.Exit();
        KernelClosed = true;
    }

    /// <summary>
    /// Matches substrings, so a line that holds STAGE 1 anywhere sets stage 1. Only the full stage
    /// 3 text ends the start wait.
    /// </summary>
    private void KernelOutputReceived(string line)
    {
        if (line.Contains("STAGE 1"))
        {
            KernelStage = "Stage 1: Starting";
        }

        if (line.Contains("STAGE 2"))
        {
            KernelStage = "Stage 2: Hardware Initialized";
        }

        if (line.Contains("STAGE 3 :: COMMS READY"))
        {
            KernelStage = "Stage 3: Communications Ready";
            _kernelStarting = false;
        }
    }

    /// <summary>
    /// Stays true for the life of the process after the first launch.
    /// </summary>
    private static bool _kernelHasBeenStartedOnce;

    /// <summary>
    /// Values are sent as ints by Generate_Command and compared with the parsed header, so each
    /// number must match what the kernel uses. Renaming a member is harmless; renumbering one is
    /// not.
    /// </summary>
    public enum COMMAND
    {
        /// <summary>
        /// No command used to 
        /// </summary>
        PROTOCOL_VERSION_REQUEST = 0,

        /// <summary>
        /// Used
        /// </summary>
        PROTOCOL_VERSION_RESPONSE = 1,

        /// <summary>
        /// No DATA sent with this command.
        /// </summary>
        ACK = 2, //Not used.

        /// <summary>
        /// No DATA sent with this command.
        /// </summary>
        NAK = 3, //Not used.

        /// <summary>
        /// No DATA sent with this command.
        /// </summary>
        DEVICETYPEREQUEST = 4,

        /// <summary>
        /// No DATA sent with this command.
        /// </summary>
        DEVICETYPERESPONSE = 5,

        /// <summary>
        /// No DATA sent with this command.
        /// </summary>
        GREETING_REQUEST = 6,

        /// <summary>
        /// Sent on startup: DATA contains a BSON serialised struct that describes instrument status i.e. serial number. This is sent to UI by the RMKernel.
        /// There is also a heartbeat, where the UI sends this message ever 20 seconds.  If there is communications lost for 40 seconds, the RMKernel automatically exits.
        /// </summary>
        GREETING_RESPONSE = 7,

        /// <summary>
        /// Sent in error cases - i.e. if a request is made but UI can't comply.  DATA is a JSON struct that describes the error , or is blank if a specific error isn't required.
        /// </summary>
        DISPLAY_REQUEST = 8,

        /// <summary>
        /// Sent in error cases - i.e. if a request is made but RMKernel can't comply.  DATA is a JSON struct that describes the error , or is blank if a specific error isn't required.
        /// </summary>
        DISPLAY_RESPONSE = 9, //Not Used -  No ace status response.

        /// <summary>
        /// No command used to 
        /// </summary>
        PHASE_SHIFT_REQUEST = 10, // Not used.

        /// <summary>
        /// No command used to 
        /// </summary>
        PHASE_SHIFT_RESPONSE = 11, //Not used.

        /// <summary>
        /// Used - no DATA sent with this command.  Tells RMKernel to AutoFocus.
        /// </summary>
        AUTOFOCUS_REQUEST = 12,

        /// <summary>
        /// Used - no DATA sent with this command.  Response from RMKernel regarding Focus attempt
        /// </summary>
        AUTOFOCUS_RESPONSE = 13,

        /// <summary>
        /// Used - no DATA sent with this command.  Tells RMKernel to AutoExpose.
        /// </summary>
        AUTOEXPOSURE_REQUEST = 14,

        /// <summary>
        /// Used - no DATA sent with this command.  Response from RMKernel regarding Exposure attempt 
        /// </summary>
        AUTOEXPOSURE_RESPONSE = 15,

        /// <summary>
        /// Used - DATA is JSON structure - with white board LED steering coefficients.  Response from RMKernel contains PDF of result
        /// </summary>
        CALIBRATION_REQUEST = 16,

        /// <summary>
        /// Used - no DATA sent with this command.  Contains PDF of result
        /// </summary>
        CALIBRATION_RESPONSE = 17,

        /// <summary>
        /// Used - various.... DATA is JSON.
        /// </summary>
        SYSTEM_REQUEST = 18,

        /// <summary>
        /// Called on completion.
        /// </summary>
        SYSTEM_RESPONSE = 19,

        /// <summary>
        /// No command used
        /// </summary>
        DATABASE_REQUEST = 20,

        /// <summary>
        /// No command used
        /// </summary>
        DATABASE_RESPONSE = 21,

        /// <summary>
        /// No command used
        /// </summary>
        RBT_CONTROL_REQUEST = 22,

        /// <summary>
        /// No command used
        /// </summary>
        RBT_CONTROL_RESPONSE = 23,

        /// <summary>
        /// Used - Settings may be needed to be sent to RMKernel -  used to request current settings, and set new ones.
        /// </summary>
        SETTINGS_REQUEST = 24,

        /// <summary>
        /// Used - Response here.  Only really requires subtypes to be returned
        /// </summary>
        SETTINGS_RESPONSE = 25,

        /// <summary>
        /// Used - RMKernel returns:  JSON list representing the output reard after measurement.  Image.
        /// </summary>
        MEASUREMENT_REQUEST = 26,

        /// <summary>
        /// Used - RMKernel returns:  JSON list representing the output reard after measurement.  Image.
        /// </summary>
        MEASUREMENT_RESPONSE = 27,

        /// <summary>
        /// Used - SUBTYPE contains error type.
        /// </summary>
        ERROR_RESPONSE = 28,

        /// <summary>
        /// No command used
        /// </summary>
        BATTERY_STATUS_REQUEST = 29,

        /// <summary>
        /// Used - SND reports on battery voltage instrument battery.
        /// </summary>
        BATTERY_STATUS_RESPONSE = 30,

        /// <summary>
        /// Used - SND requests instrument status.
        /// </summary>
        HARDWARE_REQUEST = 31,

        /// <summary>
        /// Used - RMKernel returns instrument status success/fail.  DATA contains "ready", or LAST error status.
        /// </summary>
        HARDWARE_RESPONSE = 32,

        /// <summary>
        /// No DATA sent with this command.
        ///
        /// </summary>
        ALGO_CC = 33,

        /// <summary>
        /// No DATA sent with this command.
        ///
        /// </summary>
        ALGO_EC = 34,

        /// <summary>
        /// No DATA sent with this command.
        ///
        /// </summary>
        ALGO_RM = 35,

        /// <summary>
        /// No DATA sent with this command.
        ///
        /// </summary>
        ALGO_INT = 36,

        /// <summary>
        /// No DATA sent with this command.
        ///
        /// </summary>
        EXPORTDB = 37,

        /// <summary>
        /// No command used
        /// </summary>
        REPROCESS_REQUEST = 38,

        /// <summary>
        /// No command used
        /// </summary>
        REPROCESS_RESPONSE = 39,

        /// <summary>
        /// No command used
        /// </summary>
        TOUCH_KEY_INPUT = 40,

        /// <summary>
        /// Sends a number to the instrument by broadcast
        /// </summary>
        TCPIP_CONNECTION_CHECK = 41,

        /// <summary>
        /// Receives a number from the instrument
        /// </summary>
        TCPIP_CONNECTION_ACK = 42,

        /// <summary>
        /// Used - Reports on requested state - paired with a sub-type record a state command is in memory stating this subtype.
        /// </summary>
        TCPIP_CONNECTION_CHECK_STATE = 43,

        /// <summary>
        /// Deletes a specific record in the currently loaded database, using the data accessor. Subtype changed to state at the one to allow for future different forms of deletion
        /// </summary>
        DELETE_RESULT = 44,

        /// <summary>
        /// No command used
        /// </summary>
        DELETE_BATCH = 45,

        /// <summary>
        /// No command used
        /// </summary>
        ENDCOMMAND = 65535 //Not used
    }

    /// <summary>
    /// Also sent as int. Several names share a value: CALIBRATION_WHITE with WHITE,
    /// CALIBRATION_BLACK_SPEC with START, CALIBRATION_HEIGHT with RESET, CALIBRATION_BLACK_ASPEC
    /// with ASPEC, and ERROR_CAMERA with NO_SUBTYPE. A switch or pattern on one of these names also
    /// matches its partner.
    /// </summary>
    public enum SUBTYPE
    {
        ///<summary>
        /// No sub type used
        ///</summary>
        NO_SUBTYPE = 0,

        BUSY = 1,

        WHITE = 2,

        BLACK = 3,

        CROSS = 4,

        PATTERN = 5,

        LINEX = 6,

        LINEY = 7,

        ANGLE = 8,

        FRINGEXP = 9,

        FRINGEYP = 10,

        /// <summary>
        /// Used in StartKernel's hardware request, and only logged when it comes back in a
        /// response.
        /// </summary>
        PERIOD = 11,

        RESET = 12,

        /// <summary>
        /// Same value as CALIBRATION_BLACK_SPEC. A MEASUREMENT_RESPONSE with this value creates a
        /// new result.
        /// </summary>
        START = 13,

        /// <summary>
        /// Used - During Measurement Used to stop  RMKernel - continue using for other types of STOP functionality.
        /// </summary>
        STOP = 14,

        SCREEN = 15,

        SURFACE = 16,

        /// <summary>
        /// Used - Response from kernel - unprocessed shape could not be generated
        /// </summary>
        ROI_ERROR = 17,

        CALIBRATION = 18,

        GAMMA = 19,

        FIRMWARE_VERSION = 20,

        STATUS = 21,

        /// <summary>
        /// Requested by StartKernel. The response is read by FullStatusUpdateResponse.
        /// </summary>
        FULL_STATUS = 22,

        /// <summary>
        /// Subtype of the metric settings sent by ConfigureDeviceForModule.
        /// </summary>
        PARAMETERS = 23,

        RESET_DATA = 24,

        FORCE_STOP = 25,

        SKIP_WAIT = 26,

        CLOSE_BATCH = 27,

        SAVE_IMAGES_ON = 28,

        SAVE_IMAGES_OFF = 29,

        SAVE_MAPS_ON = 30,

        SAVE_MAPS_OFF = 31,

        SAVE_RESULT_IMAGES_ON = 32,

        SAVE_RESULT_IMAGES_OFF = 33,

        SAVE_ALL_DATA_ON = 34,

        SAVE_ALL_DATA_OFF = 35,

        /// <summary>
        /// Used - Used on startup
        /// </summary>
        EXPORT = 36,

        DEBUG_DATA_ON = 37,

        DEBUG_DATA_OFF = 38,

        AUTO_BATCH = 39,

        AUTO_MEAS = 40,

        COMMAND_SUCCESS = 41,

        FAILURE = 42,

        /// <summary>
        ///  Used - Updates algorithm selection
        /// </summary>
        CLEAR_COAT = 43, //Algo Subtype

        E_COAT = 44, //Not used

        R_MAT = 45, //Not used

        GRAB_IMAGES = 46, //Not used

        END_GRABBING = 47, //Not used

        END_MEASUREMENT = 48, //Not used

        END_SAMPLING = 49, //Not used

        CC_TAMS_STD = 100, //Not used

        CC_RENAULT = 101, //Not used

        CC_WS_BANDS = 102, //Not used

        CC_O_ROUGH = 103, //Not used

        CC_CURVATURE_K = 104, //Not used

        CC_TEXTURE_T = 105, //Not used

        EC_RM_TAMS_STD = 106, //Not used

        EC_RM_VW_STD = 107, //Not used

        EC_RM_GM_STD = 108, //Not used

        EC_RM_O_ROUGH = 109, //Not used

        EC_RM_WS_BANDS = 110, //Not used

        EC_RM_CURVATURE_K = 111, //Not used

        EC_RM_TEXTURE_T = 112, //Not used

        EC_RM_ORI_STD = 113, //Not used

        EC_RM_DAIMLER = 114, //Not used

        IN_TAMS_STD = 115, //Not used

        IN_VW_STD = 116, //Not used

        MULTIPLE = 150, //Not used

        RESULTS_MEASUREMENT = 151, //Not used

        FILEPATH = 152, //Not used

        SET_CURRENT_DB = 153, //Not used

        IMAGING = 154, //Not used

        SAVING = 155, //Not used

        ROBOTAMS = 156, //Not used

        OPTIMAP = 157, //Not used

        OPTIMAP_READER = 158, //Not used

        TAMS = 159, //Not used

        /// <summary>
        /// Sub-type sent back if an issue with command , data - i.e.
        /// </summary>
        UNRECOGNISED_SUBTYPE = 160, //Not used

        UNRECOGNISED_COMMAND = 161, //Not used

        UNRECOGNISED_ADDRESS = 162, //Not used

        CORRUPT_CRC_ERROR = 163, //Not used

        /// <summary>
        /// Ends a measurement. Its response payload populates LastAesthetixResult, and the image
        /// wait follows.
        /// </summary>
        FINISHED = 164,

        TIME = 165, //Not used

        COUNTING_STATE = 166, //Not used

        GO_TO_MAIN = 167, //Not used

        GUI_MESSAGE_ON = 168, //Not used

        GUI_MESSAGE_OFF = 169, //Not used

        GUI_MESSAGE = 170, //Not used

        REBOOT_DEVICE = 171, //Not used

        MEAS_DELAY = 172, //Not used

        NOVASURF = 173, //Not used

        SPEC = 174, //Not used

        /// <summary>
        /// Special measurement for setting the Aspec white point - i.e. sets MaxValue on the black
        /// </summary>
        ASPEC = 175, //Not used

        GLOSS = 176, //Not used

        SHARPNESS = 177, //Not used

        LOGHAZE = 178, //Not used

        CONTRAST_HAZE = 179, //Not used

        SETPOINTID = 180, //Setup Subtype

        SETBODYID = 181, //Setup Subtype

        SETBODYTYPE = 182, //Setup Subtype

        SETCOLOURID = 183, //Setup Subtype

        MAKEPDFREPORT = 184, //Setup Subtype

        REQNEWUCID = 185, //Setup Subtype

        UNRECOGNISED_DATA = 186, //Send back, meaning data input didn't fit expected format

        ENABLE = 187, //State subtype

        DISABLE = 188, //State subtype

        SURF_TYPE_CHANGE = 189, //Not used

        ALGO_TYPE_CHANGE = 190, //Not used

        CC_ALGO_TYPE_CHANGE = 191, //Not used

        EC_ALGO_TYPE_CHANGE = 192, //Not used

        RM_ALGO_TYPE_CHANGE = 193, //Not used

        SERIAL_NUMBER = 194, //Not used

        UPDATE = 195, //Not used

        LED_ON = 196, //Hardware subtype: switches the LED named in the data on

        LED_OFF = 197, //Hardware subtype: switches the LED named in the data off

        // Specific values, to describe algoSetting results for wavefront calculations
        SPARKLE = 1000, //Not used

        CELL = 1001, //Not used

        ROUGHNESS = 1002, //Not used

        WAVINESS = 1003, //Not used

        CURVE = 1004,

        // For the camera check
        CALIBRATION_WHITE = 2, //Not used

        CALIBRATION_BLACK_SPEC = 13, //Not used

        CALIBRATION_BLACK_ASPEC = 175, //Not used

        CALIBRATION_HEIGHT = 12, //Not used

        /// <summary>
        /// Equal to NO_SUBTYPE, which is why an error response with subtype 0 is treated as a
        /// camera error.
        /// </summary>
        ERROR_CAMERA = 0, //Used

        // For ending the packet.
        ENDSUBTYPE = 65535 //Not used
    }
}
