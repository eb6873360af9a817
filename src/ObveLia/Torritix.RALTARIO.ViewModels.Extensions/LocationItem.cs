/*
 * View model for one row of an orderable list. It exposes text, order, a flag, a visibility for
 * each delete and move button, and commands that the owner assigns from outside, with property
 * changes routed through SetProperty.
 */
using Torritix.Clarity.MVVM;
using System.Windows;
using System.Windows.Input;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public class LocationItem : ViewModel
    {
        /// <summary>
        /// Shared by all instances; each constructor takes the current value and then increments
        /// it, so ids run 1, 2, 3 within a process.
        /// </summary>
        private static int __nextid = 1;

        private int _id;

        public int Id { get { return _id; } set { SetProperty(ref _id, value); } }

        public ICommand DeleteButtonCommand { get; set; }

        public ICommand MoveDownButtonCommand { get; set; }

        public ICommand MoveUpButtonCommand { get; set; }

        private Visibility _deleteVisibility;

        public Visibility DeleteButtonVisibility { get { return _deleteVisibility; } set { SetProperty(ref _deleteVisibility, value); } }

        private Visibility _moveDownVisibility;

        public Visibility MoveDownButtonVisibility { get { return _moveDownVisibility; } set { SetProperty(ref _moveDownVisibility, value); } }

        private Visibility _moveUpVisibility;

        public Visibility MoveUpButtonVisibility { get { return _moveUpVisibility; } set { SetProperty(ref _moveUpVisibility, value); } }

        private string _text = string.Empty;

        public string Text { get { return _text; } set { SetProperty(ref _text, value); } }

        private int _order;

        public int Order { get { return _order; } set { SetProperty(ref _order, value); } }

        private bool _isTorritix;

        public bool Torritix { get { return _isTorritix; } set { SetProperty(ref _isTorritix, value); } }

        public LocationItem()
        {
            // Goes through the Id setter, so the new id is stored by SetProperty like any later
            // change.
            Id = __nextid++;
        }

        public override string ToString()
        {
            // Returns the runtime type name, not Text, so every row renders the same when shown as
            // a string.
            return GetType().Name;
        }
    }
}
