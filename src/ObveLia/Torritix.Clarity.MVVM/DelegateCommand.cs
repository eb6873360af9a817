using System;
using System.Windows.Input;

namespace Torritix.Clarity.MVVM
{
    /// <summary>
    /// Command that calls delegates. Unless automatic requery is disabled, WPF asks CanExecute again whenever
    /// the CommandManager suggests it.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<Boolean> _canExecute;

        public DelegateCommand(Action executeMethod)
            : this(executeMethod, null, false)
        {
        }

        public DelegateCommand(Action executeMethod, Func<Boolean> canExecuteMethod)
            : this(executeMethod, canExecuteMethod, false)
        {
        }

        public DelegateCommand(Action executeMethod, Func<Boolean> canExecuteMethod, Boolean isAutomaticRequeryDisabled)
        {
            if (executeMethod == null)
            {
                throw new ArgumentNullException(nameof(executeMethod));
            }
            _execute = executeMethod;
            _canExecute = canExecuteMethod;
            IsAutomaticRequeryDisabled = isAutomaticRequeryDisabled;
        }

        public Boolean IsAutomaticRequeryDisabled { get; set; }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                if (!IsAutomaticRequeryDisabled)
                {
                    CommandManager.RequerySuggested += value;
                }
            }
            remove
            {
                if (!IsAutomaticRequeryDisabled)
                {
                    CommandManager.RequerySuggested -= value;
                }
            }
        }

        public Boolean CanExecute()
        {
            return _canExecute == null || _canExecute();
        }

        public void Execute()
        {
            _execute();
        }

        Boolean ICommand.CanExecute(Object parameter)
        {
            return CanExecute();
        }

        void ICommand.Execute(Object parameter)
        {
            Execute();
        }
    }

    /// <summary>Command that calls delegates with the command parameter converted to T.</summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, Boolean> _canExecute;

        public DelegateCommand(Action<T> executeMethod)
            : this(executeMethod, null, false)
        {
        }

        public DelegateCommand(Action<T> executeMethod, Func<T, Boolean> canExecuteMethod)
            : this(executeMethod, canExecuteMethod, false)
        {
        }

        public DelegateCommand(Action<T> executeMethod, Func<T, Boolean> canExecuteMethod, Boolean isAutomaticRequeryDisabled)
        {
            if (executeMethod == null)
            {
                throw new ArgumentNullException(nameof(executeMethod));
            }
            _execute = executeMethod;
            _canExecute = canExecuteMethod;
            IsAutomaticRequeryDisabled = isAutomaticRequeryDisabled;
        }

        public Boolean IsAutomaticRequeryDisabled { get; set; }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                if (!IsAutomaticRequeryDisabled)
                {
                    CommandManager.RequerySuggested += value;
                }
            }
            remove
            {
                if (!IsAutomaticRequeryDisabled)
                {
                    CommandManager.RequerySuggested -= value;
                }
            }
        }

        public Boolean CanExecute(T parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(T parameter)
        {
            _execute(parameter);
        }

        Boolean ICommand.CanExecute(Object parameter)
        {
            return CanExecute(Convert(parameter));
        }

        void ICommand.Execute(Object parameter)
        {
            Execute(Convert(parameter));
        }

        private static T Convert(Object parameter)
        {
            if (parameter == null)
            {
                return default(T);
            }
            if (parameter is T)
            {
                return (T)parameter;
            }
            Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (target.IsEnum)
            {
                return (T)Enum.Parse(target, parameter.ToString());
            }
            return (T)System.Convert.ChangeType(parameter, target, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
