using System;
using System.Collections.Generic;

namespace ACR.JR2K
{
    /// <summary>
    /// Event types posted between the views and view models. 0 to 9 follow EJR2KCommsMessageTypes
    /// number for number (memos are cast across), and every other type stays above 9.
    /// </summary>
    public enum ACREventTypes
    {
        Statusmsg = 0,
        DiagnosticMsg,
        ExtraMsg,
        UnloggedMsg,
        UnmarkedInfoMsg,
        MarkedInfoMsg,
        ConfirmedMsg,
        UnconfirmedMsg,
        WarningMsg,
        ErrorMsg,
        SelectedGraphChanged,
        LoggerDetected,
        LoggerDetectionLost,
        LoggerCleared,
        LoadFromLoggerSaveAsDLF,
        LoadFile,
        GraphRendered,
        SizeChanged,
        UnitsChanged,
        TimeChanged,
        RTRefreshChanged,
        RTPoints2GraphChanged,
        ShowAdvanced,
        ShowWizard,
        AutoHideChanged,
        HideLegendChanged,
        LoggerPanelChanged
    }

    /// <summary>
    /// Memo types; numbered as EJR2KCommsMessageTypes, since comms memos are cast across.
    /// </summary>
    public enum EMediatedMessageTypes
    {
        Status = 0,
        Diagnostic, Extra,
        Unlogged,
        UnmarkedInfo, MarkedInfo, Confirmed, Unconfirmed,
        Warning,
        Error,
        Success = Confirmed
    }

    public enum EMediatedCallbackTypes
    {
        SendMemo,
        SendError,
        SendClearLogger,
        SendBackupLogger
    }

    /// <summary>
    /// Memo data. The shorter constructors set the header to "JR2K" and the type to UnmarkedInfo,
    /// and copy the plain text into the Resourced fields.
    /// </summary>
    public class MemoArgs : EventArgs
    {
        public MemoArgs(string aa_Msg) : this("JR2K", "JR2K", aa_Msg, aa_Msg, EMediatedMessageTypes.UnmarkedInfo) { }
        public MemoArgs(string aa_Msg, EMediatedMessageTypes aa_MsgType) : this("JR2K", "JR2K", aa_Msg, aa_Msg, aa_MsgType) { }
        public MemoArgs(string aa_MsgHeader, string aa_Msg, EMediatedMessageTypes aa_MsgType) : this(aa_MsgHeader, aa_MsgHeader, aa_Msg, aa_Msg, aa_MsgType) { }
        public MemoArgs(string aa_MsgHeader, string aa_MsgHeaderResourced, string aa_Msg, string aa_MsgResourced, EMediatedMessageTypes aa_MsgType)
        {
            MsgHeader = aa_MsgHeader;
            MsgHeaderResourced = aa_MsgHeaderResourced;
            Msg = aa_Msg;
            MsgResourced = aa_MsgResourced;
            MsgType = aa_MsgType;
        }

        public string MsgHeader { get; set; }
        public string MsgHeaderResourced { get; set; }
        public string Msg { get; set; }
        public string MsgResourced { get; set; }
        public EMediatedMessageTypes MsgType { get; set; }
    }

    public class ErrorArgs : EventArgs
    {
        public ErrorArgs(Exception aa_MsgError) { MsgError = aa_MsgError; }
        public Exception MsgError { get; set; }
    }

    /// <summary>
    /// Hands a message to every callback registered for its type, synchronously on the caller's
    /// thread.
    /// </summary>
    public sealed class Mediator
    {
        public static readonly Mediator Instance = new Mediator();

        private readonly Dictionary<EMediatedCallbackTypes, List<Action<object>>> _callbacks = new Dictionary<EMediatedCallbackTypes, List<Action<object>>>();

        private Mediator() { }

        public void Register(Action<object> callback, EMediatedCallbackTypes message)
        {
            lock (_callbacks)
            {
                if (!_callbacks.ContainsKey(message)) _callbacks[message] = new List<Action<object>>();
                _callbacks[message].Add(callback);
            }
        }

        public void NotifyColleagues(EMediatedCallbackTypes message, object args)
        {
            Action<object>[] callbacks;
            lock (_callbacks)
            {
                if (!_callbacks.ContainsKey(message)) return;
                callbacks = _callbacks[message].ToArray();
            }
            foreach (Action<object> callback in callbacks)
            {
                callback(args);
            }
        }
    }
}
