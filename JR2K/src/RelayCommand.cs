/*
 * Wraps an action and an optional predicate as a WPF ICommand: Execute forwards to the stored
 * action, CanExecute to the predicate, and re-query notifications go through CommandManager.
 */
using System;
using System.Windows.Input;

namespace ACR.JR2K
{
    internal class RelayCommand : ICommand
    {
        private readonly Action<object> zz_Execute;
        private readonly Predicate<object> zz_CanExecute;

        public RelayCommand(Action<object> aa_Execute)
            : this(aa_Execute, null)
        {
        }

        public RelayCommand(Action<object> aa_Execute, Predicate<object> aa_CanExecute)
        {
            if (aa_Execute != null)
            {
                this.zz_Execute = aa_Execute;
                this.zz_CanExecute = aa_CanExecute;
            }
        }

        public bool CanExecute(object aa_Parameter)
        {
            // Without a predicate the command always reports that it can execute.
            return this.zz_CanExecute == null || this.zz_CanExecute(aa_Parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            // Handlers are attached to CommandManager.RequerySuggested, so WPF re-checks
            // CanExecute on its own rather than on an explicit raise.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object aa_Parameter)
        {
            // A null parameter is ignored, so the action runs only when a value is supplied.
            if (aa_Parameter != null)
            {
                this.zz_Execute(aa_Parameter);
            }
        }
    }
}
