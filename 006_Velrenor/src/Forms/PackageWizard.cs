/*
 * Builds a self-extracting package for a compiled program, letting the user choose where it is
 * written and add extra media or support files. CreatePackage creates the form, hands it the
 * compiled program's files and shows it modally; the Load handler then sets up the file list and
 * proposes setup.exe beside the program. The Add and Remove handlers keep the private packageFiles
 * list and the list view rows in step. The Create handler zips the primary executable, its support
 * files under their relative folders and every added file at the root, attaches a self-extractor
 * prefix and reports progress and errors through OutputMessageService. A failed item sets
 * packageFailed, which suppresses the completion message.
 */
#region Imports

using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;
using System.Collections.Generic;

// Localization
using Velrenor.HelperClasses;

// actiprosoftware
using ActiproSoftware.SyntaxEditor;

// xceed zip component
using Xceed;
using Xceed.FileSystem;
using Xceed.Zip;
using Xceed.Zip.Sfx;

// kini services
using KPL.Core;
using KPL.Extensibility;
using KPL.Debugger;
using KPL.Compiler;

using System.Xml.Serialization;

#endregion

namespace Velrenor.Forms
{
	/// <summary>
	/// Dialog that packages a compiled program into a self-extracting installer.
	/// </summary>
	public class PackageWizard : System.Windows.Forms.Form
	{
        /// <summary>
        /// Describes one user-added file: the name shown in the list, the full path copied into the
        /// package, an icon index from the system image list and a readable type description.
        /// </summary>
        private class PackagedFile
        {
            #region Properties

            /// <summary>
            /// filename holds the name only, while fullPath keeps the path exactly as it was passed
            /// in.
            /// </summary>
            private string filename, type, fullPath;
            private int imageIndex;

            /// <summary>
            /// For "C:\Media\logo.png", filename becomes "logo.png", fullPath stays the whole path,
            /// and the type is looked up from ".png".
            /// </summary>
            public PackagedFile(string filename, SysImageList imageList)
            {
                this.filename = Path.GetFileName(filename);
                this.fullPath = filename;
                this.imageIndex = imageList.IconIndex(filename);
                this.type = GetFileType(Path.GetExtension(filename));
            }

            public string Filename
            {
                get
                {
                    return this.filename;
                }
            }

            public string FileType
            {
                get
                {
                    return this.type;
                }
            }

            public string FullPath
            {
                get
                {
                    return this.fullPath;
                }
            }

            public int ImageIndex
            {
                get
                {
                    return this.imageIndex;
                }
            }

            /// <summary>
            /// The sub-items follow the column order File, Type, Path. Tag holds this object so
            /// that btnCreate_Click and btnRemove_Click can read the file back from a row.
            /// </summary>
            public ListViewItem ToListItem()
            {
                return new ListViewItem(this.filename)
                {
                    ImageIndex = this.imageIndex,
                    SubItems =
                {
                    this.type,
                    this.fullPath
                },
                    Tag = this,
                    ToolTipText = this.fullPath
                };
            }

            #endregion 

            /// <summary>
            /// Two registry lookups are made under ClassesRoot. The default value of the extension
            /// key names a class key, and that key's default value is the description. If either
            /// key is missing, the description is empty, or anything throws, the result comes from
            /// GetFileType_Safe.
            /// </summary>
            private string GetFileType(string extension)
            {
                try
                {
                    RegistryKey key = Registry.ClassesRoot.OpenSubKey(extension);

                    if (key == null)
                    {
                        return GetFileType_Safe(extension);
                    }

                    // If the extension key has no default value, GetValue returns null and
                    // ToString throws; the catch below then turns this into the fallback.
                    string val = key.GetValue("").ToString();

                    RegistryKey typeKey = Registry.ClassesRoot.OpenSubKey(val);

                    if (typeKey == null)
                    {
                        return GetFileType_Safe(extension);
                    }

                    string type = typeKey.GetValue("") as string;

                    if (type == null || type.Length == 0)
                    {
                        return GetFileType_Safe(extension);
                    }

                    return type;
                }
                catch (Exception)
                {
                    // NOTE: We ignore this error, but lets hope this doesn't fail.
                }

                return GetFileType_Safe(extension);
            }

