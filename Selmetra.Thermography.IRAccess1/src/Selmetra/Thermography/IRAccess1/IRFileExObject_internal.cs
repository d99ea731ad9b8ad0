using System;
using System.Runtime.InteropServices;
using System.IO;
using Selmetra.Thermography.IRImage;
using Selmetra.Thermography.IS2;

namespace Selmetra.Thermography.IRAccess1
{
	/// <summary>
	/// Class provides interface to manage IR object data (IRLoadable interface)
	/// </summary>
	[Guid("5BFF9ACD-EEBF-44CE-BA5E-68E693BD13AD")]
	public class IRFileExObject_internal : IRAccess.IRFileEx
	{
		private const string _msgInvalidState = "Invalid IRFileExObject_internal state: IR image has not yet been loaded";
		private const string _ext_Is2 = ".is2";
		private const string _ext_Is3 = ".is3";

		private uint _openFlags;
		private IS2.IS2Loader _loader;
		private IRAccess.IRLoadable _irObject;
		private string _fileName;
		private string _nameWithoutExtension;
		private string _fullPath;

		/// <summary>
		/// Initialize a new instance of the IRFileExObject_internal class.
		/// </summary>
		public IRFileExObject_internal()
		{
			_openFlags = 0;
			_loader = null;
			_irObject = null;
			_fileName = null;
			_nameWithoutExtension = null;
			_fullPath = null;
		}

		#region IIRFileEx Members

		/// <summary>
		/// Gets file name
		/// </summary>
		public virtual string Name
		{
			get { return this._fileName; }
		}

		/// <summary>
		/// Gets file name without extension
		/// </summary>
		public virtual string NameWithoutExtension
		{
			get { return this._nameWithoutExtension; }
		}

		/// <summary>
		/// Gets full file path including directory name, file name and extension
		/// </summary>
		public virtual string FullPath
		{
			get { return this._fullPath; }
		}

		/// <summary>
		/// Gets IR object (data)
		/// </summary>
		public virtual IRAccess.IRLoadable LoadedObject
		{
			get { return _irObject; }
		}

		/// <summary>
		/// Load IR file
		/// </summary>
		/// <param name="fileName">
		/// Full path name of IR file
		/// </param>
		/// <param name="openFlags">
		/// Open flags
		/// </param>
		/// <param name="bmpGenerationSettings">
		/// Setting used to define how bitmap will be generated
		/// </param>
		/// <param name="log">
		/// The logger object used to log errors. Can be <c>null</c>.
		/// </param>
		/// <param name="showProgressBar">
		/// Gets a value specifying whether the progress animator window should be displayed to the user
		/// </param>
		/// <returns name="obj">Loaded IR/video data</returns>
		/// <exception cref="System.ArgumentException">Thrown when null/empty file name is specified.</exception>
		public virtual IRAccess.IRLoadable Load(string fileName, int openFlags, IRAccess.IIRBitmapGenerationSettings bmpGenerationSettings, IRAccess.IDebuggingLogger log, [MarshalAs(UnmanagedType.U1)] bool showProgressBar)
		{
			IRAccess.ImageTypes fileType = IRAccess.ImageTypes.InvalidImage;
			return LoadPrivate(fileName, (uint)openFlags, bmpGenerationSettings, false /*irCameraBehaviorMode*/, ref fileType, log, showProgressBar);
		}

		/// <summary>
		/// Load IR file
		/// </summary>
		/// <param name="fileName">
		/// Full path name of IR file
		/// </param>
		/// <param name="log">
		/// The logger object used to log errors. Can be <c>null</c>.
		/// </param>
		/// <param name="showProgressBar">
		/// Gets a value specifying whether the progress animator window should be displayed to the user
		/// </param>
		/// <returns name="obj">Loaded IR/video data</returns>
		/// <exception cref="System.ArgumentException">Thrown when null/empty file name is specified.</exception>
		public virtual IRAccess.IRLoadable Load([In] string fileName, IRAccess.IDebuggingLogger log, [MarshalAs(UnmanagedType.U1)] bool showProgressBar)
		{
			IRAccess.ImageTypes fileType = IRAccess.ImageTypes.InvalidImage;
			return LoadPrivate(fileName, (uint)IRAccess.IOOpenFlags.OpenAsReadWrite,
							IRBitmapGenerationSettings.InitialLibraryReleaseSettings, false /*irCameraBehaviorMode*/, ref fileType, log, showProgressBar);
		}

