/*
 * Shows the movie held by an IsiImage in a fixed-size child window whose MdiParent is the main
 * form. Setting IsiImage runs OnNewImage, which sets the title and icon from the image's file and
 * hands the IRMovie and its rotation to a WPF movie control hosted in an ElementHost. Loading,
 * moving, resizing and closing the window each mark the shared workspace dirty. A double-click, or
 * Edit > Image on a visible-light file, opens a modal ImageEditorForm on a clone of the image.
 * Dispose releases the video together with the form's components.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Threading;

using Selmetra.Thermography.SmartView.Components;
using Selmetra.Thermography.SmartView.MovieControlLibrary;

using Selmetra.Thermography.IRAccess.Language;

namespace Selmetra.Thermography.SmartView
{
    /// <summary>
    /// Window that plays a loaded video.
    /// </summary>
    public class VideoPlayer : Form
    {
        /// <summary>
        /// The image being played; it is assigned through IsiImage and disposed with the form.
        /// </summary>
        private IsiImage video;
        /// <summary>
        /// SetTitle appends this while the file has unsaved changes, so "run1" becomes "run1*".
        /// </summary>
        private const string dirtyIndicator = "*";
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// The elementHost1 and movieControl1 properties below forward to this object's fields, so
        /// the assignments in InitializeComponent land in it.
        /// </summary>
        private MovieHost movieHost = new MovieHost();
        private System.Windows.Forms.Integration.ElementHost elementHost1 { get { return movieHost.elementHost1; } set { movieHost.elementHost1 = value; } }
        private MovieControl movieControl1 { get { return movieHost.movieControl1; } set { movieHost.movieControl1 = value; } }
        private MainMenu mainMenu;
        private MenuItem editMenu;
        private MenuItem editImageMenuItem;

        #region Properties

        public IsiImage IsiImage
        {
            get { return this.video; }
            // Every assignment runs OnNewImage, but that method acts only on a non-null image, so
            // assigning null leaves the title and movie as they were.
            set { video = value; this.OnNewImage(); }
        }

        private WorkspaceManager Workspace
        {
            get { return WorkspaceManager.Workspace; }
        }

        /// <summary>
        /// Null when there is no image or the image does not implement IIsiImageFile; the title and
        /// icon code check for this before reading FileName, Dirty or DocumentIcon.
        /// </summary>
        private IIsiImageFile File
        {
            get
            {
                IIsiImageFile result = null;

                if (this.IsiImage != null)
                {
                    result = this.IsiImage as IIsiImageFile;
                }
                return result;
            }
        }
        #endregion //Properties

        #region Constructor, startup logic
        /// <summary>
        /// InitializeComponent must run first, because UpdateTranslations writes to the menu items
        /// it creates.
        /// </summary>
        public VideoPlayer()
        {
            InitializeComponent();
            UpdateTranslations();
        }

        private void UpdateTranslations()
        {
            this.editMenu.Text = LanguageLookup.GetString("MENU_ITEM_EDIT");
            this.editImageMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_IMAGE_ELL");
        }
        #endregion //Constructor, startup logic

        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The video is disposed whether disposing is true or false; the designer components
            // are released only when disposing is true.
            if( video != null )
            {
                IDisposable disposable = (IDisposable)video;
                if (disposable !=null)
                {
                    disposable.Dispose();
                }
            }
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        #endregion

        #region Message Handlers

        private void OnNewImage()
        {
            
            if (this.IsiImage != null)
            {
                // SetTitle, two lines below, overwrites this with the same name plus the dirty
                // marker when needed.
                this.Text = (this.File != null) ? System.IO.Path.GetFileNameWithoutExtension(this.File.FileName) : string.Empty;
                this.SelectIcon();
                this.SetTitle();
                // LoadableObject is cast to IRMovie, so the image must carry a movie; the control
                // also takes the image's Angle as a whole number of degrees.
                this.movieControl1.Movie = (Selmetra.Thermography.IRAccess.IRMovie)video.LoadableObject;
                this.movieControl1.DegreesOfRotation = (int)video.Angle;
            }
        }
     
        /// <summary>
        /// Uses the file's document icon as the window icon, if there is one.
        /// </summary>
        private void SelectIcon()
        {
            if (this.File != null && this.File.DocumentIcon != null)
            {
                this.Icon = this.File.DocumentIcon;
            }
        }

        ///	<summary>
        ///	Update the Document text to Reflect the actual filename
        ///	</summary>				
        private void SetTitle()
        {
            // For a file named run1.is2 this gives "run1", and "run1*" while File.Dirty is true;
            // with no file the title is empty.
            string title = DetermineTitle();

            if (this.File != null && this.File.Dirty)
            {
                title += dirtyIndicator;
            }


            this.Text = title;
        }



        ///	<summary>
        ///	Filename minus extenstion, 
        /// or an empty string when there is none.						
        ///	</summary>				
        private String DetermineTitle()
        {
            String result = string.Empty;

            if (this.File != null )
            {
                result = System.IO.Path.GetFileNameWithoutExtension(this.File.FileName);
            }
            return result;
        }

        /// <summary>
        /// Every change to this window's state, including closing it, marks the shared workspace
        /// dirty.
        /// </summary>
        private void VideoPlayer_FormClosed(object sender, FormClosedEventArgs e)
        {
            this.Workspace.Dirty = true;
        }

        private void VideoPlayer_Load(object sender, EventArgs e)
        {
            this.Workspace.Dirty = true;
        }

        private void VideoPlayer_Resize(object sender, EventArgs e)
        {
            this.Workspace.Dirty = true;
        }

        private void VideoPlayer_Move(object sender, EventArgs e)
        {
            this.Workspace.Dirty = true;
            // The MDI parent is also refreshed, so it redraws the area around the window's new
            // position.
            MdiParent.Refresh();
        }

        /// <summary>
        /// Wired to double-clicks on both the form and the hosted control; unlike the menu item,
        /// this path does not check the movie's file type first.
        /// </summary>
        private void VideoPlayer_DoubleClick(object sender, EventArgs e)
        {
           EditImage();
        }

        private void editImage_Click(object sender, EventArgs e)
        {
            // The menu item does nothing unless the movie's file type is visible light.
            if (this.movieControl1.Movie.GetFileType() == IRAccess.FILE_TYPE.VISIBLELIGHT)
            {
                EditImage();
            }
        }

        private void EditImage()
        {
            // Without a loadable object the user gets a message instead; an image with data that
            // is not a visible-light image gets neither the editor nor a message.
            if (video.LoadableObject !=null)
            {
                if (Selmetra.Thermography.IRAccess.ImageTypes.VISIBLE_LIGHT_IMAGE == video.ImageType)
                {
                    ImageEditorForm editor = new ImageEditorForm();
                    using (editor)
                    {
                        editor.ApplicationMainForm = MdiParent;
                        // The editor works on a clone, so video itself is not changed; its
                        // IsiImage is cleared after the modal dialog returns and before the using
                        // block disposes the editor.
                        IsiImage isi = (IsiImage)video.Clone;
                        editor.IsiImage = isi;
                        editor.ApplyChanges += new System.EventHandler(editor_ApplyChanges);
                        editor.ShowDialog();
                        editor.IsiImage = null;
                    }
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show(LanguageLookup.GetString("MESSAGE_THIS_IMAGE_HAS_NO_RADIOMETRIC_DATA"),System.Windows.Forms.Application.ProductName);
            }
        }

        private void editor_ApplyChanges(object sender, EventArgs e)
        {
        }

        #endregion

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
            this.movieControl1 = new Selmetra.Thermography.SmartView.MovieControlLibrary.MovieControl();
            this.mainMenu = new System.Windows.Forms.MainMenu(this.components);
            this.editMenu = new System.Windows.Forms.MenuItem();
            this.editImageMenuItem = new System.Windows.Forms.MenuItem();
            this.SuspendLayout();
            // 
            // elementHost1
            // 
            this.elementHost1.AutoSize = true;
            this.elementHost1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.elementHost1.Location = new System.Drawing.Point(0, 0);
            this.elementHost1.Name = "elementHost1";
            this.elementHost1.Size = new System.Drawing.Size(240, 320);
            this.elementHost1.TabIndex = 0;
            this.elementHost1.Text = "elementHost1";
            this.elementHost1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.VideoPlayer_DoubleClick);
            this.elementHost1.Child = this.movieControl1;
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.editMenu});
            // 
            // editMenu
            // 
            this.editMenu.Index = 0;
            this.editMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.editImageMenuItem});
            this.editMenu.MergeOrder = 200;
            this.editMenu.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.editMenu.Text = "&Edit";
            // 
            // editImageMenuItem
            // 
            this.editImageMenuItem.Index = 0;
            this.editImageMenuItem.MergeOrder = 105;
            this.editImageMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.editImageMenuItem.Text = "&Image...";
            this.editImageMenuItem.Click += new System.EventHandler(this.editImage_Click);
            // 
            // VideoPlayer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(240, 320);
            this.Controls.Add(this.elementHost1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.Menu = this.mainMenu;
            this.MinimizeBox = false;
            this.Name = "VideoPlayer";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.VideoPlayer_FormClosed);
            this.Load += new System.EventHandler(this.VideoPlayer_Load);
            this.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.VideoPlayer_DoubleClick);
            this.Move += new System.EventHandler(this.VideoPlayer_Move);
            this.Resize += new System.EventHandler(this.VideoPlayer_Resize);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        // Mono host: Mono has no PresentationFramework/WindowsFormsIntegration and cannot load a class with fields of
        // their types; MainForm names VideoPlayer whenever it goes over its windows, so the player's WPF fields sit here.
        // The player shows movies only, through the WPF movie control: it does not open where WPF is absent.
        private class MovieHost
        {
            public System.Windows.Forms.Integration.ElementHost elementHost1;
            public MovieControl movieControl1;
        }
    }
}