            /// <summary>
            /// Spaces and dots are trimmed, so ".PNG" becomes "PNG" before the case-insensitive
            /// comparisons. txt, wav and four picture extensions get localized names with English
            /// defaults, and anything else is reported as Unknown.
            /// </summary>
            private string GetFileType_Safe(string extension)
            {
                extension = extension.Trim(new char[] { ' ', '.' });

                if (String.Compare("txt", extension, true) == 0)
                {
                    return Velrenor.HelperClasses.Localization.Localize("Package",

                        "TextFileType", "Text File");
                }

                if (String.Compare("wav", extension, true) == 0)
                {
                    return Velrenor.HelperClasses.Localization.Localize("Package",

                        "SoundFileType", "Sound File");
                }

                // These extensions are all reported as a picture.
                string[] images = new string[] { "bmp", "jpg", "gif", "png" };

                for (int i = 0; i < images.Length; i++)
                {
                    if (String.Compare(extension, images[i], true) == 0)
                    {
                        return Velrenor.HelperClasses.Localization.Localize("Package",

                            "ImageFileType", "Picture");
                    }
                }

                return Velrenor.HelperClasses.Localization.Localize("Package",

                    "UnknownFileType", "Unknown");
            }
        }

        #region Forms Designer

		/// <summary>
		/// The designer's component container, released in Dispose.
		/// </summary>
		private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel pnlTitleArea;
        private System.Windows.Forms.Label DialogTitle;
        private System.Windows.Forms.Label lblWhereToSave;
        private System.Windows.Forms.TextBox txtWhereToSave;
        private System.Windows.Forms.Button btnWhereToSaveBrowse;
        private System.Windows.Forms.Label lblMiscFilesInfo;
        private System.Windows.Forms.ListView lvwSupportFiles;
        private System.Windows.Forms.GroupBox grpLocation;
        private System.Windows.Forms.GroupBox grpMediaFiles;
        private System.Windows.Forms.Button btnRemove;
        private System.Windows.Forms.Button btnAddNew;
        private System.Windows.Forms.Button btnCreate;
        private System.Windows.Forms.ColumnHeader chFilename;
        private System.Windows.Forms.ColumnHeader chType;
        private System.Windows.Forms.ColumnHeader chPath;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.CheckBox chkCreateProgramGroup;

		/// <summary>
		/// The components container is disposed only on an explicit dispose, not when the finalizer
		/// runs.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
				{
					components.Dispose();
				}
			}

