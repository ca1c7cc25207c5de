using System;

namespace torneTec.RealTimeTesting.RealTimeTestManager.Core
{
    /// <summary>
    /// This exception is raised by the RTTM Core to indicate a problem, e.g. if a non existent varaible ist accessed.
    /// </summary>
    public class RealTimeTestManagerCoreException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RealTimeTestManagerCoreException"/> class.
        /// </summary>
        public RealTimeTestManagerCoreException()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="RealTimeTestManagerCoreException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public RealTimeTestManagerCoreException(string message)
            : base(message)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="RealTimeTestManagerCoreException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="inner">The exception that is the cause of the current exception.</param>
        public RealTimeTestManagerCoreException(string message, Exception inner)
            : base(message, inner)
        { }
    }
}
