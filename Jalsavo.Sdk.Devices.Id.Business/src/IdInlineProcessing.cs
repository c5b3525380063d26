using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Jalsavo.Sdk.Devices.Business.Errors;
using Jalsavo.SeltaVex.Logger;

namespace Jalsavo.Sdk.Devices.Id.Business
{
    /// <summary>
    /// Image-processing state and steps of the IdInline camera path. The camera geometry is set when the
    /// camera opens, the ROI sizes by IdInlineConfiguration.ApplyConfigurationSettings, and the per-run
    /// buffers by IdInlineMeasurements; IdInlineCalculations and MtfCalculations read and fill them.
    /// </summary>
    public static class IdInlineProcessing
    {
        #region Public Fields

        /// <summary> Number of ID (edge) ROIs: H1..H7 of the edge detection. </summary>
        public static int NumberOfIdRois = 7;

        /// <summary> Number of transmission ROIs: T0..T6; the last one is the full measurement area. </summary>
        public static int NumberOfTransRois = 7;

        /// <summary> ROI length across the edge, in pixels; the ESF runs along it. </summary>
        public static int RoiWidth = 256;

        /// <summary> ROI length along the edge (2 mm), in pixels; set from the device's pixels per mm. </summary>
        public static int RoiHeight = (int)(2 * 83.25);

        /// <summary> LSF samples taken into the radix-2 FFT: a power of two no larger than RoiWidth. </summary>
        public static int SampleSize = 256;

        /// <summary> Side of the square transmission ROIs (4 mm less TransRoiSizeMod), in pixels. </summary>
        public static int TransRoiSize = (int)(4 * 83.25);

        /// <summary> Pixels taken off the transmission ROI side. </summary>
        public static int TransRoiSizeMod = 0;

        public static int CameraWidth;

        public static int CameraHeight;

        public static int CameraBitsPerPixel;

        public static int CameraBytesPerPixel;

        public static int CameraPixelCount;

        /// <summary> Last frame as the camera delivers it: CameraBytesPerPixel little-endian bytes per pixel. </summary>
        public static byte[] RawImageBuffer;

        /// <summary> Integration (exposure) time in microseconds, as the camera node takes it. </summary>
        public static string CameraIntegrationTime = "1000";

        /// <summary> Pixels cropped off the image's left, top, right and bottom for the bitmap. </summary>
        public static int[] ImageCropOffsets = new int[4];

        public static double TransmissionTareTotalAverage;

        // Per-ROI data of the current image.
        public static int[][] RoiRawData;
        public static double[][,] RoiEsfData;
        public static double[][] RoiMtfData;
        public static double[][] RoiPosMaxData;

        // Per-image data: [image][roi] (and [sample] where three deep).
        public static double[][][] RoiSharpnessData;
        public static double[][] RoiSharpnessPercentages;
        public static double[][] RoiHazePercentages;
        public static double[][] RoiRawIdPercentages;
        public static int[][][] RoiTransmittanceMeasurementData;
        public static int[][][] RoiTransmissionTempData;
        public static double[][] RoiTransmittancePercentages;
        public static double[][] RoiWavinessMeasurmentData;
        public static double[][][] RoiWavinessTempData;

        // Tare data: [roi] (and [sample] where two deep).
        public static double[][] RoiSharpnessTareData;
        public static double[] RoiTransmissionTareData;
        public static double[][] RoiWavinessTareData;
        public static double[] RoiWavinessTareOffset;
        public static double[] RoiHazeTareData;

        #endregion Public Fields

        #region Private Fields

        // Auto exposure brings the bright level (the level only 1 % of the pixels exceed) to 75 % of full
        // scale, within 5 %, in at most 10 frames, inside the camera's limits of 15 us to 9999.5 ms.
        private const double _brightPixelFraction = 0.01;
        private const double _exposureTargetLevel = 0.75;
        private const double _exposureTolerance = 0.05;
        private const int _exposureAttempts = 10;
        private const int _minimumIntegrationTime = 15;
        private const int _maximumIntegrationTime = 9999500;

        // An ID ROI whose pixels span less than this part of full scale holds no edge to align on.
        private const double _minimumEdgeContrast = 0.1;

        #endregion Private Fields

        #region Public Methods

