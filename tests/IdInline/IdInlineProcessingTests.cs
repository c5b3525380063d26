using Jalsavo.Sdk.Devices.Business.Errors;
using Jalsavo.Sdk.Devices.Id.Business;
using Xunit;

namespace Jalsavo.ElementsHub.Tests.IdInline;

/// <summary>
/// The IdInline camera path's own image rules on synthetic frames (no camera, no WPF): unpacking a frame,
/// cutting the transmission areas, the sharpness and ASTM haze of an edge against its tare, and a missing frame.
/// </summary>
public class IdInlineProcessingTests
{
    [Fact]
    public void Process_the_Image_ReadsLittleEndianPixelsOfTheCameraDepth()
    {
        // These settings are static and shared by every test, so each test sets the ones it reads.
        IdInlineProcessing.CameraBytesPerPixel = 2;

        var pixels = IdInlineProcessing.Process_the_Image([0x34, 0x12, 0xFF, 0x0F]);

        // Two bytes per pixel, low byte first: 0x34, 0x12 gives 0x1234.
        Assert.Equal([0x1234, 0x0FFF], pixels);
    }

    [Fact]
    public void GatherTransmissionData_FullAreaRoiHoldsExactlyTheMeasurementArea()
    {
        // Each pixel's value is its index, so row y, column x holds y * 20 + x; the 200 values
        // make 10 rows.
        IdInlineProcessing.CameraWidth = 20;
        IdInlineProcessing.TransRoiSize = 2;
        IdInlineProcessing.RoiTransmittanceMeasurementData = new int[1][][];
        var device = new IdtxDevice
        {
            TransmissionRoiLocations = Enumerable.Range(0, 7).Select(_ => new[] { 0, 0 }).ToArray(),
            MeasurementAreaSizeData = [3, 4, 5, 2] // x, y, width, height
        };

        IdInlineCalculations.GatherTransmissionData(Enumerable.Range(0, 200).ToArray(), 0, device);

        // Slot 6 is the measurement area x 3, y 4, width 5, height 2: rows 4 and 5 from column 3,
        // starting at 4 * 20 + 3 = 83 and 5 * 20 + 3 = 103.
        Assert.Equal([83, 84, 85, 86, 87, 103, 104, 105, 106, 107], IdInlineProcessing.RoiTransmittanceMeasurementData[0][6]);
        // A 2-pixel ROI at (0, 0) takes 0, 1 and the same columns one row down, 20, 21.
        Assert.Equal([0, 1, 20, 21], IdInlineProcessing.RoiTransmittanceMeasurementData[0][0]);
    }

    [Fact]
    public void GatherRoiData_KeepsEachFramesMtfAndSetsWavinessOutliersToTheMean()
    {
        const int width = 128, height = 8;
        IdInlineProcessing.CameraWidth = IdInlineProcessing.RoiWidth = IdInlineProcessing.SampleSize = width;
        IdInlineProcessing.RoiHeight = height;
        IdInlineProcessing.RoiRawData = new int[7][];
        IdInlineProcessing.RoiEsfData = new double[7][,];
        IdInlineProcessing.RoiMtfData = new double[7][];
        IdInlineProcessing.RoiSharpnessData = new double[2][][];
        var device = new IdtxDevice { RoiLocations = Enumerable.Range(0, 7).Select(_ => new[] { 0, 0, 1 }).ToArray() };
        // Rows 6 and 7 have their edge 80 pixels to the right of the others: both are waviness outliers.
        int[] Frame(int edge) => Enumerable.Range(0, width * height)
            .Select(i => i % width >= edge + (i / width >= 6 ? 80 : 0) ? 1000 : 100).ToArray();

        IdInlineCalculations.GatherRoiData(Frame(25), 0, device);
        var firstMtf = IdInlineProcessing.RoiMtfData[0];
        var positions = IdInlineProcessing.RoiPosMaxData[0];
        IdInlineCalculations.GatherRoiData(Frame(30), 1, device);

        // Each gather makes a new MTF array and the sharpness store keeps a reference to it per
        // frame, so frame 1 does not overwrite frame 0.
        Assert.Same(firstMtf, IdInlineProcessing.RoiSharpnessData[0][0]);
        Assert.NotSame(firstMtf, IdInlineProcessing.RoiSharpnessData[1][0]);
        Assert.Equal(positions[6], positions[7]);
        // The edge is found at 24 in rows 0 to 5 and at 104 in rows 6 and 7; the outliers take the
        // mean of all eight rows, outliers included: (6 * 24 + 2 * 104) / 8 = 44.
        Assert.Equal((6 * 24 + 2 * 104) / 8.0, positions[7], 6);
    }

    private const int EdgeWidth = 64, EdgeHeight = 16;

    private static IdtxDevice EdgeDevice(double[][] astmCorrectionPoints) => new()
    {
        PixelsPerMm = 40,
        AstmCorrectionPoints = astmCorrectionPoints,
        RoiLocations = Enumerable.Range(0, 7).Select(_ => new[] { 0, 0, 1 }).ToArray()
    };

