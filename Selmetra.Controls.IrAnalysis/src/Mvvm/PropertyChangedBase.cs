using System.ComponentModel;

namespace Selmetra.Controls.IrAnalysis.Mvvm
{
    /// <summary>
    /// Base of the models and view models: raises PropertyChanged for the property named.
    /// </summary>
    public abstract class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
