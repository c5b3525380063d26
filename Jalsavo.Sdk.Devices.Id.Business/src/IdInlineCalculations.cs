/*
 * Converts camera frames, held as flat row-major int buffers with a row stride of CameraWidth,
 * into per-ROI measurements stored in the shared static arrays of IdInlineProcessing.
 * GatherRoiData cuts the edge ROIs out of a frame, turns each into a common orientation, and
 * derives ESF, MTF and per-row edge positions. GatherTransmissionData cuts out the transmission
 * squares plus one measurement area. The Calculate methods then read those arrays for a given
 * imageIndex to produce sharpness, haze, waviness and transmission values, so the matching Gather
 * call must run first, and non-tare calls need their tare arrays already filled. The sharpness
 * helpers share private static fields, which a lock guards.
 */
namespace Jalsavo.Sdk.Devices.Id.Business
{
    using Jalsavo.SeltaVex.Helpers;
    using Jalsavo.Sdk.Devices.Business.Errors;
    using System;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary> ID calculations. </summary>
    public static class IdInlineCalculations
    {
        #region fields
        /// <summary>
        /// CalculateSharpness runs once per ROI inside Parallel.For, and all calls share the four
        /// static fields below, so this lock serializes the whole normalize, x-value and bounds
        /// sequence.
        /// </summary>
        private static readonly object SharpnessLock = new object();

        /// <summary>
        /// Inclusive start index into _idFunction and _xValues, set by FindRangeOfIdData; because
        /// it is static, it keeps its previous value when no x-value qualifies.
        /// </summary>
        private static int _lowerBoundIndex;

        /// <summary>
        /// Exclusive end index for the sum in CalculateSharpnessPercentage; like the lower bound,
        /// it carries over from a prior call when no x-value exceeds 10 after the lower bound.
        /// </summary>
        private static int _upperBoundIndex;

        /// <summary>
        /// Normalized curve of 1 - measured/calibration per sample; it is rebuilt on every
        /// sharpness call.
        /// </summary>
        private static double[] _idFunction = Array.Empty<double>();

        /// <summary>
        /// X-axis for _idFunction; CalculateXValues returns this same array to its callers, so a
        /// later call replaces what they hold only by reassigning the field.
        /// </summary>
        private static double[] _xValues = Array.Empty<double>();
        #endregion fields

