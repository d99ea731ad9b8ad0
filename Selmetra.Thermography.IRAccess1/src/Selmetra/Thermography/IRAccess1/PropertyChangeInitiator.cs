/*
 * Lets a derived object publish property changes to two kinds of listeners. PropertyChanged
 * handlers are held strongly in a combined delegate. IPropertyChangeWatcher objects are held only
 * through weak references, so the publisher does not keep them alive. raise_PropertyChanged
 * notifies the live watchers first, newest to oldest, then the handlers, always passing this as
 * sender. Raising, attaching and detaching each also drop watcher entries whose targets have been
 * collected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Selmetra.Thermography.IRAccess;

namespace Selmetra.Thermography.IRAccess1
{
    public abstract class PropertyChangeInitiator : INotifyPropertyChanged
    {
        protected PropertyChangedEventHandler
            _handlers;
        protected List<WeakReference>
            _attachedWatchers;

        protected PropertyChangeInitiator()
        {
            _handlers = null;
            _attachedWatchers = new List<WeakReference>(1);
        }

        public virtual event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Delegate.Combine with a null list returns value itself, so the first
                // subscription needs no special case; removing the last handler leaves _handlers
                // null, which raise_PropertyChanged checks.
                _handlers =
                    (PropertyChangedEventHandler)
                        Delegate.Combine(_handlers, value);
            }

            remove
            {
                _handlers =
                    (PropertyChangedEventHandler)
                        Delegate.Remove(_handlers, value);
            }
        }

        [SpecialName]
        protected virtual void raise_PropertyChanged(
            object o,
            PropertyChangedEventArgs args)
        {
            var watchers = _attachedWatchers;
            if (watchers != null)
            {
                var count = watchers.Count;
                if (count > 0)
                {
                    // The snapshot is walked from the last index down, so RemoveAt(i) on the live
                    // list only shifts entries that were already visited.
                    var weakRefs = new WeakReference[count];
                    _attachedWatchers.CopyTo(weakRefs);

                    var i = weakRefs.Length - 1;
                    if (i >= 0)
                    {
                        do
                        {
                            var watcher = weakRefs[i].Target;
                            if (watcher == null)
                            {
                                _attachedWatchers.RemoveAt(i);
                            }
                            else
                            {
                                ((IPropertyChangeWatcher) watcher).HandlePropertyChange(this, args);
                            }
                        } while (--i >= 0);
                    }
                }
            }

            if (_handlers != null)
            {
                // Handlers receive this as sender, not the o argument.
                _handlers(this, args);
            }
        }

        internal void AttachPropertyChangeWatcher(IPropertyChangeWatcher watcher)
        {
            var attachedWatchers = _attachedWatchers;
            var count = attachedWatchers.Count;
            if (count > 0)
            {
                var weakRefs = new WeakReference[count];
                attachedWatchers.CopyTo(weakRefs);

                var i = weakRefs.Length - 1;
                if (i >= 0)
                {
                    do
                    {
                        if (weakRefs[i].Target == null)
                        {
                            attachedWatchers.RemoveAt(i);
                        }
                    } while (--i >= 0);
                }
            }

            // No duplicate check is made: attaching the same watcher twice stores two entries, and
            // it then receives each change twice.
            _attachedWatchers.Add(new WeakReference(watcher));
        }

        internal void DetachPropertyChangeWatcher(IPropertyChangeWatcher watcher)
        {
            var watchers = _attachedWatchers;
            if (watchers != null)
            {
                var count = watchers.Count;
                if (count != 0)
                {
                    var weakRefs = new WeakReference[count];

                    _attachedWatchers.CopyTo(weakRefs);

                    // Only one matching entry is removed, the most recently attached one since the
                    // scan runs backwards, so a watcher attached twice keeps one entry after a
                    // single detach. Dead entries are still pruned after the match is found.
                    var foundOne = false;
                    var i = weakRefs.Length - 1;
                    if (i >= 0)
                    {
                        do
                        {
                            var watcher1 = weakRefs[i].Target;
                            if (watcher1 == null)
                            {
                                _attachedWatchers.RemoveAt(i);
                            }
                            else if (!foundOne)
                            {
                                var watcher2 = (IPropertyChangeWatcher)watcher1;
                                if (ReferenceEquals(watcher2, watcher))
                                {
                                    _attachedWatchers.RemoveAt(i);
                                    foundOne = true;
                                }
                            }
                        } while (--i >= 0);
                    }
                }
            }
        }
    }
}
