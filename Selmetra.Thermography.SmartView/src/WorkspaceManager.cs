/*
 * Keeps one workspace file: an XML document whose root holds Image elements, each describing an
 * image to reopen. It drives the UI only through events. Opening loads the XML, asks listeners to
 * close all windows, raises one image-open request per Image element and then requests a tiled
 * arrangement. Saving raises WorkspaceSaving so listeners fill a fresh document, then writes it to
 * FileName; an unnamed workspace goes through a Save As dialog first. One CancelEventArgs is
 * passed through the prompt, save and close steps so that any of them can stop the whole
 * operation, and Dirty decides whether the user is asked to save.
 */
using System;
using System.Text;
using System.Xml;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using Selmetra.Thermography.IRAccess.Language;

namespace Selmetra.Thermography.SmartView
{
	public class WorkspaceManager : IWorkspace
	{
		public delegate void ImageOpenRequestedHandler(object sender, ImageOpenEventArgs e);
		public delegate void WindowArrangementRequestedHandler(object sender, WindowArrangement arr);
		public delegate void WorkspaceSavingHandler(object sender, WorkspaceSavingEventArgs e);

		public class ImageOpenEventArgs : EventArgs
		{
			XmlNode imageConfig;
			public XmlNode ImageConfig { get { return imageConfig; } set { imageConfig = value; } }

			public ImageOpenEventArgs(XmlNode initImageConfig)
			{
				this.ImageConfig = initImageConfig;
			}
		}

		public class WorkspaceSavingEventArgs : EventArgs
		{
			XmlDocument configXml;
			public XmlDocument ConfigXml { get { return configXml; } }

			public WorkspaceSavingEventArgs()
			{
				configXml = new XmlDocument();
				// The root element is created here so every WorkspaceSaving handler appends under
				// the same Workspace element that Open later queries.
				XmlNode root = ConfigXml.CreateNode(XmlNodeType.Element, workspaceNodeName, string.Empty);
				configXml.AppendChild(root);
			}
		}

		private static WorkspaceManager singleton = null;
		/// <summary>
		/// Creates the single instance on first read; because the constructor is private, this
		/// property is the only way to get one.
		/// </summary>
		public static WorkspaceManager Workspace
		{
			get
			{
				if (singleton == null)
					singleton = new WorkspaceManager();
				return singleton;
			}
		}

		private WorkspaceManager()
		{
		}

		private const string workspaceNodeName = "Workspace";
		private const string imageNodeName = "Image";

		private string fileName;
		public string FileName
		{
			get { return fileName; }
			set
			{
				// Only a real change persists the name to settings and raises FileNameChanged;
				// assigning the current value does nothing.
				if (fileName != value)
				{
					fileName = value;
					Properties.Settings.Default.WorkspaceFile = FileName;

					if (FileNameChanged != null)
						FileNameChanged(this, new EventArgs());
				}
			}
		}

		public event CancelEventHandler CloseAllRequested;
		public event ImageOpenRequestedHandler ImageOpenRequested;
		public event WorkspaceSavingHandler WorkspaceSaving;
		public event WindowArrangementRequestedHandler WindowArrangementRequested;
		public event EventHandler FileNameChanged;

		private bool dirty;
		public bool Dirty
		{
			get { return dirty; }
			set 
			{ 
				dirty = value;
			}
		}


		public void New()
		{
			CancelEventArgs e = new CancelEventArgs(false);
			// The prompt comes first, so answering Cancel (or a failed save) leaves the current
			// images open.
			PromptToSave(e);
			if (!e.Cancel)
			{
				RequestCloseAll(e);
				FileName = string.Empty;
				Dirty = false;
			}
		}

		public void Open()
		{
			OpenFileDialog fd = new OpenFileDialog();
			SetupFileDialog(fd);
			fd.Title = LanguageLookup.GetString("MENU_ITEM_OPEN_WORKSPACE");
			if (fd.ShowDialog() == DialogResult.OK)
			{
				Open(fd.FileName, false);
			}
		}

