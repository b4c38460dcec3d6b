/*
 * Connects a COM add-in to the Lime host through IDTExtensibility2 and opens the template manager
 * in its own window. OnConnection gives the host this instance, starts LimeInterop, registers the
 * options page hook and loads the language bundle, logging any failure instead of throwing it.
 * OnDisconnection and OnBeginShutdown both run CleanUp, which ends LimeInterop and forces garbage
 * collection. OpenTearOff hosts the WPF TemplateControl in a modal WinForms form through an
 * ElementHost; closing that form saves pending template changes or asks before leaving local
 * temporary files. COM errors whose codes LimeErrorCodes knows get an information box, and all
 * other errors are logged and shown.
 */
using Extensibility;
using Lime;
using Nordalix.Addin;
using Nordalix.GUI;
using System;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Application = Lime.Application;
using File = System.IO.File;
using MessageBox = System.Windows.MessageBox;

namespace Nordalix.TemplateManager.Addin {
    /// <summary>The object for implementing an Add-in.</summary>
    /// <seealso class="IDTExtensibility2" />
    [GuidAttribute("AA862532-7A1F-4a1b-A2FE-307AC701B811"), ProgId("TemplateManager.Addin"), ComVisible(true)]
    public class Addin : IDTExtensibility2 {
        #region IDTExtensibility2

        /// <summary>
        /// LimeInterop.Initialize runs before the logger call and before the locale read because
        /// both go through LimeInterop. Any exception is caught and logged, so the host never sees
        /// this method throw.
        /// </summary>
        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref System.Array custom)
        {
            Stopwatch stop = new Stopwatch();

            stop.Start();
			try { 
                //This will connect the extension DLI to the object instance.
                ((dynamic)addInInst).Object = this;

                //Report process to LIME
                ((Application)application).SplashMessage("TemplateManager.Addin");

                LimeInterop.Initialize((Application)application);
                // The options page is added when the host opens its configuration.
                ((Application)application).BeforeConfigure += Application_BeforeConfigure;
                LimeInterop.Logger.Log("TemplateManager Addin Initializing");

                // Language.Initialize builds the bundle only once, so calling SetLanguage again
                // later with another locale leaves the first language in place.
                this.SetLanguage(LimeInterop.Application.Locale);

                LimeLog.Initialize("MallCentralen");
            }
            catch (Exception ex) {
                LimeLog.AddErrorLog("Addin.OnConnection", "Failed to connect the Template Manager", ex);
            }
			stop.Stop();
		}

        /// <summary>
        /// CleanUp runs here and again from OnBeginShutdown, so it may run twice in one session.
        /// </summary>
        public void OnDisconnection(ext_DisconnectMode disconnectMode, ref System.Array custom)
        {
	  CleanUp();
	}

        public void OnAddInsUpdate(ref System.Array custom)
        {
        }

        public void OnStartupComplete(ref System.Array custom)
        {
        }

        public void OnBeginShutdown(ref System.Array custom)
        {
	  CleanUp();
        }
        #endregion

        /// <summary>
        /// Clean up the Addin so that as fewer Lime resources are tied to it as possible, after all it's a package that can be removed
        /// from the system at any time.
        /// </summary>
        private void CleanUp() {
            try {
                // Terminate the Lime Interop
                LimeInterop.Terminate();

                // Clean up to allow the removal of this addin package
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                // The first collection queues finalizers and the wait lets them run; this second
                // collection then reclaims the objects those finalizers released.
                System.GC.Collect();
            }
            catch (Exception ex) {
                // Just leave the cleaning process in case of an exception.
                System.Diagnostics.Trace.WriteLine("TemplateManager.Addin: CleanUp failed: " + ex);
            }
        }
                        
