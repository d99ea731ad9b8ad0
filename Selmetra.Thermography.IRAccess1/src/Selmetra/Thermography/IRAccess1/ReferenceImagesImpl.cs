/*
 * Counts, fetches and deletes visible-light reference images held in an IR loadable's segment
 * loader, addressed by one flat index. Type 1 yields no images. For other types, the embedded
 * control image takes index 0 when present, and ST_VL_DATA_REFERENCE segments follow in loader
 * order. A fetched segment is decoded to a bitmap and wrapped in ReferenceImage_Visible_Impl.
 * Subscribers are kept in one multicast delegate, and bitmap-settings changes are routed to them
 * through a short-lived PropertyChangesCollector.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;

using Selmetra.Thermography.IS2 ;
using Selmetra.Thermography.IRAccess ;
using Selmetra.Thermography.IRImage ;
using Selmetra.Thermography.IRData ;

namespace Selmetra.Thermography.IRAccess1
{
    internal class ReferenceImagesImpl : ReferenceImages
    {
        protected IRLoadableBase _irLoadable;
        protected PropertyChangedEventHandler _handlers;
        /// <summary>
        /// Non-null only between StartAccumulatingChanges and StopAccumulatingChanges, and only if
        /// subscribers existed when accumulation started.
        /// </summary>
        protected PropertyChangesCollector _accumulatedChanges;

        public virtual int GetReferenceImageCount(int type)
        {
            int ret = 0;
            IS2Loader lc = _irLoadable.GetLoader();

            // Type 1 always counts zero; any other type counts the embedded control image, if
            // present, plus every reference segment.
            switch (type)
            {
                case 1:
                    break;
                default:
                    ret += _irLoadable.ContainsEmbeddedControlImage() ? 1 : 0;

                    if (null != lc)
                    {
                        // i is passed by ref so the lookup can move it to the match, and adding 1
                        // resumes the search after that match. A null result ends the count.
                        for (int i = 0; null != lc.LookupDataSegmentByType(SegmentType.ST_VL_DATA_REFERENCE, ref i); i += 1)
                            ret += 1;
                    }

                    break;
            }

            return ret;
        }

        /// <summary>
        /// With an embedded control image, index 0 is the first ST_VL_DATA segment and index n is
        /// reference segment n-1. For example, index 2 gives curOffset 1 and j 1, so it selects the
        /// second reference segment.
        /// </summary>
        public virtual ReferenceImage GetReferenceImageByIndex(System.Drawing.Size requestedSize, int type, int index)
        {
            int curOffset = 0;
            IS2Loader lc = _irLoadable.GetLoader();
            IVLData pVLData = null;
            ReferenceImage ret = null;

            switch (type)
            {
                case 1:
                    break;
                default:
                    // Report Type Image gets returned as image 0 if it exists:
                    if (_irLoadable.ContainsEmbeddedControlImage())
                    {
                        if (0 == index)
                        {
                            int id = lc.FindFirstSegmentOfType(SegmentType.ST_VL_DATA);
                            
                            if (id >= 0)
                                pVLData = lc.GetVLDataAt(id, null);
                        }

                        // Set even when index is not 0, so reference segments are numbered from 1
                        // whenever a control image exists.
                        curOffset = 1;
                    }

                    // Also reached when index 0 found no ST_VL_DATA segment. Then curOffset + j is
                    // at least 1, index 0 never matches, and null is returned.
                    if (null == pVLData && null != lc) 
                    {
                        int id = 0;
                        int j = 0;

                        // The loop ends once the lookup leaves id negative, and id += 1 moves the
                        // search past the segment just visited.
                        for (lc.LookupDataSegmentByType(SegmentType.ST_VL_DATA_REFERENCE, ref id); id >= 0; j += 1, id += 1, lc.LookupDataSegmentByType(SegmentType.ST_VL_DATA_REFERENCE, ref id))
                        {
                            if (index == curOffset + j)
                            {
                                pVLData = lc.GetVLDataAt(id, null);
                                break;
                            }
                        }
                    }

                    break;
            }

            if (null != pVLData)
            {
                Bitmap tmpBitmap;
                int actual = 0;

                // actual is passed by ref and is not read afterwards.
                tmpBitmap = pVLData.GetVLDataBitmap(requestedSize.Width, requestedSize.Height, ref actual);

                if (tmpBitmap != null)
                {
                    // The new object takes ownership of tmpBitmap and disposes it along with
                    // itself.
                    ret = new ReferenceImage_Visible_Impl(tmpBitmap);
                }
            }

            return ret;
        }

        public virtual ReferenceImage GetReferenceImageByIndex(int type, int index)
        {
            return GetReferenceImageByIndex(new System.Drawing.Size(-1, -1), type, index);
        }

        /// <summary>
        /// Uses the same numbering as GetReferenceImageByIndex. With a control image, index 0
        /// matches no reference segment, so nothing is deleted for it, and an out-of-range index
        /// also deletes nothing.
        /// </summary>
        public virtual void DeleteReferenceImageByIndex(int type, int index)
        {
            int curOffset = 0;
            IS2Loader lc = _irLoadable.GetLoader();

            switch (type)
            {
                case 1:
                    break;
                default:
                    // Report Type Image gets returned as image 0 if it exists:
                    curOffset += _irLoadable.ContainsEmbeddedControlImage() ? 1 : 0;

                    if (null != lc)
                    {
                        int id = 0;
                        int j = 0;

                        // ds is advanced together with id, so DeleteSegment receives the segment
                        // whose position matched.
                        DataSegment ds = lc.LookupDataSegmentByType(SegmentType.ST_VL_DATA_REFERENCE, ref id);

                        for (; id >= 0; j += 1, id = id + 1, ds = lc.LookupDataSegmentByType(SegmentType.ST_VL_DATA_REFERENCE, ref id))
                        {
                            if (index == curOffset + j)
                            {
                                lc.DeleteSegment(ds);
                                break;
                            }
                        }
                    }

                    break;
            }
        }

        internal ReferenceImagesImpl(IRLoadableBase irLoadable)
        {
            _irLoadable = irLoadable;
        }

        public virtual event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Handlers are combined into one multicast delegate; removing a handler that was
                // never added leaves it unchanged.
                _handlers = (PropertyChangedEventHandler)Delegate.Combine(_handlers, value);
            }
            remove
            {
                _handlers = (PropertyChangedEventHandler)Delegate.Remove(_handlers, value);
            }
        }

        protected virtual void raise_PropertyChanged(object o, PropertyChangedEventArgs args)
        {
            if (null != _handlers)
                _handlers(o, args);
        }

        internal virtual void HandlePropertyChange(Object sender, PropertyChangedEventArgs args)
        {
            // Reacts only when the sender's exact runtime type is IRBitmapGenerationSettings, so a
            // subclass would not match, and only when someone is subscribed.
            if (sender != null && (sender.GetType() == typeof(IRBitmapGenerationSettings)) && _handlers != null)
            {
                // Starting and then stopping with fireChanges true builds a fresh collector over
                // the current handlers and calls its FireAccumulatedChanges once.
                StartAccumulatingChanges();

                StopAccumulatingChanges(true);
            }
        }

        internal void StartAccumulatingChanges()
        {
            // Any collector left from an earlier start is dropped without firing.
            _accumulatedChanges = null;

            if (null != _handlers)
                _accumulatedChanges = new PropertyChangesCollector(this, _handlers);
        }

        internal void StopAccumulatingChanges(bool fireChanges)
        {
            // The field is cleared whether or not changes are fired, so a second Stop does
            // nothing.
            PropertyChangesCollector accumChanges = _accumulatedChanges;
            
            if (null != accumChanges)
            {
                if (fireChanges)
                    accumChanges.FireAccumulatedChanges();

                _accumulatedChanges = null;
            }
        }
	}
}