			base.Dispose( disposing );
		}

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlTitleArea = new System.Windows.Forms.Panel();
            this.DialogTitle = new System.Windows.Forms.Label();
            this.lblWhereToSave = new System.Windows.Forms.Label();
            this.txtWhereToSave = new System.Windows.Forms.TextBox();
            this.btnWhereToSaveBrowse = new System.Windows.Forms.Button();
            this.lblMiscFilesInfo = new System.Windows.Forms.Label();
            this.lvwSupportFiles = new System.Windows.Forms.ListView();
            this.chFilename = new System.Windows.Forms.ColumnHeader();
            this.chType = new System.Windows.Forms.ColumnHeader();
            this.chPath = new System.Windows.Forms.ColumnHeader();
            this.grpLocation = new System.Windows.Forms.GroupBox();
            this.chkCreateProgramGroup = new System.Windows.Forms.CheckBox();
            this.grpMediaFiles = new System.Windows.Forms.GroupBox();
            this.btnRemove = new System.Windows.Forms.Button();
            this.btnAddNew = new System.Windows.Forms.Button();
            this.btnCreate = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.pnlTitleArea.SuspendLayout();
            this.grpLocation.SuspendLayout();
            this.grpMediaFiles.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlTitleArea
            // 
            this.pnlTitleArea.BackColor = System.Drawing.SystemColors.Window;
            this.pnlTitleArea.Controls.Add(this.DialogTitle);
            this.pnlTitleArea.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTitleArea.Location = new System.Drawing.Point(0, 0);
            this.pnlTitleArea.Name = "pnlTitleArea";
            this.pnlTitleArea.Size = new System.Drawing.Size(490, 60);
            this.pnlTitleArea.TabIndex = 0;
            // 
            // DialogTitle
            // 
            this.DialogTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.DialogTitle.Location = new System.Drawing.Point(18, 4);
            this.DialogTitle.Name = "DialogTitle";
            this.DialogTitle.Size = new System.Drawing.Size(436, 53);
            this.DialogTitle.TabIndex = 1;
            this.DialogTitle.Text = "Package Your Program";
            this.DialogTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblWhereToSave
            // 
            this.lblWhereToSave.AutoSize = true;
            this.lblWhereToSave.Location = new System.Drawing.Point(5, 20);
            this.lblWhereToSave.Name = "lblWhereToSave";
            this.lblWhereToSave.Size = new System.Drawing.Size(319, 13);
            this.lblWhereToSave.TabIndex = 1;
            this.lblWhereToSave.Text = "Select the location where you wish to save the packaged program";
            // 
            // txtWhereToSave
            // 
            this.txtWhereToSave.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.txtWhereToSave.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystem;
            this.txtWhereToSave.BackColor = System.Drawing.SystemColors.Window;
            this.txtWhereToSave.Location = new System.Drawing.Point(6, 39);
            this.txtWhereToSave.Name = "txtWhereToSave";
            this.txtWhereToSave.ReadOnly = true;
            this.txtWhereToSave.Size = new System.Drawing.Size(415, 20);
            this.txtWhereToSave.TabIndex = 2;
            // 
            // btnWhereToSaveBrowse
            // 
            this.btnWhereToSaveBrowse.Location = new System.Drawing.Point(432, 39);
            this.btnWhereToSaveBrowse.Name = "btnWhereToSaveBrowse";
            this.btnWhereToSaveBrowse.Size = new System.Drawing.Size(28, 20);
            this.btnWhereToSaveBrowse.TabIndex = 3;
            this.btnWhereToSaveBrowse.Text = "...";
            this.btnWhereToSaveBrowse.UseVisualStyleBackColor = true;
            this.btnWhereToSaveBrowse.Click += new System.EventHandler(this.btnWhereToSaveBrowse_Click);
            // 
            // lblMiscFilesInfo
            // 
            this.lblMiscFilesInfo.Location = new System.Drawing.Point(6, 28);
            this.lblMiscFilesInfo.Name = "lblMiscFilesInfo";
            this.lblMiscFilesInfo.Size = new System.Drawing.Size(451, 37);
            this.lblMiscFilesInfo.TabIndex = 4;
            this.lblMiscFilesInfo.Text = "Add the support and media files (pictures, sounds, etc) that your program will n" +
    "eed when it is run on another computer.";
            // 
            // lvwSupportFiles
            // 
            this.lvwSupportFiles.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chFilename,
            this.chType,
            this.chPath});
            this.lvwSupportFiles.FullRowSelect = true;
            this.lvwSupportFiles.GridLines = true;
            this.lvwSupportFiles.HideSelection = false;
            this.lvwSupportFiles.Location = new System.Drawing.Point(8, 68);
            this.lvwSupportFiles.MultiSelect = false;
            this.lvwSupportFiles.Name = "lvwSupportFiles";
            this.lvwSupportFiles.ShowItemToolTips = true;
            this.lvwSupportFiles.Size = new System.Drawing.Size(449, 166);
            this.lvwSupportFiles.TabIndex = 5;
            this.lvwSupportFiles.UseCompatibleStateImageBehavior = false;
            this.lvwSupportFiles.View = System.Windows.Forms.View.Details;
            this.lvwSupportFiles.SelectedIndexChanged += new System.EventHandler(this.lvwSupportFiles_SelectedIndexChanged);
            this.lvwSupportFiles.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lvwSupportFiles_ColumnClick);
            // 
            // chFilename
            // 
            this.chFilename.Text = "File";
            this.chFilename.Width = 129;
            // 
            // chType
            // 
            this.chType.Text = "Type";
            this.chType.Width = 131;
            // 
            // chPath
            // 
            this.chPath.Text = "Path";
            this.chPath.Width = 267;
            // 
            // grpLocation
            // 
            this.grpLocation.Controls.Add(this.chkCreateProgramGroup);
            this.grpLocation.Controls.Add(this.lblWhereToSave);
            this.grpLocation.Controls.Add(this.txtWhereToSave);
            this.grpLocation.Controls.Add(this.btnWhereToSaveBrowse);
            this.grpLocation.Location = new System.Drawing.Point(12, 76);
            this.grpLocation.Name = "grpLocation";
            this.grpLocation.Size = new System.Drawing.Size(466, 92);
            this.grpLocation.TabIndex = 6;
            this.grpLocation.TabStop = false;
            this.grpLocation.Text = " Package Location ";
            // 
            // chkCreateProgramGroup
            // 
            this.chkCreateProgramGroup.AutoSize = true;
            this.chkCreateProgramGroup.Checked = true;
            this.chkCreateProgramGroup.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkCreateProgramGroup.Location = new System.Drawing.Point(6, 66);
            this.chkCreateProgramGroup.Name = "chkCreateProgramGroup";
            this.chkCreateProgramGroup.Size = new System.Drawing.Size(301, 17);
            this.chkCreateProgramGroup.TabIndex = 4;
            this.chkCreateProgramGroup.Text = "Create a Program Group and icon on the user\'s Start menu";
            this.chkCreateProgramGroup.UseVisualStyleBackColor = true;
            // 
            // grpMediaFiles
            // 
            this.grpMediaFiles.Controls.Add(this.btnRemove);
            this.grpMediaFiles.Controls.Add(this.btnAddNew);
            this.grpMediaFiles.Controls.Add(this.lblMiscFilesInfo);
            this.grpMediaFiles.Controls.Add(this.lvwSupportFiles);
            this.grpMediaFiles.Location = new System.Drawing.Point(12, 183);
            this.grpMediaFiles.Name = "grpMediaFiles";
            this.grpMediaFiles.Size = new System.Drawing.Size(466, 270);
            this.grpMediaFiles.TabIndex = 7;
            this.grpMediaFiles.TabStop = false;
            this.grpMediaFiles.Text = " Media and Support Files ";
            // 
            // btnRemove
            // 
            this.btnRemove.Enabled = false;
            this.btnRemove.Location = new System.Drawing.Point(252, 241);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(100, 23);
            this.btnRemove.TabIndex = 7;
            this.btnRemove.Text = "&Remove";
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // btnAddNew
            // 
            this.btnAddNew.Location = new System.Drawing.Point(358, 241);
            this.btnAddNew.Name = "btnAddNew";
            this.btnAddNew.Size = new System.Drawing.Size(100, 23);
            this.btnAddNew.TabIndex = 6;
            this.btnAddNew.Text = "&Add";
            this.btnAddNew.UseVisualStyleBackColor = true;
            this.btnAddNew.Click += new System.EventHandler(this.btnAddNew_Click);
            // 
            // btnCreate
            // 
            this.btnCreate.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnCreate.Location = new System.Drawing.Point(378, 468);
            this.btnCreate.Name = "btnCreate";
            this.btnCreate.Size = new System.Drawing.Size(100, 23);
            this.btnCreate.TabIndex = 8;
            this.btnCreate.Text = "&Create";
            this.btnCreate.UseVisualStyleBackColor = true;
            this.btnCreate.Click += new System.EventHandler(this.btnCreate_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(272, 468);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(100, 23);
            this.btnCancel.TabIndex = 9;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // PackageWizard
            // 
            this.AcceptButton = this.btnCreate;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(490, 501);
            this.ControlBox = false;
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnCreate);
            this.Controls.Add(this.grpMediaFiles);
            this.Controls.Add(this.grpLocation);
            this.Controls.Add(this.pnlTitleArea);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Name = "PackageWizard";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Create a package for your program";
            this.Load += new System.EventHandler(this.PackageWizard_Load);
            this.pnlTitleArea.ResumeLayout(false);
            this.grpLocation.ResumeLayout(false);
            this.grpLocation.PerformLayout();
            this.grpMediaFiles.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
        #endregion

        #region Statics

        /// <summary>
        /// requiredFiles must be set before ShowDialog, because the Load handler reads it and
        /// cancels the dialog when it is null. The returned result comes from the button that
        /// closed the form. Create always yields OK, even when packaging reported an error.
        /// </summary>
        static internal DialogResult CreatePackage(CompiledFiles requiredFiles,

            IWin32Window dialogOwner)
        {
            PackageWizard packageWizard = new PackageWizard();

            packageWizard.requiredFiles = requiredFiles;

            return packageWizard.ShowDialog(dialogOwner);
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Holds the last progress text sent, so repeated progress events for the same file are not
        /// sent again.
        /// </summary>
        private string lastMessage = string.Empty;

		/// <summary>
		/// Localization is skipped in the designer, where the designer's own texts are kept.
		/// </summary>
		public PackageWizard()
		{
			InitializeComponent();

            // localize the interface
            if (!this.DesignMode && !Globals.InDesignMode())
            {
                LocalizeForm();
            }
        }

        #endregion

        #region Localization

        /// <summary>
        /// Each control's designer text is replaced by the value looked up for the form name, the
        /// element key and the property name.
        /// </summary>
        private void LocalizeForm()
        {
            this.Text = Localization.GetLocalizedProperty("PackageWizard",

                "Form", "Text");

            this.lblWhereToSave.Text = Localization.GetLocalizedProperty("PackageWizard",

                "LocationInfo", "Text");

            this.grpLocation.Text = Localization.GetLocalizedProperty("PackageWizard",

                "LocationGroup", "Text");

            this.grpMediaFiles.Text = Localization.GetLocalizedProperty("PackageWizard",

                "MiscFilesGroup", "Text");

            this.lblMiscFilesInfo.Text = Localization.GetLocalizedProperty("PackageWizard",

                "MiscFilesInfo", "Text");

            this.chkCreateProgramGroup.Text = Localization.GetLocalizedProperty("PackageWizard",

                "OptionCreateProgramGroup", "Text");
            
            this.btnRemove.Text = Localization.GetLocalizedProperty("PackageWizard",

                "RemoveMiscFile", "Text");

            this.btnAddNew.Text = Localization.GetLocalizedProperty("PackageWizard",

                "AddMiscFile", "Text");

            this.btnCancel.Text = Localization.GetLocalizedProperty("PackageWizard",

                "Cancel", "Text");

            this.btnCreate.Text = Localization.GetLocalizedProperty("PackageWizard",

                "OK", "Text");

            this.chFilename.Text = Localization.GetLocalizedProperty("PackageWizard",

                "FileColumn", "Text");

            this.chType.Text = Localization.GetLocalizedProperty("PackageWizard",

                "TypeColumn", "Text");

            this.chPath.Text = Localization.GetLocalizedProperty("PackageWizard",

                "PathColumn", "Text");
        }

        #endregion

        #region Form Events

        /// <summary>
        /// The file list, image list and sorter are created here before anything uses them. The
        /// early exit sets Cancel when no compiled files were supplied.
        /// </summary>
        private void PackageWizard_Load(object sender, EventArgs e)
        {
            // Paints the dialog at once, before the setup work that follows.
            this.Refresh();

            this.packageFiles = new List<PackagedFile>();

            this.imageList = new SysImageList();

            this.sorter = new ListViewColumnSorter();

            this.lvwSupportFiles.ListViewItemSorter = sorter;
            
            // Attaches the system image list, so the ImageIndex values stored by PackagedFile show
            // the matching icons.
            SysImageListHelper.SetListViewImageList(this.lvwSupportFiles,

                this.imageList, false);
            
            if (this.requiredFiles == null)
            {
                this.DialogResult = DialogResult.Cancel;

                Close();

                return;
            }
            
            // The package name is fixed; only its folder is derived here.
            string executable = "setup.exe";

            string executableFolder = Path.GetDirectoryName(requiredFiles.PrimaryExecutable);

            // we don't want our package in the bin folder, as
            // we want to package all other folders as well as the
            // executable at the highest point possible
            if (Path.GetFileName(executableFolder) == "bin")
            {
                // For example, "C:\Projects\Game\bin\Game.exe" gives the folder
                // "C:\Projects\Game\bin", whose last part is "bin", so the package becomes
                // "C:\Projects\Game\setup.exe". The comparison with "bin" is case-sensitive.
                executableFolder = Path.GetDirectoryName(executableFolder);
            }

            string packageFilename = Path.Combine(executableFolder, executable);

            this.txtWhereToSave.Text = packageFilename;

            // Restores the checkbox state saved by btnCreate_Click; it is checked when no setting
            // exists yet.
            this.chkCreateProgramGroup.Checked = Globals.Settings.GetProperty(

                "PackageCreateInstaller", true);
        }

        /// <summary>
        /// Only the folder of the chosen file is kept, and the name is always set back to
        /// setup.exe. Picking "D:\Out\game.exe" gives "D:\Out\setup.exe". Cancelling the dialog
        /// leaves the current path unchanged.
        /// </summary>
        private void btnWhereToSaveBrowse_Click(object sender, EventArgs e)
        {
            string defaultFolder = Globals.MyProgramsFolder;

            SaveFileDialog saveAsDialog = new SaveFileDialog();
            
            saveAsDialog.Title = Localization.Localize("Package",

                "SavePackageDialogTitle", "Package Location");

            saveAsDialog.Filter = Localization.Localize("Package",

                "ExecutableFileDescription", "Programs") + "|*.exe";

            saveAsDialog.DefaultExt = ".exe";
            
            saveAsDialog.AddExtension = true;

            saveAsDialog.DereferenceLinks = true;

            saveAsDialog.CheckPathExists = true;

            saveAsDialog.InitialDirectory = defaultFolder;

            saveAsDialog.FileName = "setup.exe";

            // The current path becomes the starting selection only when that file exists or its
            // folder exists. Otherwise the dialog opens in the programs folder with setup.exe.
            if (File.Exists(this.txtWhereToSave.Text) ||

                Directory.Exists(Path.GetDirectoryName(this.txtWhereToSave.Text)))
            {
                saveAsDialog.FileName = this.txtWhereToSave.Text;
            }

            CommonDialogHelper dialogHelper = new CommonDialogHelper();

            if (dialogHelper.ShowDialog(saveAsDialog, this) != DialogResult.OK)
            {
                return;
            }

            string filename = Path.Combine(Path.GetDirectoryName(saveAsDialog.FileName),

                "setup.exe");

            if (!filename.EndsWith(".exe", StringComparison.InvariantCultureIgnoreCase))
            {
                filename = Path.ChangeExtension(filename, ".exe");
            }

            this.txtWhereToSave.Text = filename;
        }

        /// <summary>
        /// Nothing is done here; the button's DialogResult of Cancel closes the form.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Every exception thrown while building the package is logged and shown in the output
        /// pane, not rethrown. After that the checkbox state is saved and the form closes whether
        /// or not the package was built.
        /// </summary>
        private void btnCreate_Click(object sender, EventArgs e)
        {
            #region Create zip archive

            // One events object serves every copy and the update calls, so both handlers see every
            // archived item.
            ZipEvents zipEvents = new ZipEvents();

            try
            {
                OutputMessageService.Instance.Send(Localization.Localize("Package",
                    "CreatingPackage", "Creating package {0}", this.txtWhereToSave.Text));

                // The paths are compared case-insensitively. Without this check, the delete below
                // would remove the very executable about to be packaged when both paths match.
                if (String.Compare(this.txtWhereToSave.Text, this.requiredFiles.PrimaryExecutable, true) == 0)
                {
                    throw (new Exception(Localization.Localize("Package",
                        
                        "OverwritePrimaryExecutable", "You cannot create a package with the same " +

                        "name and location as your program")));
                }
                
                // create archive

                string filename = this.txtWhereToSave.Text;

                DiskFile packageFile = new DiskFile(filename);

                // Any existing package is deleted and recreated empty, so the archive starts with
                // no entries.
                if (packageFile.Exists)
                {
                    packageFile.Delete();
                }

                packageFile.Create();

                // The handlers are attached before BeginUpdate, so no item event is missed.
                zipEvents.ItemException += new ItemExceptionEventHandler(archiveEvents_ItemException);

                zipEvents.ItemProgression += new ItemProgressionEventHandler(archiveEvents_ItemProgression);
                
                ZipArchive archive = new ZipArchive(packageFile);

                ZippedFolder zipFolder = null;

                DiskFile diskFile = null;

                // The copies between BeginUpdate and EndUpdate are grouped into one update of the
                // archive.
                archive.BeginUpdate(zipEvents, null);
                
                string executableFolder = Path.GetDirectoryName(this.requiredFiles.PrimaryExecutable);

                diskFile = new DiskFile(this.requiredFiles.PrimaryExecutable);

                // A missing primary executable throws here, and the catch below reports it.
                if (!diskFile.Exists)
                {
                    throw new System.IO.FileNotFoundException(this.requiredFiles.PrimaryExecutable);
                }

                // The primary executable goes into the archive root.
                zipFolder = (ZippedFolder)archive.GetFolder(@"\");

                diskFile.CopyTo(zipEvents, null, zipFolder, true);
                
                // Support file paths are relative to the executable's folder, and their directory
                // part becomes the archive folder. "Media\boom.wav" goes to folder "Media" and is
                // read from executableFolder\Media\boom.wav, while "data.txt" has an empty
                // directory and goes to the root.
                for (int i = 0; i < this.requiredFiles.SupportFiles.Count; i++)
                {
                    string filePath = this.requiredFiles.SupportFiles[i];

                    string zipPath = Path.GetDirectoryName(filePath);

                    if (zipPath == "")
                    {
                        zipPath = @"\";
                    }

                    zipFolder = (ZippedFolder)archive.GetFolder(zipPath);

                    string diskPath = Path.Combine(executableFolder, filePath);

                    diskFile = new DiskFile(diskPath);

                    diskFile.CopyTo(zipEvents, null, zipFolder, true);
                }
                
                // Added files are read back from the list view Tags and all go to the archive
                // root, whatever their source folder. btnAddNew_Click rejects duplicate names, so
                // these never collide with each other.
                for (int i = 0; i < this.lvwSupportFiles.Items.Count; i++)
                {
                    ListViewItem lvi = this.lvwSupportFiles.Items[i];

                    PackagedFile packagedFile = (PackagedFile)lvi.Tag;

                    string zipPath = @"\";
                    
                    zipFolder = (ZippedFolder)archive.GetFolder(zipPath);

                    diskFile = new DiskFile(packagedFile.FullPath);
                    
                    diskFile.CopyTo(zipEvents, null, zipFolder, true);
                }

                // Closes the update begun above, after all three groups of files have been added.
                archive.EndUpdate(zipEvents, null);
                
                // Create the SFX prefix

                XceedSfxPrefix xceedSfxPrefix = new XceedSfxPrefix(

                    new DiskFile(Path.Combine(Application.StartupPath, "xcdsfx32.bin")));

                // Set some properties of the SFX prefix

                xceedSfxPrefix.DialogStrings[DialogStrings.Title] =

                    Localization.Localize("Package", "Title", "{0}",
                        this.requiredFiles.ProgramName);
                
                // ProgramName is passed to both label lookups, though their English defaults
                // contain no placeholder.
                xceedSfxPrefix.DialogStrings[DialogStrings.OverallProgress] =

                    Localization.Localize("Package", "ProgressBar", "Overall Progress:",
                        this.requiredFiles.ProgramName);
                
                xceedSfxPrefix.DialogStrings[DialogStrings.CurrentFolder] =

                    Localization.Localize("Package", "CurrentFolder", "Destination Folder:",
                        this.requiredFiles.ProgramName);
                
                // we can either create a program group or simply present
                // the user with an extraction/installation

                if (this.chkCreateProgramGroup.Checked)
                {
                    // With a program group, the completion text points to the Start menu; without
                    // one, it only says the files were extracted.
                    xceedSfxPrefix.DialogMessages[DialogMessages.Introduction] =

                        Localization.Localize("Package", "InstallIntroduction",

                        "This package contains all of the files necessary to run {0}.  " +

                        "You will need to select a location for these files.",
                        this.requiredFiles.ProgramName);
                    
                    xceedSfxPrefix.DialogMessages[DialogMessages.ExtractComplete] =

                        Localization.Localize("Package", "InstallComplete",

                        "{0} has been installed, and can now be found in your Start menu under " +

                        "Start->Programs->{0}",
                        this.requiredFiles.ProgramName);
                }
                else
                {
                    xceedSfxPrefix.DialogMessages[DialogMessages.Introduction] =

                        Localization.Localize("Package", "Introduction",

                        "This package contains all of the files necessary to run {0}.  " +

                        "You will need to select a location for these files.",
                        this.requiredFiles.ProgramName);

                    xceedSfxPrefix.DialogMessages[DialogMessages.ExtractComplete] =

                        Localization.Localize("Package", "PackageExtractComplete",

                        "All files for {0} have been extracted",
                        this.requiredFiles.ProgramName);
                }

                // The runtime requirement note is appended after a blank line to whichever
                // completion text was chosen above.
                xceedSfxPrefix.DialogMessages[DialogMessages.ExtractComplete] +=

                    "\r\n\r\n" +

                    Localization.Localize("Package", "PackageCompleteRequirements",

                    "NOTE: Please note that this program requires the .NET Framework 2.0 " +

                    "runtime in order to operate, and may require the latest version of DirectX");
                
                // The default destination is a placeholder for the program files folder followed
                // by the program name.
                xceedSfxPrefix.DefaultDestinationFolder =

                    "<ProgramFilesFolder>\\" + this.requiredFiles.ProgramName;

                // set the icon

                string iconPath = Path.Combine(Application.StartupPath, "Phrog.ico");

                // The icon is set only when the .ico file exists in the application's startup
                // folder; otherwise the prefix keeps its own icon.
                if (File.Exists(iconPath))
                {
                    xceedSfxPrefix.Icon = new Icon(iconPath);
                }

                // A checked box adds a program group named after the program, with one shortcut to
                // the executable in the destination folder. Otherwise Explorer is opened on the
                // destination folder after extraction.
                if (this.chkCreateProgramGroup.Checked)
                {
                    xceedSfxPrefix.ProgramGroup.Title = this.requiredFiles.ProgramName;

                    // add the primary executable to the program group

                    ProgramGroupItem item = new ProgramGroupItem(string.Empty, @"<DestinationFolder>\" +

                        Path.GetFileName(this.requiredFiles.PrimaryExecutable));

                    xceedSfxPrefix.ProgramGroup.Items.Add(item);
                }
                else
                {
                    // if we're not creating a program group,
                    // lets open up explorer at the resulting folder
                    xceedSfxPrefix.ExecuteAfter.Add(@"explorer.exe|<DestinationFolder>");
                }

                // The configured prefix is attached to the archive only after EndUpdate, once all
                // files are in place.
                archive.SfxPrefix = xceedSfxPrefix;

                // A file that could not be added was reported by archiveEvents_ItemException.
                if (!this.packageFailed)
                {
                    // Sent only when no item exception was reported during the copies.
                    OutputMessageService.Instance.Send(Localization.Localize("Package",

                        "PackageComplete", "Package {0} is complete",
                        this.requiredFiles.ProgramName));
                }
            }
            catch (Exception error)
            {
                // The error is logged and shown in the output pane, and execution continues to the
                // save and close below.
                Logging.LogError(error);

                OutputMessageService.Instance.Send(error.Message);
            }

            #endregion

            // Saves the checkbox state, which PackageWizard_Load reads back the next time the
            // dialog opens.
            Globals.Settings.SetProperty("PackageCreateInstaller",

                this.chkCreateProgramGroup.Checked);

            Close();
        }

        /// <summary>
        /// Progress can fire several times for one file. Comparing with lastMessage means each run
        /// of events for the same file sends its "Adding" text only once.
        /// </summary>
        private void archiveEvents_ItemProgression(object sender, ItemProgressionEventArgs e)
        {
            string message = Localization.Localize("Package",
                
                "PackageAddingFile", "Adding {0}",
                Path.GetFileName(e.CurrentItem.FullName));
            
            if (message != this.lastMessage)
            {
                OutputMessageService.Instance.Send(message);

                this.lastMessage = message;
            }
        }
        
        /// <summary>
        /// Marks the package as failed, which suppresses the completion message, then reports and
        /// logs the item's exception.
        /// </summary>
        private void archiveEvents_ItemException(object sender, ItemExceptionEventArgs e)
        {
            this.packageFailed = true;

            OutputMessageService.Instance.Send(e.Exception.Message);

            Logging.LogError(e.Exception);
        }

        /// <summary>
        /// Removes the row and its PackagedFile together, keeping the list view and packageFiles in
        /// step. The button is enabled only while a row is selected, via
        /// lvwSupportFiles_SelectedIndexChanged.
        /// </summary>
        private void btnRemove_Click(object sender, EventArgs e)
        {
            ListViewItem lvi = this.lvwSupportFiles.SelectedItems[0];

            if (lvi == null)
            {
                return;
            }

            PackagedFile packagedFile = lvi.Tag as PackagedFile;

            if (packagedFile == null)
            {
                return;
            }

            this.lvwSupportFiles.Items.Remove(lvi);
            
            this.packageFiles.Remove(packagedFile);
        }

        /// <summary>
        /// Several files may be chosen at once. At the first name already in the package, a message
        /// is shown and the handler returns, so files processed earlier stay added and any later
        /// ones are not added.
        /// </summary>
        private void btnAddNew_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();

            openFileDialog.Title = Localization.Localize("Package",

                "AddPackageFileDialogTitle", "Add a file to the package");

            openFileDialog.Filter = Localization.Localize("Package",

                "AllFilesDescription", "All File Types") + "|*.*";

            openFileDialog.CheckFileExists = true;

            openFileDialog.CheckPathExists = true;

            openFileDialog.DereferenceLinks = true;

            openFileDialog.Multiselect = true;

            openFileDialog.InitialDirectory = Globals.MyProgramsFolder;
            
            CommonDialogHelper helper = new CommonDialogHelper();

            if (helper.ShowDialog(openFileDialog, this) != DialogResult.OK)
            {
                return;
            }
            
            foreach (string filename in openFileDialog.FileNames)
            {
                string name = Path.GetFileName(filename);

                // Only file names are compared, case-insensitively, because every added file lands
                // in the archive root. "Logo.PNG" from another folder therefore counts as a
                // duplicate of "logo.png".
                for (int i = 0; i < this.packageFiles.Count; i++)
                {
                    if (string.Compare(this.packageFiles[i].Filename, name, true) == 0)
                    {
                        string message = Localization.Localize("Package", 

                            "DuplicateFileInPackage", "This package already contains " +

                            "a file named {0}", name);

                        string title = Localization.Localize("Package", 

                            "DuplicateFileInPackageDialogTitle", 

                            "File already exists in package");

                        MessageBox.Show(this, message, title, MessageBoxButtons.OK);

                        return;
                    }
                }

                PackagedFile pf = new PackagedFile(filename, this.imageList);

                this.packageFiles.Add(pf);

                this.lvwSupportFiles.Items.Add(pf.ToListItem());
            }
        }

        #region Column Sorting

        /// <summary>
        /// Clicking the column already sorted toggles between ascending and descending. Clicking
        /// another column sorts it ascending.
        /// </summary>
        private void lvwSupportFiles_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Determine if clicked column is already the column that is being sorted.

            if (e.Column == sorter.SortColumn)
            {
                // Reverse the current sort direction for this column.

                if (sorter.Order == SortOrder.Ascending)
                {
                    sorter.Order = SortOrder.Descending;
                }
                else
                {
                    sorter.Order = SortOrder.Ascending;
                }
            }
            else
            {
                // Set the column number that is to be sorted; default to ascending.

                sorter.SortColumn = e.Column;

                sorter.Order = SortOrder.Ascending;
            }

            // Perform the sort with these new sort options.

            this.lvwSupportFiles.Sort();
        }

        /// <summary>
        /// Keeps the Remove button enabled only while a row is selected.
        /// </summary>
        private void lvwSupportFiles_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.lvwSupportFiles.SelectedIndices.Count == 0)
            {
                this.btnRemove.Enabled = false;

                return;
            }

            this.btnRemove.Enabled = true;
        }

        #endregion

        #endregion

        #region Instance Variables

        /// <summary>
        /// Set by CreatePackage before the dialog is shown. It supplies the primary executable, the
        /// support files relative to its folder, and the program name used in the installer texts.
        /// </summary>
        CompiledFiles requiredFiles;
        SysImageList imageList;

        /// <summary>
        /// Mirrors the list view rows and is used for the duplicate-name check when files are
        /// added.
        /// </summary>
        List<PackagedFile> packageFiles;
        ListViewColumnSorter sorter;

        /// <summary>
        /// Set by archiveEvents_ItemException; when true, the completion message is not sent.
        /// </summary>
        bool packageFailed;

        #endregion 
    }
}