        #region methods
        /// <summary>
        /// Each RoiLocations entry gives a column in [0], a row in [1] and an orientation code 1 to
        /// 4 in [2]. Any other code leaves that ROI as a zero-filled array. The null checks sit
        /// before the try, so they throw directly; any later failure is wrapped as E23.
        /// </summary>
        public static void GatherRoiData(int[] inputBuffer, int imageIndex, IdtxDevice currentDevice)
        {
            ExceptionHelper.ThrowIfNull<DeviceMeasureException>(IdInlineProcessing.RoiRawData);
            ExceptionHelper.ThrowIfNull<DeviceMeasureException>(IdInlineProcessing.RoiEsfData);
            ExceptionHelper.ThrowIfNull<DeviceMeasureException>(IdInlineProcessing.RoiMtfData);
            ExceptionHelper.ThrowIfNull<DeviceMeasureException>(IdInlineProcessing.RoiSharpnessData);
            ExceptionHelper.ThrowIfNull<DeviceMeasureException>(currentDevice.RoiLocations);
            try
            {
                // Each ROI is stored row-major with a row length of RoiWidth; for example, 64 by
                // 32 gives 2048 ints.
                var roiDataSize = IdInlineProcessing.RoiWidth * IdInlineProcessing.RoiHeight;

                // Extract ROI data
                Parallel.For(0, IdInlineProcessing.NumberOfIdRois, roiIndex =>
                {
                    // z counts copied rows for codes 1 and 2, and n counts flat positions for
                    // codes 3 and 4; they are declared inside the lambda so parallel ROIs never
                    // share counters.
                    int j, k, z = 0, n = 0;
                    // A fresh buffer is made for every frame, so no data from a previous frame
                    // remains in it.
                    IdInlineProcessing.RoiRawData[roiIndex] = new int[roiDataSize];

                    // Interior: Orientation is normal
                    if (currentDevice.RoiLocations[roiIndex][2] == 1)
                    {
                        // Copies RoiHeight consecutive image rows from row [1], each RoiWidth
                        // pixels from column [0]; with CameraWidth 1000 and location {100, 20},
                        // the first row starts at index 20100.
                        for (k = currentDevice.RoiLocations[roiIndex][1]; k < (currentDevice.RoiLocations[roiIndex][1] + IdInlineProcessing.RoiHeight); k++)
                        {
                            Array.Copy(inputBuffer, (k * IdInlineProcessing.CameraWidth) + currentDevice.RoiLocations[roiIndex][0], IdInlineProcessing.RoiRawData[roiIndex], IdInlineProcessing.RoiWidth * z, IdInlineProcessing.RoiWidth);
                            z++;
                        }
                    }

                    // Interior: Orientation is upside down
                    else if (currentDevice.RoiLocations[roiIndex][2] == 2)
                    {
                        for (k = currentDevice.RoiLocations[roiIndex][1]; k < (currentDevice.RoiLocations[roiIndex][1] + IdInlineProcessing.RoiHeight); k++)
                        {
                            // Here [0] marks the right edge, so each row is taken from column
                            // [0]-RoiWidth up to [0]-1.
                            Array.Copy(inputBuffer, (k * IdInlineProcessing.CameraWidth) + currentDevice.RoiLocations[roiIndex][0] - IdInlineProcessing.RoiWidth,
                                IdInlineProcessing.RoiRawData[roiIndex], IdInlineProcessing.RoiWidth * z, IdInlineProcessing.RoiWidth);
                            z++;
                        }

                        // Reversing the whole flat array reverses both the row order and the
                        // pixels within each row, a 180-degree turn that gives the ROI the same
                        // layout as code 1.
                        Array.Reverse(IdInlineProcessing.RoiRawData[roiIndex]);
                    }

                    // Superior
                    else if (currentDevice.RoiLocations[roiIndex][2] == 3)
                    {
                        // Builds a transposed ROI in which each output row is one image column,
                        // stepping left from [0]. Within it, RoiWidth image rows are read downward
                        // from [1].
                        for (j = currentDevice.RoiLocations[roiIndex][0]; j > (currentDevice.RoiLocations[roiIndex][0] - IdInlineProcessing.RoiHeight); j--)
                        {
                            for (k = currentDevice.RoiLocations[roiIndex][1]; k < (currentDevice.RoiLocations[roiIndex][1] + IdInlineProcessing.RoiWidth); k++)
                            {
                                // k is the image row and j the image column, so the source index
                                // is k*CameraWidth + j; n fills the output row-major.
                                IdInlineProcessing.RoiRawData[roiIndex].SetValue(inputBuffer[k * IdInlineProcessing.CameraWidth + j], n);
                                n++;
                            }
                        }
                    }

                    // Inferior
                    else if (currentDevice.RoiLocations[roiIndex][2] == 4)
                    {
                        // The mirror of code 3: columns step right from [0], and within each
                        // column the rows step upward from [1].
                        for (j = currentDevice.RoiLocations[roiIndex][0]; j < (currentDevice.RoiLocations[roiIndex][0] + IdInlineProcessing.RoiHeight); j++)
                        {
                            for (k = currentDevice.RoiLocations[roiIndex][1]; k > (currentDevice.RoiLocations[roiIndex][1] - IdInlineProcessing.RoiWidth); k--)
                            {
                                IdInlineProcessing.RoiRawData[roiIndex].SetValue(inputBuffer[k * IdInlineProcessing.CameraWidth + j], n);
                                n++;
                            }
                        }
                    }
                });

                // Calculate MTF and ESF
                Parallel.For(0, IdInlineProcessing.NumberOfIdRois, roiIndex =>
                {
                    // ESF and MTF both come from the same reoriented raw ROI; each iteration
                    // writes only its own slot, so no locking is needed.
                    IdInlineProcessing.RoiEsfData[roiIndex] = MtfCalculations.Calculate_ESF(IdInlineProcessing.RoiRawData[roiIndex]);
                    IdInlineProcessing.RoiMtfData[roiIndex] = MtfCalculations.Calculate_MTF(IdInlineProcessing.RoiRawData[roiIndex]);
                });

                // ToArray copies only the outer per-ROI array into this image's slot, and the
                // inner MTF arrays remain shared references.
                IdInlineProcessing.RoiSharpnessData[imageIndex] = IdInlineProcessing.RoiMtfData.ToArray();

                // Waviness
                IdInlineProcessing.RoiPosMaxData = new double[IdInlineProcessing.NumberOfIdRois][];

                // Edge positions come from the ESF of each ROI, and RoiPosMaxData was just
                // reallocated, so every frame gets a new outer array.
                Parallel.For(0, IdInlineProcessing.NumberOfIdRois, roiIndex =>
                {
                    IdInlineProcessing.RoiPosMaxData[roiIndex] = MtfCalculations.CalculatePosMax(IdInlineProcessing.RoiEsfData[roiIndex]);
                });

                // Waviness outlier replacement: points more than 50 from the mean are set to it.
                Parallel.For(0, IdInlineProcessing.NumberOfIdRois, roiIndex =>
                {
                    // The mean is taken once, before replacement, so the threshold does not shift
                    // during the loop; a mean of 100 replaces points above 150 or below 50 with
                    // 100. An empty array makes Average throw, and the catch below wraps that
                    // error.
                    var mean = IdInlineProcessing.RoiPosMaxData[roiIndex].Average();
                    for (var i = 0; i < IdInlineProcessing.RoiPosMaxData[roiIndex].Length; i++)
                    {
                        if (IdInlineProcessing.RoiPosMaxData[roiIndex][i] > mean + 50 || IdInlineProcessing.RoiPosMaxData[roiIndex][i] < mean - 50)
                        {
                            IdInlineProcessing.RoiPosMaxData[roiIndex][i] = mean;
                        }
                    }
                });
            }
            catch (Exception e)
            {
                // Wraps failures from all four parallel stages; Parallel.For reports them as an
                // AggregateException, which becomes the inner exception here.
                throw new DeviceMeasureException(ErrorCodes.E23MeasurementDataMissing, "GatherRoiData: the ID ROI data could not be gathered.", e, ExceptionCategory.Measurement);
            }
        }