		/// <summary>
		/// Save loaded IR file. If it is not changed then do nothing.
		/// </summary>
		/// <param name="log">
		/// The logger object used to log errors. Can be <c>null</c>.
		/// </param>
		/// <param name="showProgressBar">
		/// Gets a value specifying whether the progress animator window should be displayed to the user
		/// </param>
		/// <exception cref="System.InvalidOperationException">Thrown when an IR image is not loaded.</exception>
		public virtual void Save(IRAccess.IDebuggingLogger log, [MarshalAs(UnmanagedType.U1)] bool showProgressBar)
		{
			if (null == _irObject)
			{
				throw new InvalidOperationException(_msgInvalidState);
			}
			SaveAs(null, log, showProgressBar);
		}

		/// <summary>
		/// Save loaded IR file as new file. Save path is equal to loaded file path, filename is changed
		/// </summary>
		/// <param name="fileName">
		/// File name
		/// </param>
		/// <param name="log">
		/// The logger object used to log errors. Can be <c>null</c>.
		/// </param>
		/// <param name="showProgressBar">
		/// Gets a value specifying whether the progress animator window should be displayed to the user
		/// </param>
		public virtual void SaveAs(string fileName, IRAccess.IDebuggingLogger log, [MarshalAs(UnmanagedType.U1)] bool showProgressBar)
		{
			SaveAs_Internal(fileName, showProgressBar);
		}

		/// <summary>
		/// Load IR object from RAM file.
		/// </summary>
		/// <param name="existingFile">
		/// RAM file to load.
		/// </param>
		/// <param name="showProgressBar">
		/// Gets a value specifying whether the progress animator window should be displayed to the user
		/// </param>
		/// <returns></returns>
		public virtual IRAccess.IRLoadable LoadFromRAMFile(IRAccess.IRLoadable existingFile, [MarshalAs(UnmanagedType.U1)] bool showProgressBar)
		{
			using (ClrMarshal.IRFileBaseHandle file = new ClrMarshal.IRFileBaseHandle(existingFile.File))
			{
				// Get the underlying instance of an IRFileExObject_internal object. This will be ours.
				IRFileExObject_internal other = file.GetHandle() as IRFileExObject_internal;
				// Shares the other instance's loader and IR object rather than copying them, so
				// both instances refer to the same data.
				_openFlags = other._openFlags;
				_irObject = other._irObject;
				{ // We need to copy the guts of the other object according to AddRef() paradigm.
					IS2.IS2Loader loader = other._loader;
					_loader = loader;
					
					// Capture metadata associated with the loaded file.
					string fullFilePath = loader.GetFullFilePath();
					// An empty path from the loader keeps the previous name fields, which are null
					// on a fresh instance.
					if (!string.IsNullOrEmpty(fullFilePath))
					{
						_fullPath = fullFilePath;
						_fileName = Path.GetFileName(fullFilePath);
						_nameWithoutExtension = Path.GetFileNameWithoutExtension(_fullPath);
					}
				}
				// The handle is released explicitly before the using block disposes it.
				file.release();
				
				return _irObject;
			}
		}

