using System;
using Selmetra.Thermography.IS2;

// Owning handles (C++ auto_handle) that the port uses but never declared: disposing the handle
// disposes what it holds; release() hands ownership back to the caller.
namespace ClrMarshal
{
    internal class MarkerSegmentHandle : IDisposable
    {
        private IRMarkerSegment m_handle;

        public MarkerSegmentHandle() { }
        public MarkerSegmentHandle(IRMarkerSegment ptr) { m_handle = ptr; }

        public IRMarkerSegment get() { return m_handle; }
        public IRMarkerSegment op_MemberSelection() { return m_handle; }

        public void reset() { reset(null); }
        public void reset(IRMarkerSegment ptr)
        {
            if (!ReferenceEquals(m_handle, ptr))
            {
                if (m_handle != null)
                    ((IDisposable)m_handle).Dispose();
                m_handle = ptr;
            }
        }

        public IRMarkerSegment release()
        {
            IRMarkerSegment ptr = m_handle;
            m_handle = null;
            return ptr;
        }

        public void Dispose() { reset(null); }
    }

    internal class PaletteScaleHandle : IDisposable
    {
        private GladiatorImagePaletteScale m_handle;

        public GladiatorImagePaletteScale get() { return m_handle; }
        public GladiatorImagePaletteScale op_MemberSelection() { return m_handle; }

        public void reset() { reset(null); }
        public void reset(GladiatorImagePaletteScale ptr)
        {
            if (!ReferenceEquals(m_handle, ptr))
            {
                if (m_handle != null)
                    ((IDisposable)m_handle).Dispose();
                m_handle = ptr;
            }
        }

        public void Dispose() { reset(null); }
    }

    internal class IS2DescriptorHolder : IDisposable
    {
        private IS2Descriptor m_handle;

        public IS2DescriptorHolder() { }
        public IS2DescriptorHolder(IS2Descriptor ptr) { m_handle = ptr; }

        public IS2Descriptor get() { return m_handle; }
        public IS2Descriptor op_MemberSelection() { return m_handle; }

        public void CloseFileHandle() { m_handle.CloseFileHandle(); }
        public Selmetra.Thermography.LibSupport1.BufferedIO GetIO() { return m_handle.GetIO(); }

        public void reset() { reset(null); }
        public void reset(IS2Descriptor ptr)
        {
            if (!ReferenceEquals(m_handle, ptr))
            {
                if (m_handle is IDisposable d)
                    d.Dispose();
                m_handle = ptr;
            }
        }

        public IS2Descriptor release()
        {
            IS2Descriptor ptr = m_handle;
            m_handle = null;
            return ptr;
        }

        public void Dispose() { reset(null); }
    }
}
