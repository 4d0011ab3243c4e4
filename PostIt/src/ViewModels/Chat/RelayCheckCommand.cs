/*
 * Exposes a labelled async delegate as an ICommand, executable whenever a delegate was supplied.
 */
namespace PostIt.ViewModels.Chat
{
    using System;
    using System.Threading.Tasks;
    using System.Windows.Input;

    internal class RelayCheckCommand : ICommand, IWithLabel
    {
        private Func<Task> action;

        public string Label { get; }

        public RelayCheckCommand(string label, Func<Task> action)
        {
            Label = label;
            this.action = action;
        }

        public event EventHandler? CanExecuteChanged;

        public bool CanExecute(object? parameter) => action != null;

        /// <summary>
        /// The returned Task is not awaited, so Execute returns once the delegate first yields.
        /// </summary>
        public void Execute(object? parameter) => action?.Invoke();
    }
}
