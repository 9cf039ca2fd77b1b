using ZALLENIX.MelnoFen.Threading.EventArguments;
using ZALLENIX.MelnoFen.EventArguments;
using System;

namespace ZALLENIX.MelnoFen.Threading
{
    /// <summary>
    /// Types of logging
    /// </summary>
    public enum ELogLevels
    {
        /// <summary>
        /// The values rise with detail, so a level can be compared numerically against a threshold;
        /// None at zero is also the default of the enum.
        /// </summary>
        None = 0,
        Warning = 1,
        Info = 2,
        Debug = 3
    }

    /// <summary>
    /// This interface provides actions about event handling
    /// </summary>
    public interface IActionNotification
    {
        /// <summary>
        /// The action has been started
        /// </summary>
        /// <param name="sender"> This could be the socket server or the client </param>
        /// <param name="arg"> Can be transaction object</param>
        void ActionStarted(object sender, ActionEventArgs arg);

        /// <summary>
        /// Started and Finished are meant as a pair for one action, with ActionNotify carrying any
        /// data in between.
        /// </summary>
        void ActionFinished(object sender, ExecutionCompletedEventArgs arg);

        /// <summary>
        /// It transfers the data in the Argument
        /// </summary>
        void ActionNotify(object sender, ActionNotifyEventArgs arg);

        /// <summary>
        /// It is the logger method
        /// </summary>
        void Log(string message, ELogLevels level = ELogLevels.Debug);

        /// <summary>
        /// Exception handling
        /// </summary>
        void Error(object sender, ErrorEventArgs arg);

        /// <summary>
        /// Sets another notification object as the listener of this one, so notifications can be
        /// chained or forwarded.
        /// </summary>
        void SetListener(IActionNotification listenerIn);
    }
}
