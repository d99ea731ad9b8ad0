using System;
using System.IO;
using System.Runtime.InteropServices;

using ClrMarshal;

using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRImage;
using Selmetra.Thermography.IS2;
using Selmetra.Thermography.LibSupport1;

namespace Selmetra.Thermography.IRAccess1
{
	/// <summary>
	/// Encapsulates functionality to allow manipulation of IR image files 
	/// from a .NET application.
	/// </summary>
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("E858024D-C8BA-45E4-9126-9829F8F76311")]
	public sealed class IRFileObject : IRFile
	{
		// IR image object open flags
		private uint m_openFlags;

		// IS2 loader of the loaded IR image
		private IS2Loader m_loader;

		// The loaded IR image
		private IRImgISI m_irImage;

		// File name of the IR image file
		private string m_fileName;

		// File name of the IR image file excluding the path and the extension
		private string m_nameWithoutExtension;

		// Fully qualified pathname for the IR image file
		private string m_fullPath;

		public IRFileObject()
		{
			m_openFlags = 0;
			m_loader = null;
			m_irImage = null;
			m_fileName = null;
			m_nameWithoutExtension = null;
			m_fullPath = null;
		}

		/// <summary>
		/// The name of the open IR file without the path
		/// </summary>
		public string Name
		{
			get { return m_fileName; }
		}

		/// <summary>
		/// The name of the open IR file excluding the path and the extension
		/// </summary>
		public string NameWithoutExtension
		{
			get { return m_nameWithoutExtension; }
		}

		/// <summary>
		/// The full path of the open IR file.
		/// </summary>
		public string FullPath
		{
			get { return m_fullPath; }
		}

		/// <summary>
		/// The IR image that has been loaded
		/// </summary>
		public IRImg LoadedIRImage
		{
			get { return m_irImage; }
		}

		/// <summary>
		/// Opens the IR file.
		/// </summary>
		/// <param name="fileName">
		/// The name of the file to open
		/// </param>
		/// <param name="openFlags">
		/// This parameter specifies the way the files are opened.
		/// Interactive mode is not valid yet ([flags &amp; 8] == 0).
		/// </param>
		/// <param name="bmpGenerationSettings">
		/// Determines the precision of the generation of fused visual imagery;
		/// If it is null, "medium precision" is used by default.
		/// </param>
		/// <param name="log">
		/// This debugging entity can be set to null.
		/// </param>
		/// <param name="showProgressBar">
		/// true will display a progress bar while the loading takes place.
		/// false will not display a progress bar while the loading takes place.
		/// </param>
		/// <exception cref="InvalidOperationException">
		/// Thrown if IR file has already been opened.
		/// </exception>
		/// <exception cref="ArgumentException">
		/// Thrown if the file name is null or empty or if interactive mode is requested.
		/// </exception>
		/// <exception cref="NotSupportedException">Thrown if the file type is not supported</exception>
		/// <exception cref="IRAccessLibException">Thrown if the file loader reports an error</exception>
		public IRImg Load(string fileName, uint openFlags,
			IIRBitmapGenerationSettings bmpGenerationSettings,
			IDebuggingLogger log,
			[MarshalAs(UnmanagedType.U1)] bool showProgressBar)
		{
			ImageTypes fileType = default(ImageTypes);
			return LoadPrivate(fileName, openFlags, bmpGenerationSettings, 
				false, ref fileType, log, showProgressBar);
		}

		/// <summary>
		/// Opens the IR file in read and write mode using the initial library release 
		/// bitmap generation settings.
		/// </summary>
		/// <param name="fileName">The name of the file to open</param>
		/// <param name="log">This debugging entity can be set to null.</param>
		/// <param name="showProgressBar">
		/// true will display a progress bar while the loading takes place.
		/// false will not display a progress bar while the loading takes place.
		/// </param>
		public IRImg Load(string fileName,
			IDebuggingLogger log,
			[MarshalAs(UnmanagedType.U1)] bool showProgressBar)
		{
			ImageTypes fileType = default(ImageTypes);
			return LoadPrivate(fileName, 2u,
				IRBitmapGenerationSettings.InitialLibraryReleaseSettings, false, ref fileType,
				log, showProgressBar);
		}

		/// <summary>
		/// Opens the IR file with open mode 0 using the initial library release 
		/// bitmap generation settings.
		/// </summary>
		/// <param name="fileName">The name of the file to open</param>
		/// <param name="irCameraBehaviorMode">Reserved for future use.</param>
		/// <param name="log">This debugging entity can be set to null.</param>
		/// <param name="showProgressBar">
		/// true will display a progress bar while the loading takes place.
		/// false will not display a progress bar while the loading takes place.
		/// </param>
		public IRImg LoadEx(string fileName,
			[MarshalAs(UnmanagedType.U1)] bool irCameraBehaviorMode,
			IDebuggingLogger log,
			[MarshalAs(UnmanagedType.U1)] bool showProgressBar)
		{
			ImageTypes fileType = default(ImageTypes);
			return LoadPrivate(fileName, 0u,
				IRBitmapGenerationSettings.InitialLibraryReleaseSettings, false,
				ref fileType, log, showProgressBar);
		}

		/// <summary>
		/// Saves the IR file onto the same file it was loaded from.
		/// </summary>
		/// <param name="log">Can be set to null.</param>
		/// <param name="showProgressBar">
		/// true will display a progress bar while the saving takes place.
		/// false will not display a progress bar while the saving takes place.
		/// </param>
		/// <exception cref="ReadOnlyException">
		/// Thrown if the media is read-only or the IR file is read-only.
		/// </exception>
		/// <exception cref="InvalidOperationException">Thrown if <C>Load</C> method has not been called.</exception>
		public void Save(IDebuggingLogger log,
			[MarshalAs(UnmanagedType.U1)] bool showProgressBar)
		{
			if (null == m_irImage)
				throw new InvalidOperationException("Invalid IRFileObject state: IR image has not yet been loaded");
			SaveAs(null, log, showProgressBar);
		}

		/// <summary>
		/// Saves the IR file using the specified path
		/// </summary>
		/// <param name="fileName">
		/// The name of the new file where the IR image is going 
		/// to be stored
		/// </param>
		/// <param name="log">Can be set to null.</param>
		/// <param name="showProgressBar">
		/// true will display a progress bar while the saving takes place.
		/// false will not display a progress bar while the saving takes place.
		/// </param>
		/// <exception cref="ReadOnlyException">
		/// Thrown if the media is read-only or the IR file is read-only.
		/// </exception>
		public void SaveAs(string fileName,
			IDebuggingLogger log,
			[MarshalAs(UnmanagedType.U1)] bool showProgressBar)
		{
			SaveAs_Internal(fileName, log, showProgressBar);
		}

		/// <summary>
		/// Serializes the IR data to an in-memory image file and loads a new IR image from it.
		/// </summary>
		/// <param name="log">Can be set to null.</param>
		/// <param name="showProgressBar">
		/// true will display a progress bar while the saving takes place.
		/// false will not display a progress bar while the saving takes place.
		/// </param>
		/// <exception cref="InvalidOperationException">Thrown if no IR image has been loaded.</exception>
		public IRImg SaveAsRAMFile(IDebuggingLogger log,
			[MarshalAs(UnmanagedType.U1)] bool showProgressBar)
		{
			if (null == m_irImage)
				throw new InvalidOperationException("Invalid IRFileObject state: IR image has not yet been loaded");

			IRImg clonedIRImg;
			try
			{
				// Advise the IR image object that a save operation is about to take place
				m_irImage.PrepareForSave(false);
				// The buffer handle disposes the memory stream on every path unless release()
				// hands ownership over first.
				using (BufferedRamHandle pBuffer = new BufferedRamHandle())
				{
					try
					{
						pBuffer.reset(new BufferedIO_RAM(false));
					}
					catch (OutOfMemoryException)
					{
						// An out-of-memory failure leaves the handle empty, and the loader's Save
						// call then reports the failure as a nonzero error code.
						pBuffer.reset(null);
					}
					int loaderError = m_loader.Save(pBuffer.GetHandle());
					// Ownership of the serialized buffer is taken before the error check, so the
					// handle no longer owns it when the exception is thrown.
					BufferedIO memoryBuffer = pBuffer.release();
					if (0 != loaderError)
						IRAccessLibException.ThrowIOException(null, loaderError);

					using (IRFileObjectHandle clonedIRFileObject = new IRFileObjectHandle())
					{
						clonedIRFileObject.reset(new IRFileObject());
						// Deserialize the memory buffer into the new IR file object
						using (LoaderHandle pIS2Loader = new LoaderHandle(IS2Loader.LoadIS2(memoryBuffer, 1u, ref loaderError)))
						{
							ImageTypes fileType = default(ImageTypes);
							// LoadPrivate_IS2 disposes the handle it receives in its finally
							// block, so a separate wrapper is passed and the outer using keeps its
							// own handle.
							LoaderHandle pLoader = new LoaderHandle(pIS2Loader);
							IRFileObject clonedFileObject = clonedIRFileObject.op_MemberSelection();
							IRBitmapGenerationSettings settings = IRBitmapGenerationSettings.InitialLibraryReleaseSettings;
							// Open flag 2 and the initial release settings match the read-write
							// Load overload, so the clone loads the same way a plain Load would.
							clonedIRImg = clonedFileObject.LoadPrivate_IS2(pLoader, 2u, settings, false,
								ref fileType, log, showProgressBar);
						}
					}
				}
			}
			finally
			{
				// PrepareForSave(false) is always paired with this call, even when serialization
				// or reloading throws.
				m_irImage.DoAfterSaveProcessing();
			}
			return clonedIRImg;
		}

		/// <summary>
		/// Takes over the IR image, loader and file attributes of the IR file of <paramref name="existingFile"/>.
		/// </summary>
		/// <param name="existingFile">
		/// An object whose IR file is an <see cref="IRFileObject"/>.
		/// </param>
		/// <param name="showProgressBar">
		/// true will display a progress bar while the loading takes place.
		/// false will not display a progress bar while the loading takes place.
		/// </param>
		public IRImg LoadFromRAMFile(IRLoadable existingFile,
			[MarshalAs(UnmanagedType.U1)] bool showProgressBar)
		{
			// Only an IRFileObject is expected here; any other file type makes the cast yield
			// null, and the next member access throws.
			using (IRFileBaseHandle pIRFileBase = new IRFileBaseHandle(existingFile.File))
			{
				// only IRFileObjects can be passed to IRFileObject methods
				IRFileObject pDerivedClassObject = pIRFileBase.GetHandle() as IRFileObject;

				// copy the clone properties into this object
				this.m_openFlags = pDerivedClassObject.m_openFlags;
				// The image and loader are shared with the source object, not copied, so both
				// objects refer to the same instances.
				this.m_irImage = pDerivedClassObject.m_irImage;

				IS2Loader pCloneIS2Loader = pDerivedClassObject.m_loader;
				this.m_loader = pCloneIS2Loader;
				string tempPath = pCloneIS2Loader.GetFullFilePath();
				// An in-memory loader may have no path, and in that case the name fields keep
				// their previous values.
				if (!string.IsNullOrEmpty(tempPath))
				{
					this.m_fullPath = tempPath;
					this.m_fileName = Path.GetFileName(tempPath);
					this.m_nameWithoutExtension = Path.GetFileNameWithoutExtension(this.m_fullPath);
				}
				pIRFileBase.release();
				return this.m_irImage;
			}
		}

		internal void SaveAs_Internal(string fileName,
			IDebuggingLogger log,
			[MarshalAs(UnmanagedType.U1)] bool showProgressBar)
		{
			if (null == m_irImage)
				throw new InvalidOperationException("Invalid IRFileObject state: IR image has not yet been loaded");

			// The loader sets these flags only to classify a failure; they are read only when it
			// returns a nonzero error.
			bool bReadOnlyMedia = false, bIOPermissionError = false, bLossOfFileDueToInternalError = false;
			try
			{
				// Advise the IR image object that a save operation is about to take place
				m_irImage.PrepareForSave(true);
				int loaderError = m_loader.ReSave(fileName, ref bReadOnlyMedia, 
					ref bIOPermissionError,
					ref bLossOfFileDueToInternalError);
				if (0 != loaderError)
				{
					// The checks run in a fixed order: loss of the file takes precedence, then
					// read-only media, then missing permission, then a generic I/O error.
					if (bLossOfFileDueToInternalError)
						LossOfIRFileException.Throw(loaderError);
					if (bReadOnlyMedia)
						ReadOnlyException.ThrowReadOnlyMedia(null);
					if (bIOPermissionError)
						ReadOnlyException.ThrowReadOnlyFile(null);
					IRAccessLibException.ThrowIOException(null, loaderError);
				}
				// Update the file/path attributes if the IR image was saved to a new file
				if (!string.IsNullOrEmpty(fileName))
				{
					string tempPath = m_loader.GetFullFilePath();
					this.m_fullPath = tempPath;
					this.m_fileName = Path.GetFileName(tempPath);
					this.m_nameWithoutExtension = Path.GetFileNameWithoutExtension(this.m_fullPath);
				}
			}
			finally
			{
				// Always runs after PrepareForSave(true), whether or not the save succeeded.
				m_irImage.DoAfterSaveProcessing();
			}
		}

		public bool IsReadOnly
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				// Starting at true makes a file on CD-ROM count as read-only without asking the
				// loader.
				bool readOnlyFile = true;
				ThrowIfIRImageIsNotLoaded();
				if (m_loader.IsLoadedFromCDROM())
					return readOnlyFile;
				int rtn = m_loader.GetReadOnlyAttribute(ref readOnlyFile);
				if (0 != rtn)
					IRAccessLibException.ThrowIOException(m_fullPath, rtn);
				return readOnlyFile;
			}
		}

		public bool IsOnReadOnlyMedia
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				ThrowIfIRImageIsNotLoaded();
				return m_loader.IsLoadedFromCDROM();
			}
		}

		public int OpenFlags
		{
			get
			{
				ThrowIfIRImageIsNotLoaded();
				return (int)m_openFlags;
			}
		}

		internal uint GetOpenFlagsInternal()
		{
			return m_openFlags;
		}

		/// <summary>
		/// On success, an object can load only once; a second call throws instead of replacing the
		/// loaded image.
		/// </summary>
		private IRImg LoadPrivate(string fileName, uint openFlags,
			IIRBitmapGenerationSettings bmpGenerationSettings,
			[MarshalAs(UnmanagedType.U1)] bool irCameraBehaviorMode,
			ref ImageTypes fileType,
			IDebuggingLogger log,
			[MarshalAs(UnmanagedType.U1)] bool showProgressBar)
		{
			fileType = default(ImageTypes);
			if (null != m_irImage)
				throw new InvalidOperationException(
					"IR image has already been loaded. Use another instance of IRFileObject "
					+ "if you want to load another IR image file.");

			if (string.IsNullOrEmpty(fileName))
				throw new ArgumentException("Null/Empty IR file name", "fileName");

			// Interactive mode is not supported yet
			if ((openFlags & 8) == 8)
				throw new ArgumentException("Interactive open mode is reserved for future use");

			m_openFlags = openFlags;
			int loaderError = 0;
			// This is a direct cast, so settings of any other IIRBitmapGenerationSettings
			// implementation throw an InvalidCastException.
			IRBitmapGenerationSettings pIRBitmapSettings = (IRBitmapGenerationSettings)bmpGenerationSettings;
			if (null == bmpGenerationSettings)
				pIRBitmapSettings = IRBitmapGenerationSettings.DefaultMediumQualityMediumSpeedSettings;
			IRImageBase pImageBase = IRImageBase.LoadFromFile(fileName, openFlags, ref fileType, ref loaderError);
			// A loader error counts as a failure even when an image object was returned.
			if (null != pImageBase && 0 == loaderError)
				return LoadPrivate_IS2_2(pImageBase, openFlags, pIRBitmapSettings,
					irCameraBehaviorMode, ref fileType, log, showProgressBar);

			throw new IRAccessLibException(string.Format(
				"IR file loader experienced error ({0}[0x{1:X8}]) while loading "
				+ "the file {2}", loaderError, loaderError,
				IRAccessLibException.DecorateFileName(fileName)));
		}

		/// <summary>
		/// Takes ownership of the loader handle and disposes it on every exit, including a
		/// validation failure.
		/// </summary>
		private IRImg LoadPrivate_IS2(LoaderHandle loader, uint openFlags,
			IIRBitmapGenerationSettings bmpGenerationSettings,
			[MarshalAs(UnmanagedType.U1)] bool irCameraBehaviorMode,
			ref ImageTypes fileType,
			IDebuggingLogger log,
			[MarshalAs(UnmanagedType.U1)] bool showProgressBar)
		{
			try
			{
				if (null != m_irImage)
					throw new InvalidOperationException(
						"IR image has already been loaded. Use another instance of IRFileObject "
						+ "if you want to load another IR image file.");

				if (null == loader.GetLoader())
					throw new ArgumentException("Null IS2 loader", "loader");

				// Interactive mode is not supported yet
				if ((openFlags & 8) == 8)
					throw new ArgumentException("Interactive open mode is reserved for future use");

				this.m_openFlags = openFlags;
				int loaderError = 0;
				IRBitmapGenerationSettings pIRBitmapSettings = (IRBitmapGenerationSettings)bmpGenerationSettings;
				if (null == bmpGenerationSettings)
					pIRBitmapSettings = IRBitmapGenerationSettings.DefaultMediumQualityMediumSpeedSettings;
				LoaderHandle pLoader = new LoaderHandle(loader);
				IRImageBase pImageBase = IRImageBase.LoadFromRAM(pLoader, openFlags, ref fileType,
					ref loaderError);
				if (null == pImageBase || 0 != loaderError)
					throw new IRAccessLibException(string.Format(
						"IR file loader experienced error ({0}[0x{1:X8}]) while loading "
						+ "the IS2 data", loaderError, loaderError));

				return this.LoadPrivate_IS2_2(pImageBase, openFlags, pIRBitmapSettings,
					irCameraBehaviorMode, ref fileType, log, showProgressBar);
			}
			finally
			{
				if (null != loader)
					loader.Dispose();
			}
		}

		private IRImg LoadPrivate_IS2_2(IRImageBase imageObj, uint openFlags,
			IRBitmapGenerationSettings bmpGenerationSettings,
			[MarshalAs(UnmanagedType.U1)] bool irCameraBehaviorMode,
			ref ImageTypes fileType,
			IDebuggingLogger log,
			[MarshalAs(UnmanagedType.U1)] bool showProgressBar)
		{
			IRImgISI irImage = null;
			// Only extension-based types get a handler; for any other type the method returns
			// m_irImage, which is still null on a fresh object.
			if (ImageTypes.ImageTypes_ExtensionBased == fileType)
			{
				// Decide the type of the IR image object to create based on the 
				// IR camera family of the loaded image
				switch (imageObj.GetIRCameraFamily())
				{
				case IR_CAMERA_FAMILY.FLEXCAM:
					irImage = new IRImageFlexCam(this, imageObj, bmpGenerationSettings, irCameraBehaviorMode);
					break;
				case IR_CAMERA_FAMILY.TI_GLADIATOR:
					irImage = new IRImageGladiator(this, imageObj, bmpGenerationSettings, irCameraBehaviorMode);
					break;
				case IR_CAMERA_FAMILY.TI_NEMESIS:
					irImage = new IRImageNemesis(this, imageObj, bmpGenerationSettings, irCameraBehaviorMode);
					break;
				case IR_CAMERA_FAMILY.TI_ROMULUS:
					irImage = new IRImageRomulus(this, imageObj, bmpGenerationSettings, irCameraBehaviorMode);
					break;
				}
				// A camera family outside these four has no handler and is rejected.
				if (null == irImage)
					throw new NotSupportedException("Unsupported IR image file");

				// Finally, revise the IR file auxiliary attributes
				IS2Loader tempLoader = imageObj.GetLoader();
				// Attributes are assigned only after a handler was built, so a failed load leaves
				// this object unloaded and able to retry.
				this.m_loader = tempLoader;
				string tempPath = tempLoader.GetFullFilePath();
				this.m_fullPath = tempPath;
				this.m_fileName = Path.GetFileName(tempPath);
				this.m_nameWithoutExtension = Path.GetFileNameWithoutExtension(this.m_fullPath);
				m_irImage = irImage;
			}
			return m_irImage;
		}

		private void ThrowIfIRImageIsNotLoaded()
		{
			if (null == m_irImage)
				throw new InvalidOperationException("Invalid IRFileObject state: IR image has not yet been loaded");
		}

		/// <summary>
		/// Release a resource through disposal.
		/// </summary>
		public void Dispose()
		{
			// This releases nothing itself; it only suppresses finalization.
			GC.SuppressFinalize(this);
		}
	}
}
