using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Nordalix.Addin;

namespace Nordalix.TemplateManager.Addin.RibbonControls
{
	/// <summary>
	/// Represents a mail item open on its own in Outlook, using late binding to more easily run it from .Net 4.
	/// </summary>
	internal class OutlookMailItem : OfficeDocument
    {
		/// <summary>
		/// Late-bound Outlook mail item. Every call on it goes through InvokeMember_AuditLog, so
		/// member names are resolved only at run time.
		/// </summary>
		private object outlookMailItem_Late;

		/// <summary>
		/// Outlook's ItemEvents_10 event interface and the dispatch ids of its Write and Close
		/// events. The events are hooked by id because a mail item also has a Close method, which
		/// name-based late binding (dynamic) would pick instead of the event.
		/// </summary>
		private static readonly Guid ItemEvents10Iid = new Guid("0006302B-0000-0000-C000-000000000046");
		private const int WriteDispId = 0xF002;
		private const int CloseDispId = 0xF004;

		private delegate void ItemEventHandler(ref bool Cancel);

		/// <summary>
		/// The hooked handlers, kept so RemoveEvents unhooks the same delegates.
		/// </summary>
		private ItemEventHandler _writeHandler;
		private ItemEventHandler _closeHandler;

		/// <summary>
		/// Keeps the mail item, hooks its Write and Close events and shows it.
		/// </summary>
		public OutlookMailItem(object mailItem, object commandBars, string path, ExplorerItem tIcon, OfficeApplication parent) : base(commandBars, path, tIcon, parent)
		{
			outlookMailItem_Late = mailItem;

			_writeHandler = MailItem_Write;
			_closeHandler = MailItem_OnClose;
			ComEventsHelper.Combine(outlookMailItem_Late, ItemEvents10Iid, WriteDispId, _writeHandler);
			ComEventsHelper.Combine(outlookMailItem_Late, ItemEvents10Iid, CloseDispId, _closeHandler);

			Display(null);
		}

		/// <summary>
		/// Unhooks the Write and Close events hooked by the constructor.
		/// </summary>
		public void RemoveEvents()
		{
			ComEventsHelper.Remove(outlookMailItem_Late, ItemEvents10Iid, WriteDispId, _writeHandler);
			ComEventsHelper.Remove(outlookMailItem_Late, ItemEvents10Iid, CloseDispId, _closeHandler);
		}

		/// <summary>
		/// Dispose object.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			ObjectRelease.ReleaseComObject(outlookMailItem_Late);
		}

		/// <summary>
		/// Gets the document.
		/// </summary>
		/// <value>The document.</value>
		public object Document
		{
			get
			{
				return outlookMailItem_Late;
			}
		}

		/// <summary>
		/// Displays the OutlookMailItem. Take (object, oDisplayTime).
		/// </summary>
		public void Display(object oDisplayTime)
		{
			try
			{
				if (oDisplayTime != null)
				{
					// Pause a while before Display, to make sure item is loaded.
					Thread.Sleep((int)oDisplayTime);
				}

				// Passing false to Display shows the item without making it modal, so this call
				// returns while the item stays open.
				outlookMailItem_Late.GetType().InvokeMember_AuditLog("Display", BindingFlags.InvokeMethod, null, outlookMailItem_Late, new object[] { false });
			}
			catch (Exception ex)
			{
				// An exception with an inner cause is shown as Outlook being unreachable, with the
				// full exception text. Any other exception goes to the generic handler.
				if (ex.InnerException != null)
				{
					LimeMessageBox.Show(Language.Bundle.GetString("OutlookMailItem.CannotReachOutlook") + "\n\n" + ex.ToString(), Language.Bundle.GetString("MainControl.AddinName"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				}
				else
				{
                    Oops.LogAndBox("TemplateProperties.Exception", ex);
				}
			}
		}

		/// <summary>
		/// Writes the mailItem to file. Take (ref bool).
		/// </summary>
		private void MailItem_Write(ref bool Cancel)
		{
			OutlookMailItem outlookMailItem_AddInMenu = ParentApplication.FindOfficeDocument(explorerItem._nID) as OutlookMailItem;

			if (outlookMailItem_AddInMenu != null)
			{
				// The file goes to the temp directory as category, separator, then file name. A
				// category such as "Sales/Offers" becomes "Sales_Offers", so the slash does not
				// create a subfolder.
				outlookMailItem_AddInMenu.Document.GetType().InvokeMember_AuditLog("SaveAs", BindingFlags.InvokeMethod, null, outlookMailItem_AddInMenu.Document, new object[] { TemplateProperties.GetTempDirectoryPath() + explorerItem._sCategory.Replace('/', '_') + TemplateProperties._sCategorySeparator + FileName, 3 }); // Saves date in a seperate folder. Making sure no info is written over.

				// Save object back to LIME PRO 3.
				ParentApplication.FindAndSaveDocument(explorerItem, null);

				// Only a closing item is unhooked and dropped from the parent's list. A plain save
				// keeps it tracked.
				if (_bIsClosing)
				{
					outlookMailItem_AddInMenu.RemoveEvents();
					ParentApplication.RemoveDocument(outlookMailItem_AddInMenu);
				}
			}
		}

		/// <summary>
		/// Closes the mailItem. Take (ref bool).
		/// </summary>
		private void MailItem_OnClose(ref bool Cancel)
		{
			// Set first, so that a Write arriving after this point also unhooks and removes the
			// item.
			_bIsClosing = true;
			OutlookMailItem outlookMailItem_AddInMenu = ParentApplication.FindOfficeDocument(explorerItem._nID) as OutlookMailItem;

			if (outlookMailItem_AddInMenu != null)
			{
				// An item with unsaved changes stays tracked here. Because _bIsClosing is now set,
				// MailItem_Write removes it once it is saved.
				if ((bool)outlookMailItem_AddInMenu.Document.GetType().InvokeMember_AuditLog("Saved", BindingFlags.GetProperty, null, outlookMailItem_AddInMenu.Document, null)) // If its written to file we close it.
				{
					outlookMailItem_AddInMenu.RemoveEvents();
					ParentApplication.RemoveDocument(outlookMailItem_AddInMenu);
				}
			}
		}
	}
}
