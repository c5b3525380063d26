/*
 * Plain value holder for one edge-detection pass: the Derivitives lists, named ROI corner and
 * centre coordinates, and a success flag with the exception behind a failure.
 */
using System;
using System.Collections.Generic;

namespace Jalsavo.Sdk.Devices.Id.Business
{
    /// <summary>
    /// As a struct, assigning it copies the fields, but the three lists are references, so every
    /// copy shares the same list objects.
    /// </summary>
    public struct EdgeDetectionResult
    {
        /// <summary>
        /// A default instance leaves all three lists null.
        /// </summary>
        public List<byte> Derivitives;
        public List<int> XDerivitives;
        public List<int> YDerivitives;
        public Coordinate RoiTTopLeft;
        public Coordinate RoiTTopRight;
        public Coordinate RoiTBottomLeft;
        public Coordinate RoiTBottomRight;
        public Coordinate RoiH1Center;
        public Coordinate RoiH2Center;
        public Coordinate RoiH3Center;
        public Coordinate RoiH4Center;
        public Coordinate RoiH5Center;
        public Coordinate RoiH6Center;
        public Coordinate RoiH7Center;
        public Coordinate RoiT0Center;
        public Coordinate RoiT1Center;
        public Coordinate RoiT2Center;
        public Coordinate RoiT3Center;
        public Coordinate RoiT4Center;
        public Coordinate RoiT5Center;
        public Coordinate RoiT6Center;
        public bool Success;
        public Exception ErrorReport;
    }

}
