/*
 * Runs the tare and single-measurement sequences for an ID-TX device. Image capture goes through
 * IdInlineCommunications, and processing and per-ROI calculation go through IdInlineProcessing and
 * IdInlineCalculations, with every intermediate result passed through static arrays on
 * IdInlineProcessing. Tare_Instrument_Async captures a requested number of images and reduces them
 * to per-ROI sharpness, transmission and waviness tare arrays plus a waviness offset.
 * TakeMeasurement captures one image, averages per-ROI haze, sharpness, clarity, waviness and
 * transmission over the horizontal and vertical ROI groups, and returns them as a composite
 * MeasurementComponent, optionally with the image as PNG. Both methods reallocate and overwrite
 * the same static buffers, so one call has to finish before the next starts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.Sdk.Devices.Business.Errors;
using Jalsavo.SeltaVex.Logger;

namespace Jalsavo.Sdk.Devices.Id.Business
{
    /// <summary>
    /// Holds no state of its own; everything it computes is read from and written to the static
    /// arrays of IdInlineProcessing.
    /// </summary>
    public static class IdInlineMeasurements
    {
        #region Private Fields

        /// <summary>
        /// Slot indexes into the five-slot tempAverages array in TakeMeasurement; the four-slot
        /// horizontal and vertical arrays use only indexes 0 to 3, since transmission is not
        /// averaged per group.
        /// </summary>
        private const int _hazeIndex = 0;
        private const int _sharpnessIndex = 1;
        private const int _clarityIndex = 2;
        private const int _wavinessIndex = 3;
        private const int _transmissionIndex = 4;

        #endregion

        #region Public Methods
        /// <summary>
        /// Tares the instrument.
        /// </summary>
        public static async Task Tare_Instrument_Async(int numberOfImages, IdtxDevice currentDevice)
        {
            // Checked before any work starts, so no shared buffer is reset when no device is
            // given.
            if (currentDevice == null)
            {
                throw new DeviceMeasureException(ErrorCodes.E21NoDeviceSelected, "No device has been selected. Please select a device before taring the instrument.", ExceptionCategory.Validation);
            }

            // The whole sequence runs on a thread-pool thread; Task.Run unwraps the async lambda,
            // so awaiting it waits for the inner work, including RunAutoExposure, to finish.
            await Task.Run(async () =>
            {
                // Outer arrays get one slot per tare image and are filled per image by the
                // calculation calls below; these assignments discard whatever an earlier tare or
                // measurement left in them.
                IdInlineProcessing.RoiSharpnessData = new double[numberOfImages][][];
                IdInlineProcessing.RoiSharpnessPercentages = new double[numberOfImages][];
                IdInlineProcessing.RoiHazePercentages = new double[numberOfImages][];
                IdInlineProcessing.RoiRawIdPercentages = new double[numberOfImages][];
                IdInlineProcessing.RoiTransmittanceMeasurementData = new int[numberOfImages][][];
                IdInlineProcessing.RoiTransmissionTempData = new int[numberOfImages][][];
                IdInlineProcessing.RoiWavinessMeasurmentData = new double[numberOfImages][];
                IdInlineProcessing.RoiWavinessTempData = new double[numberOfImages][][];
                IdInlineProcessing.TransmissionTareTotalAverage = 0;
                // These three are sized per ID ROI, not per image, and hold the working data of
                // the image currently being processed.
                IdInlineProcessing.RoiRawData = new int[IdInlineProcessing.NumberOfIdRois][];
                IdInlineProcessing.RoiEsfData = new double[IdInlineProcessing.NumberOfIdRois][,];
                IdInlineProcessing.RoiMtfData = new double[IdInlineProcessing.NumberOfIdRois][];

                // Exposure, alignment and configuration run once, in this order, before the
                // capture loop, not once per image.
                await IdInlineProcessing.RunAutoExposure();

                IdInlineProcessing.AlignInstrument(currentDevice);

                IdInlineConfiguration.ApplyConfigurationSettings(currentDevice);

                for (int imageIndex = 0; imageIndex < numberOfImages; imageIndex++)
                {
                    // Only the first tuple item, the raw image data, is used.
                    var rawImage = IdInlineCommunications.GetImageData();

                    var pixels = IdInlineProcessing.Process_the_Image(rawImage.Item1);

                    IdInlineCalculations.GatherRoiData(pixels, imageIndex, currentDevice);

                    IdInlineCalculations.GatherTransmissionData(pixels, imageIndex, currentDevice);

                    // The second argument is true here and false in TakeMeasurement, so the
                    // waviness step is told it is part of a tare.
                    IdInlineCalculations.Calculate_Waviness(imageIndex, true, currentDevice);

                    // Copies the row references for this image into the temp array, not the pixel
                    // values, and relies on GatherTransmissionData having filled slot imageIndex
                    // of RoiTransmittanceMeasurementData with NumberOfTransRois rows.
                    IdInlineProcessing.RoiTransmissionTempData[imageIndex] = new int[IdInlineProcessing.NumberOfTransRois][];

                    for (int transRoiIndex = 0; transRoiIndex < IdInlineProcessing.NumberOfTransRois; transRoiIndex++)
                    {
                        IdInlineProcessing.RoiTransmissionTempData[imageIndex][transRoiIndex] = IdInlineProcessing.RoiTransmittanceMeasurementData[imageIndex][transRoiIndex];
                    }
                }

                // Runs once after all images are captured, on the ESF data left in RoiEsfData,
                // with the tare flag set.
                IdInlineCalculations.CalculateHaze(IdInlineProcessing.RoiEsfData, true, currentDevice);

                double tempAverage = 0;

                IdInlineProcessing.RoiSharpnessTareData = new double[IdInlineProcessing.NumberOfIdRois][];

                // Averages each of the first SampleSize / 2 sharpness points over all images, per
                // ROI, so every RoiSharpnessData[i][roi] row must have at least that many entries.
                // Example: values 10, 12 and 14 at one point across three images give 36 / 3 = 12.
                for (int roiNumber = 0; roiNumber < IdInlineProcessing.NumberOfIdRois; roiNumber++)
                {
                    IdInlineProcessing.RoiSharpnessTareData[roiNumber] = new double[IdInlineProcessing.SampleSize / 2];

                    for (int j = 0; j < IdInlineProcessing.SampleSize / 2; j++)
                    {
                        for (int i = 0; i < numberOfImages; i++)
                        {
                            tempAverage += IdInlineProcessing.RoiSharpnessData[i][roiNumber][j];
                        }

                        IdInlineProcessing.RoiSharpnessTareData[roiNumber][j] = tempAverage / numberOfImages;
                        // Cleared after each point so the next point starts from zero.
                        tempAverage = 0;
                    }
                }

                // Starts at zero for every ROI and first accumulates the mean of each image's ROI
                // values.
                IdInlineProcessing.RoiTransmissionTareData = new double[IdInlineProcessing.NumberOfTransRois];

                for (int imageIndex = 0; imageIndex < numberOfImages; imageIndex++)
                {
                    for (int transRoiIndex = 0; transRoiIndex < IdInlineProcessing.NumberOfTransRois; transRoiIndex++)
                    {
                        // Any exception from a missing or empty row is swallowed, so that image
                        // adds nothing for the ROI while the divisor below still counts it.
                        try
                        {
                            IdInlineProcessing.RoiTransmissionTareData[transRoiIndex] += IdInlineProcessing.RoiTransmissionTempData[imageIndex][transRoiIndex].Average(); //Summing up all captured images.
                        }
                        catch
                        {
                        }
                    }
                }

                for (int transRoiIndex = 0; transRoiIndex < IdInlineProcessing.NumberOfTransRois; transRoiIndex++)
                {
                    // Mean over images, minus the device dark value, per unit of integration time.
                    // Example: sums of 3000 over three images give 1000; with DarkValue 100 and
                    // CameraIntegrationTime "10" the tare is (1000 − 100) / 10 = 90. double.Parse
                    // uses the current culture and throws if the string is not a number.
                    IdInlineProcessing.RoiTransmissionTareData[transRoiIndex] = (IdInlineProcessing.RoiTransmissionTareData[transRoiIndex] / numberOfImages - currentDevice.DarkValue) / double.Parse(IdInlineProcessing.CameraIntegrationTime); //Averaging out the added values.
                }

                // The offset is accumulated in a local array and written to the shared
                // RoiWavinessTareOffset only once it has been averaged.
                double[] tempWavinessTareOffset = new double[IdInlineProcessing.NumberOfIdRois];
                IdInlineProcessing.RoiWavinessTareOffset = new double[IdInlineProcessing.NumberOfIdRois];
                IdInlineProcessing.RoiWavinessTareData = new double[IdInlineProcessing.NumberOfIdRois][];

                for (int imageIndex = 0; imageIndex < numberOfImages; imageIndex++)
                {
                    for (int roiNumber = 0; roiNumber < IdInlineProcessing.NumberOfIdRois; roiNumber++)
                    {
                        // Each ROI's tare array is allocated on the first image with that image's
                        // length, so at least one image is needed, and later images must not have
                        // longer waviness arrays or the summing loop runs past the end.
                        if (imageIndex == 0)
                        {
                            IdInlineProcessing.RoiWavinessTareData[roiNumber] = new double[IdInlineProcessing.RoiWavinessTempData[imageIndex][roiNumber].Length];
                        }

                        if (imageIndex != 0)
                        {
                            // The offset adds up how much the waviness standard deviation
                            // changes from each image to the one before it. Image 0 has no
                            // predecessor, so it adds nothing.
                            tempWavinessTareOffset[roiNumber] += Math.Abs(IdInlineCalculations.StdDev(IdInlineProcessing.RoiWavinessTempData[imageIndex][roiNumber]) - IdInlineCalculations.StdDev(IdInlineProcessing.RoiWavinessTempData[imageIndex - 1][roiNumber]));
                        }

                        // Sums the waviness values element by element across images; the division
                        // by numberOfImages happens below.
                        for (int j = 0; j < IdInlineProcessing.RoiWavinessTempData[imageIndex][roiNumber].Length; j++)
                        {
                            IdInlineProcessing.RoiWavinessTareData[roiNumber][j] += IdInlineProcessing.RoiWavinessTempData[imageIndex][roiNumber][j];
                        }
                    }
                }

                // The offset becomes the mean absolute change in standard deviation between
                // consecutive images. Example: deviations 2.0, 2.5 and 2.2 add 0.5 + 0.3 = 0.8,
                // divided by 3 − 1 to give 0.4.
                for (int roiNumber = 0; roiNumber < IdInlineProcessing.NumberOfIdRois; roiNumber++)
                {
                    // With a single image the divisor is zero, which gives NaN or infinity rather
                    // than an exception.
                    tempWavinessTareOffset[roiNumber] = tempWavinessTareOffset[roiNumber] / (numberOfImages - 1);

                    // Turns the element-wise sums into the element-wise mean over all images.
                    for (int j = 0; j < IdInlineProcessing.RoiWavinessTareData[roiNumber].Length; j++)
                    {
                        IdInlineProcessing.RoiWavinessTareData[roiNumber][j] = IdInlineProcessing.RoiWavinessTareData[roiNumber][j] / numberOfImages;
                    }

                    IdInlineProcessing.RoiWavinessTareOffset[roiNumber] = tempWavinessTareOffset[roiNumber];
                }

            });
        }

        /// <summary>
        /// Takes a single measurement using the ID-TX
        /// </summary>
        /// <param name="align">Wheter to check for instrument alignment before taking the measurement or not</param>
        /// <param name="expose">Whether to start the autoexposure with the measurement or not. This is not needed if the measurement already follows a recent measurement.</param>
        /// <param name="attachments">Whether to include the raw image as an attachment in the measurement.</param>
        /// <param name="delay">Not used.</param>
        public static async Task<MeasurementComponent> TakeMeasurement(bool align, bool expose, bool attachments,int delay, IdtxDevice device)
        {
            // The ROI table is read below for every ID ROI, where element 2 of each entry decides
            // the group the ROI is averaged into.
            if (device.RoiLocations == null)
            {
                throw new DeviceMeasureException(ErrorCodes.E22NoRoiLocationsSet, "No ROI locations have been set for this device. Please set the ROI locations before taking a measurement.", ExceptionCategory.Validation);
            }

            // Composite result; every value and the optional image are added to Components as
            // child components.
            var measurementComponent = new MeasurementComponent
            {
                Name = "IdInline Result",
                Type = MeasurementTypes.Composite,
                Components = new List<MeasurementComponent>()
            };

            // The group arrays collect sums from the parallel loop and are then divided into
            // means; tempAverages combines the group means with the transmission value.
            var tempAverages = new double[5];
            var averagesHorizontal = new double[4];
            var averagesVertical = new double[4];
            // Guards the group sums, which all parallel iterations update; the counters use
            // Interlocked instead.
            var averagesLock = new object();
            int horzRoiCounter = 0;
            int vertRoiCounter = 0;

            double[] tempSharpnessPercentageArray = new double[IdInlineProcessing.NumberOfIdRois];
            double[] tempClarityPointArray = new double[IdInlineProcessing.NumberOfIdRois];
            double[] tempTransmittanceArray = new double[IdInlineProcessing.NumberOfTransRois];
            double[] tempHazePointArray = new double[IdInlineProcessing.NumberOfIdRois];
            double[] tempWavinessPointArray = new double[IdInlineProcessing.NumberOfIdRois];


            // Shared buffers are cut down to a single image slot because every calculation below
            // uses image index 0.
            IdInlineProcessing.RoiSharpnessData = new double[1][][];
            IdInlineProcessing.RoiSharpnessPercentages = new double[1][];
            IdInlineProcessing.RoiTransmittancePercentages = new double[1][];
            IdInlineProcessing.RoiTransmittanceMeasurementData = new int[1][][];
            IdInlineProcessing.RoiHazePercentages = new double[1][];
            IdInlineProcessing.RoiRawIdPercentages = new double[1][];
            IdInlineProcessing.RoiWavinessMeasurmentData = new double[1][];
            IdInlineProcessing.RoiRawData = new int[IdInlineProcessing.NumberOfIdRois][];
            IdInlineProcessing.RoiEsfData = new double[IdInlineProcessing.NumberOfIdRois][,];
            IdInlineProcessing.RoiMtfData = new double[IdInlineProcessing.NumberOfIdRois][];

            try
            {

                // Exposure and alignment are optional here and, when both run, happen in the same
                // order as in the tare.
                if (expose)
                    await IdInlineProcessing.RunAutoExposure();

                if (align)
                    IdInlineProcessing.AlignInstrument(device);

                var rawImage = IdInlineCommunications.GetImageData();

                var pixels = IdInlineProcessing.Process_the_Image(rawImage.Item1);

                IdInlineCalculations.GatherRoiData(pixels, 0, device);

                IdInlineCalculations.GatherTransmissionData(pixels, 0, device);

                // The calculation calls follow gathering in the order used by the tare, with
                // percentage steps in place of the tare's averaging.
                IdInlineCalculations.CalculateSharpnessAndHazePercentages(0, device);

                IdInlineCalculations.Calculate_Waviness(0, false, device);

                IdInlineCalculations.CalculateTransmissionPercentages(0, device);

                // Iterations run in any order on several threads, so the floating-point sums can
                // differ in their last bits between runs.
                Parallel.For(0, IdInlineProcessing.NumberOfIdRois, roiIndex =>
                {
                    // Type codes 1 and 2 go to the horizontal group and 3 and 4 to the vertical
                    // group; ROIs with any other code count in neither group.
                    if (device.RoiLocations[roiIndex][2] == 1 || device.RoiLocations[roiIndex][2] == 2)
                    {

                        try
                        {
                            lock (averagesLock)
                            {
                                averagesHorizontal[_hazeIndex] += IdInlineProcessing.RoiHazePercentages[0][roiIndex];
                                averagesHorizontal[_sharpnessIndex] += IdInlineProcessing.RoiSharpnessPercentages[0][roiIndex];
                                averagesHorizontal[_clarityIndex] += IdInlineCalculations.Convert_Sharpness_To_Clarity(IdInlineProcessing.RoiSharpnessPercentages[0][roiIndex]);
                                averagesHorizontal[_wavinessIndex] += IdInlineProcessing.RoiWavinessMeasurmentData[0][roiIndex];
                            }
                        }
                        catch (Exception e)
                        {
                            RLog.Error(e, "Error calculating averages for horizontal ROI.");
                        }
                        // The counter is incremented even when the additions above threw, so a
                        // failed ROI still counts in the divisor.
                        Interlocked.Increment(ref horzRoiCounter);
                    }
                    else if (device.RoiLocations[roiIndex][2] == 3 || device.RoiLocations[roiIndex][2] == 4)
                    {

                        try
                        {
                            lock (averagesLock)
                            {
                                averagesVertical[_hazeIndex] += IdInlineProcessing.RoiHazePercentages[0][roiIndex];
                                averagesVertical[_sharpnessIndex] += IdInlineProcessing.RoiSharpnessPercentages[0][roiIndex];
                                averagesVertical[_clarityIndex] += IdInlineCalculations.Convert_Sharpness_To_Clarity(IdInlineProcessing.RoiSharpnessPercentages[0][roiIndex]);
                                averagesVertical[_wavinessIndex] += IdInlineProcessing.RoiWavinessMeasurmentData[0][roiIndex];
                            }
                        }
                        catch (Exception e)
                        {
                            RLog.Error(e, "Error calculating averages for vertical ROI.");
                        }
                        Interlocked.Increment(ref vertRoiCounter);
                    }
                });

                // With a counter of zero the division is 0.0 / 0, which gives NaN for that group
                // rather than an exception.
                for (int i = 0; i < 4; i++)
                {
                    averagesVertical[i] /= vertRoiCounter;
                    averagesHorizontal[i] /= horzRoiCounter;
                }

                // The parallel loop has finished, so the counters are no longer needed.
                vertRoiCounter = 0;
                horzRoiCounter = 0;

                // Transmission is not averaged over ROIs: the reported average is the single value
                // at index 6 of the per-ROI transmission array.
                tempAverages[_transmissionIndex] += IdInlineProcessing.RoiTransmittancePercentages[0][6];

                // The enabled groups are summed and, when both are enabled, halved. Example:
                // horizontal haze 2.0 and vertical haze 3.0 give (2.0 + 3.0) / 2 = 2.5; with one
                // group enabled its mean is used as it is, and with neither the values stay 0.
                if (IdInlineConfiguration.HorizontalRoisEnabled)
                {
                    tempAverages[_hazeIndex] += averagesHorizontal[_hazeIndex];
                    tempAverages[_sharpnessIndex] += averagesHorizontal[_sharpnessIndex];
                    tempAverages[_clarityIndex] += averagesHorizontal[_clarityIndex];
                    tempAverages[_wavinessIndex] += averagesHorizontal[_wavinessIndex];
                }

                if (IdInlineConfiguration.VerticalRoisEnabled)
                {
                    tempAverages[_hazeIndex] += averagesVertical[_hazeIndex];
                    tempAverages[_sharpnessIndex] += averagesVertical[_sharpnessIndex];
                    tempAverages[_clarityIndex] += averagesVertical[_clarityIndex];
                    tempAverages[_wavinessIndex] += averagesVertical[_wavinessIndex];
                }

                if (IdInlineConfiguration.HorizontalRoisEnabled && IdInlineConfiguration.VerticalRoisEnabled)
                {
                    tempAverages[_hazeIndex] /= 2;
                    tempAverages[_sharpnessIndex] /= 2;
                    tempAverages[_clarityIndex] /= 2;
                    tempAverages[_wavinessIndex] /= 2;
                }

                // Only waviness is rounded, to one decimal place; the other averages are reported
                // unrounded.
                tempAverages[_wavinessIndex] = Math.Round(tempAverages[_wavinessIndex], 1);

                tempSharpnessPercentageArray = new double[IdInlineProcessing.NumberOfIdRois];
                tempClarityPointArray = new double[IdInlineProcessing.NumberOfIdRois];
                tempTransmittanceArray = new double[IdInlineProcessing.NumberOfIdRois];
                tempHazePointArray = new double[IdInlineProcessing.NumberOfIdRois];
                tempWavinessPointArray = new double[IdInlineProcessing.NumberOfIdRois];

                // These assignments make the result's per-ROI arrays the very instances held in
                // IdInlineProcessing at this moment, not copies.
                tempSharpnessPercentageArray = IdInlineProcessing.RoiSharpnessPercentages[0];
                tempTransmittanceArray = IdInlineProcessing.RoiTransmittancePercentages[0];
                tempHazePointArray = IdInlineProcessing.RoiHazePercentages[0];
                tempWavinessPointArray = IdInlineProcessing.RoiWavinessMeasurmentData[0];


                // Clarity per ROI is derived from sharpness, one value per ID ROI.
                for (int roiIndex = 0; roiIndex < IdInlineProcessing.NumberOfIdRois; roiIndex++)
                {
                    tempClarityPointArray[roiIndex] += IdInlineCalculations.Convert_Sharpness_To_Clarity(IdInlineProcessing.RoiSharpnessPercentages[0][roiIndex]);
                }


                // The image is attached only when requested, when RawImageBuffer exists and when
                // the crop returns an image; otherwise no image component is added and no error is
                // raised.
                if (attachments)
                {
                    if (IdInlineProcessing.RawImageBuffer != null)
                    {
                        var bitmapImage = IdInlineProcessing.CreateBitmapImageWithCrop(IdInlineProcessing.RawImageBuffer);
                        if (bitmapImage != null)
                        {
                            // convert to png
                            var encoder = new PngBitmapEncoder();
                            // The PNG is encoded into memory and ToArray copies the bytes out
                            // before the stream is disposed.
                            encoder.Frames.Add(BitmapFrame.Create(bitmapImage));
                            using (var ms = new MemoryStream())
                            {
                                encoder.Save(ms);
                                var raw = ms.ToArray();

                                // Added before the values, so when present the image is the first
                                // child component.
                                measurementComponent.Components.Add(new MeasurementComponent
                                {
                                    Name = "image.id",
                                    Type = MeasurementTypes.File,
                                    Data = new FileBinaryData
                                    {
                                        BinaryData = raw,
                                        MimeType = "image/png",
                                        FileIdentifier = "image"
                                    }
                                });
                            }
                        }
                    }

                }

                // Components follow a fixed order of haze, sharpness, clarity, waviness and
                // transmission, each as a scalar named with ":avg" followed by a per-ROI array
                // named with "roi.rect.id.".
                measurementComponent.Components.Add(new MeasurementComponent
                {
                    Name = "haze.id:avg",
                    Type = MeasurementTypes.Number,
                    Data = new SingleMeasurementData
                    {
                        Value = tempAverages[_hazeIndex]
                    }
                });
                // Unlike the scalar averages, the per-ROI arrays are stored directly in Value as
                // whole double arrays.
                measurementComponent.Components.Add(new MeasurementComponent
                {
                    Name = "roi.rect.id.haze",
                    Type = MeasurementTypes.NumberWithUnit,
                    Data = new SingleMeasurementData
                    {
                        Value = tempHazePointArray
                    }
                });

                measurementComponent.Components.Add(new MeasurementComponent
                {
                    Name = "sharpness.id:avg",
                    Type = MeasurementTypes.Number,
                    Data = new SingleMeasurementData
                    {
                        Value = tempAverages[_sharpnessIndex]
                    }
                });
                measurementComponent.Components.Add(new MeasurementComponent
                {
                    Name = "roi.rect.id.sharpness",
                    Type = MeasurementTypes.NumberWithUnit,
                    Data = new SingleMeasurementData
                    {
                        Value = tempSharpnessPercentageArray
                    }
                });

                // The clarity average is the group mean of clarity converted from each ROI's
                // sharpness, not a conversion of the averaged sharpness.
                measurementComponent.Components.Add(new MeasurementComponent
                {
                    Name = "clarity.id:avg",
                    Type = MeasurementTypes.Number,
                    Data = new SingleMeasurementData
                    {
                        Value = tempAverages[_clarityIndex]
                    }
                });
                measurementComponent.Components.Add(new MeasurementComponent
                {
                    Name = "roi.rect.id.clarity",
                    Type = MeasurementTypes.NumberWithUnit,
                    Data = new SingleMeasurementData
                    {
                        Value = tempClarityPointArray
                    }
                });

                // This is the value rounded to one decimal place, while the per-ROI waviness array
                // below keeps its unrounded values.
                measurementComponent.Components.Add(new MeasurementComponent
                {
                    Name = "waviness.id:avg",
                    Type = MeasurementTypes.Number,
                    Data = new SingleMeasurementData
                    {
                        Value = tempAverages[_wavinessIndex]
                    }
                });
                measurementComponent.Components.Add(new MeasurementComponent
                {
                    Name = "roi.rect.id.waviness",
                    Type = MeasurementTypes.NumberWithUnit,
                    Data = new SingleMeasurementData
                    {
                        Value = tempWavinessPointArray
                    }
                });

                // This is the single value at index 6 of the transmission array, not the mean of
                // the per-ROI array added next.
                measurementComponent.Components.Add(new MeasurementComponent
                {
                    Name = "transmission.id:avg",
                    Type = MeasurementTypes.Number,
                    Data = new SingleMeasurementData
                    {
                        Value = tempAverages[_transmissionIndex]
                    }
                });
                measurementComponent.Components.Add(new MeasurementComponent
                {
                    Name = "roi.rect.id.transmission",
                    Type = MeasurementTypes.NumberWithUnit,
                    Data = new SingleMeasurementData
                    {
                        Value = tempTransmittanceArray
                    }
                });
            }
            catch (Exception e)
            {
                RLog.Error(e, "Error taking measurement.");
                // On failure the exception is logged and passed on to the caller, so no partial
                // list of components is returned.
                tempAverages = new double[5];
                averagesHorizontal = new double[4];
                averagesVertical = new double[4];

                vertRoiCounter = 0;
                horzRoiCounter = 0;

                // A bare throw keeps the original exception and stack trace.
                throw;
            }

            // Reached only when every step succeeded, so the returned component always holds the
            // full set of value components.
            return measurementComponent;
        }
        #endregion
    }
}
