using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace Selmetra.Thermography.SmartView.Components
{
    /// <summary>A list of recently used values, most recent first.</summary>
    public interface IHistory : IEnumerable
    {
        /// <summary>Puts the value first; a value of another type is ignored.</summary>
        void AddItem(object item);
    }

    /// <summary>A list of recently used values of one type, most recent first.</summary>
    public interface IHistory<T> : IHistory, IEnumerable<T>
    {
        void AddItem(T item);
    }

    /// <summary>
    /// The recently used values behind a "...WithHistory" box: an added value goes first, an equal
    /// value already in the list moves first instead of standing twice, empty text and null are not
    /// kept, and the oldest value drops out past MaxItems. Pictures are kept as copies (equal when
    /// their pixels are) and disposed with the history. Saved with the report histories (serializable).
    /// </summary>
    [Serializable]
    public class History<T> : IHistory<T>, IDisposable
    {
        public const int MaxItems = 10;

        private readonly List<T> items = new List<T>();

        public void AddItem(T item)
        {
            if (item == null || (item is string && ((string)(object)item).Trim().Length == 0))
                return;
            int index = items.FindIndex(existing => AreEqual(existing, item));
            if (index >= 0)
            {
                T existing = items[index];
                items.RemoveAt(index);
                items.Insert(0, existing);
                return;
            }
            if (item is Image)
                item = (T)(object)new Bitmap((Image)(object)item);
            items.Insert(0, item);
            while (items.Count > MaxItems)
            {
                DisposeItem(items[items.Count - 1]);
                items.RemoveAt(items.Count - 1);
            }
        }

        void IHistory.AddItem(object item)
        {
            if (item is T)
                AddItem((T)item);
        }

        private static bool AreEqual(T a, T b)
        {
            if (a is Image && b is Image)
                return ReferenceEquals(a, b) || PixelsOf((Image)(object)a).SequenceEqual(PixelsOf((Image)(object)b));
            return EqualityComparer<T>.Default.Equals(a, b);
        }

        private static byte[] PixelsOf(Image image)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        private static void DisposeItem(T item)
        {
            IDisposable disposable = item as IDisposable;
            if (disposable != null)
                disposable.Dispose();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            foreach (T item in items)
                DisposeItem(item);
            items.Clear();
        }
    }
}
