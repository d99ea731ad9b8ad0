/*
 * Describes a row-major image stored in a flat array (its full size, its row stride and a
 * sub-rectangle region) and supplies static loops that fill, copy, count, sum, combine and find
 * extremes over such arrays. Each method takes one or more RegionDescription objects. When
 * doRegionFlag is set it walks region rows from regionY and columns from regionX at index
 * row*stride+column; without it, most methods treat the data as one flat run or as the whole image
 * from index zero. Methods that produce output arrays first reshape the destination descriptor in
 * place, setting its width, regionWidth and usually stride to the walked width so the output rows
 * are packed. Callers allocate every array and the methods write into them element by element.
 */
using System;
using System.Runtime;

namespace Selmetra.Thermography.IRAccess.Utilities
{
    /// <summary>
    /// Plain mutable holder. Methods below change fields of descriptors passed to them, and because
    /// this is a class those changes reach the caller even where the parameter is not ref.
    /// </summary>
    public class RegionDescription
    {
        /// <summary>
        /// width and height give the full image size in elements; for packed output, width is also
        /// the row length.
        /// </summary>
        public int width;
        public int height;
        /// <summary>
        /// stride is the element distance between the starts of consecutive rows and can exceed
        /// width when rows are padded; RectDataIsConsecutive treats a zero or negative stride as
        /// packed.
        /// </summary>
        public int stride;
        /// <summary>
        /// regionX, regionY, regionWidth and regionHeight select the sub-rectangle, whose first
        /// element sits at stride*regionY+regionX.
        /// </summary>
        public int regionX;
        public int regionY;
        public int regionWidth;
        public int regionHeight;

        public RegionDescription()
        {
        }

        /// <summary>
        /// Copy constructor duplicating every field, which lets the filtered min/max method reshape
        /// a working descriptor while leaving the caller's as passed.
        /// </summary>
        public RegionDescription(RegionDescription orig)
        {
            width = orig.width;
            height = orig.height;
            stride = orig.stride;
            regionX = orig.regionX;
            regionY = orig.regionY;
            regionWidth = orig.regionWidth;
            regionHeight = orig.regionHeight;
        }

