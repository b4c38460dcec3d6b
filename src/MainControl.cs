namespace Nordalix.TemplateManager.Addin
{
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using Lime;
    using LDE;

    /// <summary>
    /// This is the main control for the flik for the addin
    /// </summary>
    [ComVisible(true), Guid("8B10CBA8-583E-4d44-A230-55F3B873F5A3")]
    public class MainControl : System.Windows.Forms.UserControl, PropertyPage
    {
        /// <summary>
        /// Guards Activate so TemplateProperties and the controls are set up once, on first
        /// activation. Terminate does not reset it, so a later Activate does nothing.
        /// </summary>
        private bool _bIsInitialized = false;
        private Database _database;
        private Application _application;
        private IContainer components = null;
        private System.Windows.Forms.Integration.ElementHost elementHost1;
        private TemplateControl templateControl1;
        
        /// <summary>
        /// Constructor for the flik control. Takes the host's application and database, as the
        /// add-in does; Activate builds the controls.
        /// </summary>
        public MainControl() : this(Nordalix.Addin.LimeInterop.Application, Nordalix.Addin.LimeInterop.Database)
        {
        }

        /// <summary>
        /// This overload does not build any controls. Activate builds them later and needs
        /// _database set here before that.
        /// </summary>
        public MainControl(Application application, Database db)
        {
            _application = application;
            _database = db;
        }

        /// <summary>
        /// Activate the flik
        /// </summary>
        public void Activate()
        {
            if(!_bIsInitialized)
            {
                _bIsInitialized = true;
                // Runs before InitializeComponent, which constructs TemplateControl.
                TemplateProperties.Initialize(_database);
                // Templates an earlier session left in the temporary folder are offered first.
                TemplateControl.ShowRecoveryDlg();
                InitializeComponent();
            }
        }
        
        /// <summary>
        /// Apply changes made in the flik.
        /// </summary>
        public void Apply()
        {
            // Pending changes are always written before the database reference is dropped.
            TemplateProperties.UpdateLDCAdmin();
            Terminate();
        }

        /// <summary>
        /// Cancel any changes made in the flik
        /// </summary>
        public void Cancel()
        {
            // The question is shown only when TemplateProperties reports a change. No is the
            // default button, so pressing Enter discards the changes.
            if (TemplateProperties.ChangeHasOccured() && System.Windows.MessageBoxResult.Yes ==
                LimeMessageBox.Show(
                    Language.Bundle.GetString("MainControl.SaveChanges"),
                    Language.Bundle.GetString("MainControl.AddinName"),
                    System.Windows.MessageBoxButton.YesNo,
                    System.Windows.MessageBoxImage.Exclamation,
                    System.Windows.MessageBoxResult.No)
                )
            {
                TemplateProperties.UpdateLDCAdmin();
            }
            Terminate();
        }

        /// <summary>
        /// The title of the flik
        /// </summary>
        public string Caption
        {
            get
            {
                return Language.Bundle.GetString("MainControl.AddinName");
            }
        }
        
        /// <summary>
        /// Deactivate the flik
        /// </summary>
        public void Deactivate()
        {
        }

        /// <summary>
        /// Description of the flik
        /// </summary>
        public string Description
        {
            get
            {
                return Language.Bundle.GetString("MainControl.AddinDescription");
            }
        }

        /// <summary>
        /// Indicate if the flik has changed
        /// </summary>
        public bool Dirty
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Optional icon for the flik
        /// </summary>
        public object Icon
        {
            get { return null; /* Ingen ikon */ }
        }

        /// <summary>
        /// Clean up and release resources
        /// </summary>
        private void Terminate()
        {
            // Drops the database reference, then collects twice with a finalizer wait between, so
            // objects freed by finalizers in the first pass go in the second.
            _database = null;
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            System.GC.Collect();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">
        /// true if managed resources should be disposed; otherwise, false.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
            this.templateControl1 = new Nordalix.TemplateManager.Addin.TemplateControl();
            this.SuspendLayout();
            this.elementHost1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.elementHost1.Location = new System.Drawing.Point(0, 0);
            this.elementHost1.Name = "elementHost1";
            this.elementHost1.Size = new System.Drawing.Size(450, 300);
            this.elementHost1.TabIndex = 0;

            this.elementHost1.Child = this.templateControl1;
            this.elementHost1.Text = "elementHost1";
            // 
            // MainControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.elementHost1);
            this.Name = "MainControl";
            this.Size = new System.Drawing.Size(450, 300);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
