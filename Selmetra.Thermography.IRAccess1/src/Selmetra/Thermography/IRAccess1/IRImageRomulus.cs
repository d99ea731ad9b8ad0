/*
 * Handles images of the Romulus camera family. The device-side thumbnail is cleared at
 * construction and, when saving to disk, regenerated from the fused bitmap. UpdateThumbnails
 * renders the fused image in the thumbnail's pixel format and fits it to the stored thumbnail size
 * on a white canvas when size or format differ. It then replaces zero 16-bit pixel values and
 * hands the locked pixel rows to the thumbnail data.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

using ClrMarshal;

using Selmetra.Thermography.AudioLib;

using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.IRImage;

namespace Selmetra.Thermography.IRAccess1
{
	internal sealed class IRImageRomulus : IRImgISI
	{
		internal IRImageRomulus(Selmetra.Thermography.IRAccess.IRFile_Base irFile, IRImageBase imageObj,
			IRBitmapGenerationSettings bmpGenerationSettings, bool irCameraBehaviorMode)
			: base(irFile, imageObj, bmpGenerationSettings, irCameraBehaviorMode)
		{
			// Same guard as the other camera families: a failure in marker setup disposes the base
			// object before the exception leaves the constructor.
			bool bContinue = false;
			try
			{
				this.InitMarkers_FlexCam();
				bContinue = true;
			}
			finally
			{
				if (!bContinue)
				{
					base.Dispose(true);
				}
			}
		}

		/// <summary>
		/// Retrieves the audio annotation (if any) from the IR image
		/// The type of this data is not finalized yet
		/// </summary>
		/// <exception cref="InvalidOperationException">
		/// No IR file has been opened yet.
		/// </exception>
		public override Selmetra.Thermography.AudioLib.AudioDataStream AudioAnnotation
		{
			get { return base.GetAudioDataStream(); }
			set { base.SetAudioDataStream(value); }
		}

		protected override unsafe void RemoveThumbnails()
		{
			// Passing a null pointer with zero sizes empties the stored thumbnail blob; nothing
			// happens when the image has no such thumbnail data.
			IThumbnailImageData imageData = IIRDataServices.GetTIDeviceSideThumbnailData(this._loader, false);
			if (null != imageData)
				imageData.SetThumbnailImageBlobPtr((void*) 0, (UInt32) 0, (UInt32) 0);
		}

		protected override unsafe void UpdateThumbnails(bool persistingToDisk)
		{
			// Only saves that persist to disk regenerate the thumbnail.
			if (persistingToDisk)
			{
			using (BitmapHandle readBitmap = new BitmapHandle())
			{
				IThumbnailImageData imageData = IIRDataServices.GetTIDeviceSideThumbnailData(this._loader, true);
				if (null != imageData)
				{
					int width = imageData.GetThumbnailImageWidth(), height = imageData.GetThumbnailImageHeight();
					readBitmap.reset(GetFusedBitmap(-1, -1, this.BlendingLevel, this.PIPMode, 0, "", 
						ThumbnailImageDataHelpers.GetPixelFormat(imageData),  System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor, 
						System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor, 0));
					int actualWidth = readBitmap.PeekBitmap().Width, actualHeight = readBitmap.PeekBitmap().Height;
					if (width != actualWidth || height != actualHeight || 
						readBitmap.PeekBitmap().PixelFormat != ThumbnailImageDataHelpers.GetPixelFormat(imageData))
					{
						using (BitmapHandle modBitmap = new BitmapHandle())
						{
							try
							{
								modBitmap.reset(new Bitmap(width, height,
									ThumbnailImageDataHelpers.GetPixelFormat(imageData)));
							}
							catch (OutOfMemoryException)
							{
								modBitmap.reset((Bitmap)null);
							}
							using (GraphicsHandle graphics = new GraphicsHandle())
							{
								graphics.reset(System.Drawing.Graphics.FromImage(modBitmap.PeekBitmap()));
								if (graphics.GetHandle() != null)
								{
									// The whole rendered image is scaled into the top-left
									// minWidth by minHeight area of a white canvas. For example, a
									// target of 80x60 and a rendered 160x120 fills the canvas
									// completely, while a target of 160x120 and a rendered 80x60
									// draws it unscaled at the top left with white around it.
									int minWidth = (width < actualWidth ? width : actualWidth), 
									minHeight = (height < actualHeight ? height : actualHeight);
									System.Drawing.Rectangle fullTargetRect
										= new System.Drawing.Rectangle(0, 0, width, height),
										fullSourceRect = new System.Drawing.Rectangle(0, 0, actualWidth,
										actualHeight), minRect = new System.Drawing.Rectangle(0, 0, minWidth, minHeight);
								
									using (System.Drawing.SolidBrush blackPaint = 
										new System.Drawing.SolidBrush(System.Drawing.Color.White))
										graphics.GetHandle().FillRectangle(blackPaint, 
											fullTargetRect);
									graphics.GetHandle().DrawImage(readBitmap.PeekBitmap(), 
										minRect, fullSourceRect, GraphicsUnit.Pixel);
								} // if (graphics.GetHandle() != null)
							} // using graphics
							// The converted bitmap replaces the rendered one, so the size, lock
							// and pixel pass below work on the resized copy.
							readBitmap.reset(modBitmap.release());
						} // using modBitmap
					} // if resizing/converting bitmap
					
					width = readBitmap.PeekBitmap().Width; height = readBitmap.PeekBitmap().Height;
					System.Drawing.Rectangle bitmapRect = new System.Drawing.Rectangle(0, 0, width, height);
					System.Drawing.Imaging.BitmapData lockedBits = readBitmap.PeekBitmap().LockBits(bitmapRect,
						System.Drawing.Imaging.ImageLockMode.ReadOnly, readBitmap.PeekBitmap().PixelFormat);
					{
						// Each pixel is read as a 16-bit value and any zero becomes 0x80; rows are
						// walked through Stride, so padding bytes at row ends are skipped.
						for (int rowIdx = 0; rowIdx < lockedBits.Height; ++rowIdx)
						{
							ushort* bitmapBits = (ushort*)((byte*)lockedBits.Scan0.ToPointer() + lockedBits.Stride * rowIdx);
							for (int colIdx = 0; colIdx < lockedBits.Width; ++colIdx)
							{
								if (0 == *bitmapBits)
									*bitmapBits = 0x80;
								++bitmapBits;
							}
						}
					}
					// The blob receives the row stride and stride times height bytes while the
					// bits are still locked; a non-positive stride skips this, unlocks, then
					// throws.
					if (lockedBits.Stride > 0)
						unsafe
						{
							System.IntPtr basePointer = lockedBits.Scan0;
							imageData.SetThumbnailImageBlobPtr((void*)basePointer, 
								(UInt32)System.Math.Abs(lockedBits.Stride),
								(UInt32)(System.Math.Abs(lockedBits.Stride) * height));
						}
					readBitmap.PeekBitmap().UnlockBits(lockedBits);
					if (lockedBits.Stride <= 0)
						throw new System.NotSupportedException("");
				}
			} // using readBitmap
			} // if (persistingToDisk)
		}
	}
}
