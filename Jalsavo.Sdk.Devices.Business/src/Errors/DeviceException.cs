/*
 * Base for device SDK exceptions, carrying an ErrorCode string and an ExceptionCategory beside the
 * message. String-code constructors prefix the message with the code and ": " unless the code is
 * null or empty. Enum-code constructors always prefix it with the string returned by
 * ExtractErrorNumber and store that same string as ErrorCode.
 */
using Jalsavo.SeltaVex.Helpers;

namespace Jalsavo.Sdk.Devices.Business.Errors
{
    public abstract class DeviceException : ApplicationException
    {
        public string ErrorCode { get; init; }

        public ExceptionCategory Category { get; init; }

        /// <summary>
        /// The code alone becomes the message.
        /// </summary>
        protected DeviceException(string errorCode, ExceptionCategory category) : base(errorCode)
        {
            this.ErrorCode = errorCode;
            this.Category = category;
        }

        /// <summary>
        /// Code "X1" with message "Lost link" gives "X1: Lost link". An empty or null code gives
        /// "Lost link", and ErrorCode keeps the empty or null value.
        /// </summary>
        protected DeviceException(string errorCode, string message, ExceptionCategory category) : base(String.IsNullOrEmpty(errorCode) ? message : errorCode + ": " + message)
        {
            this.ErrorCode = errorCode;
            this.Category = category;
        }

        protected DeviceException(Enum errorCode, string message, ExceptionCategory category) : base(errorCode.ExtractErrorNumber() + ": " + message)
        {
            this.ErrorCode = errorCode.ExtractErrorNumber();
            this.Category = category;
        }

        /// <summary>
        /// Uses the same message rule as above, keeping innerException as the cause.
        /// </summary>
        protected DeviceException(string errorCode, string message, Exception innerException, ExceptionCategory category) : base(String.IsNullOrEmpty(errorCode) ? message : errorCode + ": " + message, innerException)
        {
            this.ErrorCode = errorCode;
            this.Category = category;
        }

        protected DeviceException(Enum errorCode, string message, Exception innerException, ExceptionCategory category) : base(errorCode.ExtractErrorNumber() + ": " + message, innerException)
        {
            this.ErrorCode = errorCode.ExtractErrorNumber();
            this.Category = category;
        }
    }
}