		/// <summary>
		/// Serializes the loaded IR data to an in-memory file and loads a new IR object from it, as
		/// IRFileObject.SaveAsRAMFile does for still images.
		/// </summary>
		/// <exception cref="System.InvalidOperationException">Thrown when an IR image is not loaded.</exception>
		public virtual IRAccess.IRLoadable SaveAsRAMFile(IRAccess.IDebuggingLogger log, [MarshalAs(UnmanagedType.U1)] bool showProgressBar)
		{
			ThrowIfIRImageIsNotLoaded();
			try
			{
				PrepareForSave(false);
				LibSupport1.BufferedIO_RAM memoryBuffer = new LibSupport1.BufferedIO_RAM(false);
				int loaderError = _loader.Save(memoryBuffer);
				if (0 != loaderError)
					IRAccessLibException.ThrowIOException(null, loaderError);
				ClrMarshal.LoaderHandle loader = new ClrMarshal.LoaderHandle(IS2.IS2Loader.LoadIS2(memoryBuffer, 1u, ref loaderError));
				if (null == loader.GetLoader())
					IRAccessLibException.ThrowIOException(null, loaderError);
				IRAccess.ImageTypes fileType = AssessFileContents(loader.GetLoader());
				return new IRFileExObject_internal().LoadPrivate_IS2_IS3(loader, _openFlags, null, false, ref fileType, log, showProgressBar);
			}
			finally
			{
				DoAfterSaveProcessing();
			}
		}

		/// <summary>
		/// Save loaded IR file as another file
		/// </summary>
		/// <param name="fileName">
		/// File name
		/// </param>
		/// <param name="showProgressBar">
		/// Gets a value specifying whether the progress animator window should be displayed to the user
		/// </param>
		/// <exception cref="System.InvalidOperationException">Thrown when an IR image is not loaded.</exception>
		internal virtual void SaveAs_Internal(string fileName, [MarshalAs(UnmanagedType.U1)] bool showProgressBar)
		{
			if (null == _irObject)
			{
				throw new InvalidOperationException(_msgInvalidState);
			}
			
			int res = 0;
			bool bIsFileExists = false, bReadOnlyAttr = false, bReadOnlyCD = false;
			bReadOnlyCD = false;
			bReadOnlyAttr = false;
			bIsFileExists = false;
			try
			{
				// Each PrepareForSave is paired with DoAfterSaveProcessing in the finally block,
				// which runs even when Save or the error mapping throws.
				PrepareForSave(true);
				// A null fileName saves in place; a name saves as a new file in the loaded file's
				// directory.
				res = _loader.ReSave(fileName, ref bIsFileExists, ref bReadOnlyAttr, ref bReadOnlyCD);
				if (0 != res)
				{
					// Checked in priority order: read-only media first, then an existing file,
					// then the read-only attribute; only the first matching flag decides the
					// exception.
					if (bReadOnlyCD)
					{
						LossOfIRFileException.Throw(res);
					}
					if (bIsFileExists)
					{
						ReadOnlyException.ThrowReadOnlyMedia(null);
					}
					if (bReadOnlyAttr)
					{
						ReadOnlyException.ThrowReadOnlyFile(null);
					}
					// Reached only when none of the flags was set, giving a generic IO error with
					// the loader's code.
					IRAccessLibException.ThrowIOException(null, res);
				}
				
				// Update IOFile object attributes, if Save As procedure was performed
				if (!string.IsNullOrEmpty(fileName))
				{
					string fullFilePath = _loader.GetFullFilePath();
					_fullPath = fullFilePath;
					_fileName = Path.GetFileName(fullFilePath);
					_nameWithoutExtension = Path.GetFileNameWithoutExtension(_fullPath);
				}
			}
			finally
			{
				DoAfterSaveProcessing();
			}
		}

