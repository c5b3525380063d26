namespace Jalsavo.Sdk.Devices.Id.Business
{
    /// <summary>
    /// Represents the <see cref="Coordinate"/> struct.
    /// </summary>
    public struct Coordinate
    {
        /// <summary>
        /// Gets or sets the x coordinate.
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// Gets or sets the y coordinate.
        /// </summary>
        public double Y { get; set; }
    }
}
