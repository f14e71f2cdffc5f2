/*
 * Extends a heading-and-text summary entry with a required command and an optional parameter for
 * it. A null command throws ArgumentNullException, so Command is never null after construction.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Melravik.UI.Presentation.Command;

namespace Melravik.PeInspector
{
    public class SummaryDetailLinkViewModel : SummaryDetailViewModel
    {
        public SummaryDetailLinkViewModel(string heading, string text, ICommand command, object commandParameter = null)
            : base(heading, text)
        {
            if (command == null)
                throw new ArgumentNullException("command");
            this.Command = command;
            this.CommandParameter = commandParameter;
        }

        public ICommand Command { get; private set; }
        public Object CommandParameter { get; private set; }
    }
}
