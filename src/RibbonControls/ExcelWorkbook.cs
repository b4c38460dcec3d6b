namespace Nordalix.TemplateManager.Addin.RibbonControls
{
	using System;
	using System.Diagnostics;
	using System.Globalization;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	using Microsoft.Office.Core;
	using Microsoft.Office.Interop.Excel;

	/// <summary>
	/// Holds an Excel Workbook and associated data along with operations on them
	/// </summary>
	internal class ExcelWorkbook : OfficeDocument
	{
		#region Private members

		/// <summary>
		/// the raw CLR Excel document
		/// </summary>
		/// <remarks>
		/// USE WITH CAUTION: we do not hold a reference to the document application,
		/// and thus may not be able to close it when finish.
		/// </remarks>
		private Workbook _aDoc;

		/// <summary>
		/// The document object
		/// </summary>
		private object objDoc_Late;

		/// <summary>
		/// Specifies if currently saving document
		/// </summary>
		private bool _bIsSaving;

		/// <summary>
		/// CultureInfo for English United States.
		/// </summary>
		/// <remarks>
		/// Needed for some method calls that require a cultureinfo when using late
		/// binding,
		/// but doesn't require it when using early binding.
		/// </remarks>
		private CultureInfo _cultureInfo;
		#endregion

		#region Constructor

		/// <summary>
		/// Keeps the workbook and hooks its save and close events
		/// </summary>
		public ExcelWorkbook(object oDoc, object oCommandBars, string sPathToTemplateFile, ExplorerItem tIcon, OfficeApplication oParent)
			: base(oCommandBars, sPathToTemplateFile, tIcon, oParent)
		{
			this.objDoc_Late = oDoc;
			this._aDoc = oDoc as Workbook;
			this._cultureInfo = new CultureInfo(1033);

			this._aDoc.BeforeSave += this.aDoc_BeforeSave;
			this._aDoc.BeforeClose += this.aDoc_BeforeClose;
		}

		#endregion

		#region P / INvocable

		/// <summary>
		/// Wraps native API function GetWindowThreadProcessId.
		/// Used to get the process-id for a specific window.
		/// </summary>
		[DllImport("user32", EntryPoint = "GetWindowThreadProcessId")]
		public extern static int GetWindowThreadProcessId(int hwnd, ref System.Int32 lpdwProcessId);

		/// <summary>
		/// Releases the document objects
		/// </summary>
		public override void Dispose()
		{
			// Both the early-bound and the late-bound references are released before the base
			// cleanup.
			ObjectRelease.ReleaseComObject(this._aDoc);
			this._aDoc = null;

			ObjectRelease.ReleaseComObject(this.objDoc_Late);
			this.objDoc_Late = null;

			base.Dispose();
		}

		/// <summary>
		/// Gets the document
		/// </summary>
		/// <remarks>
		/// USE WITH CAUTION: we do not hold a reference to the document application,
		/// and thus may not be able to close it when finish.
		/// </remarks>
		public Workbook Document
		{
			get { return this._aDoc; }
		}

		/// <summary>
		/// Gets the name of the document
		/// </summary>
		public string Name
		{
			get
			{
				return (string)this.objDoc_Late.GetType().InvokeMember_AuditLog(
					"Name", BindingFlags.GetProperty, null, this.objDoc_Late, null);
			}
		}

		/// <summary>
		/// Adds the ribbon
		/// </summary>
		public override void AddCommandBar(
			object oCommandBars, string sSource, LimeData lData, OfficeApplication oParent)
		{
			// Generate data for the treecontrol
			this._oCommandBar = new OfficeCommandBar(
				lData, oCommandBars, sSource, this.FileName, oParent);
		}

		#endregion
		#region Event operations

		/// <summary>
		/// Is executed before the document is saved
		/// </summary>
		/// <param name="SaveAsUI">true if the SaveAs-dialog should be shown</param>
		/// <param name="Cancel">Add-in change this is it does not want excel
		/// to execute
		/// This function</param>
		private void aDoc_BeforeSave(bool SaveAsUI, ref bool Cancel)
		{
			// check if do a save as, then document should always be saved so the user
			// gets there new saved version
			if (SaveAsUI)
			{
				// do not save document automaticly
				Cancel = false;
				// For Save As, Excel is left to save as usual and the add-in does not store the
				// document.
				return;
			}
			// Save only if the document is open
			if (!(this._bIsSaving) && !(this._bIsClosing))
			{
				// The _bIsSaving flag stops the Save call below from re-entering this handler and
				// starting another save.
				try
				{
					this._bIsSaving = true;
					this.objDoc_Late.GetType().InvokeMember_AuditLog(
						"Save",
						BindingFlags.InvokeMethod,
						null,
						this.objDoc_Late,
						null,
						this._cultureInfo);
				}
				catch (Exception e)
				{
					// A failed save is traced and left to Excel's own save, which reports its
					// error. The workbook is not marked saved nor pushed to the parent.
					Trace.WriteLine(string.Format("Failed to save document. {0}", e));
					return;
				}
				finally
				{
					this._bIsSaving = false;
				}

				// Marking the workbook saved stops Excel from asking again when it closes.
				this.objDoc_Late.GetType().InvokeMember_AuditLog(
					"Saved",
					BindingFlags.SetProperty,
					null,
					this.objDoc_Late,
					new object[] { true },
					this._cultureInfo);

				this.ParentApplication.FindAndSaveDocument(this._tIcon, null);
				// Excel's own save is cancelled because the parent application stores the file
				// itself.
				Cancel = true;
			}
		}

		/// <summary>
		/// Is called when excel is about to close the document
		/// </summary>
		/// <param name="Cancel">A return value to excel (if true then cancel close)
		/// </param>
		private void aDoc_BeforeClose(ref bool Cancel)
		{
			// This flag is set first, so a Save started from this method does not run the
			// BeforeSave logic again.
			this._bIsClosing = true;
			// Test if the file has been saved
			if (!((bool)this.objDoc_Late.GetType().InvokeMember_AuditLog(
				"Saved",
				BindingFlags.GetProperty,
				null,
				this.objDoc_Late,
				null,
				this._cultureInfo)))
			{
				string sText = Language.Bundle.GetString(
					"ExcelWorkbook.SaveAsDlg_Title");
				// Ask the user what todo
				var dr = LimeMessageBox.Show(
					Language.Bundle.GetString(
						"ExcelWorkbook.SaveAsDlg_Text"),
					sText,
					MessageBoxButtons.YesNoCancel,
					MessageBoxIcon.Question);

				// Cancel keeps the workbook open. No closes it without saving. Yes saves and then
				// closes.
				if (dr == DialogResult.Cancel)
				{
					Cancel = true;
					this._bIsClosing = false;
				}
				else if (dr == DialogResult.Yes)
				{
					this.objDoc_Late.GetType().InvokeMember_AuditLog(
						"Save",
						BindingFlags.InvokeMethod,
						null,
						this.objDoc_Late,
						null,
						this._cultureInfo);

					this.objDoc_Late.GetType().InvokeMember_AuditLog(
						"Saved",
						BindingFlags.SetProperty,
						null,
						this.objDoc_Late,
						new object[] { true },
						this._cultureInfo);

					this.ParentApplication.FindAndSaveDocument(
						this._tIcon, null);
				}
			}

			// Do the document need to be closed?
			if (!Cancel)
			{
				// Remove item from the ArrayLists
				this.ParentApplication.RemoveDocument(this);

				// The Application object is taken from the workbook before it closes and is passed
				// on to decide whether Excel should quit.
				object ExcelApplication_LateBinding =
					this.objDoc_Late.GetType().InvokeMember_AuditLog(
						"Application",
						BindingFlags.GetProperty,
						null,
						this.objDoc_Late,
						null);

				this.TryQuitExcel(ExcelApplication_LateBinding);
			}
		}
		#endregion

		#region Helper methods

		/// <summary>
		/// Checks if there is only one excel document open and if so terminates
		/// the excel task
		/// </summary>
		private void TryQuitExcel(object oApp_Late)
		{
			try
			{
				object ExcelWorkBooks_LateBinding =
					oApp_Late.GetType().InvokeMember_AuditLog(
					"WorkBooks",
					BindingFlags.GetProperty,
					null,
					oApp_Late,
					null);

				// A count below 2 means the closing workbook is the last one, so Excel may be shut
				// down.
				int nCount = (int)ExcelWorkBooks_LateBinding.GetType()
					.InvokeMember_AuditLog(
						"Count",
						BindingFlags.GetProperty,
						null,
						ExcelWorkBooks_LateBinding,
						null);

				if (oApp_Late != null && ExcelWorkBooks_LateBinding != null && nCount < 2)
				{
					// Alerts are turned off so Quit does not stop on a prompt.
					oApp_Late.GetType().InvokeMember_AuditLog(
						"DisplayAlerts",
						BindingFlags.SetProperty,null,
						oApp_Late,
						new object[] { false },
						this._cultureInfo);

					oApp_Late.GetType().InvokeMember_AuditLog(
						"Quit",
						BindingFlags.InvokeMethod,
						null,
						oApp_Late,
							null);

					// Hwnd is read after Quit so the process can be forced down if it is still
					// running; any failure here is swallowed.
					Kill((int)oApp_Late.GetType().InvokeMember_AuditLog(
						"Hwnd",
						BindingFlags.GetProperty,
						null,
						oApp_Late,
						null));

					Marshal.FinalReleaseComObject(oApp_Late);
					oApp_Late = null;
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Kills(closes).excel
		/// </summary>
		private static void Kill(int hwnd)
		{
			int nProcessId = 0;
			// The window handle is mapped to its owning process ID.
			GetWindowThreadProcessId(hwnd, ref nProcessId);
			Process aProcess = null;
			try
			{
				aProcess = Process.GetProcessById(nProcessId);
				// Only a live process named EXCEL is killed, so a reused process ID for another
				// program is left alone.
				if ((aProcess != null) &&
					string.Compare(aProcess.ProcessName, "EXCEL", true) == 0 && !aProcess.HasExited)
				{
					aProcess.Kill();
				}
			}
			catch
			{
			}
			finally
			{
				aProcess?.Dispose();
			}
		}

		#endregion
	}
}
