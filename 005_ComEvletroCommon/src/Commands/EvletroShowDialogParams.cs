/*
 * Carries a dialog's title, message, two button labels, and a callback for each button; unset
 * fields stay null.
 */
using System;

namespace Com.Evletro.Common.Commands {
	/// <summary>
	/// return params for EvletroCommands.ShowDialog
	/// </summary>
    public class EvletroShowDialogParams {
		public String Title;
		public String Message;
		public String Accept;
		public String Cancel;
		public Action AcceptAction;
		public Action CancelAction;
    }
}