        /// <summary>
        /// Every transmission ROI except the last is a TransRoiSize square taken at
        /// TransmissionRoiLocations {column, row}. The last one uses MeasurementAreaSizeData as
        /// {column, row, width, height}, with each value truncated to int.
        /// </summary>
        public static void GatherTransmissionData(int[] inputBuffer, int imageIndex, IdtxDevice currentDevice)
        {
            ExceptionHelper.ThrowIfNull<DeviceMeasureException>(IdInlineProcessing.RoiTransmittanceMeasurementData);
            ExceptionHelper.ThrowIfNull<DeviceMeasureException>(currentDevice.TransmissionRoiLocations);
            ExceptionHelper.ThrowIfNull<DeviceMeasureException>(currentDevice.MeasurementAreaSizeData);
            try
            {
                // A new jagged array is made per image, so earlier images keep their own data.
                IdInlineProcessing.RoiTransmittanceMeasurementData[imageIndex] = new int[IdInlineProcessing.NumberOfTransRois][];

                // Extract central ROI data
                Parallel.For(0, IdInlineProcessing.NumberOfTransRois, roiIndex =>
                {
                    int n = 0;
                    // Only the final index takes the measurement-area branch.
                    if (roiIndex != IdInlineProcessing.NumberOfTransRois - 1)
                    {
                        // The square is TransRoiSize by TransRoiSize, so a size of 20 gives 400
                        // ints, copied row by row.
                        IdInlineProcessing.RoiTransmittanceMeasurementData[imageIndex][roiIndex] = new int[IdInlineProcessing.TransRoiSize * IdInlineProcessing.TransRoiSize];

                        for (var k = currentDevice.TransmissionRoiLocations[roiIndex][1]; k < (currentDevice.TransmissionRoiLocations[roiIndex][1] + IdInlineProcessing.TransRoiSize); k++)
                        {
                            Array.Copy(inputBuffer, (k * IdInlineProcessing.CameraWidth) + currentDevice.TransmissionRoiLocations[roiIndex][0], IdInlineProcessing.RoiTransmittanceMeasurementData[imageIndex][roiIndex], IdInlineProcessing.TransRoiSize * n, IdInlineProcessing.TransRoiSize);
                            n++;
                        }
                    }
                    else
                    {
                        // A width of 300.7 and a height of 200 truncate to 300 by 200, giving
                        // 60000 ints.
                        IdInlineProcessing.RoiTransmittanceMeasurementData[imageIndex][roiIndex] = new int[(int)currentDevice.MeasurementAreaSizeData[2] * (int)currentDevice.MeasurementAreaSizeData[3]];

                        for (var k = (int)currentDevice.MeasurementAreaSizeData[1]; k < ((int)currentDevice.MeasurementAreaSizeData[1] + (int)currentDevice.MeasurementAreaSizeData[3]); k++)
                        {
                            // Copies one image row of width pixels from the area's left column
                            // into row n of the flat buffer.
                            Array.Copy(inputBuffer, (k * IdInlineProcessing.CameraWidth) + (int)currentDevice.MeasurementAreaSizeData[0], IdInlineProcessing.RoiTransmittanceMeasurementData[imageIndex][roiIndex], (int)currentDevice.MeasurementAreaSizeData[2] * n, (int)currentDevice.MeasurementAreaSizeData[2]);
                            n++;
                        }
                    }
                });
            }
            catch (Exception e)
            {
                // Any copy that runs past the buffer ends up here as E23.
                throw new DeviceMeasureException(ErrorCodes.E23MeasurementDataMissing, "GatherTransmissionData: the transmission ROI data could not be gathered.", e, ExceptionCategory.Measurement);
            }
        }