		/// <summary>
		/// Import IR file to temporary file
		/// </summary>
		/// <param name="sourceFileName">Source file path</param>
		/// <param name="destinationFileName">Base name of destination file</param>
		/// <param name="log">The logger object used to log errors. Can be <c>null</c>.</param>
		/// <param name="showProgressBar">
		/// Gets a value specifying whether the progress animator window should be displayed to the user
		/// </param>
		/// <returns></returns>
		[return:MarshalAs(UnmanagedType.U1)]
		public virtual bool ImportIRBFile(string sourceFileName, ref string destinationFileName, 
													  IRAccess.IDebuggingLogger log, [MarshalAs(UnmanagedType.U1)] bool showProgressBar)
		{
			// This feature is not supported
			return false;
		}
		/// <summary>
		/// Checks if the underlying IR file is read-only
		/// </summary>
		public virtual bool IsReadOnly
		{
			[return:MarshalAs(UnmanagedType.U1)]
			get
			{
				ThrowIfIRImageIsNotLoaded();
				
				bool bReadOnly = true;
				// Files from read-only media report read-only without querying the file attribute.
				if (this._loader.IsLoadedFromCDROM())
				{
					// We set the IsReadOnly property to true for data files from read-only media.
					return bReadOnly;
				}
				// Starts as true, so the result defaults to read-only unless the loader clears it.
				int res = _loader.GetReadOnlyAttribute(ref bReadOnly);
				if (0 != res)
				{
					IRAccessLibException.ThrowIOException(_fullPath, res);
				}
				return bReadOnly;
			}
		}

		/// <summary>
		/// Checks if the underlying IR file comes from read-only media
		/// </summary>
		public virtual bool IsOnReadOnlyMedia
		{
			[return:MarshalAs(UnmanagedType.U1)]
			get
			{
				ThrowIfIRImageIsNotLoaded();
				
				return _loader.IsLoadedFromCDROM();
			}
		}

		/// <summary>
		/// Gets the open flags which were used during the IR file opening.
		/// </summary>
		public virtual int OpenFlags
		{
			get
			{
				ThrowIfIRImageIsNotLoaded();
				
				return (int)_openFlags;
			}
		}
		#endregion

		#region INTERNAL METHODS

		/// <summary>
		/// Gets the open flags which were used during the IR file opening.
		/// </summary>
		internal uint GetOpenFlagsInternal()
		{
			return _openFlags;
		}

		/// <summary>
		/// Assess IR file contents - determine object type (IR image or movie)
		/// </summary>
		/// <param name="loader">
		/// Loader object
		/// </param>
		/// <returns name="fileType">
		/// IR file type
		/// </returns>
		internal virtual IRAccess.ImageTypes AssessFileContents(IS2.IS2Loader loader)
		{
			// Default output value
			IRAccess.ImageTypes fileType = IRAccess.ImageTypes.InvalidImage;

			// Order matters: movie segments are checked before any image segment, so a file
			// holding both is classified as a movie.
			if (loader.FindFirstSegmentOfType(SegmentType.ST_IS3IR) >= 0)
			{
				// IR movie defined as a number of segments (IS2 2.3)
				fileType = IRAccess.ImageTypes.IRMovie;
			}
			else if (loader.FindFirstSegmentOfType(SegmentType.ST_IS3VL) >= 0)
			{
				// IR movie defined as a number of segments (IS2 2.3)
				fileType = IRAccess.ImageTypes.IRMovie;
			}
			else if (loader.FindFirstSegmentOfType(SegmentType.ST_IS3IR_IS3VL) >= 0)
			{
				fileType = IRAccess.ImageTypes.IRImage;
			}
			else if (loader.FindFirstSegmentOfType(SegmentType.ST_IMAGE1) >= 0)
			{
				// IR-image (old image type, IS2 1.x)
				fileType = IRAccess.ImageTypes.IRImage;
			}
			else if (loader.FindFirstSegmentOfType(SegmentType.ST_SDSP_COMPRESSIONDATA) >= 0)
			{
				// IR-image (old image type, IS2 1.x)
				fileType = IRAccess.ImageTypes.IRImage;
			}
			else if (loader.FindFirstSegmentOfType(SegmentType.ST_IMAGE2) >= 0)
			{
				// IR-image (new image type without compression, IS2 2.x)
				fileType = IRAccess.ImageTypes.IRImage;
			}
			else if (loader.FindFirstSegmentOfType(SegmentType.ST_IMAGE2_COMPRESSED) >= 0)
			{
				// IR-image (new image type with compression, IS2 2.x)
				fileType = IRAccess.ImageTypes.IRImage;
			}

			return fileType;
		}
		
