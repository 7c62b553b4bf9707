using System;
using System.Diagnostics;

namespace ACR.JR2K
{
    /// <summary>
    /// used to speed up the move track events that really clog up the thread.
    /// </summary>
    public class ACREventArgs : EventArgs
    {

        /// <summary>
        /// type of the event so that can select the event and so actions on it.
        /// </summary>
        public ACREventTypes EventType;
        public object EventData;

        public ACREventArgs(ACREventTypes t)
        {
            EventType = t;
        }

        public ACREventArgs(ACREventTypes t, object v)
        {
            EventType = t;
            EventData = v;
        }

        public ACREventArgs()
        {
        }

        /// <summary>
        /// Line of the outermost frame ex passed through, or 0 without symbol line info; ex must
        /// have been thrown so its trace has frames.
        /// </summary>
        public static int getErrLine(Exception ex)
        {
            StackTrace st = new StackTrace(ex, true);
            return st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
        }

    }
}
