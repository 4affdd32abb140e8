/*
 * Base for dialog view models that yield a typed result. It keeps the constructor's argument
 * array, takes the view service from its first slot, raises change notifications for bound
 * properties and offers a shared cancel command. Derived classes read the remaining slots of _args
 * themselves and set Result before closing their window.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Resto.Front.Api.Attributes.JetBrains;

namespace Resto.Front.Api.Jalvevel.UI.ViewModel.Base
{
    internal abstract class ViewModelBase<TResult> : INotifyPropertyChanged
    {
        #region Protected member

        protected readonly object[] _args;
        protected readonly IJalvevelViewService _jalvevelViewService;

        #endregion

        #region Constructor

        protected ViewModelBase([CanBeNull] object[] args = null)
        {
            _args = args;

            if(_args != null && _args.Length != 0)
            {
                // Slot 0 must hold the view service; a null or empty array leaves it null.
                _jalvevelViewService = (IJalvevelViewService) _args[0];
            }
            
        }

        #endregion

        #region Commands

        private RelayCommand<Window> _closeCommand;

        public RelayCommand<Window> CloseCommand
        {
            get
            {
                return _closeCommand ?? (_closeCommand = new RelayCommand<Window>(wnd =>
                {
                    // Cancel sets DialogResult false before closing, so a modal caller sees a
                    // cancelled dialog; a null window is ignored.
                    if (wnd != null)
                        wnd.DialogResult = false;
                    wnd?.Close();
                }));
            }
        }
        #endregion
        
        #region Public Properties

        public DialogResult<TResult> Result { get; protected set; }

        public string Title { get; set; }

        #endregion
        
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // An equal value returns false and raises no event, so assigning the same value again
            // does not refresh bindings.
            if (Equals(value, field))
            {
                return false;
            }
            
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