		private IRAccess.IRLoadable LoadPrivate(string fileName, uint openFlags, IRAccess.IIRBitmapGenerationSettings bmpGenerationSettings, 
											[MarshalAs(UnmanagedType.U1)] bool irCameraBehaviorMode, ref IRAccess.ImageTypes fileType, IRAccess.IDebuggingLogger log,
											[MarshalAs(UnmanagedType.U1)] bool showProgressBar)
		{
			fileType = IRAccess.ImageTypes.InvalidImage;
			
			// One instance loads one file only; reloading would overwrite the loader and path
			// fields that Save relies on.
			if (null != _irObject)
			{
				throw new InvalidOperationException("IR image has already been loaded. Use another instance of IRFileExObject_internal if you want to load another IR image file.");
			}
			
			if (string.IsNullOrEmpty(fileName))
			{
				throw new ArgumentException("Null/Empty IR file name", "fileName");
			}
			
			// Any call that sets the OpenSilent bit is rejected, so callers must pass flags with
			// that bit clear.
			if (0 != (openFlags & (uint)IRAccess.IOOpenFlags.OpenSilent))
			{
				throw new ArgumentException("Interactive open mode is reserved for future use");
			}
			
			// Flags are stored before loading, so they stay set even if the load below throws.
			_openFlags = openFlags; // Save the parameters passed to IOFile class first. No Title needed, as these bits are kept until file is closed by end user.
			
			int res = 0;

			// Use default settings if user hasn't provided any others.
			IRBitmapGenerationSettings settings = bmpGenerationSettings as IRBitmapGenerationSettings;
			// When the settings object is not an IRBitmapGenerationSettings but is non-null, the
			// cast leaves settings null and null is passed on.
			if (null == bmpGenerationSettings)
			{
				settings = IRBitmapGenerationSettings.DefaultMediumQualityMediumSpeedSettings;
			}

			// Extension matching is case-insensitive, so ".IS2" and ".Is3" select the same loader
			// as the lower-case forms; any other extension falls through and the method returns
			// null instead of throwing.
			string fileExt = Path.GetExtension(fileName).ToLower();
			bool is2Ext = (0 == string.Compare(fileExt, _ext_Is2, StringComparison.InvariantCultureIgnoreCase));
			bool is3Ext = (0 == string.Compare(fileExt, _ext_Is3, StringComparison.InvariantCultureIgnoreCase));

			// A name without an extension skips these checks, which start at its third character,
			// and returns null below.
			if (!is2Ext && !is3Ext && fileExt.Length >= 2)
			{
				// Extensions may not be defined in Settings.Movie_File_Extensions or Settings.File_Extensions: this defaults to is2 if the first two are ".is2"
				is2Ext = (0 == string.Compare(fileExt, 2, _ext_Is2, 2, 2, StringComparison.InvariantCultureIgnoreCase));
				is3Ext = (0 == string.Compare(fileExt, 2, _ext_Is3, 2, 2, StringComparison.InvariantCultureIgnoreCase));
				if (!is2Ext && !is3Ext)
				{
					// Still?
					// With custom company file extensions there is no other way but to check for .is2, .is3
					is2Ext = (0 == String.Compare(fileExt, _ext_Is2, StringComparison.OrdinalIgnoreCase));
					is3Ext = (0 == String.Compare(fileExt, _ext_Is3, StringComparison.OrdinalIgnoreCase));
					if (!is2Ext && !is3Ext)
					{
						// We do not know how to load this file:
						return null;
					}
				}
			}

			if (is2Ext)
			{
				// A non-null object with a non-zero result code is still treated as a failure, so
				// both checks must pass before the family-specific wrapper is built.
				IRImageBase imageObj = IRImageBase.LoadFromFile(fileName, openFlags, ref fileType, ref res);
				if (null != imageObj && 0 == res)
				{
					return this.LoadPrivate_IS2_2(imageObj, openFlags, settings, irCameraBehaviorMode, ref fileType, log, showProgressBar);
				}
				throw new IRAccessLibException(string.Format("IR file loader experienced error ({0}[0x{1:X8}]) while loading the file {2}", res, res, IRAccessLibException.DecorateFileName(fileName)));
			}
			else if (is3Ext)
			{
				IRMovieObjectBase imageObj = IRMovieObjectBase.LoadFromFile(fileName, openFlags, ref fileType, ref res);
				if (null != imageObj && 0 == res)
				{
					return this.LoadPrivate_IS3_2(imageObj, openFlags, settings, irCameraBehaviorMode, ref fileType, log, showProgressBar);
				}
				throw new IRAccessLibException(string.Format("IR file loader experienced error ({0}[0x{1:X8}]) while loading the file {2}", res, res, IRAccessLibException.DecorateFileName(fileName)));
			}
			return null;
		}