    /// <summary>
    /// Gathers and rates one frame with an edge blurred over the given number of pixels; the first frame
    /// after the sharpness tare is cleared becomes the tare.
    /// </summary>
    private static void MeasureEdge(int blur, IdtxDevice device)
    {
        IdInlineProcessing.CameraWidth = IdInlineProcessing.RoiWidth = IdInlineProcessing.SampleSize = EdgeWidth;
        IdInlineProcessing.RoiHeight = EdgeHeight;
        IdInlineProcessing.RoiRawData = new int[7][];
        IdInlineProcessing.RoiEsfData = new double[7][,];
        IdInlineProcessing.RoiMtfData = new double[7][];
        IdInlineProcessing.RoiSharpnessData = new double[1][][];
        IdInlineProcessing.RoiSharpnessPercentages = new double[1][];
        IdInlineProcessing.RoiHazePercentages = new double[1][];
        IdInlineProcessing.RoiRawIdPercentages = new double[1][];
        IdInlineCalculations.GatherRoiData(Enumerable.Range(0, EdgeWidth * EdgeHeight)
            .Select(i => Math.Clamp(100 + (i % EdgeWidth - (EdgeWidth - blur) / 2) * 900 / Math.Max(blur, 1), 100, 1000)).ToArray(), 0, device);
        if (IdInlineProcessing.RoiSharpnessTareData == null)
        {
            // The tare holds the same MTF array, not a copy; its haze is computed once with the
            // tare flag set.
            IdInlineProcessing.RoiSharpnessTareData = IdInlineProcessing.RoiMtfData;
            IdInlineCalculations.CalculateHaze(IdInlineProcessing.RoiEsfData, true, device);
        }

        IdInlineCalculations.CalculateSharpnessAndHazePercentages(0, device);
    }

    [Fact]
    public void Sharpness_IsFullForTheTaredEdgeAndLowerForABlurredOne()
    {
        // AstmEnabled is static and carries over between tests, so each haze test sets it.
        IdInlineConfiguration.AstmEnabled = false;
        var device = EdgeDevice([]);

        IdInlineProcessing.RoiSharpnessTareData = null;
        MeasureEdge(1, device);

        // The tared edge measured again rates 100% against itself.
        MeasureEdge(1, device);
        Assert.All(IdInlineProcessing.RoiSharpnessPercentages[0], sharpness => Assert.Equal(100, sharpness, 6));
        MeasureEdge(16, device);
        Assert.All(IdInlineProcessing.RoiSharpnessPercentages[0], sharpness => Assert.InRange(sharpness, 1, 90));
    }

    [Fact]
    public void AstmHaze_AboveEveryCorrectionPointIsExtrapolatedFromTheLastSegment()
    {
        IdInlineConfiguration.AstmEnabled = true;
        // Points pair a corrected value with a raw value; the last segment, (10, 20) to (30, 50),
        // has slope 20 / 30, so a raw 80 gives 10 + 60 * 2 / 3 = 50.
        var device = EdgeDevice([[0, 0], [10, 20], [30, 50]]);

        IdInlineProcessing.RoiSharpnessTareData = null;
        MeasureEdge(1, device);
        // A blur across the whole 64-pixel row gives a raw value above 50, past the last point,
        // where only extrapolation applies.
        MeasureEdge(64, device);

        var raw = IdInlineProcessing.RoiRawIdPercentages[0][0];
        Assert.InRange(raw, 50.1, 100);
        Assert.Equal(10 + (raw - 20) * 2 / 3, IdInlineProcessing.RoiHazePercentages[0][0], 6);
    }

    [Fact]
    public void MissingFrame_FailsTheRoiGatheringInsteadOfGivingPartialData()
    {
        // No camera is open here: the grab is handled and gives an empty frame.
        Assert.Empty(IdInlineCommunications.GetImageData().Item1);
        var device = new IdtxDevice
        {
            RoiLocations = Enumerable.Range(0, 7).Select(_ => new[] { 0, 0, 1 }).ToArray(),
            TransmissionRoiLocations = Enumerable.Range(0, 7).Select(_ => new[] { 0, 0 }).ToArray(),
            MeasurementAreaSizeData = [0, 0, 2, 2]
        };
        IdInlineProcessing.RoiRawData = new int[7][];
        IdInlineProcessing.RoiEsfData = new double[7][,];
        IdInlineProcessing.RoiMtfData = new double[7][];
        IdInlineProcessing.RoiSharpnessData = new double[1][][];
        IdInlineProcessing.RoiTransmittanceMeasurementData = new int[1][][];

        // An empty frame throws E23 in both gatherers rather than filling part of the ROI data.
        Assert.Equal("E23", Assert.Throws<DeviceMeasureException>(() => IdInlineCalculations.GatherRoiData([], 0, device)).ErrorCode);
        Assert.Equal("E23", Assert.Throws<DeviceMeasureException>(() => IdInlineCalculations.GatherTransmissionData([], 0, device)).ErrorCode);
    }

    [Fact]
    public void LinearizationPoint_ReportsChangesUnderThePropertyNames()
    {
        var point = new LinearizationPoint();
        var names = new List<string?>();
        point.PropertyChanged += (_, e) => names.Add(e.PropertyName);

        point.AstmValue = "0.62";
        point.RawIdValue = "0.77";

        Assert.Equal([nameof(LinearizationPoint.AstmValue), nameof(LinearizationPoint.RawIdValue)], names);
    }
}
