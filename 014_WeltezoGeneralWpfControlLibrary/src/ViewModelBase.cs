using System;
using System.ComponentModel;

namespace Weltezo.General.WpfControlLibrary;

/// <summary>
/// Base of the view models: raises PropertyChanged by name, and Dispose runs OnDispose, where
/// subclasses detach what they hooked.
/// </summary>
public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
{
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// The name a list shows for the item.
    /// </summary>
    public virtual string DisplayName { get; protected set; }

    protected virtual void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected virtual void OnDispose()
    {
    }

    public void Dispose()
    {
        OnDispose();
    }
}
