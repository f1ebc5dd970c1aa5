/*
 * A bindable menu entry with a title and an availability flag. Each setter passes its backing
 * field, the new value and the property name to SetField from ObservableBase.
 */
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.ViewModels
{
    public class MenuItemViewModel : ObservableBase
    {
        private string _title;
        private bool _isAvailable;

        public MenuItemViewModel()
        {
        }

        public string Title
        {
            get { return _title; }
            // The property name is passed as a literal, so it must be kept in step if the property
            // is renamed.
            set { SetField(ref _title, value, "Title"); }
        }

        public bool IsAvailable
        {
            get { return _isAvailable; }
            set { SetField(ref _isAvailable, value, "IsAvailable"); }
        }
    }
}