		/// <summary>
		/// doNotAnnoyNormalUser only suppresses the missing-file message; a file that exists but
		/// cannot be read still shows an error.
		/// </summary>
		public void Open(string workspaceFileName, bool doNotAnnoyNormalUser)
		{
			if (File.Exists(workspaceFileName))
			{
				CancelEventArgs e = new CancelEventArgs(false);
				PromptToSave(e);
				if (!e.Cancel)
				{
					try
					{
						XmlDocument xmlDocument = new XmlDocument();
						// The file is parsed before any window is closed, so a malformed file
						// leaves the current workspace untouched.
						xmlDocument.Load(workspaceFileName);
						RequestCloseAll(e);
						if (!e.Cancel)
						{
							FileName = workspaceFileName;

							// Builds "/Workspace/Image", which matches only Image elements that
							// are direct children of the root.
							string xpath = "/" + workspaceNodeName + "/" + imageNodeName;
							foreach (XmlNode node in xmlDocument.SelectNodes(xpath))
							{
								RequestImageOpen(node);
							}

							if (WindowArrangementRequested != null)
								WindowArrangementRequested(this, WindowArrangement.Tiled);

							// Cleared last so that the freshly restored state counts as saved.
							Dirty = false;
						}
					}
					catch (XmlException)
					{
						MessageBox.Show(LanguageLookup.GetString("PERCENT_1_DOES_NOT_APPEAR_TO_BE_A_VALID_WORKSPACE_FILE").Replace("%1", workspaceFileName), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					}
					catch (Exception)
					{
						MessageBox.Show(LanguageLookup.GetString("PERCENT_1_DOES_NOT_APPEAR_TO_BE_A_VALID_WORKSPACE_FILE").Replace("%1", workspaceFileName), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					}
					catch
					{
						MessageBox.Show(LanguageLookup.GetString("PERCENT_1_DOES_NOT_APPEAR_TO_BE_A_VALID_WORKSPACE_FILE").Replace("%1", workspaceFileName), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					}
				}
			}
			else
			{
				if (!doNotAnnoyNormalUser)
				{
					MessageBox.Show(LanguageLookup.GetString("WORKSPACE_FILE_PERCENT_1_DOES_NOT_EXIST").Replace("%1", workspaceFileName), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
			}
		}

		/// <summary>
		/// Works on the whole serialized XML text, so element names, attribute names and values can
		/// all change; for example, replacing one folder path with another rewrites every
		/// occurrence. Returns false if the file is missing or if loading, re-parsing or saving
		/// throws.
		/// </summary>
		public bool FindAndReplaceString(string stringToFind, string stringToReplaceWith)
		{
			if (File.Exists(FileName))
			{
				try
				{
					XmlDocument xmlDocument = new XmlDocument();

					xmlDocument.Load(FileName);

                    xmlDocument.InnerXml = xmlDocument.InnerXml.Replace(stringToFind, stringToReplaceWith);

					xmlDocument.Save(FileName);

					return true;
				}
				catch
				{
					return false;
				}
			}
			else
			{
				return false;
			}
		}

		public void Save()
		{
			Save(new CancelEventArgs());
		}
		public void Save(CancelEventArgs e)
		{
			// An empty name or the localized placeholder (the same text PromptToSave shows for an
			// unnamed file) means there is no real path yet, so the user is asked for one.
			if (string.IsNullOrEmpty(FileName) || FileName == "<" + LanguageLookup.GetString("FILENAME_UNNAMED") + ">")
			{
				SaveAs(e);
				return;
			}

			try
			{
				RaiseWorkspaceSavingEvent().Save(FileName);
				Dirty = false;
			}
			catch (UnauthorizedAccessException ex)
			{
				// A read-only file gets its own message without the exception text; if the
				// attribute check itself throws, the generic message with the exception text is
				// used.
				bool isReadOnly = false;
				try
				{
					System.IO.FileInfo fi = new System.IO.FileInfo(FileName);
					isReadOnly = fi.IsReadOnly;
				}
				catch { }

				if (isReadOnly)
				{
					ShowSaveError(LanguageLookup.GetString("PERCENT_1_IS_READ_ONLY").Replace("%1", FileName), null);
				}
				else
				{
					ShowSaveError(LanguageLookup.GetString("MESSAGE_COULD_NOT_SAVE_WORKSPACE_FILE_PERCENT_1").Replace("%1", FileName), ex.Message);
				}
				// Setting Cancel lets callers such as PromptToSave and SaveAs stop or roll back
				// when the write failed.
				e.Cancel = true;
			}
			catch (DirectoryNotFoundException)
			{
				ShowSaveError(LanguageLookup.GetString("MESSAGE_COULD_NOT_SAVE_WORKSPACE_FILE_PERCENT_1").Replace("%1", FileName), null);
				e.Cancel = true;
			}
			catch (XmlException)
			{
				ShowSaveError(LanguageLookup.GetString("MESSAGE_COULD_NOT_SAVE_WORKSPACE_FILE_PERCENT_1").Replace("%1", FileName), null);
				e.Cancel = true;
			}

		}

		private void ShowSaveError(string description, string exceptionMessage)
		{
			string message = description;
			if (!string.IsNullOrEmpty(exceptionMessage))
			{
				message += Environment.NewLine + Environment.NewLine + exceptionMessage;
			}
			MessageBox.Show(message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
		}

		public void SaveAs()
		{
			SaveAs(new CancelEventArgs());
		}
		private void SaveAs(CancelEventArgs e)
		{
			SaveFileDialog fd = new SaveFileDialog();
			SetupFileDialog(fd);
			fd.Title = LanguageLookup.GetString("SAVE_WORKSPACE_AS");
			switch (fd.ShowDialog())
			{
				case DialogResult.OK:
					// Only OK and Cancel are handled; any other dialog result leaves e unchanged.
					SaveAs(fd.FileName, e);
					break;

				case DialogResult.Cancel:
					e.Cancel = true;
					break;
			}
		}

		public void SaveAs(string workspaceFileName)
		{
			SaveAs(workspaceFileName, new CancelEventArgs());
		}
		private void SaveAs(string workspaceFileName, CancelEventArgs e)
		{
			string oldName = FileName;
			// FileName is switched before saving so Save writes to the new path. On failure or
			// cancel the old name is restored, which writes the setting and raises FileNameChanged
			// a second time.
			FileName = workspaceFileName;
			Save(e);
			if (e.Cancel)
				FileName = oldName;
		}


		public void Close(CancelEventArgs e)
		{
			PromptToSave(e);
		}
		/// <summary>
		/// Does nothing when the workspace is clean. Yes saves with the same e, so a failed or
		/// cancelled save cancels the caller; No lets the caller continue without saving; Cancel
		/// sets e.Cancel.
		/// </summary>
		public void PromptToSave(CancelEventArgs e)
		{
			if (Dirty)
			{
				DialogResult saveResult;
				string saveTitle = LanguageLookup.GetString("SAVE_WORKSPACE");
				string saveMessage = LanguageLookup.GetString("SAVE_FILE_PERCENT_1");
				if (!string.IsNullOrEmpty(fileName))
				{
					saveMessage = saveMessage.Replace("%1", Path.GetFileNameWithoutExtension(fileName));
				}
				else
				{
					saveMessage = saveMessage.Replace("%1", "<" + LanguageLookup.GetString("FILENAME_UNNAMED") + ">");
				}
				saveResult = MessageBox.Show(saveMessage, saveTitle, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
				if (saveResult != DialogResult.Cancel)
				{
					if (saveResult == DialogResult.Yes)
					{
						Save(e);
					}
				}
				else
				{
					e.Cancel = true;
				}
			}
		}

		private void SetupFileDialog(FileDialog fd)
		{
			// Trimming '*' and '.' from both ends turns a filter spec such as "*.abc" into "abc",
			// which is used as the default extension.
			string extension = LanguageLookup.GetString("FILESPEC_FILTERSPEC_ISW").Trim('*', '.');

			fd.AddExtension = true;
			fd.DefaultExt = extension;

			// With no current file, the dialog opens in the user's documents folder with a default
			// name; otherwise it starts from the current path.
			if (string.IsNullOrEmpty(FileName))
			{
				fd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				fd.FileName = "workspace." + extension;
			}
			else
			{
				fd.FileName = FileName;
			}
			fd.Filter = LanguageLookup.GetString("FILESPEC_DESCRIPTION_WORKSPACE_FILES_ISW") + "|" + LanguageLookup.GetString("FILESPEC_FILTERSPEC_ISW");
			fd.CheckPathExists = true;
		}

		private void RequestCloseAll(CancelEventArgs e)
		{
			if (CloseAllRequested != null)
				CloseAllRequested(this, e);
		}

		private void RequestImageOpen(XmlNode imageConfig)
		{
			if (ImageOpenRequested != null)
				ImageOpenRequested(this, new ImageOpenEventArgs(imageConfig));

		}
		/// <summary>
		/// Handlers add their content to the pre-rooted document. With no subscribers, the saved
		/// file holds only an empty Workspace element.
		/// </summary>
		private XmlDocument RaiseWorkspaceSavingEvent()
		{
			WorkspaceSavingEventArgs e = new WorkspaceSavingEventArgs();
			if (WorkspaceSaving != null)
				WorkspaceSaving(this, e);

			return e.ConfigXml;
		}
	}
}
