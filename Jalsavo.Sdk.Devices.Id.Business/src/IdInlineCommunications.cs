/*
 * Drives one camera through a small set of static calls and keeps its device, stream and settings
 * in static fields shared by every caller. DiscoverCameras fills DeviceList, and OpenCamera picks
 * an entry by index, configures it for software-triggered 12-bit mono capture and starts
 * streaming. GetImageData then fires the trigger and copies each frame into a buffer sized during
 * open. StopCamera aborts the stream and releases everything. The configuration class loads a
 * serialized device record from disk, checks its keycode and serial number, and derives ROI sizes
 * and linearization points from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using Jalsavo.Sdk.Devices.Id.Business.Converters;
using Jalsavo.Sdk.Devices.Business.Errors;
using Stemmer.Cvb;
using Stemmer.Cvb.Driver;
using Stemmer.Cvb.GenApi;
using System.IO;
using System.Text.RegularExpressions;
using System.Timers;

namespace Jalsavo.Sdk.Devices.Id.Business
{
    public static class IdInlineCommunications
    {
        #region Private Fields

        /// <summary>
        /// Set by OpenCamera from DeviceList; kept only so the opened device's discovery entry
        /// stays reachable.
        /// </summary>
        private static DiscoveryInformation _selectedDevice;

        private static Device _activeCamera;

        /// <summary>
        /// Null means streaming has not started; StartCamera and CloseCamera both depend on this to
        /// decide what to do.
        /// </summary>
        private static Stemmer.Cvb.Driver.Stream _activeCameraStream;

        private static NodeMap _deviceNodeMap;

        /// <summary>
        /// Fired once per grab attempt in GetImageData, because the camera is put in software
        /// trigger mode and otherwise sends nothing.
        /// </summary>
        private static CommandNode _cameraTrigger;

        /// <summary>
        /// Read in GetImageData to scale the frame wait timeout.
        /// </summary>
        private static FloatNode _cameraFrameRate;

        /// <summary>
        /// Reset to zero by TimerElapsed on each timer tick.
        /// </summary>
        private static int _frames = 0; // FPS

        private static int _framesRaw = 0; // FPS

        #endregion Private Fields

        #region Public Fields

        public static IdtxDevice DeviceConfiguration;

        /// <summary>
        /// Shared by GetImageData and StopCamera so the stream cannot be aborted and disposed while
        /// a frame is being copied out of it.
        /// </summary>
        private static readonly object _imageGrabLockObject = new();

        /// <summary>
        /// Holds DiscoveryInformation entries; OpenCamera indexes into it, so discovery must run
        /// first.
        /// </summary>
        public static readonly IList<object> DeviceList = new List<object>();

        public static bool CameraOpen = false;

        /// <summary>
        /// Ticks every 1000 ms once started; its Elapsed handler is attached in StartCamera.
        /// </summary>
        private static readonly System.Timers.Timer _timer = new System.Timers.Timer(1000); // Build a timer for the camera

        #endregion Public Fields

        #region Public Methods

        /// <summary>
        /// Runs synchronously and returns an already completed task. The list is cleared first, so
        /// a failed discovery leaves it holding only the entries added before the exception, which
        /// is printed and not rethrown.
        /// </summary>
        public static System.Threading.Tasks.Task DiscoverCameras()
        {
            try
            {
                DeviceList.Clear();
                foreach (DiscoveryInformation device in DeviceFactory.Discover())
                {
                    var filterValue = device[Stemmer.Cvb.Driver.DiscoveryProperties.DeviceUsedDriverType];
                    // Only entries whose driver type equals this literal are kept; any other
                    // device is skipped.
                    if (filterValue == "FILTER") // "FILTER"
                    {
                        DeviceList.Add(device);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// cameraIndex must be valid for the list DiscoverCameras filled. Node writes run in order
        /// and any missing node or wrong cast throws out of this method before CameraOpen is set.
        /// </summary>
        public static Task OpenCamera(int cameraIndex, bool flipX, bool flipY)
        {
            _selectedDevice = (DiscoveryInformation)DeviceList[cameraIndex];
            _selectedDevice.SetParameter("PixelFormat", "0");

            _activeCamera = DeviceFactory.Open(_selectedDevice, AcquisitionStack.PreferVin);

            _deviceNodeMap = _activeCamera.NodeMaps["Device"];

            EnumerationNode pixelFormat = (EnumerationNode)_deviceNodeMap["PixelFormat"];
            pixelFormat.Value = "Mono12";


            ((BooleanNode)_deviceNodeMap["ReverseX"]).Value = !flipX;
            ((BooleanNode)_deviceNodeMap["ReverseY"]).Value = !flipY;

            // Full sensor size is used, so every frame buffer below is sized for the maximum
            // image.
            IdInlineProcessing.CameraWidth = (int)((IntegerNode)_deviceNodeMap["WidthMax"]).Value;
            IdInlineProcessing.CameraHeight = (int)((IntegerNode)_deviceNodeMap["HeightMax"]).Value;

            ((EnumerationNode)_deviceNodeMap["AcquisitionMode"]).Value = "Continuous";
            ((EnumerationNode)_deviceNodeMap["TriggerMode"]).Value = "On";
            ((EnumerationNode)_deviceNodeMap["TriggerSource"]).Value = "Software";

            ((EnumerationNode)_deviceNodeMap["ExposureAuto"]).Value = "Off";
            ((IntegerNode)_deviceNodeMap["AutoExposureTimeLowerLimit"]).Value = 15; //15us
            ((IntegerNode)_deviceNodeMap["AutoExposureTimeUpperLimit"]).Value = 9999500; //9999.5ms

            NodeMap datastreamNodemap = _activeCamera.NodeMaps["TLDatastream"];
            ((BooleanNode)datastreamNodemap["EnablePacketResend"]).Value = false;
            ((BooleanNode)datastreamNodemap["PassCorruptFrames"]).Value = false;

            _cameraTrigger = _deviceNodeMap["TriggerSoftware"] as CommandNode;

            _cameraFrameRate = _deviceNodeMap["Cust::ResultingFrameRate"] as FloatNode;

            // Bit depth is taken from the digits in the pixel format name: "Mono12" becomes "12",
            // which gives 12 bits.
            IdInlineProcessing.CameraBitsPerPixel = int.Parse(Regex.Replace(pixelFormat.Value, "[^0-9]", ""));
            // Rounding away from zero turns 12 / 8 = 1.5 into 2 bytes, so a 12-bit pixel takes two
            // bytes.
            IdInlineProcessing.CameraBytesPerPixel = (int)Math.Round((double)IdInlineProcessing.CameraBitsPerPixel / 8, 0, MidpointRounding.AwayFromZero);

            IdInlineProcessing.CameraPixelCount = IdInlineProcessing.CameraWidth * IdInlineProcessing.CameraHeight;
            // Example: a 2000 x 1000 sensor at 2 bytes per pixel gives a 4,000,000-byte buffer
            // that GetImageData reuses for every frame.
            IdInlineProcessing.RawImageBuffer = new byte[IdInlineProcessing.CameraPixelCount * IdInlineProcessing.CameraBytesPerPixel];

            // Refreshes the device image after the node changes above, so acquisition uses the new
            // format and size.
            _activeCamera.ImageRect.Update(DeviceUpdateMode.UpdateDeviceImage);

            CameraOpen = true;

            StartCamera();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Does nothing if a stream is already running or no camera is open, so calling it again is
        /// harmless.
        /// </summary>
        private static void StartCamera()
        {
            if (_activeCameraStream == null && _activeCamera != null)
            {
                _activeCameraStream = _activeCamera.Stream;
                _activeCameraStream.Start();
                _timer.Elapsed += new ElapsedEventHandler(TimerElapsed);
                IdInlineConfiguration.RemoteMode = true;
            }
        }

        public static void StopCamera()
        {
            // Taken so that a grab running on another thread ends before the stream goes away.
            lock (_imageGrabLockObject)
            {
                _activeCameraStream?.Abort();

                CloseCamera();
            }
        }

        /// <summary>
        /// Releases the node map, stream and camera in that order, then nulls them so StartCamera
        /// can run again after a later OpenCamera.
        /// </summary>
        private static void CloseCamera()
        {
            _deviceNodeMap?.Dispose();
            _activeCameraStream?.Dispose();
            _activeCamera?.Dispose();

            _deviceNodeMap = null;
            _activeCamera = null;
            _activeCameraStream = null;
            IdInlineConfiguration.RemoteMode = false;
            CameraOpen = false;
        }

        /// <summary>
        /// The value is parsed twice: as a float for the exposure node and as an int for the stored
        /// configuration. A string such as "1500.5" sets the exposure and the processing value,
        /// then int.Parse throws before DeviceConfiguration changes.
        /// </summary>
        public static void Set_Integration_Time(string value)
        {
            if (_deviceNodeMap != null) { ((FloatNode)_deviceNodeMap["ExposureTime"]).Value = float.Parse(value); }
            IdInlineProcessing.CameraIntegrationTime = value;

            if (DeviceConfiguration != null)
            {
                DeviceConfiguration.IntegrationTime = int.Parse(value);
            }
        }

        private static void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            _frames = 0;
            _framesRaw = 0;
        }

        /// <summary>
        /// Needs an open camera with a running stream. Returns the shared RawImageBuffer itself, so
        /// the next call overwrites the bytes a caller is still holding.
        /// </summary>
        public static (byte[], string) GetImageData()
        {
            lock (_imageGrabLockObject)
            {
                int retryCount = 10;

                try
                {
                    // The timeout is three frame periods: at 30 fps, 1000 / 30 * 3 gives 100 ms.
                    var waitTime = new TimeSpan(0, 0, 0, 0, (int)(1000 / _cameraFrameRate.Value * 3));

                    // Each failed wait decrements retryCount after the check. Starting at 10, the
                    // eleventh failed wait, seen with the count at 0, throws, so up to 11 triggers
                    // are sent.
                    do
                    {
                        _cameraTrigger?.Execute();
                        var imageBuffer = _activeCameraStream.WaitFor((UsTimeSpan)waitTime, out var waitStatus);

                        if (waitStatus == WaitStatus.Ok)
                        {
                            // Copies pixel count times bytes per pixel from plane 0, which matches
                            // the buffer length set in OpenCamera.
                            System.Runtime.InteropServices.Marshal.Copy(imageBuffer.Planes[0].GetLinearAccess().BasePtr, IdInlineProcessing.RawImageBuffer, 0, IdInlineProcessing.CameraPixelCount * IdInlineProcessing.CameraBytesPerPixel);
                            break;
                        }
                        else
                        {
                            if (retryCount <= 0)
                            {
                                throw new DeviceImageException(ErrorCodes.E24UnableToCaptureFrameAfterRetries, "Unable to capture camera frame after multiple retries.", ExceptionCategory.Device);
                            }
                        }
                        retryCount--;
                    } while (true);

                    return (IdInlineProcessing.RawImageBuffer, "image/png");
                }
                catch (Exception e) when (e is not DeviceException)
                {
                    return (Array.Empty<byte>(), "image/png");
                }
            }
        }

        #endregion Public Methods
    }

    public class IdInlineConfiguration
    {
        #region Public Fields

        public static string[] PreviousPrimaryDevices;

        public static bool RemoteMode = false;

        public static bool AstmEnabled = true;

        public static bool ContinuousModeEnabled = false;

        public static bool AlignmentOnMeasurment = false;

        public static bool AutoExposeOnMeasurement = false;

        public static bool VerticalRoisEnabled = true;

        public static bool HorizontalRoisEnabled = true;

        public static bool SwapSharpnessToClarity = false;

        public static bool SwapTransmissionToWaviness = false;

        public static int ImagesPerSample = 1;

        public static bool AutomaticExternalDeviceDiscoveryEnabled = true;

        public static bool AutomaticPrimaryDeviceDiscoveryEnabled = true;

        /// <summary>
        /// Replaced by the device's own PixelsPerMm each time ApplyConfigurationSettings runs.
        /// </summary>
        private static double _pixelsPerMm = 83.25;

        public const int MeasurementDelay = 2000;

        public static string ConfigurationPath;

        #endregion Public Fields

        #region Public Methods

        /// <summary>
        /// A null device is replaced by a fresh one with zeroed crop and area arrays, so processing
        /// still gets usable arrays. Any exception gives false.
        /// </summary>
        public static bool ApplyConfigurationSettings(IdtxDevice device)
        {
            try
            {
                device ??= new IdtxDevice()
                {
                    ImageCropData = new int[4],
                    MeasurementAreaSizeData = new double[4]
                };

                IdInlineProcessing.ImageCropOffsets = device.ImageCropData;
                _pixelsPerMm = device.PixelsPerMm;
                IdInlineProcessing.CameraIntegrationTime = device.IntegrationTime.ToString();
                // The ROI sizes scale with pixel density. At 124.16 px/mm, 4 mm is 496.64 px,
                // truncated to 496 minus TransRoiSizeMod, and RoiHeight becomes 248.
                IdInlineProcessing.TransRoiSize = (int)(4 * _pixelsPerMm) - IdInlineProcessing.TransRoiSizeMod;
                IdInlineProcessing.RoiHeight = (int)(2 * _pixelsPerMm);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Always builds exactly 10 pairs, each starting as {0, 0}. Inputs that are null or "-.-"
        /// leave that pair at zero. If there are fewer than 10 inputs or a value fails to parse,
        /// the exception is swallowed and the pairs filled so far stay.
        /// </summary>
        public static void SetLinearizationValues(IList<LinearizationPoint> inputValues, IdtxDevice device)
        {
            try
            {
                device.AstmCorrectionPoints = new double[10][];

                for (var i = 0; i < device.AstmCorrectionPoints.Length; i++)
                {
                    device.AstmCorrectionPoints[i] = new double[2];
                }

                for (var i = 0; i < 10; i++)
                {
                    if (inputValues[i].AstmValue != null && inputValues[i].RawIdValue != null
                        && inputValues[i].AstmValue != "-.-" && inputValues[i].RawIdValue != "-.-")
                    {
                        device.AstmCorrectionPoints[i] = new double[] { double.Parse(inputValues[i].AstmValue), double.Parse(inputValues[i].RawIdValue) };
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Fills the device with a fixed set of seven correction points, transmission ROIs and
        /// ROIs, plus fixed dark value and pixel density.
        /// </summary>
        public static void MockConfiguration(IdtxDevice device)
        {
            device.ImageCropData = new int[4];
            device.MeasurementAreaSizeData = new double[4];

            device.AstmCorrectionPoints = new double[7][];
            device.TransmissionRoiLocations = new int[7][];
            device.RoiLocations = new int[7][];
            device.AstmCorrectionPoints[0] = new double[2];
            device.AstmCorrectionPoints[1] = new double[] { 0.62, 0.77 };
            device.AstmCorrectionPoints[2] = new double[] { 5.71, 5.21 };
            device.AstmCorrectionPoints[3] = new double[] { 9.97, 9.35 };
            device.AstmCorrectionPoints[4] = new double[] { 21.72, 19.23 };
            device.AstmCorrectionPoints[5] = new double[] { 33.84, 31.20 };
            device.AstmCorrectionPoints[6] = new double[] { 100, 100 };
            device.DarkValue = 1;
            device.PixelsPerMm = 124.16;
            device.TransmissionRoiLocations[0] = new int[] { 815, 835 };
            device.TransmissionRoiLocations[1] = new int[] { 1311, 339 };
            device.TransmissionRoiLocations[2] = new int[] { 318, 339 };
            device.TransmissionRoiLocations[3] = new int[] { 815, 339 };
            device.TransmissionRoiLocations[4] = new int[] { 1311, 835 };
            device.TransmissionRoiLocations[5] = new int[] { 318, 835 };
            device.TransmissionRoiLocations[6] = new int[] { 318, 825 };
            device.RoiLocations[0] = new int[] { 1552, 934, 2 };
            device.RoiLocations[1] = new int[] { 523, 934, 1 };
            device.RoiLocations[2] = new int[] { 1020, 438, 1 };
            device.RoiLocations[3] = new int[] { 1055, 438, 2 };
            device.RoiLocations[4] = new int[] { 1410, 1076, 4 };
            device.RoiLocations[5] = new int[] { 1162, 544, 3 };
            device.RoiLocations[6] = new int[] { 417, 1076, 4 };
        }

        /// <summary>
        /// Reads a serialized list whose first item is a keycode string and whose second is the
        /// device record. Returns true when the keycode check passes, even if the serial number
        /// does not match and the current configuration is left unchanged. Any read, cast or
        /// deserialization error gives false.
        /// </summary>
        public static bool LoadConfiguration(string dataDirectoryRoot)
        {
            try
            {
                string deviceId = IdInlineCommunications.DeviceConfiguration?.SerialNumber + "txt";

                // Open file for reading
                var serializationStream = new System.IO.FileStream(System.IO.Path.Combine(dataDirectoryRoot, "IdInline", deviceId), FileMode.Open);

                var someObject = (IList<object>)new BinaryFormatter()
                {
                    Binder = new TypeConverter()
                }.Deserialize(serializationStream);

                var keycode = (string)someObject[0];
                var device = (IdtxDevice)someObject[1];

                // Don't forget to dispose!
                serializationStream.Dispose();

                // Only digits, spaces and dots of the stored serial number are passed to the
                // keycode check.
                if (Security.Decrypt_Generic_Keycode(keycode, Regex.Replace(device.SerialNumber, "[^0-9 .]", "").Trim()))
                {
                    if (device.SerialNumber == IdInlineCommunications.DeviceConfiguration?.SerialNumber)
                    {
                        // A first x value of 1000 marks padded point lists. Those entries are
                        // dropped and the list is refilled with {100, 100} up to 10 pairs: 12
                        // entries with 3 marked leave 9, so one pair is added.
                        if (device.AstmCorrectionPoints.First()[0] == 1000)
                        {
                            var shortenedList = device.AstmCorrectionPoints.Where(e => !(e[0] == 1000)).ToList();

                            while (shortenedList.Count < 10) shortenedList.Add(new double[] { 100, 100 });

                            device.AstmCorrectionPoints = shortenedList.ToArray();
                        }

                        IdInlineCommunications.DeviceConfiguration = device;
                    }


                    return true;
                }


                return false;
            }
            catch
            {
                return false;
            }
        }

        #endregion Public Methods
    }
}