        /// <summary>
        /// Blocks until the user closes the window, because the form is shown with ShowDialog.
        /// TemplateProperties.Initialize runs first, so the recovery dialog and the control both
        /// work on a loaded database.
        /// </summary>
        public void OpenTearOff() {
            TemplateControl mainControl = null;
            try {
                LimeInterop.SetWaitCursor();
                TemplateProperties.Initialize(LimeInterop.Application.Database);
                // Templates an earlier session left in the temporary folder are offered first.
                TemplateControl.ShowRecoveryDlg();
                // Open the tear off form first because it takes a while to initalize the TemplateControl
                var host = new ElementHost { Dock = DockStyle.Fill, Location = new System.Drawing.Point(0, 0), Name = "elementHost1", TabIndex = 0, Text = "elementHost1"};
                mainControl = new TemplateControl();
                mainControl.SetTearOffMode(true);
                mainControl.SetSearchBoxWidth(300);
                mainControl.SetInfoPanel(true);
                mainControl.SetIsTearedOff(true);
                mainControl.menuControl.FullScreenBtn.Visibility = System.Windows.Visibility.Collapsed;
                host.Child = mainControl;
                var form = new Form();
                // If templates changed, the handler saves them through UpdateLDCAdmin. Otherwise
                // it tries to delete the local temporary files, and if that fails it asks the
                // user. A No answer cancels the close. An exception in the handler is reported but
                // does not cancel the close.
                form.FormClosing += new FormClosingEventHandler((sender, e) => {
                    try {
                        if (TemplateProperties.ChangeHasOccured()) {
                            mainControl.ShowSavingSign(true);
                            LimeInterop.SetWaitCursor();
                            // Lets the dispatcher handle all work above Background priority, which
                            // includes drawing the saving sign, before the save call blocks the
                            // thread.
                            Threading.WaitForPriority(System.Windows.Threading.DispatcherPriority.Background);
                            TemplateProperties.UpdateLDCAdmin();
                        }
                        else if (TemplateProperties.RemoveAllLocalTemporaryFiles() == false) {
                            // No is the default button, so simply pressing Enter keeps the window
                            // open.
                            if (LimeMessageBox.Show(Language.Bundle.GetString("MainControl.StuffOpen"), Language.Bundle.GetString("MainControl.AddinName"), MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.No) {
                                e.Cancel = true;
                            }
                        }
                    }
                    catch (COMException ex) {
                        mainControl.ShowSavingSign(false);
                        LimeInterop.SetDefaultCursor();
                        // Known Lime error codes only get an information box, while any other COM
                        // error is also logged.
                        if (LimeErrorCodes.Contains(ex.ErrorCode)) {
                            Oops.InfoBox(ex.Message);
                        }
                        else {
                            Oops.LogAndBox(ex.Message, ex);
                        }
                    }
                    catch (Exception ex) {
                        mainControl.ShowSavingSign(false);
                        LimeInterop.SetDefaultCursor();
                        Oops.LogAndBox("TemplateProperties.Exception", ex);
                    }
                });

                System.Drawing.Icon icon = Nordalix.GUI.IconHelper.GetIconFromStreamByPreference(
                    System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Nordalix.TemplateManager.Addin.MallC1.ico"),
                    32,
                    32,
                    32);

                form.Icon = icon;
                form.Text = Language.Bundle.GetString("MainControl.AddinName");
                form.Controls.Add(host);
                form.Size = new System.Drawing.Size(467, 391);
                form.MinimizeBox = false;
                form.MinimumSize = new System.Drawing.Size(530, 400);
                //restore window state
                TemplateControl.LoadWindowState(form);

                //Do not show the form before the mainControl initializes!
                Threading.WaitForPriority(System.Windows.Threading.DispatcherPriority.Background);

                //DO NOT LET FORM DISPOSE THE MAINCONTROL
                form.ShowDialog();

                //dispose resources
                mainControl.SetInfoPanel(false);
                //save window state
                TemplateControl.SaveWindowState(form);
                // This line is reached only after the modal form has closed, and the window state
                // has already been saved.
                LimeInterop.SetDefaultCursor();
                
            }
            catch (COMException ex) {
                LimeInterop.SetDefaultCursor();
                if (LimeErrorCodes.Contains(ex.ErrorCode)) {
                    Oops.InfoBox(ex.Message);
                }
                else {
                    Oops.LogAndBox(ex.Message, ex);
                }
            }
            catch (Exception ex) {
                // The null check covers a failure before TemplateControl was built, when
                // mainControl is still null.
                mainControl?.ShowSavingSign(false);
                LimeInterop.SetDefaultCursor();
                Oops.LogAndBox("TemplateProperties.Exception", ex);
            }
            mainControl = null;
        }

        /// <summary>
        /// Adds MainControl as a property page each time the host opens its configuration. A
        /// failure is logged and then rethrown, so it still reaches the caller of the event.
        /// </summary>
        protected void Application_BeforeConfigure(PropertyPages pages, ref bool cancel) {
            try {
                pages.Add(new MainControl(LimeInterop.Application, LimeInterop.Database));
            } catch (System.Exception ex) {
                Oops.Log("Failed to add The Template Manager to Lime.", ex);
                throw;
            }
        }

        public void SetLanguage(string sLng)
        {
            Language.Initialize(sLng);
        }
	}
}
