using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.SmartView;
using Selmetra.Thermography.SmartView.Components;
using Selmetra.Thermography.SmartView.OpenAccessPlugIn;
using Xunit;
using Settings = Selmetra.Thermography.SmartView.Properties.Settings;

namespace Selmetra.Tests
{
    /// <summary>
    /// The main application (010): its image windows, its workspace files and its settings files.
    /// Runs under Xvfb; files go to a folder of the test's own.
    /// </summary>
    public class MainAppTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "mainapp-" + Guid.NewGuid().ToString("N"));

        public MainAppTests()
        {
            Directory.CreateDirectory(folder);
            // the user's application data folder (settings) of the test's own
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            // the language table gives the windows' texts
            LanguageLookup.CurrentUICulture = LanguageLookup.EN;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void WorkspaceSavedWithItsImagesReopensThemInOrderAndTiles()
        {
            WorkspaceManager workspace = WorkspaceManager.Workspace;
            string file = Path.Combine(folder, "two.isw");
            string[] images = { Path.Combine(folder, "a.is2"), Path.Combine(folder, "b.is2") };
            WorkspaceManager.WorkspaceSavingHandler saving = (s, e) =>
            {
                foreach (string image in images)
                {
                    XmlNode node = e.ConfigXml.CreateElement("Image");
                    node.AppendChild(e.ConfigXml.CreateElement("FileName")).InnerText = image;
                    e.ConfigXml.DocumentElement.AppendChild(node);
                }
            };
            List<string> opened = new List<string>();
            WorkspaceManager.ImageOpenRequestedHandler open = (s, e) => opened.Add(e.ImageConfig["FileName"].InnerText);
            WindowArrangement? arranged = null;
            WorkspaceManager.WindowArrangementRequestedHandler arrange = (s, a) => arranged = a;
            workspace.WorkspaceSaving += saving;
            workspace.ImageOpenRequested += open;
            workspace.WindowArrangementRequested += arrange;
            try
            {
                workspace.Dirty = true;
                workspace.SaveAs(file);
                Assert.False(workspace.Dirty);
                Assert.Equal(file, Settings.Default.WorkspaceFile);

                workspace.Open(file, true);
                Assert.Equal(images, opened);
                Assert.Equal(WindowArrangement.Tiled, arranged);
            }
            finally
            {
                workspace.WorkspaceSaving -= saving;
                workspace.ImageOpenRequested -= open;
                workspace.WindowArrangementRequested -= arrange;
            }
        }

        [Fact]
        public void SettingsFileSavedAndLoadedBringsBackUnitsAndSortOrder()
        {
            // the program names its files with Windows separators (MONO_IOMAP maps them)
            string file = Path.Combine(folder, "settings.xml").Replace('/', '\\');
            Settings settings = Settings.Default;
            settings.userSelectedConfigFilePath = file;
            settings.TemperatureUnit = TemperatureUnit.Kelvin;
            settings.ImageSortMode = ImageSortMode.FileName;
            settings.Save();
            Assert.True(File.Exists(file));

            settings.TemperatureUnit = TemperatureUnit.Fahrenheit;
            settings.ImageSortMode = ImageSortMode.ImageTime;
            settings.ReloadFromFile(file);
            Assert.Equal(TemperatureUnit.Kelvin, settings.TemperatureUnit);
            Assert.Equal(ImageSortMode.FileName, settings.ImageSortMode);
        }

        // An IS2 of 30 C everywhere, written with the IR library's writer (FilePlugInTests.WriteIS2).
        static string WriteIS2()
        {
            MethodInfo write = typeof(FilePlugInTests).GetMethod("WriteIS2", BindingFlags.NonPublic | BindingFlags.Static);
            return (string)write.Invoke(null, new object[] { (Func<int, int, double>)((x, y) => 30) });
        }

        // The main window as its constructor builds it: under the runner the constructor stops at the help file's path, which
        // needs the program's entry assembly, once the menus (with their names and texts) and the MDI client are made.
        internal static MainForm NewMainForm()
        {
            MainForm main = (MainForm)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(MainForm));
            try { typeof(MainForm).GetConstructor(Type.EmptyTypes).Invoke(main, null); }
            catch (TargetInvocationException e) when (e.InnerException is NullReferenceException) { }
            return main;
        }

        static object Field(object control, string name)
        {
            return control.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(control);
        }

        static void Invoke(object form, string handler)
        {
            form.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
        }

        // An IS2 opened as MainForm.OpenImage does (the loader, then an image window) shows in its window where WPF
        // is absent (the movie control is the form's companion), and View > Info opens the info window on that image.
        [Fact]
        public void IS2OpensInAnImageWindowAndViewInfoShowsItsInfo()
        {
            string path = WriteIS2();
            try
            {
                using (ImageViewerForm viewer = new ImageViewerForm())
                {
                    viewer.IsiImage = ImageLoader.LoadImage(path);
                    viewer.Show();
                    Assert.Equal(Path.GetFileNameWithoutExtension(path), viewer.Text);

                    Invoke(viewer, "viewInfo_Click");
                    InfoWindow info = Application.OpenForms.OfType<InfoWindow>().Single();
                    Assert.True(info.Visible);
                    Assert.Equal(InfoWindow.InfoWindowTab.ImageInfo, info.ActiveTab);
                    Assert.Same(viewer.IsiImage, info.IsiImage);
                    info.Close();
                    ImageLoader.UnloadImage(viewer.IsiImage);
                }
            }
            finally { File.Delete(path); }
        }

        // Edit Image opens the editor on a clone; its OK hands the change (emissivity) back to the image window,
        // whose Save writes it to the file.
        [Fact]
        public void EmissivityEditedInTheEditorIsAppliedAndSaved()
        {
            string path = WriteIS2();
            try
            {
                IsiImage opened = ImageLoader.LoadImage(path);
                using (ImageViewerForm viewer = new ImageViewerForm())
                {
                    viewer.IsiImage = opened;
                    viewer.Show();
                    // the editor's reference image folder (by default under the install folder of the program, which a
                    // test host has not)
                    Settings.Default.InfraredImageFolder = folder;
                    Timer timer = new Timer { Interval = 200 };
                    timer.Tick += (s, e) =>
                    {
                        ImageEditorForm editor = Application.OpenForms.OfType<ImageEditorForm>().FirstOrDefault();
                        if (editor == null || !editor.Visible) return;
                        timer.Stop();
                        Assert.NotSame(viewer.IsiImage, editor.IsiImage);
                        // the Analysis tab's emissivity box
                        object analysis = Field(editor, "analysisCtrl");
                        ((NumericUpDown)Field(analysis, "emissivityBox")).Value = 0.8m;
                        Invoke(editor, "okButton_Click");
                    };
                    timer.Start();
                    viewer.EditImage();
                    timer.Dispose();
                    Assert.Equal(0.8, (double)((OANemesisImage)viewer.IsiImage).Emissivity.Value, 5);

                    Assert.Equal(ImageSaveIssues.OK, viewer.SaveImage(null));
                }
                // the loader's cache lets go of the image as it was opened (MainForm updates its cache on Apply)
                ImageLoader.UnloadImage(opened);
                OANemesisImage back = Assert.IsType<OANemesisImage>(ImageLoader.LoadImage(path));
                Assert.Equal(0.8, (double)back.Emissivity.Value, 5);
                ImageLoader.UnloadImage(back);
            }
            finally { File.Delete(path); }
        }

        // A category copied in the annotations tree (the editor's Annotations tab) goes onto another image window by
        // its Edit > Paste Annotations; a single-choice category replaces the one of its name, in its place. With nothing
        // copied, the window's right-click menu opens and Paste Annotations leaves the image alone.
        [Fact]
        public void AnnotationCategoryCopiedFromOneImageIsPastedOntoAnother()
        {
            string[] paths = { WriteIS2(), WriteIS2() };
            IsiImage[] images = paths.Select(p => ImageLoader.LoadImage(p)).ToArray();
            try
            {
                Annotations from = ((IAnnotationsContainer)images[0]).Annotations, to = ((IAnnotationsContainer)images[1]).Annotations;
                AnnotationCategory condition = new AnnotationCategory("Condition", "one");
                condition.AnnotationItems.Add(new AnnotationItem("Poor", true));
                from.Categories.Add(condition);
                to.Categories.Add(new AnnotationCategory("Condition", "one"));
                to.Categories.Add(new AnnotationCategory("Roof", "many"));
                using (AnnotationsCtrl tree = new AnnotationsCtrl { Annotations = from })
                using (ImageViewerForm viewer = new ImageViewerForm { IsiImage = images[1] })
                {
                    Clipboard.Clear();
                    Invoke(viewer, "contextMenu_Popup");
                    Invoke(viewer, "PasteAnnotations_Click");
                    Assert.Empty(to.Categories.Item(0).AnnotationItems);

                    TreeView nodes = (TreeView)Field(tree, "tree");
                    nodes.SelectedNode = nodes.Nodes[0];
                    ((ContextMenuStrip)Field(tree, "menu")).Items[0].PerformClick(); // Copy
                    Invoke(viewer, "PasteAnnotations_Click");
                }
                Assert.Equal(new[] { "Condition", "Roof" }, to.Categories.Select(c => c.Name));
                AnnotationItem pasted = to.Categories.Item(0).AnnotationItems.Single();
                Assert.True(pasted.Text == "Poor" && pasted.IsChecked);
            }
            finally
            {
                foreach (IsiImage image in images) ImageLoader.UnloadImage(image);
                foreach (string path in paths) File.Delete(path);
            }
        }

        // An annotation item pasted without its category, onto an image with categories, leaves the image alone.
        [Fact]
        public void AnnotationItemPastedWithoutCategoryLeavesTheImageAlone()
        {
            string path = WriteIS2();
            IsiImage image = ImageLoader.LoadImage(path);
            try
            {
                Annotations to = ((IAnnotationsContainer)image).Annotations;
                to.Categories.Add(new AnnotationCategory("Condition", "one"));
                using (ImageViewerForm viewer = new ImageViewerForm { IsiImage = image })
                {
                    DataObject data = new DataObject();
                    data.SetData("TreeHandle", true);
                    data.SetData("AnnotationItem", new AnnotationItem("Poor", true));
                    Clipboard.SetDataObject(data, false);
                    Invoke(viewer, "PasteAnnotations_Click");
                }
                Assert.Empty(to.Categories.Item(0).AnnotationItems);
            }
            finally
            {
                ImageLoader.UnloadImage(image);
                File.Delete(path);
            }
        }

        // Once an IS2 is opened (MainForm.OpenImages, as from File > Open, the command line or a second launch),
        // File > Export All, Edit > All Images and Report > Quick Report Settings, Quick Report and Wizard open enabled in
        // the menu shown: under Mono a copy merged with the image window's menu, made as the window is shown.
        [Fact]
        public void ImageJobsAreOfferedInTheMenuShownOnceAnImageIsOpen()
        {
            string path = WriteIS2();
            MainForm main = NewMainForm();
            // shown without its Load and Shown handlers (the runner's command line, plug-ins, update check); with no image
            // open the menu is set as Load sets it
            main.Load -= (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), main, "MainForm_Load");
            main.Shown -= (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), main, "MainForm_Shown");
            main.Show();
            typeof(MainForm).GetMethod("UpdateMenuOptionsForAllOpenImages", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(main, null);
            try
            {
                main.OpenImages(new[] { path }, main.MainFormActivityLog);
                Form viewer = main.MdiChildren.Single();
                MethodInfo popup = typeof(MenuItem).GetMethod("OnPopup", BindingFlags.NonPublic | BindingFlags.Instance);
                List<MenuItem> shown = new List<MenuItem>();
                foreach (MenuItem menu in viewer.MergedMenu.MenuItems)
                {
                    popup.Invoke(menu, new object[] { EventArgs.Empty });
                    shown.AddRange(menu.MenuItems.Cast<MenuItem>());
                }
                foreach (string job in new[] { "MENU_ITEM_EXPORT_ALL_ELL", "MENU_ITEM_ALL_IMAGES_ELL", "MENU_ITEM_QUICK_REPORT_SETTINGS_ELL", "MENU_ITEM_QUICK_REPORT", "MENU_ITEM_WIZARD_ELL" })
                    Assert.True(shown.Single(item => item.Text == LanguageLookup.GetString(job)).Enabled, job);
                viewer.Close();
            }
            finally
            {
                main.Hide();
                ImageLoader.Cache.Clear();
                File.Delete(path);
            }
        }

        // Closing with two changed images (exit, Close All) asks once per image through SaveAllFilesForm
        // (MainForm.PromptToSaveOneChildOfMany); Yes to All on the first saves it and the second without asking again.
        // MainForm is taken uninitialized: its constructor needs the program's entry assembly, absent under the runner,
        // and the prompt uses only its close-all answer and activity log.
        [Fact]
        public void YesToAllOnClosingSavesEveryChangedImage()
        {
            string[] paths = { WriteIS2(), WriteIS2() };
            ImageViewerForm[] viewers = paths.Select(p => new ImageViewerForm { IsiImage = ImageLoader.LoadImage(p) }).ToArray();
            MainForm main = (MainForm)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(MainForm));
            MethodInfo prompt = typeof(MainForm).GetMethod("PromptToSaveOneChildOfMany", BindingFlags.NonPublic | BindingFlags.Instance);
            int asked = 0;
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                SaveAllFilesForm question = Application.OpenForms.OfType<SaveAllFilesForm>().FirstOrDefault();
                if (question == null || !question.Visible) return;
                asked++;
                question.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>()
                    .Single(b => b.Text == LanguageLookup.GetString("YES_TO_ALL")).PerformClick();
            };
            timer.Start();
            try
            {
                foreach (ImageViewerForm viewer in viewers)
                {
                    ((OANemesisImage)viewer.IsiImage).Emissivity.Value = 0.9m;
                    Assert.True(((IIsiImageFile)viewer.IsiImage).Dirty);
                    FormClosingEventArgs closing = new FormClosingEventArgs(CloseReason.UserClosing, false);
                    prompt.Invoke(main, new object[] { viewer, closing, null });
                    Assert.False(closing.Cancel);
                    ImageLoader.UnloadImage(viewer.IsiImage);
                    viewer.Dispose();
                }
                Assert.Equal(1, asked);
                foreach (string path in paths)
                {
                    OANemesisImage back = Assert.IsType<OANemesisImage>(ImageLoader.LoadImage(path));
                    Assert.Equal(0.9, (double)back.Emissivity.Value, 5);
                    ImageLoader.UnloadImage(back);
                }
            }
            finally
            {
                timer.Dispose();
                foreach (string path in paths) File.Delete(path);
            }
        }
    }
}