		private IRAccess.IRLoadable LoadPrivate_IS2_IS3(ClrMarshal.LoaderHandle loader, uint openFlags, IRAccess.IIRBitmapGenerationSettings bmpGenerationSettings, 
											[MarshalAs(UnmanagedType.U1)] bool irCameraBehaviorMode, ref IRAccess.ImageTypes fileType, 
											IRAccess.IDebuggingLogger log, [MarshalAs(UnmanagedType.U1)] bool showProgressBar)
		{
			using (loader)
			{
				if (null != _irObject)
				{
					throw new InvalidOperationException("IR image has already been loaded. Use another instance of IRFileExObject_internal if you want to load another IR image file.");
				}

				if (null == loader.GetLoader())
				{
					throw new ArgumentException("Null IS2 loader", "loader");
				}

				if (0 != (openFlags & (uint)IRAccess.IOOpenFlags.OpenSilent))
				{
					throw new ArgumentException("Interactive open mode is reserved for future use");
				}

				_openFlags = openFlags; // Save the parameters passed to IOFile class first. No Title needed, as these bits are kept until file is closed by end user.

				int res = 0;

				// Use default settings if user hasn't provided any others.
				IRBitmapGenerationSettings settings = bmpGenerationSettings as IRBitmapGenerationSettings;
				if (null == bmpGenerationSettings)
				{
					settings = IRBitmapGenerationSettings.DefaultMediumQualityMediumSpeedSettings;
				}

				if (IRAccess.ImageTypes.IRMovie == fileType)
				{
					// Wrapping the passed handle transfers ownership to this object; the outer
					// using still disposes the original handle.
					ClrMarshal.LoaderHandle imageObjX = new ClrMarshal.LoaderHandle(loader); // force the loader to be owned by us. Not undoable.
					IRMovieObjectBase imageObj = IRMovieObjectBase.LoadFromRAM(imageObjX, openFlags, ref fileType, ref res);
					if (null != imageObj && 0 == res)
					{
						return this.LoadPrivate_IS3_2(imageObj, openFlags, settings, irCameraBehaviorMode, ref fileType, log, showProgressBar);
					}
					throw new IRAccessLibException(string.Format("IR file loader experienced error ({0}[0x{1:X8}]) while loading the IS3 data", res, res));
				}
				else
				{
					ClrMarshal.LoaderHandle imageObjX = new ClrMarshal.LoaderHandle(loader); // force the loader to be owned by us. Not undoable.
					IRImageBase imageObj = IRImageBase.LoadFromRAM(imageObjX, openFlags, ref fileType, ref res);
					if (null != imageObj && 0 == res)
					{
						return this.LoadPrivate_IS2_2(imageObj, openFlags, settings, irCameraBehaviorMode, ref fileType, log, showProgressBar);
					}
					throw new IRAccessLibException(string.Format("IR file loader experienced error ({0}[0x{1:X8}]) while loading the IS2 data", res, res));
				}
			}
		}
		
