namespace Nordalix.TemplateManager.Addin.RibbonControls
{
	using System;
	using System.Globalization;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	using LDE;
	using Microsoft.Office.Core;

	/// <summary>
	/// Handles a Excel application object
	/// </summary>
	internal class ExcelApplication : OfficeApplication
	{
		#region Private members

		/// <summary>
		/// The application object
		/// </summary>
		private object _objApp_Late;

		/// <summary>
		///  CultureInfo for English United States.
		/// </summary>
		/// <remarks>
		/// Needed for some method calls that require a cultureinfo when using late
		/// binding,
		/// but doesn't require it when using early binding.
		/// </remarks>
		public readonly CultureInfo _cultureInfo = new CultureInfo(1033);

		/// <summary>
		/// Holds minimum size in bytes for a field
		/// </summary>
		private int _standardMinFieldSize = 70;

		/// <summary>
		/// Holds maximum size in bytes for a field (fields with 0 size have this)
		/// </summary>
		private int _maxFieldSize = 8000;

		#endregion

		#region Constructor / Destructor

		/// <summary>
		/// Starts a new excel instance
		/// </summary>
		public ExcelApplication(LDE.Database ldeDatabase)
		{
			// Save reference
			this.RefDatabase = ldeDatabase;

			// Late binding by ProgID, so no fixed Excel version is needed at build time; if Excel
			// is not registered, this returns null and the next call fails.
			Type oExcel = Type.GetTypeFromProgID("Excel.Application");

			// Try to start excel. Normally it starts very fast, so we don't need a timeout
			this._objApp_Late = System.Activator.CreateInstance(oExcel);

			// Macros are force-disabled before the window is shown, so template macros do not run
			// when a workbook opens.
			this._objApp_Late.GetType().InvokeMember_AuditLog(
				"AutomationSecurity",
				BindingFlags.SetProperty,
				null,
				this._objApp_Late,
				new object[] { MsoAutomationSecurity.msoAutomationSecurityForceDisable });

			this._objApp_Late.GetType().InvokeMember_AuditLog(
			"Visible",
			BindingFlags.SetProperty,
			null,
			this._objApp_Late,
			new object[] { true });
		}

		/// <summary>
		/// Releases the application object
		/// </summary>
		public override void Dispose()
		{
			// The COM reference is released and nulled before the base cleanup, so the object
			// cannot be used after it is released.
			ObjectRelease.ReleaseComObject(this._objApp_Late);
			this._objApp_Late = null;
			base.Dispose();
		}
		#endregion

		/// <summary>
		/// Called when buttons in the popups are clicked
		/// </summary>
		public override void popupItem_Click(CommandBarButton Ctrl, ref bool CancelDefault)
		{
			// split up fieldcode/fieldsize
			string[] itemTag = Ctrl.Tag.Split(';');
			var field = itemTag[0];

			field = this.CheckIfCustomProperty(field);

			// The tag holds "field;x;size", with the size in the third part; a non-numeric size
			// throws FormatException.
			int fieldSize = Convert.ToInt32(itemTag[2]);

			// set minimum size
			if (fieldSize == 0)
			{
				// A size of 0 means unknown and gets 70 spaces; anything above 8000 is capped.
				// Example: 12000 becomes 8000 spaces.
				fieldSize = this._standardMinFieldSize;
			}

			// check that it is not too big
			if (fieldSize > this._maxFieldSize)
			{
				fieldSize = this._maxFieldSize;
			}

			string fieldSpace = "";

			// The padding spaces reserve room in the placeholder text for the field's value.
			for (int counter = 0; counter < fieldSize; counter++)
			{
				fieldSpace += " ";
			}

			this.PasteCustomProp(field + fieldSpace);
		}

		/// <summary>
		/// Add a value to a customprop
		/// </summary>
		/// <param name="sName">Field to add</param>
		protected override void PasteCustomProp(string sName)
		{
			object oActive_Cell_Late;

			// The value is written to whichever cell is active when the call runs, and is wrapped
			// in angle brackets, as in "<name   >".
			oActive_Cell_Late = this._objApp_Late.GetType().InvokeMember_AuditLog(
				"ActiveCell",
				BindingFlags.GetProperty,
				null,
				this._objApp_Late,
				null);

			// Insert:
			oActive_Cell_Late.GetType().InvokeMember_AuditLog(
				"Value",
				BindingFlags.SetProperty,
				null,
				oActive_Cell_Late,
				new object[] { "<" + sName + ">" },
				this._cultureInfo);

			// Description: This kind of variable must always be released
			if (oActive_Cell_Late != null)
			{
				// The cell is fully released so Excel can quit without stray references from this
				// process.
				Marshal.FinalReleaseComObject(oActive_Cell_Late);
			}

			oActive_Cell_Late = null;
		}

		/// <summary>
		/// Gets the caption of the main window
		/// </summary>
		public override String GetCaption()
		{
			// Microsoft Excel - Book1
			return (string)this._objApp_Late.GetType().InvokeMember_AuditLog(
				"Caption", BindingFlags.GetProperty, null, this._objApp_Late, null);
		}

		/// <summary>
		/// Opens an excel template but does not associate it with any file
		/// </summary>
		public override void OpenTemplate(string sPathToTemporaryFile, ExplorerItem tIcon, bool isOpen = false)
		{
			// Controll if the file is already open
			var objDocument = (ExcelWorkbook)this.FindOfficeDocument(tIcon._nID);
			// A workbook already tracked for this item ID is not opened a second time.
			if (objDocument == null)
			{
				// Get the workbooks object
				object excelWorkbooksLate = this._objApp_Late.GetType().InvokeMember_AuditLog(
					"Workbooks",
					BindingFlags.GetProperty,
					null,
					this._objApp_Late,
					null);

				object oDoc_Late = null;

				try
				{
					// Open the file
					oDoc_Late = excelWorkbooksLate.GetType().InvokeMember_AuditLog(
						"Open",
						BindingFlags.InvokeMethod,
						null,
						excelWorkbooksLate,
						new object[] { sPathToTemporaryFile, Missing.Value, false },
						this._cultureInfo);
				}
				catch (Exception)
				{
					// If Open throws, for example because a workbook with that name is already
					// loaded, the code tries to get it from the Workbooks collection by its file
					// name, which is what Item takes.
					try
					{
						oDoc_Late = excelWorkbooksLate.GetType().InvokeMember_AuditLog(
							"Item",
							BindingFlags.GetProperty,
							null,
							excelWorkbooksLate,
							new object[] { System.IO.Path.GetFileName(sPathToTemporaryFile) },
							this._cultureInfo);
					}
					catch (Exception)
					{
					}

					if (oDoc_Late == null)
					{
						// The original Open exception is rethrown only when the lookup also found
						// nothing.
						throw;
					}
				}

				// Get the command bars object
				object oCommandBars = this._objApp_Late.GetType().InvokeMember_AuditLog(
					"CommandBars",
					BindingFlags.GetProperty,
					null,
					this._objApp_Late,
					null);

				// Create document object
				ExcelWorkbook oExcelWorkbook = new ExcelWorkbook(oDoc_Late, oCommandBars, sPathToTemporaryFile, tIcon, this);
				// The workbook is registered with the parent so FindOfficeDocument finds it on
				// later calls.
				this.AddDocument(oExcelWorkbook);
			}
		}
	}
}
