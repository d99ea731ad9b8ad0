/*
 * The handler's signature matches PropertyChangedEventHandler, so it can be subscribed to
 * PropertyChanged events.
 */
using System;
using System.ComponentModel;

namespace Selmetra.Thermography.IRAccess
{
    public interface IPropertyChangeWatcher
    {
        void HandlePropertyChange(Object sender, PropertyChangedEventArgs args);
    }
}