        /// <summary>
        /// Sets the integration time so that the bright level of the image sits at the target part of full
        /// scale: each frame scales the time by target / level (halving it while saturated).
        /// </summary>
        public static Task RunAutoExposure()
        {
            var fullScale = (1 << CameraBitsPerPixel) - 1;
            var target = fullScale * _exposureTargetLevel;
            var time = Math.Clamp(int.Parse(CameraIntegrationTime), _minimumIntegrationTime, _maximumIntegrationTime);

            for (var attempt = 0; attempt < _exposureAttempts; attempt++)
            {
                IdInlineCommunications.Set_Integration_Time(time.ToString());

                var pixels = Process_the_Image(IdInlineCommunications.GetImageData().Item1);
                if (pixels.Length == 0)
                {
                    break;
                }

                var level = BrightLevel(pixels, fullScale);
                if (Math.Abs(level - target) <= target * _exposureTolerance)
                {
                    break;
                }

                var nextTime = (int)Math.Clamp(level >= fullScale ? time / 2.0 : time * target / Math.Max(level, 1), _minimumIntegrationTime, _maximumIntegrationTime);
                if (nextTime == time)
                {
                    break;
                }

                time = nextTime;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Moves every ID ROI across its edge so that the edge lies in the middle of the ROI, and moves the
        /// transmission ROIs and the measurement area by the mean shift. Nothing moves when an ROI shows no edge.
        /// </summary>
        public static void AlignInstrument(IdtxDevice device)
        {
            var edges = DetectEdges(Process_the_Image(IdInlineCommunications.GetImageData().Item1), device);
            if (!edges.Success)
            {
                RLog.Warning(edges.ErrorReport, "Instrument alignment failed; the ROI locations are left as they were.");
                return;
            }

            Coordinate[] idCentres = [edges.RoiH1Center, edges.RoiH2Center, edges.RoiH3Center, edges.RoiH4Center, edges.RoiH5Center, edges.RoiH6Center, edges.RoiH7Center];
            for (var roi = 0; roi < NumberOfIdRois; roi++)
            {
                var geometry = RoiGeometry(device.RoiLocations[roi][2]);
                device.RoiLocations[roi][0] = (int)Math.Round(idCentres[roi].X - geometry.X);
                device.RoiLocations[roi][1] = (int)Math.Round(idCentres[roi].Y - geometry.Y);
            }

            Coordinate[] transCentres = [edges.RoiT0Center, edges.RoiT1Center, edges.RoiT2Center, edges.RoiT3Center, edges.RoiT4Center, edges.RoiT5Center, edges.RoiT6Center];
            for (var roi = 0; roi < NumberOfTransRois; roi++)
            {
                device.TransmissionRoiLocations[roi][0] = (int)Math.Round(transCentres[roi].X - TransRoiSize / 2.0);
                device.TransmissionRoiLocations[roi][1] = (int)Math.Round(transCentres[roi].Y - TransRoiSize / 2.0);
            }

            device.MeasurementAreaSizeData[0] = edges.RoiTTopLeft.X;
            device.MeasurementAreaSizeData[1] = edges.RoiTTopLeft.Y;
        }

        /// <summary>
        /// Unpacks a camera frame into one value per pixel, row by row with stride CameraWidth.
        /// </summary>
        public static int[] Process_the_Image(byte[] rawImage)
        {
            var pixels = new int[rawImage.Length / CameraBytesPerPixel];

            for (var i = 0; i < pixels.Length; i++)
            {
                for (var b = CameraBytesPerPixel - 1; b >= 0; b--)
                {
                    pixels[i] = (pixels[i] << 8) | rawImage[i * CameraBytesPerPixel + b];
                }
            }

            return pixels;
        }

        /// <summary>
        /// An 8-bit grey bitmap of the frame with ImageCropOffsets cut off; null when the frame is incomplete
        /// or nothing is left after the crop.
        /// </summary>
        public static BitmapSource? CreateBitmapImageWithCrop(byte[] rawImage)
        {
            var pixels = Process_the_Image(rawImage);
            var width = CameraWidth - ImageCropOffsets[0] - ImageCropOffsets[2];
            var height = CameraHeight - ImageCropOffsets[1] - ImageCropOffsets[3];

            if (pixels.Length < CameraPixelCount || width <= 0 || height <= 0)
            {
                return null;
            }

            var shift = Math.Max(CameraBitsPerPixel - 8, 0);
            var grey = new byte[width * height];
            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    grey[y * width + x] = (byte)Math.Min(pixels[(y + ImageCropOffsets[1]) * CameraWidth + x + ImageCropOffsets[0]] >> shift, 255);
                }
            }

            var bitmap = BitmapSource.Create(width, height, 96, 96, PixelFormats.Gray8, null, grey, width);
            bitmap.Freeze();
            return bitmap;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// The level that only the brightest pixel fraction exceeds.
        /// </summary>
        private static int BrightLevel(int[] pixels, int fullScale)
        {
            var histogram = new int[fullScale + 1];
            foreach (var pixel in pixels)
            {
                histogram[Math.Clamp(pixel, 0, fullScale)]++;
            }

            var brightCount = 0;
            var level = fullScale;
            for (; level > 0; level--)
            {
                brightCount += histogram[level];
                if (brightCount >= pixels.Length * _brightPixelFraction)
                {
                    break;
                }
            }

            return level;
        }

        /// <summary>
        /// Finds the edge in every ID ROI from its per-row edge positions (GatherRoiData, as a measurement reads
        /// it) and gives the ROI centres with the edge in the middle; the transmission ROI centres and the
        /// measurement-area corners move by the mean horizontal and vertical shift.
        /// </summary>
        private static EdgeDetectionResult DetectEdges(int[] pixels, IdtxDevice device)
        {
            IdInlineCalculations.GatherRoiData(pixels, 0, device);

            var minimumContrast = ((1 << CameraBitsPerPixel) - 1) * _minimumEdgeContrast;
            var idCentres = new Coordinate[NumberOfIdRois];
            var shiftsX = new List<double>();
            var shiftsY = new List<double>();

            for (var roi = 0; roi < NumberOfIdRois; roi++)
            {
                var location = device.RoiLocations[roi];
                var geometry = RoiGeometry(location[2]);
                var shift = 0.0;

                // ROIs of another orientation take no part in a measurement and stay where they are.
                if (geometry.AcrossX != 0 || geometry.AcrossY != 0)
                {
                    if (RoiRawData[roi].Max() - RoiRawData[roi].Min() < minimumContrast)
                    {
                        return new EdgeDetectionResult
                        {
                            ErrorReport = new DeviceMeasureException(ErrorCodes.E25NoEdgeFound, $"No edge found in ID ROI {roi + 1}.", ExceptionCategory.Measurement)
                        };
                    }

                    shift = Math.Round(RoiPosMaxData[roi].Average() - RoiWidth / 2.0);
                    (geometry.AcrossX != 0 ? shiftsX : shiftsY).Add(shift * (geometry.AcrossX + geometry.AcrossY));
                }

                idCentres[roi] = new Coordinate { X = location[0] + geometry.X + shift * geometry.AcrossX, Y = location[1] + geometry.Y + shift * geometry.AcrossY };
            }

            var shiftX = Math.Round(shiftsX.DefaultIfEmpty(0).Average());
            var shiftY = Math.Round(shiftsY.DefaultIfEmpty(0).Average());
            var transCentres = device.TransmissionRoiLocations
                .Select(location => new Coordinate { X = location[0] + TransRoiSize / 2.0 + shiftX, Y = location[1] + TransRoiSize / 2.0 + shiftY })
                .ToArray();
            var area = device.MeasurementAreaSizeData;

            return new EdgeDetectionResult
            {
                RoiTTopLeft = new Coordinate { X = area[0] + shiftX, Y = area[1] + shiftY },
                RoiTTopRight = new Coordinate { X = area[0] + area[2] + shiftX, Y = area[1] + shiftY },
                RoiTBottomLeft = new Coordinate { X = area[0] + shiftX, Y = area[1] + area[3] + shiftY },
                RoiTBottomRight = new Coordinate { X = area[0] + area[2] + shiftX, Y = area[1] + area[3] + shiftY },
                RoiH1Center = idCentres[0],
                RoiH2Center = idCentres[1],
                RoiH3Center = idCentres[2],
                RoiH4Center = idCentres[3],
                RoiH5Center = idCentres[4],
                RoiH6Center = idCentres[5],
                RoiH7Center = idCentres[6],
                RoiT0Center = transCentres[0],
                RoiT1Center = transCentres[1],
                RoiT2Center = transCentres[2],
                RoiT3Center = transCentres[3],
                RoiT4Center = transCentres[4],
                RoiT5Center = transCentres[5],
                RoiT6Center = transCentres[6],
                Success = true
            };
        }

        /// <summary>
        /// Centre of an ID ROI relative to its location, and the direction the ROI's width runs in the image,
        /// for the orientations GatherRoiData reads (1 normal, 2 upside down, 3 superior, 4 inferior).
        /// </summary>
        private static (double X, double Y, int AcrossX, int AcrossY) RoiGeometry(int orientation) => orientation switch
        {
            1 => (RoiWidth / 2.0, RoiHeight / 2.0, 1, 0),
            2 => (-RoiWidth / 2.0, RoiHeight / 2.0, -1, 0),
            3 => (-RoiHeight / 2.0, RoiWidth / 2.0, 0, 1),
            4 => (RoiHeight / 2.0, -RoiWidth / 2.0, 0, -1),
            _ => (0, 0, 0, 0)
        };

        #endregion Private Methods
    }
}
