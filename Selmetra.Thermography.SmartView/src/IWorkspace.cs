/*
 * Declares the contract for a workspace document: creating, opening, saving and closing it,
 * tracking its file name and unsaved state, and raising events that ask the host to open images,
 * save, arrange windows or close everything.
 */
using System;
using System.ComponentModel;

namespace Selmetra.Thermography.SmartView
{
	public interface IWorkspace
	{
		event CancelEventHandler CloseAllRequested;
		event WorkspaceManager.ImageOpenRequestedHandler ImageOpenRequested;
		event WorkspaceManager.WorkspaceSavingHandler WorkspaceSaving;
		event WorkspaceManager.WindowArrangementRequestedHandler WindowArrangementRequested;

		string FileName { get;  }

		void New();
		void Open();
		void Open( string workspaceFileName , bool doNotAnnoy );
		void Save();
		void SaveAs();
		void SaveAs( string workspaceFileName );
		bool Dirty { get; set; }
		void Close( CancelEventArgs e );
		event EventHandler FileNameChanged;
		bool FindAndReplaceString(string stringToFind, string stringToReplaceWith);
	}
}
