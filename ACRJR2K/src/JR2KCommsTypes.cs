/*
 * Event argument types for the comms layer. One carries a message with header, resourced texts and
 * a type. The other carries an exception.
 */
using System;

namespace ACR.JR2K {
	public class JR2KCommsMemoArgs : EventArgs {
		/// <summary>
		/// Every shorter constructor chains to the five-argument one. It defaults the header to
		/// "JR2KComms", copies each text into its resourced slot and uses UnmarkedInfo. For
		/// example, passing only "x" sets Msg and MsgResourced to "x".
		/// </summary>
		public JR2KCommsMemoArgs() : this("JR2KComms", "JR2KComms", "", "", EJR2KCommsMessageTypes.UnmarkedInfo ) {}
		public JR2KCommsMemoArgs(string aa_Msg) : this("JR2KComms", "JR2KComms", aa_Msg, aa_Msg, EJR2KCommsMessageTypes.UnmarkedInfo ) {}
		public JR2KCommsMemoArgs(string aa_Msg, EJR2KCommsMessageTypes aa_MsgType) : this("JR2KComms", "JR2KComms", aa_Msg, aa_Msg, aa_MsgType) { }
		public JR2KCommsMemoArgs(string aa_MsgHeader, string aa_Msg, EJR2KCommsMessageTypes aa_MsgType) : this(aa_MsgHeader,aa_MsgHeader,aa_Msg,aa_Msg,aa_MsgType) { }
		public JR2KCommsMemoArgs(string aa_MsgHeader, string aa_MsgHeaderResourced, string aa_Msg, string aa_MsgResourced, EJR2KCommsMessageTypes aa_MsgType) {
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
		public EJR2KCommsMessageTypes MsgType { get; set; }
	}

	public class JR2KCommsErrorArgs : EventArgs {
		/// <summary>
		/// This form leaves MsgError null.
		/// </summary>
		public JR2KCommsErrorArgs(){}
		public JR2KCommsErrorArgs(Exception aa_MsgError) {MsgError = aa_MsgError;}
		public Exception MsgError { get; set; }
	}
}
