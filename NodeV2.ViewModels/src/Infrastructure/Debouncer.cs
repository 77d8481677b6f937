/*
 * Builds Xamarin.Forms commands that refuse to run while a previous run is marked as executing.
 * Each CreateCommand overload pairs one Debouncer with one Command, and that Command's CanExecute
 * reads IsExecuting. The wrapped action sets IsExecuting to true, then runs inside a
 * DebounceContext built over the same Debouncer. That context is disposed once the action
 * completes, or for async actions once the awaited task completes.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NodeV2.ViewModels.Infrastructure
{
    public class Debouncer
    {
        public bool CanExecute()
        {
            Trace.WriteLine($"### CanExecute {!IsExecuting}");
            return !IsExecuting;
        }

        public bool CanExecute(object arg)
        {
            Trace.WriteLine($"### CanExecute {!IsExecuting}");
            return !IsExecuting;
        }

        public bool IsExecuting
        {
            get => _isExecuting;
            // Only a real change calls ChangeCanExecute, so bound controls re-query CanExecute.
            // Command must already be assigned, and CreateCommand does this before returning it.
            set
            {
                if(_isExecuting != value)
                {
                    _isExecuting = value;
                    Command.ChangeCanExecute();
                }
            }
        }

        public Action<object> Action { get; set; }

        public Func<object, Task> AsyncAction { get; private set; }

        public Command Command { get; set; }

        private bool _isExecuting;

        public static Command CreateCommand(Action action)
        {
            return CreateCommand<int>((obj) => action.Invoke());
        }

        public static Command CreateCommand(Func<Task> action)
        {
            // The cast types the lambda so that the Func<object, Task> overload is chosen.
            return CreateCommand((Func<object, Task>)(async (obj) => await action.Invoke()));
        }

        public static Command CreateCommand(Func<object, Task> action)
        {
            Debouncer debouncer = new Debouncer {AsyncAction = action};
            debouncer.Command = new Command(debouncer.WrapAsyncAction, debouncer.CanExecute);
            return debouncer.Command;
        }

        public static Command CreateCommand<T>(Action<object> action)
        {
            Debouncer debouncer = new Debouncer { Action = action };
            debouncer.Command = new Command(debouncer.WrapAction, debouncer.CanExecute);
            return debouncer.Command;
        }

        private async void WrapAsyncAction(object obj)
        {
            IsExecuting = true;
            using (new DebounceContext(this))
            {
                // Awaiting inside the using block keeps the context alive until the task finishes.
                await AsyncAction(obj);
            }
        }

        private void WrapAction(object obj)
        {
            IsExecuting = true;
            using (new DebounceContext(this))
            {
                Action(obj);
            }
        }
    }
}
