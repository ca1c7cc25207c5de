using System;

namespace torneTec.RealTimeTesting.RealTimeTestManager.Core
{
    /// <summary>
    /// Specifies the event arguments of a UCOM_SERVER_Event.
    /// </summary>
    public class UCOMServerEventArgs : EventArgs
    {
        private UCOMEventType ucomEventType;
        private object ucomEventArgs;

        /// <summary>
        /// Constructs a new UCOMServerEventArgs given the specified type and event argument.
        /// </summary>
        /// <param name="ucomEventType">The type of the event.</param>
        /// <param name="ucomEventArgs">The event argument object.</param>
        public UCOMServerEventArgs(UCOMEventType ucomEventType, object ucomEventArgs)
        {
            // Only these eight event types are accepted, and any other UCOMEventType throws
            // ArgumentOutOfRangeException. The argument object is not checked and may be null.
            if (ucomEventType != UCOMEventType.Sequences_OnCreate &&
                ucomEventType != UCOMEventType.Sequences_OnError &&
                ucomEventType != UCOMEventType.Sequences_OnRemove &&
                ucomEventType != UCOMEventType.Sequences_OnResetTestEngine &&
                ucomEventType != UCOMEventType.Sequences_OnStateChanged &&
                ucomEventType != UCOMEventType.Sequences_OnWrite &&
                ucomEventType != UCOMEventType.Sequence_OnHostCall &&
                ucomEventType != UCOMEventType.Variables_OnAdd)
                throw new ArgumentOutOfRangeException("ucomEventType");

            this.ucomEventType = ucomEventType;
            this.ucomEventArgs = ucomEventArgs;
        }

        #region Properties

        /// <summary>
        /// Gets the event type.
        /// </summary>
        public UCOMEventType EventType
        {
            get { return this.ucomEventType; }
        }

        /// <summary>
        /// Gets the event argument object.
        /// </summary>
        public object UCOMEventArgs
        {
            get { return this.ucomEventArgs; }
        }

        #endregion
    }
}
