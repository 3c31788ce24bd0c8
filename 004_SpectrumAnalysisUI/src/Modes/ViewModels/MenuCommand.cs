/*
 * Pairs a command with a display name for menu binding. Replacing either one through its setter
 * raises PropertyChanged with the name of that property.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace SpectrumAnalysis.UI.Modes.ViewModels
{
    public class MenuCommand : INotifyPropertyChanged
    {
        private ICommand _command;
        private string _name;

        /// <summary>
        /// The constructor writes the fields directly, so building an instance raises no
        /// PropertyChanged.
        /// </summary>
        public MenuCommand(ICommand command, string name)
        {
            _command = command;
            _name = name;
        }

        public ICommand Command
        {
            get => _command;
            set
            {
                _command = value;
                NotifyPropertyChanged();
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                NotifyPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