		private IRAccess.IRLoadable LoadPrivate_IS2_2(IRImageBase imageObj, uint openFlags, IRBitmapGenerationSettings bmpGenerationSettings,
												[MarshalAs(UnmanagedType.U1)] bool irCameraBehaviorMode, ref IRAccess.ImageTypes fileType, IRAccess.IDebuggingLogger log,
												[MarshalAs(UnmanagedType.U1)] bool showProgressBar)
		{
			IRImgISI img = null;
				
			// For any file type other than IRImage nothing is stored and null is returned, leaving
			// the instance unloaded.
			if (IRAccess.ImageTypes.IRImage == fileType)
			{
				switch (imageObj.GetIRCameraFamily())
				{
					case IRAccess.IR_CAMERA_FAMILY.FLEXCAM:
					{
						img = new IRImageFlexCam(this, imageObj, bmpGenerationSettings, irCameraBehaviorMode);
						break;
					}
					case IRAccess.IR_CAMERA_FAMILY.TI_GLADIATOR:
					{
						img = new IRImageGladiator(this, imageObj, bmpGenerationSettings, irCameraBehaviorMode);
						break;
					}
					case IRAccess.IR_CAMERA_FAMILY.TI_NEMESIS:
					{
						img = new IRImageNemesis(this, imageObj, bmpGenerationSettings, irCameraBehaviorMode);
						break;
					}
					case IRAccess.IR_CAMERA_FAMILY.TI_ROMULUS:
					{
						img = new IRImageRomulus(this, imageObj, bmpGenerationSettings, irCameraBehaviorMode);
						break;
					}
					case IRAccess.IR_CAMERA_FAMILY.TI_PRITARA:
					{
						img = new IRImagePritara(this, imageObj, bmpGenerationSettings, irCameraBehaviorMode);
						break;
					}
				}
				
				// Camera families not listed in the switch leave img null and end here.
				if (null == img)
				{
					throw new NotSupportedException("Unsupported IR image file");
				}
				
				// Save IS2 loader object
				var loader = imageObj.GetLoader();
				// The loader, path and name fields are set only after the wrapper has been built,
				// so an unsupported family leaves them untouched.
				this._loader = loader;
				// Capture metadata associated with the loaded file.
				string fullFilePath = loader.GetFullFilePath();
				this._fullPath = fullFilePath;
				this._fileName = Path.GetFileName(fullFilePath);
				this._nameWithoutExtension = Path.GetFileNameWithoutExtension(_fullPath);
				this._irObject = img;
			}
			return this._irObject;
		}

		private IRAccess.IRLoadable LoadPrivate_IS3(ClrMarshal.LoaderHandle loader, uint openFlags, IRAccess.IIRBitmapGenerationSettings bmpGenerationSettings, 
											[MarshalAs(UnmanagedType.U1)] bool irCameraBehaviorMode, ref IRAccess.ImageTypes fileType, 
											IRAccess.IDebuggingLogger log, [MarshalAs(UnmanagedType.U1)] bool showProgressBar)
		{
			using (loader)
			{
				if (null != _irObject)
				{
					throw new InvalidOperationException("IR image has already been loaded. Use another instance of IRFileExObject_internal if you want to load another IR image file.");
				}

				if (null == loader.GetLoader())
				{
					throw new ArgumentException("Null IS2 loader", "loader");
				}

				if (0 != (openFlags & (uint)IRAccess.IOOpenFlags.OpenSilent))
				{
					throw new ArgumentException("Interactive open mode is reserved for future use");
				}

				_openFlags = openFlags; // Save the parameters passed to IOFile class first. No Title needed, as these bits are kept until file is closed by end user.

				int res = 0;

				// Use default settings if user hasn't provided any others.
				IRBitmapGenerationSettings settings = bmpGenerationSettings as IRBitmapGenerationSettings;
				if (null == bmpGenerationSettings)
				{
					settings = IRBitmapGenerationSettings.DefaultMediumQualityMediumSpeedSettings;
				}

				ClrMarshal.LoaderHandle imageObjX = new ClrMarshal.LoaderHandle(loader); // force the loader to be owned by us. Not undoable.
				IRMovieObjectBase imageObj = IRMovieObjectBase.LoadFromRAM(imageObjX, openFlags, ref fileType, ref res);
				if (null != imageObj && 0 == res)
				{
					return this.LoadPrivate_IS3_2(imageObj, openFlags, settings, irCameraBehaviorMode, ref fileType, log, showProgressBar);
				}
				throw new IRAccessLibException(string.Format("IR file loader experienced error ({0}[0x{1:X8}]) while loading the IS2 data", res, res));
			}
		}
		
