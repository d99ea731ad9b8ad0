/*
 * Collects distinct property names and later raises a PropertyChanged callback for each one, with
 * a fixed owner object as sender. Names are kept as keys with null values, so repeated changes to
 * one property give a single notification. FireAccumulatedChanges flushes and clears a batch and
 * can be called repeatedly, while Dispose does a final flush and then drops the owner and callback
 * references.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRAccess;

[DefaultMember("Item")]
internal class PropertyChangesCollector : ListDictionary, IDisposable
{
    private object _propertyOwner;
    private PropertyChangedEventHandler _callbacks;

    internal PropertyChangesCollector(
        object propertyOwner,
        PropertyChangedEventHandler callbacks)
    {
        _propertyOwner = propertyOwner;
        _callbacks = callbacks;
    }

    /// <summary>
    /// An exception from a callback here is not caught, so it stops the remaining notifications and
    /// skips the release of owner and callback below; entries are not cleared.
    /// </summary>
    private void FireChangesAndRelease()
    {
        var dictionaryEnumerator = base.GetEnumerator();
        var disposable = dictionaryEnumerator as IDisposable;
        try
        {
            while (dictionaryEnumerator.MoveNext())
            {
                var current = (DictionaryEntry) dictionaryEnumerator.Current;

                _callbacks(_propertyOwner, new PropertyChangedEventArgs((string) current.Key));
            }
        }
        finally
        {
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }

        _propertyOwner = null;
        _callbacks = null;
    }

    internal void AddPropertyChange(string propertyName)
    {
        if (string.IsNullOrEmpty(propertyName))
        {
            throw new ArgumentException("propertyName");
        }

        // ListDictionary.Add throws on an existing key, so this check makes a repeated name a
        // no-op: adding "Zoom" twice leaves one entry and one later notification.
        if (!base.Contains(propertyName))
        {
            base.Add(propertyName, null);
        }
    }

    internal void FireAccumulatedChanges()
    {
        var dictionaryEnumerator = base.GetEnumerator();
        var disposable = dictionaryEnumerator as IDisposable;
        try
        {
            while (dictionaryEnumerator.MoveNext())
            {
                var current = (DictionaryEntry) dictionaryEnumerator.Current;

                // Exceptions from each callback are discarded, so one failing handler does not
                // stop the rest.
                try
                {
                    _callbacks(_propertyOwner, new PropertyChangedEventArgs((string) current.Key));
                }
                catch (Exception)
                {
                }
            }
        }
        finally
        {
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }

        // Clearing after the loop lets the collector gather a new batch.
        base.Clear();
    }

    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            FireChangesAndRelease();
        }
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
}