        /// <summary>
        /// Normalizes the measured MTF against the calibration curve, builds the x-axis, finds the
        /// index window, and averages the curve inside it. A measured 0.8 against a calibration of
        /// 1.0 gives 0.2. The calibration array must be at least as long as the input.
        /// </summary>
        private static double CalculateSharpness(double[] inputData, double[] calibrationData, IdtxDevice currentDevice)
        {
            lock (SharpnessLock)
            {
                // Normalize data
                _idFunction = new double[inputData.Length];
                // Each iteration writes _idFunction, which is why the loop must stay inside the
                // lock.
                for (var i = 0; i < inputData.Length; i++)
                {
                    _idFunction.SetValue(1 - inputData[i] / calibrationData[i], i);
                }

                // Calculate x-values
                CalculateXValues(inputData, "MTF", currentDevice);

                // Find bounds of ID data
                FindRangeOfIdData();

                // Calculate sharpness
                return CalculateSharpnessPercentage();
            }
        }

        /// <summary>
        /// Reads each ROI as [row, column], takes two side windows around the ROI centre in every
        /// row, and averages the row contrast (L - R) / (L + R). A tare call stores that mean
        /// contrast as RoiHazeTareData and returns null. A measurement call returns the contrast
        /// scaled by 100 / tare.
        /// </summary>
        public static double[] CalculateHaze(double[][,] inputData, bool tare, IdtxDevice currentDevice)
        {
            // Convert double[][,] to double[][][] for easy functioning
            var tempData = new double[IdInlineProcessing.NumberOfIdRois][][];
            for (var i = 0; i < IdInlineProcessing.NumberOfIdRois; i++)
            {
                tempData[i] = new double[IdInlineProcessing.RoiHeight][];
                for (var j = 0; j < IdInlineProcessing.RoiHeight; j++)
                {
                    tempData[i][j] = new double[IdInlineProcessing.RoiWidth];
                    for (var k = 0; k < IdInlineProcessing.RoiWidth; k++)
                    {
                        tempData[i][j][k] = inputData[i][j, k];
                    }
                }
            }

            // Section size
            var sectionSize = (int)(currentDevice.PixelsPerMm * 0.25);

            // Extract areas
            var leftSections = new double[IdInlineProcessing.NumberOfIdRois][][];
            var rightSections = new double[IdInlineProcessing.NumberOfIdRois][][];
            for (var j = 0; j < IdInlineProcessing.NumberOfIdRois; j++)
            {
                leftSections[j] = new double[IdInlineProcessing.RoiHeight][];
                rightSections[j] = new double[IdInlineProcessing.RoiHeight][];
                // With RoiWidth 200 and PixelsPerMm 100, the centre is 100, the left bound is 118
                // and the right bound is 82. The "left" window then covers columns 119 to 143 and
                // the "right" window covers 57 to 81. If a window reaches past the ROI edge, its
                // unfilled entries stay 0 and still count in Average.
                var centralIndex = IdInlineProcessing.RoiWidth / 2;
                var leftBoundIndex = centralIndex + (int)(currentDevice.PixelsPerMm * 0.18);
                var rightBoundIndex = centralIndex - (int)(currentDevice.PixelsPerMm * 0.18);
                for (var i = 0; i < IdInlineProcessing.RoiHeight; i++)
                {
                    leftSections[j][i] = new double[sectionSize];
                    rightSections[j][i] = new double[sectionSize];
                    var leftCount = 0;
                    var rightCount = 0;
                    for (var k = 0; k < IdInlineProcessing.RoiWidth; k++)
                    {
                        if (k > leftBoundIndex && k <= leftBoundIndex + sectionSize)
                        {
                            leftSections[j][i][leftCount] = tempData[j][i][k];
                            leftCount++;
                        }

                        if (k < rightBoundIndex && k >= rightBoundIndex - sectionSize)
                        {
                            rightSections[j][i][rightCount] = tempData[j][i][k];
                            rightCount++;
                        }
                    }
                }
            }

            // This array is returned only on the measurement path.
            var hazePercentages = new double[IdInlineProcessing.NumberOfIdRois];

            // Tare measurement calculcations
            if (tare)
            {
                // The tare is rebuilt on every tare call: row contrasts are summed and then
                // divided by RoiHeight.
                IdInlineProcessing.RoiHazeTareData = new double[IdInlineProcessing.NumberOfIdRois];
                for (var j = 0; j < IdInlineProcessing.NumberOfIdRois; j++)
                {
                    for (var i = 0; i < IdInlineProcessing.RoiHeight; i++)
                    {
                        IdInlineProcessing.RoiHazeTareData[j] += (leftSections[j][i].Average() - rightSections[j][i].Average()) / (leftSections[j][i].Average() + rightSections[j][i].Average());
                    }

                    IdInlineProcessing.RoiHazeTareData[j] = IdInlineProcessing.RoiHazeTareData[j] / IdInlineProcessing.RoiHeight;
                }
                // The tare path produces no percentages, so callers must not index the result.
                return null;
            }

            for (var j = 0; j < IdInlineProcessing.NumberOfIdRois; j++)
            {
                // Throws if no tare call has filled RoiHazeTareData yet.
                ExceptionHelper.ThrowIfNull<DeviceMeasureException>(IdInlineProcessing.RoiHazeTareData);

                // Tare-adjusted hazeness percentage calculation
                for (var i = 0; i < IdInlineProcessing.RoiHeight; i++)
                {
                    hazePercentages[j] += (leftSections[j][i].Average() - rightSections[j][i].Average()) / (leftSections[j][i].Average() + rightSections[j][i].Average());
                }

                // A mean contrast of 0.3 with a tare of 0.6 gives 0.3 * (100 / 0.6) = 50.
                hazePercentages[j] = hazePercentages[j] / IdInlineProcessing.RoiHeight * (100 / IdInlineProcessing.RoiHazeTareData[j]);
            }

            return hazePercentages;
        }