		private IRAccess.IRLoadable LoadPrivate_IS3_2(IRMovieObjectBase imageObj, uint openFlags, IRBitmapGenerationSettings bmpGenerationSettings, 
													[MarshalAs(UnmanagedType.U1)] bool irCameraBehaviorMode, ref IRAccess.ImageTypes fileType, 
													IRAccess.IDebuggingLogger log, [MarshalAs(UnmanagedType.U1)] bool showProgressBar)
		{
			IRMovieObjectISI movieObject = null;
			// Only Romulus movies are supported; other families, or a non-movie type, leave the
			// instance unloaded.
			if (IRAccess.ImageTypes.IRMovie == fileType)
			{
				if (imageObj.GetIRCameraFamily() == IRAccess.IR_CAMERA_FAMILY.TI_ROMULUS)
				{
					// IR-image video is loaded from IS3 data
					movieObject = new IRMovieObjectRomulus(this, imageObj, bmpGenerationSettings, irCameraBehaviorMode);
				}

				if (null == movieObject)
				{
					throw new NotSupportedException("Unsupported IR movie file");
				}
				
				// Save IS2 loader object
				var loader = imageObj.GetLoader();
				this._loader = loader;
				// Capture metadata associated with the loaded file.
				string fullFilePath = loader.GetFullFilePath();
				this._fullPath = fullFilePath;
				this._fileName = Path.GetFileName(fullFilePath);
				this._nameWithoutExtension = Path.GetFileNameWithoutExtension(_fullPath);
				this._irObject = movieObject;
			}
			return movieObject;
		}


		private void ThrowIfIRImageIsNotLoaded()
		{
			if (null == _irObject)
			{
				throw new InvalidOperationException(_msgInvalidState);
			}
		}

		/// <summary>
		/// Dispatches to whichever wrapper type was loaded; any other type is silently skipped.
		/// </summary>
		private void PrepareForSave([MarshalAs(UnmanagedType.U1)] bool persistingToDisk)
		{
			IRAccess.IRLoadable irObject = _irObject;
			IRImgISI o1 = irObject as IRImgISI;
			if (null != o1)
			{
				o1.PrepareForSave(persistingToDisk);
			} else {
				IRMovieObjectISI o2 = irObject as IRMovieObjectISI;
				if (null != o2)
				{
					o2.PrepareForSave(persistingToDisk);
				}
			}
		}

		/// <summary>
		/// Call after save processing
		/// </summary>
		private void DoAfterSaveProcessing()
		{
			IRAccess.IRLoadable irObject = _irObject;
			IRImgISI o1 = irObject as IRImgISI;
			if (null != o1)
			{
				o1.DoAfterSaveProcessing();
			} else {
				IRMovieObjectISI o2 = irObject as IRMovieObjectISI;
				if (null != o2)
				{
					o2.DoAfterSaveProcessing();
				}
			}
		}
		#endregion

		#region IDisposable

		/// <summary>
		/// Called on finalization and disposal
		/// </summary>
		/// <param name="disposing"><c>true</c> when called from Dispose, <c>false</c> when finalizing</param>
		protected virtual new void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
		  // Nothing to release: the base finalizer (object's) does nothing.
		}
		
		public void Dispose()
		{
		   Dispose(true);
		   System.GC.SuppressFinalize(this);
		}
		#endregion
	}
}
