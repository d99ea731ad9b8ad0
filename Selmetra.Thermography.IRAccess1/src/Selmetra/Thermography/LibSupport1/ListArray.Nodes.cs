using System;
using ClrMarshal;

namespace Selmetra.Thermography.LibSupport1
{
    // The node storage of ListArray: a doubly linked list of elements kept in a node array that
    // grows by m_growthConstant nodes, with free nodes on a second list. An element's cookie is
    // its node index in the high 32 bits and the node's allocation cookie in the low 32 bits, so a
    // stale cookie of a reused node is refused.
    internal partial class ListArray
    {
        public ListArray(int growthConstant)
        {
            m_growthConstant = growthConstant > 0 ? growthConstant : 1;
            m_nodes = new NodeBufferHandle();
            m_firstFreeIdx = m_lastFreeIdx = -1;
            m_firstAllocatedIdx = m_lastAllocatedIdx = -1;
        }

        private bool Grow()
        {
            ListArrayNode[] old = m_nodes.GetHandle();
            ListArrayNode[] nodes = new ListArrayNode[m_nodeCount + m_growthConstant];
            if (old != null)
                Array.Copy(old, nodes, m_nodeCount);
            for (int i = m_nodeCount; i < nodes.Length; i++)
            {
                nodes[i].prevIdx = i == m_nodeCount ? m_lastFreeIdx : i - 1;
                nodes[i].nextIdx = i + 1 < nodes.Length ? i + 1 : -1;
            }
            if (m_lastFreeIdx >= 0)
                nodes[m_lastFreeIdx].nextIdx = m_nodeCount;
            else
                m_firstFreeIdx = m_nodeCount;
            m_lastFreeIdx = nodes.Length - 1;
            m_nodeCount = nodes.Length;
            m_nodes.reset(nodes);
            return true;
        }

        private static void Unlink(ListArrayNode[] nodes, int idx, ref int first, ref int last)
        {
            int prev = nodes[idx].prevIdx, next = nodes[idx].nextIdx;
            if (prev >= 0) nodes[prev].nextIdx = next; else first = next;
            if (next >= 0) nodes[next].prevIdx = prev; else last = prev;
        }

        private static void Append(ListArrayNode[] nodes, int idx, ref int first, ref int last)
        {
            nodes[idx].prevIdx = last;
            nodes[idx].nextIdx = -1;
            if (last >= 0) nodes[last].nextIdx = idx; else first = idx;
            last = idx;
        }

        // Appends element at the end of the list and gives its cookie.
        public bool AddElement(BufferInfo element, ref long cookie)
        {
            if (m_firstFreeIdx < 0 && !Grow())
                return false;
            ListArrayNode[] nodes = m_nodes.GetHandle();
            int idx = m_firstFreeIdx;
            Unlink(nodes, idx, ref m_firstFreeIdx, ref m_lastFreeIdx);
            Append(nodes, idx, ref m_firstAllocatedIdx, ref m_lastAllocatedIdx);
            nodes[idx].cookie = ++m_allocationCookie;
            nodes[idx].nodeData = element;
            m_eltCount++;
            cookie = ((long)idx << 32) | (uint)nodes[idx].cookie;
            return true;
        }

        public bool RemoveElement(long cookie, ref BufferInfo element)
        {
            return FreeNode(cookie, ref element);
        }

        // Removes the oldest element.
        public bool RemoveFirstElement(ref BufferInfo element)
        {
            int idx = m_firstAllocatedIdx;
            return idx >= 0 && FreeNodeByIndex(idx, m_nodes.GetHandle()[idx].cookie, ref element);
        }

        private bool FreeNodeByIndex(int idx, int cookie, ref BufferInfo element)
        {
            ListArrayNode[] nodes = m_nodes.GetHandle();
            if (nodes == null || idx < 0 || idx >= m_nodeCount || nodes[idx].cookie != cookie || cookie == 0)
                return false;
            element = nodes[idx].nodeData;
            Unlink(nodes, idx, ref m_firstAllocatedIdx, ref m_lastAllocatedIdx);
            Append(nodes, idx, ref m_firstFreeIdx, ref m_lastFreeIdx);
            nodes[idx].cookie = 0;
            nodes[idx].nodeData = default(BufferInfo);
            m_eltCount--;
            return true;
        }
    }
}
