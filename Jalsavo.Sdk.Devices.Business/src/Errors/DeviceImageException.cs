/*
 * Device exception for image operations. Each constructor forwards unchanged to the matching
 * DeviceException constructor, so the message and ErrorCode follow the base rules.
 */
namespace Jalsavo.Sdk.Devices.Business.Errors
{
    public class DeviceImageException : DeviceException
    {
        /// <summary>
        /// The code is also used as the exception message.
        /// </summary>
        public DeviceImageException(string errorCode, ExceptionCategory category) : base(errorCode, category) { }

        public DeviceImageException(string errorCode, string message, ExceptionCategory category) : base(errorCode, message, category) { }

        /// <summary>
        /// The base constructor turns the enum into the stored code string and always uses it as
        /// the message prefix.
        /// </summary>
        public DeviceImageException(Enum errorCode, string message, ExceptionCategory category) : base(errorCode, message, category) { }

        public DeviceImageException(string errorCode, string message, Exception innerException, ExceptionCategory category) : base(errorCode, message, innerException, category) { }

        public DeviceImageException(Enum errorCode, string message, Exception innerException, ExceptionCategory category) : base(errorCode, message, innerException, category) { }
    }
}
