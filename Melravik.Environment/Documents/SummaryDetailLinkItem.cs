/*
 * Extends a summary detail item, keeping its heading and text, with a required command and an
 * optional parameter to hand that command.
 */
using System;
using System.Windows.Input;

namespace Melravik.Environment.Documents
{
    public class SummaryDetailLinkItem : SummaryDetailItem
    {
        public SummaryDetailLinkItem(UiString heading, UiString text, ICommand command, object commandParameter = null)
            : base(heading, text)
        {
            if (command == null)
                throw new ArgumentNullException("command");

            this.Command = command;
            // Stays null when no parameter is given.
            this.CommandParameter = commandParameter;
        }

        public ICommand Command { get; private set; }
        public object CommandParameter { get; private set; }
    }
}