        /// <summary>
        /// Averages _idFunction over [_lowerBoundIndex, _upperBoundIndex) and subtracts it from
        /// 100, so a mean of 0.2 gives 80.
        /// </summary>
        private static double CalculateSharpnessPercentage()
        {
            var integratedSum = 0.0;

            for (var i = _lowerBoundIndex; i < _upperBoundIndex; i++)
            {
                integratedSum = integratedSum + _idFunction[i];
            }

            var id_percentage = 100 - 100 * (integratedSum / (_upperBoundIndex - _lowerBoundIndex));

            // Results above 101 or below 0 are reported as 0 rather than clamped.
            if (id_percentage > 101 || id_percentage < 0)
            {
                id_percentage = 0;
            }

            return id_percentage;
        }

        /// <summary>
        /// The lower bound is the first index whose x exceeds 5, and the upper bound is one less
        /// than the first index after it whose x exceeds 10. With x_i = i, this gives lower 6 and
        /// upper 10, so indices 6 to 9 are summed.
        /// </summary>
        private static void FindRangeOfIdData()
        {
            var lowerBoundFound = false;
            for (var i = 0; i < _xValues.Length; i++)
            {
                if (_xValues[i] > 5 && !lowerBoundFound)
                {
                    _lowerBoundIndex = i;
                    lowerBoundFound = true;
                }
                if (_xValues[i] > 10)
                {
                    if (lowerBoundFound)
                    {
                        _upperBoundIndex = i - 1;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// For "MTF", it spreads 0 to PixelsPerMm evenly over the samples; 101 samples at 100
        /// pixels per mm give steps of 1.0. Any other plot name numbers the samples from 1. It
        /// stores the result in _xValues and returns it.
        /// </summary>
        public static double[] CalculateXValues(double[] vector, string plot, IdtxDevice currentDevice)
        {
            var samples = vector.Length;
            _xValues = new double[samples];

            if (plot == "MTF")
            {
                _xValues[0] = 0;
                for (var i = 1; i < samples; i++)
                {
                    _xValues[i] = _xValues[i - 1] + (currentDevice.PixelsPerMm / (samples - 1));
                }
            }
            else
            {
                for (var i = 0; i < samples; i++)
                {
                    _xValues[i] = i + 1;
                }
            }

            return _xValues;
        }

        /// <summary>
        /// Maps sharpness logarithmically and returns 0 below 1; an input of 100 gives 20.797 *
        /// 4.605 + 4.107, about 99.88.
        /// </summary>
        public static double Convert_Sharpness_To_Clarity(double input)
        {
            if (input < 1)
            {
                return 0;
            }

            return 20.797 * Math.Log(input) + 4.107;
        }

        /// <summary>
        /// For one image, computes per-ROI sharpness against RoiSharpnessTareData and haze from
        /// RoiEsfData, which holds only the most recently gathered frame. It then stores raw values
        /// of 100 - haze and, when AstmEnabled, interpolates corrected haze values from
        /// device.AstmCorrectionPoints.
        /// </summary>
        public static void CalculateSharpnessAndHazePercentages(int imageIndex, IdtxDevice device)
        {
            ExceptionHelper.ThrowIfNull<DeviceMeasureException>(IdInlineProcessing.RoiSharpnessPercentages);
            ExceptionHelper.ThrowIfNull<DeviceMeasureException>(IdInlineProcessing.RoiSharpnessData);
            ExceptionHelper.ThrowIfNull<DeviceMeasureException>(IdInlineProcessing.RoiSharpnessTareData);
            ExceptionHelper.ThrowIfNull<DeviceMeasureException>(IdInlineProcessing.RoiEsfData);
            ExceptionHelper.ThrowIfNull<DeviceMeasureException>(IdInlineProcessing.RoiHazePercentages);
            ExceptionHelper.ThrowIfNull<DeviceMeasureException>(IdInlineProcessing.RoiRawIdPercentages);
            ExceptionHelper.ThrowIfNull<DeviceMeasureException>(device.AstmCorrectionPoints);
            // Each image gets fresh result arrays, so parallel ROI writes go to separate slots.
            IdInlineProcessing.RoiSharpnessPercentages[imageIndex] = new double[IdInlineProcessing.NumberOfIdRois];
            Parallel.For(0, IdInlineProcessing.NumberOfIdRois, roiIndex =>
            {
                // Calculate id percentages
                IdInlineProcessing.RoiSharpnessPercentages[imageIndex][roiIndex] =
                    CalculateSharpness(IdInlineProcessing.RoiSharpnessData[imageIndex][roiIndex],
                        IdInlineProcessing.RoiSharpnessTareData[roiIndex], device);
            });

            // Calculate hazeness
            var tempHazeValues = CalculateHaze(IdInlineProcessing.RoiEsfData, false, device);

            IdInlineProcessing.RoiHazePercentages[imageIndex] =
                new double[IdInlineProcessing.NumberOfIdRois];
            IdInlineProcessing.RoiRawIdPercentages[imageIndex] =
                new double[IdInlineProcessing.NumberOfIdRois];

            // Runs after CalculateHaze with tare = false, so tempHazeValues is non-null here; a
            // tare call of CalculateHaze returns null and would fail at tempHazeValues[roiIndex].
            // RoiHazePercentages is only filled when AstmEnabled; otherwise its entries stay 0.
            Parallel.For(0, IdInlineProcessing.NumberOfIdRois, roiIndex =>
            {
                // Calculations for AIS (New WP)
                IdInlineProcessing.RoiRawIdPercentages[imageIndex][roiIndex] = 100 - tempHazeValues[roiIndex];
                // AstmCorrectionPoints is read as (x, y) pairs, with y compared to the raw value
                // and x interpolated.
                if (IdInlineConfiguration.AstmEnabled)
                {
                    var lower = 0; // lowerBound
                    var upper = 0; // upperBound
                    var values = new double[10];

                    var j = 0;
                    var definedX = -1000.0;
                    // Counts the leading run of points whose x rises above the last x that was not
                    // 1000; entries equal to 1000 are passed over without updating definedX. The
                    // loop stops at the first point that breaks the rise, or at the end of the
                    // list.
                    while (device.AstmCorrectionPoints[j][0] > definedX || device.AstmCorrectionPoints[j][0] == 1000)
                    {
                        if (device.AstmCorrectionPoints[j][0] != 1000)
                        {
                            definedX = device.AstmCorrectionPoints[j][0];
                        }

                        j++;

                        if (device.AstmCorrectionPoints.Count() - 1 < j)
                        {
                            break;
                        }
                    }

                    // lower becomes the first point whose y exceeds the raw value; it stays the last
                    // point when none does, and then the last segment is used to extrapolate.
                    lower = j - 1;
                    // values holds raw minus y for each point in the run; a negative value means
                    // that point's y is above the raw value.
                    for (var i = 0; i < j; i++)
                    {
                        values[i] = IdInlineProcessing.RoiRawIdPercentages[imageIndex][roiIndex] -
                                    device.AstmCorrectionPoints[i][1];
                        if (values[i] < 0)
                        {
                            lower = i;
                            break;
                        }
                    }

                    // Picks the segment ending at lower, (lower - 1, lower); when lower is 0 it
                    // uses (0, 1), and when lower is 9 it uses (8, 9).
                    if (lower > 0 && lower < values.Length - 1)
                    {
                        upper = lower;
                        lower--;
                    }
                    else if (lower == 0)
                    {
                        upper = lower + 1;
                    }
                    else if (lower == values.Length - 1)
                    {
                        upper = lower;
                        lower--;
                    }

                    // m is |Δx / Δy|, and the result is x_lower + m * (raw - y_lower). For points
                    // (10, 20) and (30, 60) with a raw value of 40, m0 is 40, m is 0.5 and m2 is
                    // 20.
                    var m0 = Math.Abs(device.AstmCorrectionPoints[lower][1] -
                                      device.AstmCorrectionPoints[upper][1]);
                    var m = Math.Abs((device.AstmCorrectionPoints[lower][0] -
                                      device.AstmCorrectionPoints[upper][0]) / m0);
                    var m1 = IdInlineProcessing.RoiRawIdPercentages[imageIndex][roiIndex] -
                             device.AstmCorrectionPoints[lower][1];
                    var m2 = m * m1 + device.AstmCorrectionPoints[lower][0];

                    IdInlineProcessing.RoiHazePercentages[imageIndex][roiIndex] = m2;
                }
            });
        }

        /// <summary>
        /// The tare call stores the current edge positions under imageIndex and returns. A
        /// measurement call computes |σ(positions) - σ(tare)|, subtracts the per-ROI offset, and
        /// converts from pixels to micrometres through PixelsPerMm.
        /// </summary>
        public static void Calculate_Waviness(int imageIndex, bool tare, IdtxDevice currentDevice)
        {
            ExceptionHelper.ThrowIfNull<DeviceMeasureException>(IdInlineProcessing.RoiWavinessMeasurmentData);
            ExceptionHelper.ThrowIfNull<DeviceMeasureException>(IdInlineProcessing.RoiWavinessTempData);
            ExceptionHelper.ThrowIfNull<DeviceMeasureException>(IdInlineProcessing.RoiPosMaxData);
            IdInlineProcessing.RoiWavinessMeasurmentData[imageIndex] = new double[IdInlineProcessing.NumberOfIdRois];
            var stdDevResult = new double[IdInlineProcessing.NumberOfIdRois];
            if (tare)
            {
                IdInlineProcessing.RoiWavinessTempData[imageIndex] = new double[IdInlineProcessing.NumberOfIdRois][];
                // This stores a reference to RoiPosMaxData, replacing the array allocated just
                // above; GatherRoiData allocates a new RoiPosMaxData each frame, so the stored
                // data is not overwritten.
                IdInlineProcessing.RoiWavinessTempData[imageIndex] = IdInlineProcessing.RoiPosMaxData;
                return;
            }

            // These tare arrays are read only on the measurement path, so they are checked only
            // after the tare return.
            ExceptionHelper.ThrowIfNull<DeviceMeasureException>(IdInlineProcessing.RoiWavinessTareData);
            ExceptionHelper.ThrowIfNull<DeviceMeasureException>(IdInlineProcessing.RoiWavinessTareOffset);
            Parallel.For(0, IdInlineProcessing.NumberOfIdRois, roiIndex =>
            {
                stdDevResult[roiIndex] = Math.Abs(StdDev(IdInlineProcessing.RoiPosMaxData[roiIndex])
                    - StdDev(IdInlineProcessing.RoiWavinessTareData[roiIndex]));

                // A σ difference of 2 px with an offset of 0.5 at 100 pixels per mm gives 1.5 /
                // 100 * 1000 = 15.
                IdInlineProcessing.RoiWavinessMeasurmentData[imageIndex][roiIndex] =
                    (stdDevResult[roiIndex] - IdInlineProcessing.RoiWavinessTareOffset[roiIndex]) /
                    currentDevice.PixelsPerMm * 1000;
            });
        }

        /// <summary>
        /// Each ROI's mean is reduced by DarkValue, divided by the integration time parsed from its
        /// string form with the current culture, and expressed as a percentage of the per-ROI tare.
        /// A mean of 1100, dark value 100, time "10" and tare 200 gives 50.
        /// </summary>
        public static void CalculateTransmissionPercentages(int imageIndex, IdtxDevice currentDevice)
        {
            ExceptionHelper.ThrowIfNull<DeviceMeasureException>(IdInlineProcessing.RoiTransmissionTareData);
            if (IdInlineProcessing.RoiTransmittancePercentages == null)
            {
                throw new DeviceMeasureException(ErrorCodes.E23MeasurementDataMissing, $"CalculateTransmissionPercentages: {nameof(IdInlineProcessing.RoiTransmittancePercentages)} is null", ExceptionCategory.Measurement);
            }

            if (IdInlineProcessing.RoiTransmittanceMeasurementData == null)
            {
                throw new DeviceMeasureException(ErrorCodes.E23MeasurementDataMissing, $"CalculateTransmissionPercentages: {nameof(IdInlineProcessing.RoiTransmittanceMeasurementData)} is null", ExceptionCategory.Measurement);
            }

            IdInlineProcessing.RoiTransmittancePercentages[imageIndex] = new double[IdInlineProcessing.NumberOfTransRois];
            Parallel.For(0, IdInlineProcessing.NumberOfTransRois, roiIndex =>
            {
                IdInlineProcessing.RoiTransmittancePercentages[imageIndex][roiIndex] =
                    ((IdInlineProcessing.RoiTransmittanceMeasurementData[imageIndex][roiIndex].Average() -
                      currentDevice.DarkValue) / double.Parse(IdInlineProcessing.CameraIntegrationTime)) /
                    IdInlineProcessing.RoiTransmissionTareData[roiIndex] * 100;
            });
        }

        /// <summary>
        /// Population standard deviation, dividing by N: {1, 3} gives a mean of 2 and σ = 1. An
        /// empty array gives 0.0 / 0, which is NaN.
        /// </summary>
        public static double StdDev(double[] values)
        {
            var mean = values.Sum() / values.Length;
            return Math.Sqrt(values.Select(value => (value - mean) * (value - mean)).Sum() / values.Length);
        }
        #endregion methods
    }
}
