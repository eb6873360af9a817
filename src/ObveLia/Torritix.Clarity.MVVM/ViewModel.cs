using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Torritix.Clarity.MVVM
{
    /// <summary>
    /// Base of the Clarity view models: raises PropertyChanged for the properties it sets.
    /// </summary>
    public abstract class ViewModel : INotifyPropertyChanged
    {
        /// <summary>Raised when a property of the view model changes; an empty name means all properties.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Called when a user logs on to the system; view models reload what they show.</summary>
        public virtual void OnNewSession()
        {
        }

        /// <summary>Tells the views that every property of the view model may have changed.</summary>
        public void RaiseAllPropertiesChanged()
        {
            RaisePropertyChanged(String.Empty);
        }

        /// <summary>Raises PropertyChanged for the named property.</summary>
        protected void RaisePropertyChanged([CallerMemberName] String propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Sets the field and, when the value changed, raises PropertyChanged for the caller's property.</summary>
        protected Boolean SetProperty<T>(ref T field, T value, [CallerMemberName] String propertyName = null)
        {
            return SetProperty(ref field, value, new String[] { propertyName });
        }

        /// <summary>Sets the field and, when the value changed, raises PropertyChanged for each named property.</summary>
        protected Boolean SetProperty<T>(ref T field, T value, String[] propertyNames)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            foreach (String name in propertyNames)
            {
                RaisePropertyChanged(name);
            }
            return true;
        }

        /// <summary>Writes a setting through the given action and raises PropertyChanged for the property that shows it.</summary>
        protected void UpdateViewSetting(Action update, [CallerMemberName] String propertyName = null)
        {
            update();
            RaisePropertyChanged(propertyName);
        }
    }

    /// <summary>Extensions of the Clarity view models.</summary>
    public static class ViewModelExtensions
    {
        /// <summary>Tells the views of a view model known by its interface that all its properties may have changed.</summary>
        public static void RaiseAllPropertiesChanged(this INotifyPropertyChanged viewModel)
        {
            ViewModel model = viewModel as ViewModel;
            if (model != null)
            {
                model.RaiseAllPropertiesChanged();
            }
        }
    }
}