        /// <summary>
        /// True when whole rows sit back to back, meaning stride equals width or stride is zero or
        /// negative; for example width 640 with stride 640 is true, and width 640 with stride 648
        /// is false.
        /// </summary>
        public static bool RectDataIsConsecutive(RegionDescription dataDesc)
        {
            if ((dataDesc.stride > 0) && (dataDesc.width != dataDesc.stride))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// True when the region alone forms one unbroken run. A single row always does, and a
        /// taller region does when width is positive and regionWidth, width and stride are all
        /// equal.
        /// </summary>
        public static bool RectDataRegionIsConsecutive(RegionDescription dataDesc)
        {
            if (1 == dataDesc.regionHeight)
            {
                return true;
            }

            if ((dataDesc.width > 0) &&
                (dataDesc.regionWidth == dataDesc.width) &&
                (dataDesc.stride == dataDesc.width))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Flat index of the region's first element; stride 640, regionX 5 and regionY 2 give
        /// 2*640+5 = 1285.
        /// </summary>
        static int RectDataGetSubregionStartIndex(RegionDescription dataDesc)
        {
            return dataDesc.stride * dataDesc.regionY + dataDesc.regionX;
        }

        /// <summary>
        /// Fills elements with initValue and always returns 0. With doRegionFlag, each region row r
        /// gets regionWidth values written from r*stride+regionX. Without it, stride is zeroed and
        /// the single pass writes indices 0 to regionHeight*regionWidth-1, so a 4x3 region fills
        /// indices 0..11 whatever its origin. dst is only indexed, never replaced.
        /// </summary>
        public static int RectDataInitWith<data_type>(bool validateParamsFlag, bool doRegionFlag,
                ref data_type[] dst, RegionDescription dstDesc, data_type initValue)
        {
            const int method_result_success = 0;

            int method_result = method_result_success;
            int startRow = dstDesc.regionY;
            int endRow = dstDesc.regionY + dstDesc.regionHeight;
            int startCol = dstDesc.regionX;
            int endCol = dstDesc.regionX + dstDesc.regionWidth;
            int stride = dstDesc.stride;

            if (false == doRegionFlag)
            {
                startRow = 0;
                endRow = 1;
                startCol = 0;
                endCol = dstDesc.regionHeight * dstDesc.regionWidth;
                stride = 0;
            }

            for (int r = startRow; r < endRow; ++r)
            {
                int dstIndex = r * stride + startCol;

                for (int c = startCol; c < endCol; ++c)
                {
                    dst[dstIndex++] = initValue;
                }
            }

            return method_result;
        }

        /// <summary>
        /// Wrapper for uint data. dst is passed by value here, which is enough because the generic
        /// method only writes elements and never reassigns the array.
        /// </summary>
        public static int UIntRectDataInitWith(bool validateParamsFlag, bool doRegionFlag,
                uint[] dst, RegionDescription dstDesc, uint initValue)
        {
            return RectDataInitWith<uint>(validateParamsFlag, doRegionFlag,
                ref dst, dstDesc, initValue);
        }

        /// <summary>
        /// Wrapper for float data that forwards the caller's own array reference.
        /// </summary>
        public static int FloatRectDataInitWith(bool validateParamsFlag, bool doRegionFlag,
                ref float[] dst, RegionDescription dstDesc, float initValue)
        {
            return RectDataInitWith<float>(validateParamsFlag, doRegionFlag,
                ref dst, dstDesc, initValue);
        }

        /// <summary>
        /// Copies ushort samples into dst as float, packed row after row from index 0, and returns
        /// dst. Source rows are addressed with srcDesc.stride, so padded sources are handled.
        /// Example: source stride 100 with a 4x3 region at (10,20) reads source indices 2010-2013,
        /// 2110-2113 and 2210-2213 into dst 0-11. dst must hold regionWidth*regionHeight values in
        /// region mode or width*height otherwise.
        /// </summary>
        public static float[] UShortRectDataExtractFloatRectRegion(bool validateParamsFlag, bool doRegionFlag,
                float[] dst, ushort[] src, ref RegionDescription dstDesc, RegionDescription srcDesc)
        {
            // With the region flag dstDesc keeps the source origin, so the loop below walks the
            // source rectangle; without it the whole source image is copied from the origin.
            if (doRegionFlag)
            {
                dstDesc.regionX = srcDesc.regionX;
                dstDesc.regionY = srcDesc.regionY;
                dstDesc.width = dstDesc.regionWidth = dstDesc.stride = srcDesc.regionWidth;
                dstDesc.height = dstDesc.regionHeight = srcDesc.regionHeight;
            }
            else
            {
                dstDesc.regionX = dstDesc.regionY = 0;
                dstDesc.width = dstDesc.regionWidth = dstDesc.stride = srcDesc.width;
                dstDesc.height = dstDesc.regionHeight = srcDesc.height;
            }

            int startRow = dstDesc.regionY;
            int endRow = dstDesc.regionY + dstDesc.regionHeight;
            int startCol = dstDesc.regionX;
            int endCol = dstDesc.regionX + dstDesc.regionWidth;
            int dstStride = dstDesc.stride;
            // The destination index is never reset per row, which is what packs the output with no
            // gaps between rows.
            int dstIndex = 0;

            for (int r = startRow; r < endRow; ++r)
            {
                int srcIndex = r * srcDesc.stride + startCol;

                for (int c = startCol; c < endCol; ++c)
                {
                    float srcValue = (float)src[srcIndex];

                    dst[dstIndex] = srcValue;

                    srcIndex += 1;
                    dstIndex += 1;
                } //for cols
            } //for rows

            return dst;
        }

        /// <summary>
        /// Copies ushort samples into dst as uint and returns dst. Unlike the float version, it
        /// keeps the caller's dstDesc.regionX and regionY and writes each output row at (output row
        /// + regionY)*stride + regionX, after stride has been set to the walked width.
        /// </summary>
        public static uint[] UShortRectDataExtractUIntRectRegion(bool validateParamsFlag, bool doRegionFlag,
                uint[] dst, ushort[] src, ref RegionDescription dstDesc, RegionDescription srcDesc)
        {
            if (doRegionFlag)
            {
                dstDesc.width = dstDesc.regionWidth = dstDesc.stride = srcDesc.regionWidth;
                dstDesc.height = dstDesc.regionHeight = srcDesc.regionHeight;
            }
            else
            {
                dstDesc.width = dstDesc.regionWidth = dstDesc.stride = srcDesc.width;
                dstDesc.height = dstDesc.regionHeight = srcDesc.height;
            }

            // Region mode walks the source region. Whole-image mode starts at dstDesc.regionY and
            // regionX as supplied, so with both zero the whole source is copied from its origin.
            // Example: a 4x3 source region at (10,20) with a destination origin of (0,0) gives
            // destination rows starting at 0, 4 and 8.
            int startRow = doRegionFlag ? srcDesc.regionY : dstDesc.regionY;
            int endRow = startRow + dstDesc.regionHeight;
            int startCol = doRegionFlag ? srcDesc.regionX : dstDesc.regionX;
            int endCol = startCol + dstDesc.regionWidth;
            int dstStride = dstDesc.stride;

            for (int r = startRow; r < endRow; ++r)
            {
                // r - startRow is the output row number, so the first walked row always lands on
                // dstDesc.regionY whatever source row it came from.
                int dstIndex = (r - startRow + dstDesc.regionY) * dstDesc.stride + dstDesc.regionX;
                // The source row is addressed with the source's own stride.
                int srcIndex = r * srcDesc.stride + startCol;

                for (int c = startCol; c < endCol; ++c)
                {
                    uint srcValue = (uint)src[srcIndex];

                    dst[dstIndex] = srcValue;

                    dstIndex += 1;
                    srcIndex += 1;
                } //for cols
            } //for rows

            return dst;
        }

        /// <summary>
        /// Counts values strictly greater than cmpValue and returns the count; cmpValue 20 with
        /// values 10, 25 and 30 gives 2. A NaN element is never counted because any comparison with
        /// NaN is false.
        /// </summary>
        public static int FloatRectDataCountGT(bool validateParamsFlag, bool doRegionFlag,
                float[] data, RegionDescription dataDesc, float cmpValue)
        {
            int totalCountGT = 0;

            int startRow = dataDesc.regionY;
            int endRow = dataDesc.regionY + dataDesc.regionHeight;
            int startCol = dataDesc.regionX;
            int endCol = dataDesc.regionX + dataDesc.regionWidth;
            int stride = dataDesc.stride;

            // Without the region flag the count covers the flat run of regionHeight*regionWidth
            // values from index 0, as in the other methods in this class; stride is left as is but
            // only row 0 is visited.
            if (false == doRegionFlag)
            {
                startRow = 0;
                endRow = 1;
                startCol = 0;
                endCol = dataDesc.regionHeight * dataDesc.regionWidth;
            }

            for (int r = startRow; r < endRow; ++r)
            {
                int index = r * stride + startCol;

                for (int c = startCol; c < endCol; ++c)
                {
                    if (cmpValue < data[index])
                    {
                        totalCountGT += 1;
                    }
                    index += 1;
                }
            }

            return totalCountGT;
        }

        /// <summary>
        /// Adds the walked values and returns the total: region rows one by one with doRegionFlag,
        /// otherwise the first regionHeight*regionWidth values from index 0. The running total is a
        /// single-precision float, so small values added to a large total can be rounded away.
        /// </summary>
        public static float FloatRectDataSum(bool validateParamsFlag, bool doRegionFlag,
                float[] data, RegionDescription dataDesc)
        {
            float totalSum = (float)0.0;

            int startRow = dataDesc.regionY;
            int endRow = dataDesc.regionY + dataDesc.regionHeight;
            int startCol = dataDesc.regionX;
            int endCol = dataDesc.regionX + dataDesc.regionWidth;
            int stride = dataDesc.stride;

            if (false == doRegionFlag)
            {
                startRow = 0;
                endRow = 1;
                startCol = 0;
                endCol = dataDesc.regionHeight * dataDesc.regionWidth;
                stride = 0;
            }

            for (int r = startRow; r < endRow; ++r)
            {
                int index = r * stride + startCol;

                for (int c = startCol; c < endCol; ++c)
                {
                    float value = data[index];

                    totalSum += value;
                    index += 1;
                }
            }

            return totalSum;
        }

        /// <summary>
        /// Divides numerator by denominator element by element into ratioData, packed from index 0,
        /// and returns it. The walk always follows the numerator's region bounds; doRegionFlag only
        /// decides whether ratioDesc is shaped to that region or to the whole numerator image.
        /// Float division by zero yields infinity or NaN rather than throwing.
        /// </summary>
        public static float[] FloatRectDataDiv(bool validateParamsFlag, bool doRegionFlag,
                ref float[] ratioData, float[] numeratorData, float[] denumeratorData,
                ref RegionDescription ratioDesc, RegionDescription numeratorDesc, RegionDescription denumeratorDesc)
        {

            if (doRegionFlag)
            {
                ratioDesc.width = ratioDesc.regionWidth = ratioDesc.stride = numeratorDesc.regionWidth;
                ratioDesc.height = ratioDesc.regionHeight = numeratorDesc.regionHeight;
            }
            else
            {
                ratioDesc.width = ratioDesc.regionWidth = ratioDesc.stride = numeratorDesc.width; ;
                ratioDesc.height = ratioDesc.regionHeight = numeratorDesc.height; ;
            }

            int startRow = numeratorDesc.regionY;
            int endRow = numeratorDesc.regionY + numeratorDesc.regionHeight;
            int startCol = numeratorDesc.regionX;
            int endCol = numeratorDesc.regionX + numeratorDesc.regionWidth;
            int numeratorStride = numeratorDesc.stride;
            int ratioIndex = 0;

            for (int r = startRow; r < endRow; ++r)
            {
                int numeratorIndex = r * numeratorStride + startCol;
                // The denominator is aligned by offset: numerator row regionY maps to denominator
                // row denumeratorDesc.regionY, and columns start at denumeratorDesc.regionX. The
                // two regions therefore need equal size but not equal position.
                int denumeratorIndex = (r - startRow + denumeratorDesc.regionY) * denumeratorDesc.stride + denumeratorDesc.regionX;
                {
                    for (int c = startCol; c < endCol; ++c)
                    {
                        float numerator = numeratorData[numeratorIndex];
                        float denumerator = denumeratorData[denumeratorIndex];

                        ratioData[ratioIndex] = numerator / denumerator;

                        ratioIndex += 1;
                        numeratorIndex += 1;
                        denumeratorIndex += 1;
                    } //for cols
                }
            } //for rows

            return ratioData;
        }

        /// <summary>
        /// Multiplies data1 and data2 element by element into productData, packed from index 0, and
        /// returns it. data2 is read at data1's index, so both arrays must share data1's layout,
        /// and productDataDesc is neither read nor changed. Without doRegionFlag the first
        /// regionHeight*regionWidth elements are used, so a 2x3 region gives six products.
        /// </summary>
        public static float[] FloatRectDataMul(bool validateParamsFlag, bool doRegionFlag,
                float[] productData, float[] data1, float[] data2,
                RegionDescription productDataDesc, RegionDescription data1Desc, RegionDescription data2Desc)
        {
            int startRow = data1Desc.regionY;
            int endRow = data1Desc.regionY + data1Desc.regionHeight;
            int startCol = data1Desc.regionX;
            int endCol = data1Desc.regionX + data1Desc.regionWidth;
            int stride = data1Desc.stride;

            if (false == doRegionFlag)
            {
                startRow = 0;
                endRow = 1;
                startCol = 0;
                endCol = data1Desc.regionHeight * data1Desc.regionWidth;
                stride = 0;
            }

            int productIndex = 0;

            for (int r = startRow; r < endRow; ++r)
            {
                int index = r * stride + startCol;

                 for (int c = startCol; c < endCol; ++c)
                {
                    float d1 = data1[index];
                    float d2 = data2[index];

                    productData[productIndex] = d1 * d2;

                    productIndex += 1;
                    index += 1;
                } //for cols
            } //for rows

            return productData;
        }

        /// <summary>
        /// Writes the absolute difference of the two sources for each element of srcData1's region
        /// into dstData and returns it. The ushort operands are widened to int before subtracting,
        /// so 100 and 300 give 200 with no wraparound, and the result always fits back into a
        /// ushort.
        /// </summary>
        public static ushort[] UShortRectDataAbsDiff(bool validateParamsFlag, bool doRegionFlag,
                ushort[] dstData, ushort[] srcData1, ushort[] srcData2,
                RegionDescription dstDataDesc, RegionDescription srcData1Desc, RegionDescription srcData2Desc)
        {
            // Region mode sets the size but keeps the caller's destination stride and origin;
            // whole-image mode also sets stride to the source width. In both modes the loop walks
            // srcData1's region bounds.
            if (doRegionFlag)
            {
                dstDataDesc.width = dstDataDesc.regionWidth = srcData1Desc.regionWidth;
                dstDataDesc.height = dstDataDesc.regionHeight = srcData1Desc.regionHeight;
            }
            else
            {
                dstDataDesc.width = dstDataDesc.regionWidth = dstDataDesc.stride = srcData1Desc.width; ;
                dstDataDesc.height = dstDataDesc.regionHeight = srcData1Desc.height; ;
            }

            int startRow = srcData1Desc.regionY;
            int endRow = srcData1Desc.regionY + srcData1Desc.regionHeight;
            int startCol = srcData1Desc.regionX;
            int endCol = srcData1Desc.regionX + srcData1Desc.regionWidth;

            for (int r = startRow; r < endRow; ++r)
            {
                int srcIndex1 = r * srcData1Desc.stride + startCol;
                int srcIndex2 = (r - startRow + srcData2Desc.regionY) * srcData2Desc.stride + srcData2Desc.regionX;
                int dstIndex = (r - startRow + dstDataDesc.regionY) * dstDataDesc.stride + dstDataDesc.regionX;

                for (int c = startCol; c < endCol; ++c)
                {
                    ushort src1Value = srcData1[srcIndex1];
                    ushort src2Value = srcData2[srcIndex2];

                    dstData[dstIndex] = (ushort)Math.Abs(src2Value - src1Value);

                    dstIndex += 1;
                    srcIndex1 += 1;
                    srcIndex2 += 1;
                } //for cols
            } //for rows

            return dstData;
        }

        /// <summary>
        /// Finds the smallest and largest ushort in the walked area and always returns 0. Both
        /// results are seeded from the first walked element, so an empty region leaves both equal
        /// to that element. Without doRegionFlag, the first regionHeight*regionWidth values from
        /// index 0 are scanned; stride is kept, but only row 0 is visited.
        /// </summary>
        public static int UShortRectDataDetectMinMax(bool validateParamsFlag, bool doRegionFlag,
                ushort[] data, RegionDescription dataDesc, ref ushort detectedMin, ref ushort detectedMax)
        {
            const int method_result_success = 0;

            int method_result = method_result_success;

            int startRow = dataDesc.regionY;
            int endRow   = dataDesc.regionY + dataDesc.regionHeight;
            int startCol = dataDesc.regionX;
            int endCol   = dataDesc.regionX + dataDesc.regionWidth;
            int stride = dataDesc.stride;

            if (false == doRegionFlag)
            {
                startRow = 0;
                endRow = 1;
                startCol = 0;
                endCol = dataDesc.regionHeight * dataDesc.regionWidth;

            }

            // The seed index is stride*regionY+regionX in region mode and 0 in flat mode, because
            // startRow and startCol are then both zero.
            int index = startRow * stride + startCol;

            detectedMin = data[index];
            detectedMax = data[index];

            for (int r = startRow; r < endRow; ++r)
            {
                int idx = r * stride + startCol;

                for (int c = startCol; c < endCol; ++c)
                {
                    ushort value = data[idx++];

                    if (detectedMax < value)
                    {
                        detectedMax = value;
                    }

                    if (detectedMin > value)
                    {
                        detectedMin = value;
                    }
                }
            }

            return method_result;
        }

        /// <summary>
        /// Same seeded min/max scan for uint data; the bounds always come from the region rows and
        /// columns, stepped by the descriptor stride, whatever doRegionFlag holds.
        /// </summary>
        public static int UIntRectDataDetectMinMax(bool validateParamsFlag, bool doRegionFlag,
                uint[] data, RegionDescription dataDesc, ref uint detectedMin, ref uint detectedMax)
        {
            const int method_result_success = 0;

            int method_result = method_result_success;

            int startRow = dataDesc.regionY;
            int endRow = dataDesc.regionY + dataDesc.regionHeight;
            int startCol = dataDesc.regionX;
            int endCol = dataDesc.regionX + dataDesc.regionWidth;
            int stride = dataDesc.stride;

            int index = startRow * stride + startCol;

            detectedMin = data[index];
            detectedMax = data[index];

            for (int r = startRow; r < endRow; ++r)
            {
                int idx = r * stride + startCol;

                for (int c = startCol; c < endCol; ++c)
                {
                    uint value = data[idx++];

                    if (detectedMax < value)
                    {
                        detectedMax = value;
                    }

                    if (detectedMin > value)
                    {
                        detectedMin = value;
                    }
                }
            }

            return method_result;
        }

        /// <summary>
        /// Float version of the same region scan. Because comparisons with NaN are false, a NaN
        /// after the first element never becomes the minimum or maximum.
        /// </summary>
        public static int FloatRectDataDetectMinMax(bool validateParamsFlag, bool doRegionFlag,
                float[] data, RegionDescription dataDesc, ref float detectedMin, ref float detectedMax)
        {
            const int method_result_success = 0;

            int method_result = method_result_success;

            int startRow = dataDesc.regionY;
            int endRow = dataDesc.regionY + dataDesc.regionHeight;
            int startCol = dataDesc.regionX;
            int endCol = dataDesc.regionX + dataDesc.regionWidth;
            int stride = dataDesc.stride;

            int index = startRow * stride + startCol;

            detectedMin = data[index];
            detectedMax = data[index];

            for (int r = startRow; r < endRow; ++r)
            {
                int idx = r * stride + startCol;
                for (int c = startCol; c < endCol; ++c)
                {
                    float value = data[idx++];

                    if (detectedMax < value)
                    {
                        detectedMax = value;
                    }

                    if (detectedMin > value)
                    {
                        detectedMin = value;
                    }
                }
            }

            return method_result;
        }

        /// <summary>
        /// Finds a trimmed value range for ushort data by ignoring about percentFilter of the
        /// pixels at each end. It builds a histogram of the walked area, then takes as the minimum
        /// the first value where the count from the bottom exceeds the goal, and as the maximum the
        /// first where the count from the top does. Returns 0, or -1 when validation rejects
        /// percentFilter.
        /// </summary>
        public static int UShortRectDataDetectFilteredMinMax(bool validateParamsFlag, bool doRegionFlag,
                ushort[] data, RegionDescription dataDesc, float percentFilter, ref ushort filteredMin, ref ushort filteredMax)
        {
            const int method_result_success = 0;
            const int method_result_failure = -1;

            if (validateParamsFlag)
            {
                // percentFilter is a fraction, not a percent: 0.01 trims about one percent from
                // each end.
                if (float.IsInfinity(percentFilter) || float.IsNaN(percentFilter) ||
                    (percentFilter < 0.0F) || (percentFilter >= 1.0F))
                {
                    return method_result_failure;
                }

                // Validation also rejects filters of half or more.
                if (percentFilter >= 0.5F)
                {
                    return method_result_failure;
                }
            }

            int method_result = method_result_success;
            RegionDescription localDataDesc = new RegionDescription(dataDesc);

            int startIndex = 0;
            // Whole-image defaults: walk from index 0 over width columns and height rows, counted
            // as one flat run when the rows are packed.
            bool indexedIsConsecValsOnFirstPass = RectDataIsConsecutive(dataDesc);
            int stride = dataDesc.width;
            int regionHeight = dataDesc.height;

            int totalNumPixels;
            int partialNumPixels;
            int goalPixNumFlt;
            int histBinNdx;

            int[] dataHist;

            // Region mode starts at the region's first element and walks regionWidth columns by
            // regionHeight rows. The local stride variable holds the walked row width, while
            // dataDesc.stride still steps between source rows.
            if (doRegionFlag)
            {
                startIndex = RectDataGetSubregionStartIndex(dataDesc);
                indexedIsConsecValsOnFirstPass = RectDataRegionIsConsecutive(dataDesc);
                stride = localDataDesc.width = localDataDesc.regionWidth = localDataDesc.stride = dataDesc.regionWidth;
                regionHeight = localDataDesc.height = localDataDesc.regionHeight = dataDesc.regionHeight;
            }
            else
            {
                localDataDesc.regionX = localDataDesc.regionY = 0;
                localDataDesc.width = localDataDesc.regionWidth = localDataDesc.stride = dataDesc.width;
                localDataDesc.height = localDataDesc.regionHeight = dataDesc.height;
            }

            // Number of pixels to trim from each end, rounded to nearest; 0.01 of 640x480 is about
            // 3072, and adding 0.5 before truncation gives 3072.
            goalPixNumFlt = (int)(percentFilter * stride * regionHeight + 0.5F);

            // A zero filter, or a goal that rounds to 0, skips the histogram and falls through to
            // the exact min/max scan.
            if ((percentFilter > 0.0F) && (0 < goalPixNumFlt))
            {
                const int MaxImageDataScaleValue = 65536; // Atomic Pixel has 16-bit data
                // One bin for every possible ushort value, allocated fresh on each call.
                dataHist = new int[MaxImageDataScaleValue];
                {
                    // Packed data is counted as one run of row width times rows. Otherwise each
                    // row is counted separately, and the row start advances by the real stride to
                    // skip padding.
                    if (indexedIsConsecValsOnFirstPass)
                    {
                        int vals_index;

                        totalNumPixels = stride * regionHeight;
                        for (vals_index = 0; vals_index < totalNumPixels; ++vals_index)
                        {
                            dataHist[(int)(data[startIndex + vals_index])]++;
                        }
                    }
                    else
                    {
                        int rowStartIndex = startIndex;
                        for (int r = 0; r < regionHeight; ++r)
                        {
                            for (int c = 0; c < stride; ++c)
                            {
                                dataHist[(int)data[rowStartIndex + c]]++;
                            }

                            rowStartIndex += dataDesc.stride;
                        }
                    }

                    // Upward scan: filteredMin first takes the lowest non-empty bin, then is
                    // replaced by the bin where the running count first exceeds the goal. Example:
                    // goal 3 with bins 10:2, 11:1 and 12:5 gives running counts 2, 3 and 8, so the
                    // minimum is 12. If the count never exceeds the goal, the lowest non-empty
                    // value stands.
                    filteredMin = 0;
                    partialNumPixels = 0;
                    for (histBinNdx = 0; histBinNdx < MaxImageDataScaleValue; ++histBinNdx)
                    {
                        if ((0 != dataHist[histBinNdx]) && (0 == filteredMin))
                        {
                            filteredMin = (ushort)histBinNdx;
                        }

                        partialNumPixels += dataHist[histBinNdx];
                        if (goalPixNumFlt < partialNumPixels)
                        {
                            filteredMin = (ushort)histBinNdx;
                            break;
                        }
                    }

                    // The downward scan mirrors the upward one, starting from bin 65535, and
                    // yields the value where the count from the top first exceeds the goal.
                    filteredMax = MaxImageDataScaleValue - 1;
                    partialNumPixels = 0;
                    for (histBinNdx = MaxImageDataScaleValue - 1; 0 <= histBinNdx; --histBinNdx)
                    {
                        if ((0 != dataHist[histBinNdx]) && (MaxImageDataScaleValue - 1 == filteredMax))
                        {
                            filteredMax = (ushort)histBinNdx;
                        }

                        partialNumPixels += dataHist[histBinNdx];
                        if (goalPixNumFlt < partialNumPixels)
                        {
                            filteredMax = (ushort)histBinNdx;
                            break;
                        }
                    }
                }
            }
            else
            {
                // With nothing to trim, the exact minimum and maximum of the same area are
                // returned, and any nonzero result from that scan becomes -1.
                method_result = UShortRectDataDetectMinMax(false, doRegionFlag,
                        data, dataDesc, ref filteredMin, ref filteredMax);
                if (method_result_success != method_result)
                {
                    method_result = method_result_failure;
                }
            }

            return method_result;
        }

        /// <summary>
        /// Adds addData into accData wherever conditionalData at the matching position is below
        /// compareValue, and returns 0. The walk follows addData's region, with accData and
        /// conditionalData each offset by their own regionX and regionY so all three line up row
        /// for row. Example: with compareValue 100, conditional values 80 and 120 paired with add
        /// values 5 and 7 add only the 5.
        /// </summary>
        public static int UIntRectDataAddUShortDataOnConditionLT(bool validateParamsFlag, bool doRegionFlag,
                uint[] accData, ushort[] addData, ushort[] conditionalData, ushort compareValue,
                ref RegionDescription accDataDesc, RegionDescription addDataDesc, RegionDescription conditionalDataDesc)
        {
            const int method_result_success = 0;

            int method_result = method_result_success;

            // accDataDesc is reshaped to the walked size with a packed stride, and the accumulator
            // index math below uses that new stride.
            if (true == doRegionFlag)
            {
                accDataDesc.width = accDataDesc.regionWidth = accDataDesc.stride = addDataDesc.regionWidth;
                accDataDesc.height = accDataDesc.regionHeight = addDataDesc.regionHeight;
            }
            else
            {
                accDataDesc.width = accDataDesc.regionWidth = accDataDesc.stride = addDataDesc.width;
                accDataDesc.height = accDataDesc.regionHeight = addDataDesc.height;
            }

            int startRow = addDataDesc.regionY;
            int endRow = addDataDesc.regionY + addDataDesc.regionHeight;
            int startCol = addDataDesc.regionX;
            int endCol = addDataDesc.regionX + addDataDesc.regionWidth;

            for (int r = startRow; r < endRow; ++r)
            {
                int accumulatedIndex = (r - startRow + accDataDesc.regionY) * accDataDesc.stride + accDataDesc.regionX;
                // The conditional column starts at conditionalDataDesc.regionX.
                int conditionalIndex = (r - startRow + conditionalDataDesc.regionY) * conditionalDataDesc.stride + conditionalDataDesc.regionX;
                int addIndex = (r - startRow + addDataDesc.regionY) * addDataDesc.stride + addDataDesc.regionX;

                for (int c = startCol; c < endCol; ++c)
                {
                    if (conditionalData[conditionalIndex] < compareValue)
                    {
                        ushort addToAccValue = addData[addIndex];

                        // A uint plus a ushort; in the default unchecked context, a sum past
                        // uint.MaxValue wraps around.
                        accData[accumulatedIndex] += addToAccValue;
                    }

                    accumulatedIndex += 1;
                    conditionalIndex += 1;
                    addIndex += 1;
                } //for cols
            } //for rows

            return method_result;
        }

        /// <summary>
        /// Adds constantValue to accData wherever conditionalData is below compareValue, and
        /// returns 0. accDataDesc is not passed by ref but is a class, so the reshaping below is
        /// still visible to the caller. The walk starts at accDataDesc's caller-set regionX and
        /// regionY using the new size, and conditionalData is aligned by its own region origin.
        /// </summary>
        public static int UIntRectDataAddUShortConstantOnConditionLT(bool validateParamsFlag, bool doRegionFlag,
                ref uint[] accData, ushort[] conditionalData, ushort compareValue, ushort constantValue,
                RegionDescription accDataDesc, RegionDescription conditionalDataDesc)
        {
            const int method_result_success = 0;

            int method_result = method_result_success;

            if (true == doRegionFlag)
            {
                accDataDesc.width = accDataDesc.regionWidth = accDataDesc.stride = conditionalDataDesc.regionWidth;
                accDataDesc.height = accDataDesc.regionHeight = conditionalDataDesc.regionHeight;
            }
            else
            {
                accDataDesc.width = accDataDesc.regionWidth = accDataDesc.stride = conditionalDataDesc.width;
                accDataDesc.height = accDataDesc.regionHeight = conditionalDataDesc.height;
            }

            int startRow = accDataDesc.regionY;
            int endRow = accDataDesc.regionY + accDataDesc.regionHeight;
            int startCol = accDataDesc.regionX;
            int endCol = accDataDesc.regionX + accDataDesc.regionWidth;

            for (int r = startRow; r < endRow; ++r)
            {
                int accumulatedIndex = (r - startRow + accDataDesc.regionY) * accDataDesc.stride + accDataDesc.regionX;
                int conditionalIndex = (r - startRow + conditionalDataDesc.regionY) * conditionalDataDesc.stride + conditionalDataDesc.regionX;

                for (int c = startCol; c < endCol; ++c)
                {
                    if (conditionalData[conditionalIndex] < compareValue)
                    {
                        accData[accumulatedIndex] += constantValue;
                    }

                    accumulatedIndex += 1;
                    conditionalIndex += 1;
                } //for cols
            } //for rows

            return method_result;
        }

        /// <summary>
        /// Integer-divides numeratorData by denumeratorData element by element, stores the low 16
        /// bits of each quotient in ratioData, and returns it. Walk bounds and output placement
        /// come from ratioDataDesc after it is resized; numerator and denominator are aligned by
        /// their own region origins.
        /// </summary>
        public static ushort[] UIntRectDataDivConvertUShort(bool validateParamsFlag, bool doRegionFlag,
                ushort[] ratioData, uint[] numeratorData, uint[] denumeratorData,
                ref RegionDescription ratioDataDesc, RegionDescription numeratorDataDesc, RegionDescription denumeratorDataDesc)
        {
            if (doRegionFlag)
            {
                ratioDataDesc.width = ratioDataDesc.regionWidth = ratioDataDesc.stride = numeratorDataDesc.regionWidth;
                ratioDataDesc.height = ratioDataDesc.regionHeight = numeratorDataDesc.regionHeight;
            }
            else
            {
                ratioDataDesc.width = ratioDataDesc.regionWidth = ratioDataDesc.stride = numeratorDataDesc.width;
                ratioDataDesc.height = ratioDataDesc.regionHeight = numeratorDataDesc.height;
            }

            int startRow = ratioDataDesc.regionY;
            int endRow = ratioDataDesc.regionY + ratioDataDesc.regionHeight;
            int startCol = ratioDataDesc.regionX;
            int endCol = ratioDataDesc.regionX + ratioDataDesc.regionWidth;

            for (int r = startRow; r < endRow; ++r)
            {
                int ratioIndex = (r - startRow + ratioDataDesc.regionY) * ratioDataDesc.stride + ratioDataDesc.regionX;
                int numeratorIndex = (r - startRow + numeratorDataDesc.regionY) * numeratorDataDesc.stride + numeratorDataDesc.regionX;
                int denumeratorIndex = (r - startRow + denumeratorDataDesc.regionY) * denumeratorDataDesc.stride + denumeratorDataDesc.regionX;

                for (int c = startCol; c < endCol; ++c)
                {
                    uint numElem = numeratorData[numeratorIndex];
                    uint denElem = denumeratorData[denumeratorIndex];
                    // uint division truncates, so 1000/3 gives 333, and a zero denominator throws
                    // DivideByZeroException.
                    uint divElem = numElem / denElem;
                    // Only the low 16 bits are kept, so a quotient of 70000 is stored as 70000 -
                    // 65536 = 4464.
                    ushort ratioElem = (ushort)(divElem & 0xFFFF);

                    ratioData[ratioIndex] = ratioElem;

                    ratioIndex += 1;
                    numeratorIndex += 1;
                    denumeratorIndex += 1;

                }
            }

            return ratioData;
        }
    }
}
