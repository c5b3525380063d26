/*
 * Device exception for measurement failures that forwards to the DeviceException constructors. The
 * message-only constructor passes an empty code, so its message stays unprefixed, ErrorCode is
 * empty and the category is always Measurement.
 */
namespace Jalsavo.Sdk.Devices.Business.Errors
{
    public class DeviceMeasureException : DeviceException
    {
        /// <summary>
        /// Carries only a message and no error code, as ExceptionHelper.ThrowIfNull creates it.
        /// </summary>
        public DeviceMeasureException(string message) : base(string.Empty, message, ExceptionCategory.Measurement) { }

        /// <summary>
        /// Here, unlike the message-only constructor, the caller chooses the category, and the code
        /// alone becomes the message.
        /// </summary>
        public DeviceMeasureException(string errorCode, ExceptionCategory category) : base(errorCode, category) { }

        public DeviceMeasureException(string errorCode, string message, ExceptionCategory category) : base(errorCode, message, category) { }

        public DeviceMeasureException(Enum errorCode, string message, ExceptionCategory category) : base(errorCode, message, category) { }

        /// <summary>
        /// The prefix is dropped when the code is null or empty, and innerException is kept as the
        /// cause.
        /// </summary>
        public DeviceMeasureException(string errorCode, string message, Exception innerException, ExceptionCategory category) : base(errorCode, message, innerException, category) { }

        public DeviceMeasureException(Enum errorCode, string message, Exception innerException, ExceptionCategory category) : base(errorCode, message, innerException, category) { }
    }
}
