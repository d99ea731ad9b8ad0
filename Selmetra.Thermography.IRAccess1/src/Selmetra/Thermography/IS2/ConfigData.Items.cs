using System;
using Selmetra.Thermography.LibSupport1;

namespace Selmetra.Thermography.IS2
{
    // The item list and serialization of a marker's configuration (key/data string pairs), the
    // half of ConfigData the port left out. Stored as a 16-bit item count followed by the pairs.
    internal partial class ConfigData
    {
        public ConfigData()
        {
            m_ConfigItems = new ClrMarshal.StringPairsHandle();
            m_NumConfigItems = 0;
        }

        protected int GetConfigItemsStorageSizeBytes()
        {
            int size = 0;
            for (int i = 0; i < m_NumConfigItems; i++)
                size += m_ConfigItems.@get()[i].GetRequiredStorageSizeBytes();
            return size;
        }

        // Appends a pair and returns its index, or -1 with err set when the key or data cannot be
        // taken (or 65535 items are there already).
        public virtual int AddConfigItem(string configItemKey, string configItemData, ref int err)
        {
            err = 0;
            if (m_NumConfigItems == ushort.MaxValue)
            {
                err = 87;
                return -1;
            }
            StringPair item = new StringPair(false);
            err = item.SetKey(configItemKey);
            if (err == 0)
                err = item.SetData(configItemData);
            if (err != 0)
                return -1;
            StringPair[] items = new StringPair[m_NumConfigItems + 1];
            if (m_NumConfigItems > 0)
                Array.Copy(m_ConfigItems.@get(), items, m_NumConfigItems);
            items[m_NumConfigItems] = item;
            m_ConfigItems.reset(items);
            return m_NumConfigItems++;
        }

        public virtual int DeleteConfigItem(int configItemIndex)
        {
            if (!IsValidConfigItemIndex(configItemIndex))
                return 87;
            StringPair[] items = new StringPair[m_NumConfigItems - 1];
            StringPair[] old = m_ConfigItems.@get();
            Array.Copy(old, 0, items, 0, configItemIndex);
            Array.Copy(old, configItemIndex + 1, items, configItemIndex, m_NumConfigItems - configItemIndex - 1);
            m_ConfigItems.reset(items);
            m_NumConfigItems--;
            return 0;
        }

        // Writes the count and the pairs; returns the bytes written, or -1 with err set.
        public unsafe int SerializeIntoBuffer(DataSerializer dataSerializer, void* dataBuffer, int bufferSizeBytes, ref int err)
        {
            err = 0;
            if (dataBuffer == null || bufferSizeBytes < GetRequiredStorageSizeBytes())
            {
                err = 122;
                return -1;
            }
            dataSerializer.U16ToBuffer((byte*)dataBuffer, 0, m_NumConfigItems);
            int pos = 2;
            for (int i = 0; i < m_NumConfigItems; i++)
            {
                int written = m_ConfigItems.@get()[i].SerializeIntoBuffer(dataSerializer, (byte*)dataBuffer + pos, bufferSizeBytes - pos, ref err);
                if (written < 0)
                    return -1;
                pos += written;
            }
            return pos;
        }
    }
}
