/*
 * Lists document and e-mail templates by category in a WPF view and carries out edits on them:
 * opening, creating, importing, renaming, copying, moving and deleting templates and folders.
 * _lSearchPools holds one IconPool per category path, built from TemplateProperties, and iconView
 * is refilled either from the selected category's pool or from search hits in that category and
 * its subcategories. Each edit calls TemplateProperties first and then updates the pools and tree
 * to match before the view is refilled. ConstructIconPools must run before any refill, which is
 * why the constructor calls it first. Opening a template exports it to a temporary path and hands
 * it to an Office application wrapper kept in _oApplications, which is disposed when the control
 * unloads or is finalized. Tear-off mode shows a second instance of this control in a modal
 * WinForms form and rebuilds this instance's pools when that form closes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Nordalix.Database.Administration.Full;
using Nordalix.TemplateManager.Addin.RibbonControls;
using Nordalix.TemplateManager.Addin.Utils;
using System.Runtime.InteropServices;
using Nordalix.Addin;
using System.IO;
using System.Linq;
using Nordalix.GUI;

namespace Nordalix.TemplateManager.Addin
{
	public partial class TemplateControl
	{
        #region Properties

		/// <summary>
		/// IsNotValid treats each character of this constant as forbidden on its own, together with
		/// a backslash.
		/// </summary>
		public const string _sIllegalChars = "^[/:*?\"<>|]$";
        /// <summary>
        /// Static, and set by every constructor call, so it refers to the iconView of the most
        /// recently built instance, including the one created for the tear-off window.
        /// </summary>
        public static ExplorerView _icView;

		/// <summary>
		/// Shown in separators and no-hit messages in place of an empty category path.
		/// </summary>
		private string _sTopNodeName = TemplateProperties.docTopNodeName;

		/// <summary>
		/// Slash-separated category path that drives refills, deletion, imports, pasting and the
		/// default drop target.
		/// </summary>
		public string _sSelectedCategory;
		/// <summary>
		/// An empty string selects the category view; any other value puts RefillIconView in search
		/// mode.
		/// </summary>
		private string _sSearchString;

		/// <summary>
		/// One pool per category path, matched case-insensitively. A folder appears as a folder
		/// item in its parent's pool and also has its own pool keyed by its full path.
		/// </summary>
		private List<IconPool> _lSearchPools; //Fyllt med iconPools som innehåller Explorer Icons
		/// <summary>
		/// Holds a reference to the copied item, not a copy. It stays set after pasting, so the
		/// same item can be pasted again.
		/// </summary>
		private ExplorerItem _tiCopiedIcon; 

		/// <summary>
		/// Every Office wrapper opened from this control is added here; Terminate disposes it and
		/// sets it to null.
		/// </summary>
		private OfficeApplications _oApplications; //Fyllt med instanser som öppnas av addin						

		/// <summary>
		/// True while an icon name is being edited. Return and outside clicks then commit, Escape
		/// cancels, and Ctrl+C/V/T are ignored.
		/// </summary>
		private bool _bChangeNameCalled;

        /// <summary>
        /// Name without extension, stored when editing starts so CancelIconNameEditing can put it
        /// back.
        /// </summary>
        private string _sTmpFileName; // används då man ändrar mallens namn

        /// <summary>
        /// True only in the instance hosted in the tear-off window; there, a selection is also
        /// shown in propertiesPanel.
        /// </summary>
        private bool _isTearedOff = false;

        /// <summary>
        /// Read by Explorer_QueryContinueDrag on each poll of the running drag loop.
        /// </summary>
        private bool _cancelDragDrop;
        #endregion

        #region Constructor + Deconstructor

		public TemplateControl()
		{
			// With no document tables the error is only logged and shown; construction goes on.
			if (TemplateProperties.GetDocTables().Count() == 0)
			{
				Oops.LogAndBox("TemplateTreeControl.NoDocumentTables", null);
			}

			InitializeComponent();
            _icView = iconView;

			_sSelectedCategory = TemplateProperties.docTopNodeName;
			_sSearchString = string.Empty;

			treeView.ParentControl = this;
			_oApplications = new OfficeApplications();
			_bChangeNameCalled = false;
			_tiCopiedIcon = null;
            _isTearedOff = false;

			// Must come before RefillIconView, which reads _lSearchPools.Count and would fail on a
			// null list.
			ConstructIconPools();
			RefillIconView();
			AddSupportedTypesToMenu();
			label_OpenedInAnotherWindow.Content = Nordalix.TemplateManager.Addin.Language.Bundle.GetString("TemplateControl.OpenInAnotherWindow");

			SetTexts();

			propertiesPanel.setTreeControl(treeView);
			// Unloaded runs Terminate, which releases the Office wrappers opened by this control.
			Unloaded += TemplateControl_Unloaded;
		}

		void TemplateControl_Unloaded(object sender, System.Windows.RoutedEventArgs e)
		{
			Terminate();
			// Terminate has already run, so the finalizer is skipped.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Runs Terminate only if Unloaded never fired before garbage collection.
		/// </summary>
		~TemplateControl()
		{
			Terminate();
		}

		private void Terminate()
		{
			// The null check means the wrappers are disposed once; TemplateProperties.Terminate
			// still runs on every call.
			if (_oApplications != null)
			{
				_oApplications.Dispose();
				_oApplications = null;
			}

			TemplateProperties.Terminate();
		}

		private void SetTexts()
		{
			MenuItemRemove.Header = Nordalix.TemplateManager.Addin.Language.Bundle.GetString("TemplateControl.CMRemove");
			MenuItemRemove.ToolTip = Nordalix.TemplateManager.Addin.Language.Bundle.GetString("TemplateControl.CMRemove_tooltip");
			
			ChangeNameMenuItem.Header = Nordalix.TemplateManager.Addin.Language.Bundle.GetString("TemplateControl.CMChangeName");
			ChangeNameMenuItem.ToolTip = Nordalix.TemplateManager.Addin.Language.Bundle.GetString("TemplateControl.CMChangeName_tooltip");

			CopyMenuItem.Header = Nordalix.TemplateManager.Addin.Language.Bundle.GetString("TemplateControl.CMCopy");
			CopyMenuItem.ToolTip = Nordalix.TemplateManager.Addin.Language.Bundle.GetString("TemplateControl.CMCopy_tooltip");

			PasteMenuItem.Header = Nordalix.TemplateManager.Addin.Language.Bundle.GetString("TemplateControl.CMPaste");
			PasteMenuItem.ToolTip = Nordalix.TemplateManager.Addin.Language.Bundle.GetString("TemplateControl.CMPaste_tooltip");

			PropMenuItem.Header = Nordalix.TemplateManager.Addin.Language.Bundle.GetString("TemplateControl.CMProperties");
			PropMenuItem.ToolTip = Nordalix.TemplateManager.Addin.Language.Bundle.GetString("TemplateControl.CMProperties_tooltip");

			label_SavingChanges.Content = Nordalix.TemplateManager.Addin.Language.Bundle.GetString("TemplateControl.SavingChanges");
			label_RestartLime.Content = Nordalix.TemplateManager.Addin.Language.Bundle.GetString("TemplateControl.RestartLime");
		}
        #endregion

        #region Refill

		/// <summary>
		/// Väljer en kategori och laddar dess innnehåll i vy, markerar den valda kategorin i trädet och sparar det ihop med avbockningen
		/// för "spara sökvägar"
		/// </summary>
		public void SelectCategory(string categoryToSelect)
		{
			// The view is refilled before ClearSearchString, so this refill still uses the current
			// _sSearchString. The path is saved last, after the tree node is selected.
			_sSelectedCategory = categoryToSelect;
			RefillIconView();
			iconView.ScrollToTop();
			ClearSearchString();
			treeView.SelectTreeNode(_sSelectedCategory);
			TemplateProperties.SaveTreePath(_sSelectedCategory);
		}

		/// <summary>
		/// Uppdaterar vyn med innehåll för kategori i _sSelectedCategory med hänsyn till söksträng i _sSearchString.
		/// </summary>
		public void RefillIconView()
        {
			// Only an exact empty string picks the category view; a null search string would take
			// the search branch.
			if (string.Empty == _sSearchString)
			{
				RefillIconView_Category(_sSelectedCategory); //... med hänsyn till _sSelectedCategory	
			}
			else
			{
				RefillIconView_Search(_sSearchString); //..med hänsyn till _sSearchString och _sSelectedCategory
			}

			iconView.ScrollToShowSelectedIcon();
		}

		/// <summary>
		/// Metoden rensar nuvarande iconView och fyller ut den med innehåll för aktuell kategori, markerar rätt ikon, monterar UnSelectedEvent och EditEvent
		/// </summary>
		internal void RefillIconView_Category(string sCategory)
		{
			// The pools are rebuilt from TemplateProperties when the list is empty, so the view
			// never reads an empty list.
			if (_lSearchPools.Count == 0)//Om _lSearchPools inte innehåller några icon pools ska de konstrueras
			{
				ConstructIconPools();
			}

			// A null category leaves the current view and _sSelectedCategory unchanged.
			if (sCategory != null)
			{
				iconView.Clear();
				IconPool ip = GetPool(sCategory);
				// The separator is added even when the category has no pool; SetSeparator then
				// labels it "?".
				SetSeparator(ip, IconStore.GetCategoryIconSmall(sCategory));

				if(ip != null)
				{
					foreach (ExplorerItem ti in ip.GetIcons())
					{
						iconView.AddIcon(ti);
					}
				}
				_sSelectedCategory = sCategory;
			}
		}

		/// <summary>
		/// Rensar vyn och fyller den med sökträffar från vald kategori och dess underkategorier
		/// </summary>
		private void RefillIconView_Search(string sSearchString)
		{
			if (iconView != null)
			{
				iconView.Clear();
				// The return value is the total item count of every pool searched, so the hit
				// counter shows items shown against items searched.
				int countCapacity = _AddSearchItemsToView(sSearchString, _sSelectedCategory);
				menuControl.SearchCtrl.SetHitNumber(iconView.Count(), countCapacity);
			}
		}

        #endregion


        #region ConstructPools

        /// Skapar iconpools som innehåller ikonerna per kategori numera
        /// Lägger alla templates till en pool vardera
        #region IconPools

		internal void ConstructIconPools()
		{
			// The default cursor is restored only at the end, after all pools are built.
			LimeInterop.SetWaitCursor();

			// The whole list is replaced, so any pool added earlier at runtime is dropped and
			// rebuilt from TemplateProperties.
			_lSearchPools = new List<IconPool>();

			// Table folders show their table's icon. The icons are registered under the folders'
			// paths before the folder items are made, because each item takes its icon from
			// IconStore. A single document table is the document top node itself.
			TemplateProperties.GetLDCAdminTables().ForEach(table =>
			{
				IconStore.AddTableIcon(TemplateProperties.GetTableFolder(table), TemplateProperties.GetByteToImage(table, 24, 24), TemplateProperties.GetByteToImage(table, 64, 64));
			});

			// Document folders are loaded before e-mail folders; both walk the tree from the top
			// node down.
			AddFolderToPool_recursive(TemplateProperties.docTopNodeName);
			AddFolderToPool_recursive(TemplateProperties.emailTopNodeName);

			// Each e-mail table gets a folder item under the e-mail top node and an empty pool,
			// unless the tree walk already made a pool for that path. For example, a table named T
			// gives the path emailTopNodeName + "/T".
			TemplateProperties.GetEmailTables().ForEach(table =>
			{
				string sEmailCategory = TemplateProperties.emailTopNodeName + "/" + table.Name;
				if (GetPool(sEmailCategory) == null)//om ingenting är sparat i trädet måste tabellerna skapas här
				{
					AddDummyFolderToPool(sEmailCategory);
				}
			});
			
			// Sorting happens once, after every pool is filled.
			SortPools();	
			LimeInterop.SetDefaultCursor();
		}

        /// <summary>
        ///     Sorterar icke-anonyma [denna metoden behövs nog inte för pools med dummys] pools alfabetiskt(efter filnamn, diskrimminerande på mappar)
        /// </summary>
		private void SortPools()
		{
			foreach (IconPool ip in _lSearchPools)
			{
				ip.SortAlphabetically();
			}	
		}

        /// <summary>
        ///     Fyller alla foldrar [icke-anonyma] med de mallar som transitivt tillhör folderns kategori med FindTemplatesInFolder
        /// </summary>
        /// <param name="sCategory"></param>
		private void AddFolderToPool_recursive(string sCategory)
		{
			// Walks depth first: each subfolder gets a folder item in the parent pool and its own
			// subtree is filled before this category's templates are added. A pool is created only
			// when something is added to it, so an empty leaf folder ends up with no pool of its
			// own.
			IEnumerable<TemplateProperties.LDCAdminFileWrapper> subFolders = TemplateProperties.GetSubCategories(sCategory);
			foreach (TemplateProperties.LDCAdminFileWrapper folder in subFolders)
			{
				// Folder items carry only a name and their full category path; -1 takes the place
				// of a database ID and the other fields are empty.
				ExplorerItem tifolder
					= new ExplorerItem(
					folder.Name,
					"",
					"",
					"",
					"",
					"",
					"",
					"",
					folder.Category,
					"",
					true,
					-1);

                AddToIconPool(sCategory, tifolder);
				AddFolderToPool_recursive(folder.Category);
			}
         
			AddTemplatesToPool(sCategory);
		}

        /// <summary>
        ///     Lägger till alla templates i en kategori i en poolicons
        /// </summary>
        /// <param name="sCategory"></param>
		private void AddTemplatesToPool(string sCategory)
		{
			IEnumerable<TemplateProperties.LDCAdminFileWrapper> templates = TemplateProperties.GetTemplateFiles(sCategory);
			foreach (TemplateProperties.LDCAdminFileWrapper template in templates)
			{
				ExplorerItem ti = _CreateExplorerItemFromWrapper(template);
				AddToIconPool(sCategory, ti);
			}
		}

		/// <summary>
		/// The displayed name joins name and extension with a dot, e.g. Name "Offer" and Extension
		/// "docx" give "Offer.docx".
		/// </summary>
		internal static ExplorerItem _CreateExplorerItemFromWrapper(TemplateProperties.LDCAdminFileWrapper file)
		{
			return new ExplorerItem(
				file.Name + "." + file.Extension,
				file.Source,
				file.Policy,
				file.CreatorName,
				file.LastAccessUser,
				file.CreatedDate,
				file.LastAccessTime,
				file.LastAccessUser,
				file.Category,
				file.Description,
				false,
				file.ID);
		}

        /// <summary>
        ///     Lägger till ett dummy-anonymt-objekt i den unama pool med sDummyFolderCategory som key
        /// </summary>
        /// <param name="sDummyFolderCategory"></param>
		public void AddDummyFolderToPool(string sDummyFolderCategory)
		{
            // Splits the path at its last '/'. For example, "Mail/Customers" gives parent pool
            // "Mail" and folder name "Customers"; a path without '/' goes into the pool named "".
            // There is no duplicate check, so calling this twice for one path adds the folder item
            // twice to the parent pool.
            string sParentPool = "";
			string sDummyFolderName = sDummyFolderCategory;					
			
			if(sDummyFolderCategory.Contains('/'))
			{
				int index = sDummyFolderCategory.LastIndexOf('/');
				sParentPool = sDummyFolderCategory.Substring(0, index);
				sDummyFolderName = sDummyFolderCategory.Substring(index + 1, sDummyFolderCategory.Length - index - 1);
			}

			ExplorerItem tiDummy = new ExplorerItem(sDummyFolderName, "", "", "", "", "", "", "", sDummyFolderCategory, "", true, -1);
			
			AddToIconPool(sParentPool, tiDummy);
			// Makes sure the folder has its own pool, even an empty one, so GetPool finds it.
			AddNewIconPool(sDummyFolderCategory);
		}

		public IEnumerable<string> GetSubFoldersInPool(string category)
		{
			// Returns the full category paths of the folder items in the pool, or an empty
			// sequence when no pool has that name. The pool is looked up at once, but its items
			// are filtered only when the result is enumerated.
			return GetPool(category)?
                .Where(f => f.IsFolder)
				.Select(f => f._sCategory)
				?? Enumerable.Empty<string>();
		}

		/// <summary>
		/// Metoden finner rätt icon i rätt pool och ändrar dess kategori + sparar till db (genom att ta bort den från ursprungslistan
		/// i nuvarande pool och lägga till den i nya poolen)
		/// </summary>
		public void PutIconInPool(string sNewCategory, int nID, ExplorerItem tIcon)
		{
			if (tIcon != null)//Detta hindrar att en null-pekare till ett eventuellt ikonflytt flyttas vilk innebär corruption i ordningen på mallarna för kategorin
			{
				IconPool sourcePool = GetPool(tIcon._sCategory);
				if (sourcePool != null)
				{
					// The item is removed from its source pool before the target pool is looked
					// up. If no target pool exists, the item ends up in no pool and keeps its old
					// category.
					bool removed = sourcePool.RemoveItem(tIcon);
					IconPool targetPool = GetPool(sNewCategory);
					if (targetPool != null && removed)
					{
						Threading.WaitForPriority(DispatcherPriority.Background);
						targetPool.Add(tIcon);
						// _sCategory changes only after the item has been added to the target
						// pool, so the source lookup at the top used the old value.
						tIcon._sCategory = sNewCategory;
					}
				}
			}
		}

		public void ChangeNameOnPool(string sOldCategory, string sNewCategory)
		{
			RecurseChangeNameOnPool(sOldCategory, sNewCategory);
		}

		/// <summary>
		/// Renames a pool and then every pool below it. For example, old "Docs/A" and new "Docs/B"
		/// with subfolder "C" recurse with "Docs/A/C" and "Docs/B/C".
		/// </summary>
		void RecurseChangeNameOnPool(string sOldCategory, string sNewCategory)
		{
			var pool = GetPool(sOldCategory);
			// Stops at a missing pool, which also makes a second visit to an already renamed path
			// do nothing.
			if (pool is null)
			{
				return;
			}

			// The subfolders are looked up while the pool still has its old name.
			var folders = GetSubFoldersInPool(sOldCategory).Select(TemplateProperties.GetNameFromCategory);

			pool.ChangeNameAndCategory(sNewCategory);
			foreach (string f in folders)
			{
				RecurseChangeNameOnPool(sOldCategory + "/" + f, sNewCategory + "/" + f);
			}

			// Dummy folders are renamed by their file name. If one is also listed among the
			// subfolders above, its old path no longer has a pool at this point and the call
			// returns at once.
			pool.GetDummyFolders().ForEach(icon =>
			{
				RecurseChangeNameOnPool(sOldCategory + "/" + icon._sFileName, sNewCategory + "/" + icon._sFileName);
			});
		}


		/// <summary>
		/// Metoden kollar om det redan finns en IconPool med angivet namn, om så är fallet läggs en ikon i listan, annars skapas
		/// en ny pool som innehåller den angivna ikonen
		/// </summary>
		public void AddNewIconPool(string sPoolName)
		{
			// Passing a null item only makes sure the pool exists.
			AddToIconPool(sPoolName, null);
		}

		/// <summary>
		/// metoden kollar om det redan finns en IconPool med angivet namn, om så är fallet läggs en ikon i listan, annars skapas
		/// en ny pool som innehåller den angivna ikonen
		/// </summary>
		public void AddToIconPool(string sPoolName, ExplorerItem ti)
		{
			// Pool names are compared without regard to case, so "Docs/Offers" and "docs/offers"
			// share one pool. Items are appended with no duplicate check.
			bool bPoolExists = false;
			foreach (IconPool pool in _lSearchPools)
			{
				if (string.Compare(pool._sName, sPoolName, true) == 0)//stringcompare returns 0 means they are equal
				{
					if (ti != null)
					{
						pool.Add(ti);
					}

					bPoolExists = true;
					break;
				}
			}

			if (!bPoolExists) //om det inte fanns någon att lägga till i
			{
				// A missing pool is created here and holds the item, if one was given.
				IconPool ip = new IconPool(sPoolName);
				if (ti != null)
				{
					ip.Add(ti);
				}
				_lSearchPools.Add(ip);
			}
		}

		private void RemoveIconFromPool(ExplorerItem ti)
        {
            // Does nothing when the item's category has no pool.
            GetPool(ti._sCategory)?.RemoveItem(ti);
        }

		/// <summary>
		/// Byter namn på en ikon i en pool, namnet görs unikt om det redan finns i poolen
		/// </summary>
		public void RenameIcon(string sCategory, string sOldNameAndExtension, string sNewNameAndExtension)
		{
			// Only an exact match returns early; a change of case alone goes on to rename.
			if (sOldNameAndExtension == sNewNameAndExtension)
			{
				return;
			}

			// Single() throws unless exactly one item has the old name, and a missing pool throws
			// too. The caller must pass an existing category and an existing old name.
			ExplorerItem ti = GetPool(sCategory).Single(item => item.GetFileName() == sOldNameAndExtension);
			// On a clash, a unique name is built from the names already in the pool: the last path
			// segment of each folder and the file name of each template.
			if (GetPool(sCategory).Find(sNewNameAndExtension).Count > 0)
			{
				sNewNameAndExtension = TemplateProperties.GetNewUniqueName(
					GetPool(sCategory).Select(item => item.IsFolder ? TemplateProperties.GetNameFromCategory(item._sCategory) : item._sFileName),
					sNewNameAndExtension
				);
			}

			// For a folder, the category path is rebuilt from the new name, e.g. "Docs" and "Q3"
			// give "Docs/Q3". The pool under the old path keeps its name here; ChangeNameOnPool
			// renames pools.
			ti.SetFileName(sNewNameAndExtension);
			if (ti.IsFolder)
			{
				ti._sCategory = sCategory + "/" + sNewNameAndExtension;
			}
		}

		/// <summary>
		/// Finds the item by database ID and sets the new name without a uniqueness check. A
		/// missing pool or ID changes nothing.
		/// </summary>
		public void PropertiesRenameIcon(string sCategory, int iOldID, string sNewNameAndExtension)
		{
			IconPool ip = GetPool(sCategory);
			if (ip != null)
			{
				ExplorerItem ti = ip.GetIcon(iOldID);
				if (ti != null)
				{
					ti.SetFileName(sNewNameAndExtension);
				}
			}
		}

		private void SetSeparator(IconPool iconpool, ImageSource imageSource)
		{
			if (iconpool != null)
			{
				iconView.AddSeparator(iconpool._sName, imageSource);
				return;
			}

			iconView.AddSeparator("?", imageSource);
		}

		#endregion

        #endregion


        #region Search
		
		/// <summary>
		/// Each text change refills the whole view, in search mode unless the text is empty.
		/// </summary>
		private void SearchTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			TextBox searchBox = sender as TextBox;
			_sSearchString = searchBox.Text;
			RefillIconView();
		}

		/// <summary>
		/// Recurses over subcategories taken from TemplateProperties, not from pool folder items,
		/// and adds each pool's item count to the returned total. For example, "Docs" with 10 items
		/// and subfolder "Docs/A" with 4 give 14. A category with no pool ends the descent on that
		/// branch.
		/// </summary>
		private int _AddSearchItemsToView(string sSearchString, string sCategory)
		{
			int countCapacity = 0;

			IconPool ip = GetPool(sCategory);
			if (ip != null)
			{
				countCapacity += ip.Count;

				List<ExplorerItem> lHits = ip.Find(sSearchString);
				// A separator is added only for pools with hits. The no-hits bar appears only for
				// the selected category, so subcategories without hits add nothing to the view.
				if (lHits.Count > 0)
				{
					AddSearchSeparator(sSearchString, sCategory, lHits.Count.ToString(), ip.Count.ToString());
					
					foreach (ExplorerItem ti in lHits)
					{
						iconView.AddIcon(ti);
					}
				}
				else if(sCategory.Equals(_sSelectedCategory))
				{
					AddSearchSeparator(sSearchString, sCategory, "0", ip.Count.ToString());
					// Inga träffar häramt
					string sNoHits;
					// An empty category path is the top level, so the top node's name is shown
					// instead.
					if (sCategory.Length == 0)
					{
						sNoHits = Nordalix.TemplateManager.Addin.Language.Bundle.GetString("TemplateControl.NoHitsIn", _sTopNodeName);
					}
					else
					{
						sNoHits = Nordalix.TemplateManager.Addin.Language.Bundle.GetString("TemplateControl.NoHitsIn", sCategory);
					}
					iconView.AddInfoBar(sNoHits);
				}

				foreach (TemplateProperties.LDCAdminFileWrapper folder in TemplateProperties.GetSubCategories(sCategory))
				{
					countCapacity += _AddSearchItemsToView(sSearchString, folder.Category);
				}
			}

			return countCapacity;
		}

		private IconPool GetPool(string sName)
		{
			// Returns the first pool whose name matches without regard to case, or null if none
			// does.
			return _lSearchPools.Find(ip => string.Compare(ip._sName, sName, true) == 0);
		}
        #endregion

        #region Remove
		
		/// <summary>
		/// Requires the parent's pool. Without it nothing is removed, not even the folder's own
		/// pools.
		/// </summary>
		private void RemoveFolderAndContents(string category)
		{
			string parentCategory = TemplateProperties.GetParentCategory(category);
			IconPool iconPool = GetPool(parentCategory);
			if (iconPool == null)
			{
				return;
			}
			iconPool.RemoveFolder(category);
			RemovePool(category);	
		}

		/// <summary>
		/// Removes child pools before the parent, following only the folder items in each pool.
		/// Subfolders that have a pool but no folder item keep their pools.
		/// </summary>
		private void RemovePool(string category)
		{
			IEnumerable<string> subFolderCategories = GetSubFoldersInPool(category);
			foreach (string c in subFolderCategories)
			{
				RemovePool(c);
			}
			
			IconPool pool = GetPool(category);
			if (pool!= null)
			{
				_lSearchPools.Remove(pool);
			}
		}
        #endregion
		
		#region EditTemplate

		private void AddSearchSeparator(string sSearchString, string sCategory, string sCountHits, string sCountCapacity)
		{
			string displayName = sCategory;
			if (string.Empty == displayName)
			{
				displayName = _sTopNodeName;
			}

			// The counter reads hits over total, e.g. "3/14".
			string text = sCountHits + "/" + sCountCapacity;
			FolderSeparator s = iconView.AddSeparator(displayName, text, IconStore.GetSearchSmall());

			s.ToolTip = Nordalix.TemplateManager.Addin.Language.Bundle.GetString("TemplateControl.SearchSeparatorTT", sCountHits, sCountCapacity, sCategory);
		}

        /*
            Hanterar dubbelklick på en ikon
        */
		
		private void IconTemplate_dblClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Folders are opened as the new category and templates are opened for editing. The
			// drag started by the mouse-down is always cancelled afterwards.
			ExplorerItem ti = e.Source as ExplorerItem;
			if (ti != null)
			{
				if (!ti.IsFolder)
				{
					EditTemplate(ti);
				}
				else
				{
					SelectCategory(ti._sCategory);
				}
			}

			CancelDragIcon();
			e.Handled = true;
		}

		private void EditTemplate(ExplorerItem tIcon)
		{
            // The arrow cursor comes back at the end only if nothing on the way throws.
            Cursor = Cursors.Wait;
			#region Sätter upp id för att inte filen ska öppnas flera gånger
			
			closeToolTip(tIcon);

			string sFileName = tIcon._sFileName;
			string sFileExtension = tIcon._sFileExtension;
			string sMadeFor = tIcon._sMadeFor;
			if (sMadeFor.Contains("."))
			{
				sMadeFor = sMadeFor.Split('.')[0];
			}
			bool bIsOpen = false;
			bool bTempFileExists = false;
			string sPathToTemporaryFile = null;
			// The name without a path, e.g. "Offer.docx", identifies an open document and names
			// its temporary copy.
			string fileNameWithoutPath = tIcon._sFileName + "." + tIcon._sFileExtension;

            try
			{
				// If either check throws, the template is treated as not open and bTempFileExists
				// stays false, so a fresh export follows.
				bIsOpen = _oApplications.IsOpen(fileNameWithoutPath);
				sPathToTemporaryFile = TemplateProperties.GetTempDirectoryPath() + fileNameWithoutPath;
				bTempFileExists = File.Exists(sPathToTemporaryFile);
			}
			catch(Exception)
			{
				bIsOpen = false;
			}
			#endregion

			// An existing temporary copy is reused only when an application reports the document
			// open and the copy is still on disk; otherwise the template is exported again.
			if (!bIsOpen || !bTempFileExists)
			{
				sPathToTemporaryFile = TemplateProperties.ExportTemplateFile(sFileName, sFileExtension, tIcon._sCategory);			
			}


			// If the export returns null and the document is not open, nothing is opened.
			if (sPathToTemporaryFile != null || bIsOpen)
			{
                openFile(tIcon, bIsOpen, sPathToTemporaryFile);
			}
			
			Cursor = Cursors.Arrow;
		}

		private void openFile(ExplorerItem tIcon, bool bIsOpen, string sPathToTemporaryFile)
		{
			string sFileExtension = tIcon._sFileExtension;

			// Log open file events (anonymized).
			StatsWrapper.LogOpenFileType(sFileExtension);

			// "doc", "docx", "ppt", "pptx", "msg", "pdf" and any extension starting with "xls" match
			// regardless of case. Other types open nothing, but the temp path is still registered.
			if (string.Compare(sFileExtension, "doc", true) == 0 || string.Compare(sFileExtension, "docx", true) == 0)
			{
				OpenDocFile(tIcon, sFileExtension, bIsOpen, sPathToTemporaryFile);
			}
			else if (sFileExtension.StartsWith("xls", StringComparison.OrdinalIgnoreCase))
			{
				OpenXlsFile(tIcon, sFileExtension, sPathToTemporaryFile);
			}
			else if (sFileExtension.ToLower().Equals("msg"))
			{
				OpenMsgFile(tIcon, sPathToTemporaryFile);
			}
			else if (string.Compare(sFileExtension, "ppt", true) == 0 || string.Compare(sFileExtension, "pptx", true) == 0)
			{
				OpenPowerPointFile(tIcon, sFileExtension, sPathToTemporaryFile);
			}
			else if (sFileExtension.ToLower().Equals("pdf"))
			{
				OpenOtherFile(sPathToTemporaryFile);
			}

			// The path is registered even when opening showed an error message instead of a
			// document.
			if (sPathToTemporaryFile != null)
			{
				TemplateProperties.addToOpenTemplates(sPathToTemporaryFile);
			}
		}

		/// <summary>
		/// .doc opens with any installed Word version, while .docx needs version 12 or later; the
		/// extension is compared without regard to case. Only Word gets bIsOpen, so it can use the
		/// document that is already open.
		/// </summary>
		private void OpenDocFile(ExplorerItem tIcon, string sFileExtension, bool bIsOpen, string sPathToTemporaryFile)
		{

			if (TemplateProperties.IsOfficeInstanceInstalled("Word.Application"))
			{
				if (TemplateProperties.GetOfficeVersion("Word.Application") < 12 && string.Compare(sFileExtension, "docx", true) == 0)
				{
					LimeMessageBox.Show(
						Nordalix.TemplateManager.Addin.Language.Bundle.GetString("TemplateControl.OfficeVersionIncorrect", ".docx", "Word 2007"),
						Nordalix.TemplateManager.Addin.Language.Bundle.GetString("MainControl.AddinName"),
						 System.Windows.MessageBoxButton.OK,
						 System.Windows.MessageBoxImage.Asterisk);
				}
				else
				{
					try
					{
						// A new wrapper is created and registered for every open, and a failure in
						// either step is logged and shown.
						WordApplication wa = new WordApplication(TemplateProperties._ldeDatabase);
						_oApplications.AddMulti(wa);
						wa.OpenTemplate(sPathToTemporaryFile, tIcon, bIsOpen);
					}
					catch (Exception e)
					{
						Oops.LogAndBox("TemplateProperties.CannotOpen", e);
					}
				}
			}
			else
			{
				LimeMessageBox.Show(
					Nordalix.TemplateManager.Addin.Language.Bundle.GetString("TemplateControl.OfficeInstanceNotInstalled", "Word"),
					Nordalix.TemplateManager.Addin.Language.Bundle.GetString("MainControl.AddinName"),
					 System.Windows.MessageBoxButton.OK,
					System.Windows.MessageBoxImage.Asterisk);
			}
		}
		
		/// <summary>
		/// Only exactly "xlsx" is refused on versions below 12; other extensions starting with
		/// "xls" pass this check.
		/// </summary>
		private void OpenXlsFile(ExplorerItem tIcon, string sFileExtension, string sPathToTemporaryFile)
		{
			if (TemplateProperties.IsOfficeInstanceInstalled("Excel.Application"))
			{
				if (TemplateProperties.GetOfficeVersion("Excel.Application") < 12 && string.Compare(sFileExtension, "xlsx", true) == 0)
				{
					LimeMessageBox.Show(
						Nordalix.TemplateManager.Addin.Language.Bundle.GetString("TemplateControl.OfficeVersionIncorrect", ".xlsx", "Excel 2007"),
						Nordalix.TemplateManager.Addin.Language.Bundle.GetString("MainControl.AddinName"),
                        System.Windows.MessageBoxButton.OK,
						System.Windows.MessageBoxImage.Asterisk);
				}
				else
				{
					try
					{
						OfficeApplication excelApp = new ExcelApplication(TemplateProperties._ldeDatabase);
						_oApplications.AddMulti(excelApp);
						excelApp.OpenTemplate(sPathToTemporaryFile, tIcon, false);
					}
					catch (Exception e)
					{
						Oops.LogAndBox("TemplateProperties.CannotOpen", e);
					}
				}
			}
			else
			{
				LimeMessageBox.Show(
					Nordalix.TemplateManager.Addin.Language.Bundle.GetString("TemplateControl.OfficeInstanceNotInstalled", "Excel"),
					Nordalix.TemplateManager.Addin.Language.Bundle.GetString("MainControl.AddinName"),
					 System.Windows.MessageBoxButton.OK,
					System.Windows.MessageBoxImage.Asterisk);
			}
		}

		/// <summary>
		/// As with Word, only "pptx" needs version 12 or later; "ppt" opens with any installed
		/// version.
		/// </summary>
		private void OpenPowerPointFile(ExplorerItem tIcon, string sFileExtension, string sPathToTemporaryFile)
		{
			if (TemplateProperties.IsOfficeInstanceInstalled("PowerPoint.Application"))
			{
				if (TemplateProperties.GetOfficeVersion("PowerPoint.Application") < 12 && string.Compare(sFileExtension, "pptx", true) == 0)
				{
					LimeMessageBox.Show(
						Nordalix.TemplateManager.Addin.Language.Bundle.GetString("TemplateControl.OfficeVersionIncorrect", ".pptx", "PowerPoint 2007"),
						Nordalix.TemplateManager.Addin.Language.Bundle.GetString("MainControl.AddinName"),
						System.Windows.MessageBoxButton.OK,
						System.Windows.MessageBoxImage.Asterisk);
				}
				else
				{
					try
					{
						OfficeApplication pptApp = new PowerPointApplication(TemplateProperties._ldeDatabase);
						_oApplications.AddMulti(pptApp);
						pptApp.OpenTemplate(sPathToTemporaryFile, tIcon, false);
					}
					catch (Exception e)
					{
						Oops.LogAndBox("TemplateProperties.CannotOpen", e);
					}
				}
			}
			else
			{
				LimeMessageBox.Show(
					Nordalix.TemplateManager.Addin.Language.Bundle.GetString("TemplateControl.OfficeInstanceNotInstalled", "PowerPoint"),
					Nordalix.TemplateManager.Addin.Language.Bundle.GetString("MainControl.AddinName"),
					 System.Windows.MessageBoxButton.OK,
					System.Windows.MessageBoxImage.Asterisk);
			}
		}

		/// <summary>
		/// Unlike the other types, a single Outlook wrapper is found by type name and reused. It is
		/// created and registered with Add only when none exists, then looked up again so both
		/// branches use the registered instance.
		/// </summary>
		private void OpenMsgFile(ExplorerItem tIcon, string sPathToTemporaryFile)
		{
			if (TemplateProperties.IsOfficeInstanceInstalled("Outlook.Application"))
			{
				// The empty-template flag is read for every open and set on the wrapper before the
				// template is opened.
				bool bEmptyVersion = TemplateProperties.CheckIfEmptyTemplate(tIcon._nID);
				OfficeApplication oa = _oApplications.GetOfficeApplicationByType(typeof(OutlookApplication).FullName);
				if (oa != null)
				{
					oa.SetIsEmptyFile(bEmptyVersion);
					// Exceptions from an existing wrapper are not caught here; only the branch
					// that creates a wrapper has a catch.
					oa.OpenTemplate(sPathToTemporaryFile, tIcon, false);
				}
				else
				{
					try
					{
						OutlookApplication outlookApp = new OutlookApplication(TemplateProperties._ldeDatabase);
						_oApplications.Add(outlookApp);

						oa = _oApplications.GetOfficeApplicationByType(typeof(OutlookApplication).FullName);
						oa.SetIsEmptyFile(bEmptyVersion);
						oa.OpenTemplate(sPathToTemporaryFile, tIcon, false);
					}
					catch (Exception e)
					{
						Oops.LogAndBox("TemplateProperties.CannotOpen", e);
					}
				}
			}
			else
			{
				LimeMessageBox.Show(
					Nordalix.TemplateManager.Addin.Language.Bundle.GetString("TemplateControl.OfficeInstanceNotInstalled", "Outlook"),
					Nordalix.TemplateManager.Addin.Language.Bundle.GetString("MainControl.AddinName"),
					MessageBoxButton.OK,
					MessageBoxImage.Asterisk);
			}
		}

		/// <summary>
		/// Starts a process for the temporary path itself, so the application is chosen by how the
		/// system opens that path.
		/// </summary>
		private static void OpenOtherFile(string sPathToTemporaryFile)
		{
			var p = new Process();
            p.StartInfo = new ProcessStartInfo();
			p.StartInfo.FileName = sPathToTemporaryFile;
			p.Start();
		}
		
		private void closeToolTip(ExplorerItem tIcon)
		{
			// Only a tooltip that is a ToolTip object is closed; other tooltip content is left as
			// it is.
			ToolTip tt = tIcon.LayoutRoot.ToolTip as ToolTip;
			if (tt != null)
			{
				tt.IsOpen = false;
				Threading.WaitForPriority(DispatcherPriority.Background);
			}
		}

		#endregion
     
        #region Button Handling

		/// <summary>
		/// Picks the action by the clicked button's Name. Edit does nothing when no icon is
		/// selected.
		/// </summary>
		private void MenuClick(object sender, System.Windows.RoutedEventArgs e)
		{
			Button b = sender as Button;
			if ("RemoveTemplateBtn" == b.Name)
			{
				OpenRemoveDlg();
			}
			else if ("EditTemplateBtn" == b.Name)
			{
				ExplorerItem ti = iconView.GetSelectedItem();
				if (ti != null)
				{
					EditTemplate(ti);
				}
			}
		}

		public ExplorerItem GetSelectedIcon()
		{
			return iconView.GetSelectedItem();
		}

		/// <summary>
		/// All options are shown first and then the ones not allowed under the top node are hidden.
		/// If the selected top node is neither document nor e-mail, a message is shown and every
		/// option stays visible.
		/// </summary>
		private void NewTemplateMenuExpanded(object sender, System.Windows.RoutedEventArgs e)
		{		
			menuControl.ShowAllMenuOptions();
			if(treeView.GetSelectedTopNode().Equals(TemplateProperties.docTopNodeName))
			{
				var hideOptions = new List<string>();
				hideOptions.Add(MenuControl.sPDF);
				hideOptions.Add(MenuControl.sEmail);
				menuControl.HideMenuOptions(hideOptions);
				return;
			}
			else if (treeView.GetSelectedTopNode().Equals(TemplateProperties.emailTopNodeName))
			{
				var hideOptions = new List<string>();
				hideOptions.Add(MenuControl.sWord);
				hideOptions.Add(MenuControl.sExcel);
                hideOptions.Add(MenuControl.sPPT);
				hideOptions.Add(MenuControl.sPDF);
				menuControl.HideMenuOptions(hideOptions);
				return;
			}
			LimeMessageBox.Show(Nordalix.TemplateManager.Addin.Language.Bundle.GetString("TemplateControl.Err_NoTopNodeChoosen"));
		}

		/// <summary>
		/// Handles three cases: with no selection the selected category itself is removed, a
		/// selected template is removed, and a selected folder is removed by its path. Folders that
		/// hold subfolders or templates are refused, and every removal needs a Yes in the
		/// confirmation box.
		/// </summary>
		public void OpenRemoveDlg()
		{
			string s = "";

			ExplorerItem ti = iconView.GetSelectedItem();

			bool shouldRemove = false;
			if (ti == null)
			{
				// Top nodes cannot be removed this way. The document node is compared with case,
				// the e-mail node without.
				if (string.Compare(_sSelectedCategory, TemplateProperties.docTopNodeName) != 0 && string.Compare(_sSelectedCategory, TemplateProperties.emailTopNodeName, true) != 0)
				{
					IconPool Ipool = GetPool(_sSelectedCategory);
					// A category with no pool counts as having subfolders, so it is refused.
					bool bHasSubFolders = true;
					if(Ipool != null)
					{
						bHasSubFolders = Ipool.HasSubFolders();
					}
					IEnumerable<TemplateProperties.LDCAdminFileWrapper> templates = TemplateProperties.GetTemplateFiles(_sSelectedCategory);
					// && binds tighter than ||, so templates are counted only when the list is not
					// null.
					if (bHasSubFolders || templates != null && templates.Count() != 0)
					{
                        var sTitel = Nordalix.TemplateManager.Addin.Language.Bundle.GetString("TemplateControl.Delete");
                        LimeMessageBox.Show(
                            Nordalix.TemplateManager.Addin.Language.Bundle.GetString("TemplateControl.DeleteNotAllowed"),
                            sTitel,
                            System.Windows.MessageBoxButton.OK,
                            System.Windows.MessageBoxImage.Asterisk);
                        shouldRemove = false;
					}
					else
					{
                        s = Nordalix.TemplateManager.Addin.Language.Bundle.GetString("TemplateControl.QDeleteFolder", _sSelectedCategory);
                        shouldRemove = true;
					}
				}
			}
			else if (!ti.IsFolder)
			{
				s = Nordalix.TemplateManager.Addin.Language.Bundle.GetString("TemplateControl.QDeleteTemplate", iconView.GetSelectedItem()._sFileName, _sSelectedCategory);
				shouldRemove = true;
			}
			else
			{
                string sFolderCategory;
				//Om vi är i topnoden
				if(_sSelectedCategory == "")
				{
					 sFolderCategory = iconView.GetSelectedItem()._sFileName;
				}
				else
				{
					 sFolderCategory = _sSelectedCategory + "/" + iconView.GetSelectedItem()._sFileName;
				}
				IconPool pool = GetPool(sFolderCategory);

				IEnumerable<TemplateProperties.LDCAdminFileWrapper> templates = TemplateProperties.GetTemplateFiles(sFolderCategory);
				if (pool.HasSubFolders() || templates != null && templates.Count() != 0)				
				{	
					var sTitel = Nordalix.TemplateManager.Addin.Language.Bundle.GetString("TemplateControl.Delete");
					LimeMessageBox.Show(
						Nordalix.TemplateManager.Addin.Language.Bundle.GetString("TemplateControl.DeleteNotAllowed"),
						sTitel,
						 System.Windows.MessageBoxButton.OK,
						System.Windows.MessageBoxImage.Asterisk);
					shouldRemove = false;
				}
				else
				{
					shouldRemove = true;
					s = Nordalix.TemplateManager.Addin.Language.Bundle.GetString("TemplateControl.QDeleteFolder", sFolderCategory);
				}
			}

			if (shouldRemove)
			{
				var sTitel = Nordalix.TemplateManager.Addin.Language.Bundle.GetString("TemplateControl.Delete");
				// No is the default button, so pressing Enter in the box does not delete.
				System.Windows.MessageBoxResult result = LimeMessageBox.Show(s, sTitel, 
					System.Windows.MessageBoxButton.YesNo, 
					System.Windows.MessageBoxImage.Exclamation, 
					System.Windows.MessageBoxResult.No);

				if (result != System.Windows.MessageBoxResult.Yes)
				{
					return;
				}

				if (ti == null)//if no icon is selected we are on top node
				{
					RemoveSelectedFolder(_sSelectedCategory);
				}
				else if (ti.IsFolder)
				{
					RemoveSelectedFolder(iconView.GetSelectedItem()._sCategory);
				}
				else
				{
					RemoveSelectedIcon();
				}
			}
		}

		/// <summary>
		/// Enables remove and edit according to the item, greys the tree on the first selection,
		/// selects the item and starts a drag. DoDragDrop blocks until the drag ends, so the
		/// properties panel is updated only after that.
		/// </summary>
		private void MouseLeftButtonDown_Icon(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			ExplorerItem ti = e.Source as ExplorerItem;
			if (ti == null)
			{
				return;
			}

			menuControl.SetRemoveButtonStatus(true);
            SetEditTemplateButtonStatus(ti, true);
			if (iconView.GetSelectedItem() == null)
			{
				treeView.SetGreyBackground();
			}
			iconView.SelectIcon(ti);

            BeginDragIcon(ti);

			if (_isTearedOff)
			{
				propertiesPanel.SetExplorerItem(iconView.GetSelectedItem());
			}
		}

		private void MouseLeftButtonUp_Icon(object sender, MouseButtonEventArgs e)
		{
			CancelDragIcon();
		}

        private void MouseRightButtonDown_Icon(object sender, MouseButtonEventArgs e)
        {
            ExplorerItem ti = e.Source as ExplorerItem;

            iconView.SelectIcon(ti);
        }
        #endregion

        #region Drag handling

		/// <summary>
		/// The feedback image is "DefaultFolder64.png" for folders or the extension plus ".png" for
		/// templates, e.g. "docx.png", under IconStore.IconPath.
		/// </summary>
		private void BeginDragIcon(ExplorerItem explorerItem)
		{
			string iconPic = explorerItem.IsFolder ? "DefaultFolder64.png" : explorerItem._sFileExtension + ".png";
			var imgUri = new Uri(IconStore.IconPath + iconPic, UriKind.Relative);
			visualFeedbackImage.Source = new BitmapImage(imgUri);

			EnableVisualDragDropFeedback();
			// This DataObject stores the item under the full name of its type, which is the format
			// _OnDrop reads back.
			DataObject dataObject = new DataObject(typeof(ExplorerItem), explorerItem);
			// Cleared before the drag starts, so only a later CancelDragIcon stops this drag.
			_cancelDragDrop = false;

			System.Windows.DragDrop.DoDragDrop(explorerItem, dataObject, System.Windows.DragDropEffects.All);
		}

		/// <summary>
		/// Only sets Cancel; when the flag is clear the default drag behaviour goes on.
		/// </summary>
		private void Explorer_QueryContinueDrag(object sender, System.Windows.QueryContinueDragEventArgs e)
		{
			if (_cancelDragDrop)
			{
				e.Action = System.Windows.DragAction.Cancel;
			}
		}

		private void CancelDragIcon()
		{
			_cancelDragDrop = true;
			ResetVisualDragDropFeedback();
		}

		/// <summary>
		/// Handles external file drags only. Nothing can be dropped while the e-mail top node
		/// itself is selected; otherwise every file must pass IsCorrectExternalFileDrop, and the
		/// first failure stops the check.
		/// </summary>
		private void _OnDragEnter(object sender, System.Windows.DragEventArgs e)
		{
			if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
			{
				var files = e.Data.GetData(System.Windows.DataFormats.FileDrop, true) as string[];
				if (files == null || files.Length == 0)
				{
					return;
				}

				// A null category compares as false, so dropping is allowed.
				var shouldEnterData = !(_sSelectedCategory?.Equals(TemplateProperties.emailTopNodeName, StringComparison.Ordinal) ?? false);
				if (shouldEnterData)
				{
					foreach (string path in files)
					{
						shouldEnterData = IsCorrectExternalFileDrop(path);
						if (!shouldEnterData)
						{
							break;
						}
					}
				}

				// The length check above makes files[0] safe. Only the first file's extension
				// picks the icon, e.g. "report.xlsx" gives "xlsx.png".
				string firstFileExt = GetExtensionWithoutPeriod(files[0]);

				EnableVisualDragDropFeedback();

				if (shouldEnterData)
				{
					visualFeedBackErrorCircle.Visibility = System.Windows.Visibility.Collapsed;

					var imgUri = new Uri(IconStore.IconPath + firstFileExt + ".png", UriKind.Relative);
					visualFeedbackImage.Source = new BitmapImage(imgUri);
				}
				else
				{
					visualFeedBackErrorCircle.Visibility = System.Windows.Visibility.Visible;
					// A rejected drop shows the error circle and an image path built from IconPath
					// and ".png" alone.
					var imgUri = new Uri(IconStore.IconPath + ".png", UriKind.Relative);
					visualFeedbackImage.Source = new BitmapImage(imgUri);
				}
			}
		}

		/// <summary>
		/// Holding Ctrl or dragging external files makes the drop a copy. Over empty space, the
		/// target text is the selected category's name and is shown only for copies; over an item,
		/// it is shown only when the item is a folder.
		/// </summary>
		private void _OnDragOver(object sender, System.Windows.DragEventArgs e)
		{
			ExplorerItem ti = iconView.GetExplorerItemAt(e.GetPosition(iconView));
			var copyIndicator = (e.KeyStates & System.Windows.DragDropKeyStates.ControlKey) == DragDropKeyStates.ControlKey;
			bool bIsFileDrop = e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop);
			bool isCopyDnd = copyIndicator || bIsFileDrop;

			if (ti == null)
			{
				SetDragFeedback(isCopyDnd, isCopyDnd, TemplateProperties.GetNameFromCategory(_sSelectedCategory), e);
			}
			else
			{
				SetDragFeedback(ti.IsFolder, isCopyDnd, TemplateProperties.GetNameFromCategory(ti._sCategory), e);
			}

			// SetDragFeedback has already set the same effect; this sets it again before marking
			// the event handled.
			e.Effects = isCopyDnd ? System.Windows.DragDropEffects.Copy : System.Windows.DragDropEffects.Move;
			e.Handled = true;

		}

		/// <summary>
		/// Keeps the feedback image centred on the cursor horizontally with the cursor 15 px above
		/// its bottom edge. For example, a 64×64 image at cursor (200,100) is moved to (168,51).
		/// </summary>
		private void _OnPreviewDragOver(object sender, System.Windows.DragEventArgs e)
		{
			int x = (int)visualFeedbackImage.ActualWidth / 2;
			int y = ((int)visualFeedbackImage.ActualHeight) - 15;

			visualFeedbackContainer.Visibility = System.Windows.Visibility.Visible;

			var tt = new System.Windows.Media.TranslateTransform(e.GetPosition(RootLayout).X - x, e.GetPosition(RootLayout).Y - y);
			visualFeedbackContainer.RenderTransform = tt;
		}

		/// <summary>
		/// Only external file drags hide the feedback on leave; internal drags keep it until they
		/// are dropped or cancelled.
		/// </summary>
		private void _OnDragLeave(object sender, System.Windows.DragEventArgs e)
		{
			if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
			{
				ResetVisualDragDropFeedback();
			}
		}

		public void EnableVisualDragDropFeedback()
		{
			visualFeedbackContainer.Visibility = System.Windows.Visibility.Visible;
		}

		public void ResetVisualDragDropFeedback()
		{
			visualFeedbackContainer.Visibility = System.Windows.Visibility.Hidden;
		}

		/// <summary>
		/// External files are always copied, into the selected category. An internal item dropped
		/// on a template is ignored, on a folder goes into that folder's category, and on empty
		/// space goes into the selected category.
		/// </summary>
		private void _OnDrop(object sender, System.Windows.DragEventArgs e)
		{
			ResetVisualDragDropFeedback();
			e.Handled = true;

			if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
			{
				var files = e.Data.GetData(System.Windows.DataFormats.FileDrop, true) as string[];
				if (files == null)
				{
					return;
				}

				HandleDrop(true, files, null);

				return;
			}

			bool copyIndicator = (e.KeyStates & System.Windows.DragDropKeyStates.ControlKey) == DragDropKeyStates.ControlKey;
			ExplorerItem targetExplorerItem = iconView.GetExplorerItemAt(e.GetPosition(iconView));

			if (targetExplorerItem != null && !targetExplorerItem.IsFolder)
			{
				return;
			}

			// Read with the same type-name format that BeginDragIcon stored it under.
			ExplorerItem draggedExplorerItem = (ExplorerItem)e.Data.GetData(typeof(ExplorerItem).FullName);
			if (draggedExplorerItem == null)
			{
				return;
			}
			
			HandleDrop(copyIndicator, null, draggedExplorerItem, targetExplorerItem?._sCategory ?? _sSelectedCategory);
		}

		/// <summary>
		/// With no target given, the selected category is the target. Nothing can be dropped into
		/// the e-mail top node itself. Every accepted drop ends with a refill; each early return
		/// skips it.
		/// </summary>
		public void HandleDrop(bool isCopy, string[] draggedExternalFiles, ExplorerItem draggedItem, string targetCategory = null)
		{
			if (targetCategory == null)
			{
				targetCategory = _sSelectedCategory;
			}

			if (targetCategory?.Equals(TemplateProperties.emailTopNodeName, StringComparison.Ordinal) ?? false)
			{
				return;
			}

			//extern fil draggas
			if (draggedExternalFiles != null && draggedExternalFiles.Length != 0)
			{
				// One invalid file rejects the whole drop, so nothing is imported.
				bool allAreValid = draggedExternalFiles.All(path => IsCorrectExternalFileDrop(path, targetCategory));
				if (!allAreValid)
				{
					return;
				}

				foreach (var file in draggedExternalFiles)
				{
					ImportFile(file, targetCategory);
				}

			}
			//tiicon draggas
			else if (draggedItem != null)
			{
				// Moving a folder into the folder that already holds it changes nothing, e.g.
				// "Docs/A/B" dropped on "Docs/A".
				if (!isCopy && draggedItem.IsFolder && TemplateProperties.GetParentCategory(draggedItem._sCategory) == targetCategory)
				{
					return;
				}

				//Om samma kategori och flytta
				if (!isCopy && draggedItem._sCategory == targetCategory)
				{
					// A folder's _sCategory is its own path, so for folders this also stops a move
					// into itself.
					return;
				}

				// Copying a folder into itself is refused.
				if (isCopy && draggedItem.IsFolder && draggedItem._sCategory == targetCategory)
				{
					return;
				}

				//om templatetypsval inte stämmer överens med templates typ
				if (!TemplateProperties.CheckIfSameTopnode(targetCategory, draggedItem._sCategory))
				{
					return;
				}

				if (draggedItem.IsFolder)
				{
					if (isCopy)
					{
						// TemplateProperties.CopyFolder calls back for each copied element:
						// templates go into the pool named in the callback, and anything else is
						// treated as a folder path and gets a dummy folder and a tree node. The
						// root of the copy is registered after that, and AddToIconPool creates any
						// pool it needs along the way.
						var newFolderPath = TemplateProperties.CopyFolder(targetCategory, draggedItem._sCategory, (cat, item) =>
						{
							if (item is ExplorerItem)
							{
								AddToIconPool(cat, (ExplorerItem)item);
							}
							else
							{
								var path = item.ToString();
								AddDummyFolderToPool(path);

								treeView.AddNodeVisual(
									TemplateProperties.GetParentCategory(path), 
									TemplateProperties.GetNameFromCategory(path)
								);
							}
						});
						
						AddDummyFolderToPool(newFolderPath);
						treeView.AddNodeVisual(
							TemplateProperties.GetParentCategory(newFolderPath), 
							TemplateProperties.GetNameFromCategory(newFolderPath)
						);
					}
					else
					{
                        var oldPath = draggedItem._sCategory;
						// The database move comes first and returns the folder's new path. The old
						// tree node and pools are then removed and rebuilt under the new path.
						// RemoveNodeVisual returns the category that gets selected afterwards.
						string newPath = TemplateProperties.MoveFolder(draggedItem._sCategory, targetCategory);
						string sParentCategory = treeView.RemoveNodeVisual(oldPath);
						treeView.AddNodeVisualRecursively(targetCategory, TemplateProperties.GetNameFromCategory(newPath));
                        
                        treeView.SelectTreeNode(sParentCategory);
						GetPool(sParentCategory)?.RemoveFolder(oldPath);
						RemovePool(oldPath);
						_AddIconsForFolder(newPath);
					}
				}
				else
				{
					if (isCopy)
					{
						// If the paste returns null, AddToIconPool only makes sure the target pool
						// exists.
						ExplorerItem newIcon = TemplateProperties.PasteTemplateFile(draggedItem, draggedItem._nID, targetCategory, draggedItem._sFileName);
						AddToIconPool(targetCategory, newIcon);
					}
					else
					{
						// make the name unique in the target category
						var newName = TemplateProperties.GetNewUniqueName(
							TemplateProperties.GetTemplateFiles(targetCategory).Select(f => f.Name),
							draggedItem._sFileName
						);

						// A rename happens only when the target already has a template of the same
						// name, compared without regard to case. It runs under the old category,
						// since the template is still stored there until
						// ChangeCategoryForTemplate.
						if (!draggedItem._sFileName.Equals(newName, StringComparison.OrdinalIgnoreCase))
						{
							var initialName = draggedItem._sFileName;
							// After this call _sFileName holds the new name, which the call below
							// reads for its second argument.
							draggedItem.ConfirmNameChange(newName + "." + draggedItem._sFileExtension);
							TemplateProperties.ChangeName(
								initialName + "." + draggedItem._sFileExtension,
								draggedItem._sFileName + "." + draggedItem._sFileExtension,
								draggedItem._sCategory,
								draggedItem._sFileExtension);
						}
						
						// The database category changes before the icon moves between pools.
						TemplateProperties.ChangeCategoryForTemplate(targetCategory, draggedItem._nID);
						PutIconInPool(targetCategory, draggedItem._nID, draggedItem);
					}
				}
			}
			else
			{
				return;
			}

			RefillIconView();
		}

		/// <summary>
		/// Adds the folder's dummy item and pool and then its templates, then recurses, so each
		/// subfolder's dummy item goes into this folder's pool.
		/// </summary>
		private void _AddIconsForFolder(string category)
		{
			AddDummyFolderToPool(category);

			// add templates
			IEnumerable<TemplateProperties.LDCAdminFileWrapper> templates = TemplateProperties.GetFilesInCategory(category);
			foreach (TemplateProperties.LDCAdminFileWrapper file in templates)
			{
				// Each template goes into the pool named by its own Category, not necessarily
				// into the pool passed in as category.
				AddToIconPool(file.Category, _CreateExplorerItemFromWrapper(file));
			}

			// create subfolders
			IEnumerable<TemplateProperties.LDCAdminFileWrapper> subFolders = TemplateProperties.GetSubCategories(category);
			foreach (TemplateProperties.LDCAdminFileWrapper folder in subFolders)
			{
				_AddIconsForFolder(folder.Category);
			}
		}

		/// <summary>
		/// Every size change rebuilds the view, in search mode too.
		/// </summary>
		private void OnSizeChange(object sender, System.Windows.SizeChangedEventArgs e)
		{
			RefillIconView();
		}

		#endregion

		#region Drag Feedback

		private void RootLayout_GiveFeedback(object sender, GiveFeedbackEventArgs e)
		{
		}

		/// <summary>
		/// Only updates the verb text while the target text is visible. A trailing space keeps the
		/// verb and the target name apart, e.g. "Copy to" becomes "Copy to ".
		/// </summary>
		public void UpdateDragFeedback(bool isCopy)
		{
			if (!visualFeedBackTextWrapper.IsVisible)
			{
				return;
			}

			var message = Nordalix.TemplateManager.Addin.Language.Bundle.GetString(isCopy ? "TemplateControl.DnDCopyTo" : "TemplateControl.DnDMoveTo");

			if (!message.EndsWith(" "))
			{
				message += " ";
			}

			visualMoveCopyFeedBackText.Text = message;
		}

		/// <summary>
		/// The target text is shown only when enabled and a name is given; the drop effect is set
		/// in both cases.
		/// </summary>
		public void SetDragFeedback(bool enable, bool isCopy, string text, System.Windows.DragEventArgs e)
		{
			if (enable && text != null)
			{
				// Add simple spacer
				var message = Nordalix.TemplateManager.Addin.Language.Bundle.GetString(isCopy ? "TemplateControl.DnDCopyTo" : "TemplateControl.DnDMoveTo");
				
				if (!message.EndsWith(" "))
				{
					message += " ";
				}

				visualMoveCopyFeedBackText.Text = message;
				visualFeedBackText.Text = text;
				visualFeedBackTextWrapper.Visibility = System.Windows.Visibility.Visible;
			}
			else
			{
				visualFeedBackTextWrapper.Visibility = System.Windows.Visibility.Collapsed;
			}
			e.Effects = isCopy ? System.Windows.DragDropEffects.Copy : System.Windows.DragDropEffects.Move;
		}

		/// <summary>
		/// The error circle and the target text are shown one at a time, never both.
		/// </summary>
		public bool ErrorFeedback
		{
			set
			{
				if (value)
				{
					visualFeedBackErrorCircle.Visibility = System.Windows.Visibility.Visible;
					visualFeedBackTextWrapper.Visibility = System.Windows.Visibility.Collapsed;
				}
				else
				{
					visualFeedBackErrorCircle.Visibility = System.Windows.Visibility.Collapsed;
					visualFeedBackTextWrapper.Visibility = System.Windows.Visibility.Visible;
				}
			}
		}

		#endregion


        #region handle keydown

		/// <summary>
		/// Routes keys by state. While a name is being edited, Return commits and Escape cancels.
		/// Otherwise Return opens a folder as the category or opens a template, but templates of
		/// the e-mail type are not opened, though the key is still marked handled. Delete and F2
		/// ignore system folders, and F2 is always marked handled.
		/// </summary>
		private void UserControl_KeyDown(object sender, KeyEventArgs e)
		{
			ExplorerItem ti = iconView.GetSelectedItem();
			switch (e.Key)
			{
				//return/enter
				case Key.Return:
					if (_bChangeNameCalled)
					{
						ConfirmIconNameChange();
						e.Handled = true;
						break;
					}

					if (ti != null)
					{
						if (ti.IsFolder)
						{
							SelectCategory(ti._sCategory);
							e.Handled = true;
						}
						else
						{
							if (TemplateProperties.GetTemplateTypeFromExtension(ti._sFileExtension) != TemplateProperties.TemplateTypeEnum.Email)
							{
								EditTemplate(ti);
							}
							e.Handled = true;
						}
					}
					break;

				//delete
				case Key.Delete:
					{
						if (ti != null && !ti.IsSystemFolder())
						{
							OpenRemoveDlg();
							e.Handled = true;
						}
						break;
					}

				//escape
				case Key.Escape:
					if (_bChangeNameCalled)
					{
						CancelIconNameEditing();
						e.Handled = true;
					}
					break;

                //copy
				case Key.C:
					if (((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) && !_bChangeNameCalled)
					{
						if (ti != null)
						{
							CopyTemplate();
							e.Handled = true;
						}
					}
					break;
				//paste
				case Key.V:
					if (((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) && !_bChangeNameCalled)
					{
						// Paste runs whatever is selected, and the key is not marked handled.
						PasteTemplate();
					}
					break;

				case Key.T:
					if (((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) && !_bChangeNameCalled)
					{
						// Ctrl+T shows the restore dialog with a fixed title string instead of one
						// from the language bundle.
						var tmpDlg = new RestoreDlg();
						tmpDlg.Title = "Återställ mallar";
						tmpDlg.ShowDialog();
					}
					break;

				//Change name
				case Key.F2:
					if (ti != null && !ti.IsSystemFolder())
					{
						MakeIconNameEditable();
					}
					e.Handled = true;
					break;

				default:
					break;
			}

		}

		/// <summary>
		/// Needs a selected item; the callers check for one. The flag is set last, after the item
		/// becomes editable.
		/// </summary>
		private void MakeIconNameEditable()
		{
			_sTmpFileName = iconView.GetSelectedItem()._sFileName; // sparas i fall ändring ska avbrytas				
			iconView.GetSelectedItem().ValidateInput();//V.5 6052
			iconView.GetSelectedItem().MakeNameEditable();
			_bChangeNameCalled = true;
		}

		/// <summary>
		/// Needs a selected item. Validation stops before the stored name is put back and editing
		/// is ended.
		/// </summary>
		private void CancelIconNameEditing()
		{
			iconView.GetSelectedItem().StopValidation();
			iconView.GetSelectedItem()._sFileName = _sTmpFileName; // återställ namn (Utan extension)
			iconView.GetSelectedItem().CancelNameEditing();
			_bChangeNameCalled = false;
		}


        #region name change

		/// <summary>
		/// Returnerar en string med ev förbjudet tecken om namnet anges till någon av dem, return String.empty om inget förbjudet är inskrivet
		/// </summary>		
		private string FindForbiddenString(string sNewNameAndExtension)
		{
			foreach (string tmpString in TemplateProperties.GetSystemStrings())
			{
				if (sNewNameAndExtension.Contains(tmpString))
				{
					return tmpString;
				}
			}

			return string.Empty;
		}

		/// <summary>
		/// Commits the edited name. An unchanged text, or a name already used by a template in the
		/// same category, ends editing without a change. An empty name falls back to the old one. A
		/// name containing a system string shows a message and leaves editing open. Otherwise a
		/// template is renamed through TemplateProperties, or a folder through the database, tree
		/// and pools.
		/// </summary>
		private void ConfirmIconNameChange()
        {
            ExplorerItem ti = iconView.GetSelectedItem();
			if (ti == null)
			{
				return;
			}
			if (ti.LabelFileName.Text == ti._sFileName + "." + ti._sFileExtension)
			{
				CancelIconNameEditing();
				return;
			}

            string sNewNameAndExtension = ti.LabelFileName.Text;
			// The text is split at '.', taking the first part as the name and the last as the
			// extension. For example, "Offer.v2.docx" checks "Offer" with "docx"; a folder name
			// without a dot, such as "Q3", uses "Q3" for both.
			if (
				TemplateProperties.GetLDCAdminTemplate(
					sNewNameAndExtension.Split('.').First(),
					ti._sCategory, 
					sNewNameAndExtension.Split('.').Last()
				) != null
			)
            {
                string sMessage = Nordalix.TemplateManager.Addin.Language.Bundle.GetString("TemplateControl.ErrorNameClash", ti.LabelFileName.Text);
                string sTitel = Nordalix.TemplateManager.Addin.Language.Bundle.GetString("MainControl.AddinName");
                LimeMessageBox.Show(
                    sMessage,
                    sTitel,
                     System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Hand);
				CancelIconNameEditing();
				return;
			}

			//sätter till outgångsnamn om inget nytt anges
			if (ti.IsFolder && sNewNameAndExtension.Equals(string.Empty))
			{
				if (!ti._sFileName.Equals(string.Empty))
				{
					sNewNameAndExtension = ti._sFileName;
				}
				else
				{
					sNewNameAndExtension = Nordalix.TemplateManager.Addin.Language.Bundle.GetString("TemplateControl.NewFolder");
				}
			}
			else if (!ti.IsFolder && TemplateProperties.GetFileNameFromFileNameAndExt(sNewNameAndExtension)["sFileName"].Equals(string.Empty))
			{
				sNewNameAndExtension = ti._sFileName + "." + ti._sFileExtension;
			}
			string tmpString = FindForbiddenString(sNewNameAndExtension);
			if (tmpString.Equals(string.Empty))			
			{
				_bChangeNameCalled = false; // Detta ska göras innan textbox focuseras, annars gör textboxens eventhanterare (LostFocus) så att metoden körs två gånger.
				iconView.GetSelectedItem().StopValidation();//V.5 6052
                LimeInterop.SetWaitCursor();
				ti.Focus();
				if (!ti.IsFolder)
				{				
					// ChangeName returns the name it actually used, and the icon is given that
					// name.
					string sNewName = TemplateProperties.ChangeName(ti, sNewNameAndExtension);
					ti.ConfirmNameChange(sNewName);
				}
				else
				{
                    //V.5 6015
                    string sInitialCategory = ti._sCategory;
                    string sNewCategory = "";
                    // The new path replaces the last segment, e.g. "Docs/A" renamed to "B" gives
                    // "Docs/B". Without a '/' after index 0, the selected top node is used as the
                    // parent instead.
                    if (sInitialCategory.LastIndexOf('/') > 0)
                        sNewCategory = sInitialCategory.Substring(0, sInitialCategory.LastIndexOf('/')) + "/" + sNewNameAndExtension;
                    else
                    {
                        sNewCategory = treeView.GetSelectedTopNode() + "/" + sNewNameAndExtension;
                    }

                    // The database is renamed first; the icon, the tree and the pools follow only
                    // when it succeeds, and a false result runs CancelIconNameEditing.
					if (!TemplateProperties.ChangeFolderName(sNewCategory, sInitialCategory))
					{
						CancelIconNameEditing();
					}
					else
					{
						ti.ConfirmNameChange(sNewNameAndExtension);
						treeView.ChangeNameOnFolderExternal(sInitialCategory, sNewCategory, sNewNameAndExtension);
						ChangeNameOnPool(sInitialCategory, sNewCategory);
					}
				}

				// Reselecting the same category refills the view and tree and clears the search
				// box after any rename.
				SelectCategory(_sSelectedCategory);
                LimeInterop.SetDefaultCursor();
				return;
			}

            // _bChangeNameCalled stays true here, so editing goes on and the next Return tries
            // again.
            string sBodyTextWithForbiddenChars = Nordalix.TemplateManager.Addin.Language.Bundle.GetString("TemplateControl.CannotContainSystemfolder", tmpString);
			string sTitelExtraSystemFolder = Nordalix.TemplateManager.Addin.Language.Bundle.GetString("TemplateControl.Information");
			LimeMessageBox.Show(
					sBodyTextWithForbiddenChars,
					sTitelExtraSystemFolder,
                     System.Windows.MessageBoxButton.OK,
					 MessageBoxImage.Exclamation );
		}
		
		#endregion
		
		/// <summary>
		/// Removes the tree node and takes the category it returns as the next one to show. The
		/// folder item is removed from that category's pool, then the folder's own pools. If the
		/// tree returns null, SelectCategory gets null, and outside search mode the view is not
		/// refilled.
		/// </summary>
		private void RemoveSelectedFolder(string sCategoryToRemove)
		{
            string sCategory = sCategoryToRemove;
            string sNextCategory = treeView.RemoveNodeVisual(sCategory);
			
			IconPool iconPool = GetPool(sCategory);

			if (sNextCategory != null && iconPool != null)
			{
				IconPool nextPool = GetPool(sNextCategory);
				nextPool?.RemoveFolder(sCategory);
				treeView.SelectTreeNode(sNextCategory);
            }

            Threading.WaitForPriority(DispatcherPriority.Background);
			
			if (iconPool != null)
			{
				RemovePool(sCategory); 
			}

			SelectCategory(sNextCategory);
            Threading.WaitForPriority(DispatcherPriority.Background);
		}
		
		/// <summary>
		/// Needs a selected item. Folders go through RemoveSelectedFolder; a template is
		/// unselected, taken out of its pool and deleted through TemplateProperties, and the view
		/// is then refilled.
		/// </summary>
		private void RemoveSelectedIcon()
		{
			ExplorerItem ti = iconView.GetSelectedItem();
            Threading.WaitForPriority(DispatcherPriority.Background);
			if (ti.IsFolder)
			{	
				RemoveSelectedFolder(ti._sCategory);
			}
			else		
			{	
				iconView.UnSelectSelected();
				RemoveIconFromPool(ti);

                TemplateProperties.RemoveTemplate(ti.GetFileName(), _sSelectedCategory, ti._nID);
			}
			
			RefillIconView();
		}
        #endregion

        #region Context menu events
		private void ChangeNameCMClick(object sender, System.Windows.RoutedEventArgs e)
        {
            if (iconView.GetSelectedItem() != null)
            {
                MakeIconNameEditable();
            }
		}

		private void RemoveTemplateCMClick(object sender, System.Windows.RoutedEventArgs e)
		{
			OpenRemoveDlg();
		}

        #endregion

        #region handleIconSelectionChanged

		/// <summary>
		/// Folders always turn editing off; templates and a null item use bEdit.
		/// </summary>
		private void SetEditTemplateButtonStatus(ExplorerItem tIcon, bool bEdit)
        {
            if (tIcon != null)
            {
				if (!tIcon.IsFolder)
				{
					menuControl.SetEditTemplateButtonStatus(bEdit);
                }
				else
				{
					menuControl.SetEditTemplateButtonStatus(false);
				}
			}
			else		
			{	
				menuControl.SetEditTemplateButtonStatus(bEdit);
			}			
		}
		
		/// <summary>
		/// A click anywhere commits a pending name edit first. With no selection only the edit
		/// button is disabled; the remove button is turned off only when both the selection and the
		/// category are null.
		/// </summary>
		private void UserControl_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (_bChangeNameCalled)
			{
				ConfirmIconNameChange();
			}
			
			if (iconView.GetSelectedItem() == null && _sSelectedCategory != null)
			{
				menuControl.SetEditTemplateButtonStatus(false);
				return;
			}
			
			if(iconView.GetSelectedItem() != null)
			{
				menuControl.SetRemoveButtonStatus(true);
				if(!iconView.GetSelectedItem().IsFolder)
				{
					menuControl.SetEditTemplateButtonStatus(true);
				}
			}
			else
			{
				menuControl.SetRemoveButtonStatus(false);
			}
				
		}
	
		private void menuControl_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			ExplorerItem ti = iconView.GetSelectedItem();
			// Only enables buttons, for a selected template; it never disables them.
			if (ti != null&& !ti.IsFolder)
			{
				menuControl.SetEditTemplateButtonStatus(true);
			    menuControl.SetRemoveButtonStatus(true);
		    }
	    }
        #endregion	


		/// <summary>
		/// Properties open only for templates; a folder selection is ignored.
		/// </summary>
		private void PropertiesClick(object sender, System.Windows.RoutedEventArgs e)
		{
			// docs and emails
			if (!iconView.GetSelectedItem().IsFolder)
			{
				OpenPropertiesDlg();
			}
		}

		private void OpenPropertiesDlg()
		{
			var dlg = new PropertiesDlg(iconView.GetSelectedItem());
			dlg.ParentControl = this;
            dlg.Title = Nordalix.TemplateManager.Addin.Language.Bundle.GetString("TemplateControl.Properties");
			dlg.SetGroups();
			// ShowDialog returns a nullable bool, and changes are applied only when it is true.
			if (dlg.ShowDialog().Value)//In case of OK, update title and description
			{
				dlg.UpdateChanges();
			}
		}

		internal void SetTearOffMode(bool value)
		{
			menuControl.SetTearOffMode(value);
		}

		/// <summary>
		/// Acts only for the button named "FullScreenBtn". In the main instance the main view is
		/// hidden and the tear-off window shown modally; afterwards the pools, tree and view are
		/// rebuilt, since the other instance may have changed the templates. In the torn-off
		/// instance the click closes the form that hosts it.
		/// </summary>
		private void TearOffBtn_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			if (((Button)sender).Name != "FullScreenBtn")
			{
				return;
			}

			if (!_isTearedOff)
			{
				SetOpenedInAnotherWindow(true);
				OpenTearOffDlg();
				SetOpenedInAnotherWindow(false);
				SetTearOffMode(false);
				ConstructIconPools();
				treeView.LoadTemplatesInDataProver();
				RefillIconView();
			}
			else
			{
				// Finds the WinForms control behind this button's window handle, then its form,
				// and closes it.
				var win = System.Windows.Forms.Control.FromChildHandle(
					((HwndSource)(PresentationSource.FromVisual((Button)sender)))
					.Handle);

				win.FindForm().Close();
			}
		}

		/// <summary>
		/// Builds a second TemplateControl, which runs the full constructor and loads its own
		/// pools, and hosts it in a modal WinForms form. Window size and position are loaded before
		/// showing and saved after closing. The form and its icon are disposed once ShowDialog
		/// returns.
		/// </summary>
		public void OpenTearOffDlg()
		{
			System.Windows.Forms.Integration.ElementHost host = new System.Windows.Forms.Integration.ElementHost();

			host.Dock = System.Windows.Forms.DockStyle.Fill;
			host.Location = new System.Drawing.Point(0, 0);
			host.Name = "elementHost1";
			host.TabIndex = 0;
			host.Text = "elementHost1";
			
			var tc = new TemplateControl();
			tc.SetTearOffMode(true);
			tc.SetSearchBoxWidth(300);
			tc.SetInfoPanel(true);
			tc.SetIsTearedOff(true);

			tc.propertiesPanel.SetFolder(_sSelectedCategory);
			host.Child = tc;
			
			System.Windows.Forms.Form form = new System.Windows.Forms.Form();
			System.Drawing.Icon icon = IconHelper.GetIconFromStreamByPreference(
				Assembly.GetExecutingAssembly().GetManifestResourceStream("Nordalix.TemplateManager.Addin.MallC1.ico"), 32, 32, 32);
			form.Icon = icon;
			form.Text = Nordalix.TemplateManager.Addin.Language.Bundle.GetString("MainControl.AddinName");

			form.Controls.Add(host);
			// MinimumSize is larger than this size, so the form is enlarged to at least 530×400
			// before LoadWindowState reads its size.
			form.Size = new System.Drawing.Size(467, 391);
			form.MinimizeBox = false;
			form.MinimumSize = new System.Drawing.Size(530, 400);
			LoadWindowState(form);

			// SelectCategory clears the search box, so the search text is restored after it.
			tc.SelectCategory(_sSelectedCategory);
			tc.SetSearchString(_sSearchString);

			form.ShowDialog();
			tc.SetInfoPanel(false);
			SaveWindowState(form);
			form.Dispose();
			icon.Dispose();
		}
		
		internal void SetInfoPanel(bool visible)
		{
			if (visible)
			{
				infoPanel.Visibility = System.Windows.Visibility.Visible;
			}
			else
			{
				infoPanel.Visibility = System.Windows.Visibility.Collapsed;
			}
		}


		internal void SetSearchBoxWidth(int width)
		{
			menuControl.SetSearchBoxWidth(width);
		}


		void SetSearchString(string sSearchString)
		{
			_sSearchString = sSearchString;
			menuControl.SearchCtrl.SetSearchString(sSearchString);
		}

		/// <summary>
		/// Clears only the search box; _sSearchString changes here only through handlers of that
		/// box.
		/// </summary>
		void ClearSearchString()
		{
			menuControl.SearchCtrl.SetSearchString(string.Empty);
		}

		void SetOpenedInAnotherWindow(bool bOpenedInAnotherWindow)
		{
			if (bOpenedInAnotherWindow)
			{
				dockPanel_Main.Visibility = System.Windows.Visibility.Collapsed; //V.5 6052
				grid_OpenedInAnotherWindow.Visibility = System.Windows.Visibility.Visible;
			}
			else
			{
                dockPanel_Main.Visibility = System.Windows.Visibility.Visible; //V.5 6052
                grid_OpenedInAnotherWindow.Visibility = System.Windows.Visibility.Collapsed;
			}
		}

		/// <summary>
		/// The current bounds are saved even when the form is maximized, together with a flag for
		/// that state.
		/// </summary>
		internal static void SaveWindowState(System.Windows.Forms.Form form)
		{
			var rect = new System.Windows.Rect(form.Left, form.Top, form.Size.Width, form.Size.Height);
			bool bMaximized = System.Windows.Forms.FormWindowState.Maximized == form.WindowState;
			TemplateProperties.SaveSettingWindowState(rect, bMaximized);
		}

		/// <summary>
		/// The saved size is never smaller than the form's current size, and the position is
		/// clamped to zero or more. For example, saved (-20, 50, 400, 300) on a 530×400 form gives
		/// 530×400 at left 0, top 50.
		/// </summary>
		internal static void LoadWindowState(System.Windows.Forms.Form form)
		{
			System.Windows.Rect rect = TemplateProperties.GetSettingWindowRect();

			form.Size = new System.Drawing.Size((int)Math.Max(rect.Width, form.Size.Width), (int)Math.Max(rect.Height, form.Size.Height));
			form.Left = (int)Math.Max(rect.X, 0);
			form.Top = (int)Math.Max(rect.Y, 0);

			if (TemplateProperties.GetSettingIsMaximized())
			{
				form.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			}
		}

		private void CopyTemplate()
		{
			// Folders are never stored here, so only templates can be pasted.
			ExplorerItem ti = iconView.GetSelectedItem();
			if (ti != null && !ti.IsFolder)
			{
				_tiCopiedIcon = ti;
			}
		}

		/// <summary>
		/// Pastes into the selected category, or into the document top node when none is selected,
		/// and only under the same top node as the copied item. The context menu is hidden first.
		/// </summary>
		private void PasteTemplate()
		{
			if (_tiCopiedIcon != null)
			{
				string tmpcategory = TemplateProperties.docTopNodeName;
				if (_sSelectedCategory != null)
				{
					tmpcategory = _sSelectedCategory;
				}
				cm.Visibility = System.Windows.Visibility.Hidden;

				if (TemplateProperties.CheckIfSameTopnode(tmpcategory, _tiCopiedIcon._sCategory))//den ska bara klistras in i red mot node
				{
					string sNewFolder = "";
					if (_tiCopiedIcon.IsFolder)
					{
						sNewFolder = TemplateProperties.PasteTemplateFolder(_tiCopiedIcon._sCategory, tmpcategory, _tiCopiedIcon._sFileName);
						iconView.AddDummyFolder(sNewFolder);
						treeView.AddNodeVisual(tmpcategory, sNewFolder);
					}
					else
					{
						ExplorerItem tiNew = TemplateProperties.PasteTemplateFile(_tiCopiedIcon, _tiCopiedIcon._nID, tmpcategory, _tiCopiedIcon._sFileName );
						AddToIconPool(tmpcategory, tiNew);
						iconView.AddIcon(tiNew);
						// The new item is selected and scrolled into view only when it was pasted
						// into the category being shown.
						if (tmpcategory == _sSelectedCategory)
						{
                            iconView.SelectIcon(tiNew);
							iconView.ScrollToBottom();
						}
					}
					Threading.WaitForPriority(DispatcherPriority.Background);
				}
			}
		}

		private void CopyTemplateClick(object sender, System.Windows.RoutedEventArgs e)
		{
			CopyTemplate();
		}

		private void PasteTemplateClick(object sender, System.Windows.RoutedEventArgs e)
		{
			PasteTemplate();
		}

        #region Ruta för högerklickaknappar
		
		/// <summary>
		/// Shows the menu by default but hides it completely for system folders. Folders lose Copy
		/// and Properties, and Paste is enabled only when something has been copied.
		/// </summary>
		private void cm_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            cm.Visibility = System.Windows.Visibility.Visible;
            ExplorerItem ti = iconView.GetSelectedItem();
            if (ti != null)
            {
			    if (ti.IsFolder)
			    {
				    if (ti.IsSystemFolder())
				    {
                        cm.Visibility = System.Windows.Visibility.Hidden;
				    }
				    CopyMenuItem.Visibility = System.Windows.Visibility.Collapsed;
				    PropSeparator.Visibility = System.Windows.Visibility.Collapsed;
				    PropMenuItem.Visibility = System.Windows.Visibility.Collapsed;				
			    }
			    else
			    {
					CopyMenuItem.Visibility = System.Windows.Visibility.Visible;
					PropSeparator.Visibility = System.Windows.Visibility.Visible;
					PropMenuItem.Visibility = System.Windows.Visibility.Visible;
				}
            }

			bool hasCopiedItem = _tiCopiedIcon != null;
			PasteMenuItem.IsEnabled = hasCopiedItem;

			bool hasSelectedItem = ti != null;
			PropMenuItem.IsEnabled = hasSelectedItem;
        }
        #endregion

        #region Menykontroller

		/// <summary>
		/// Adds one menu entry per supported type, using its key as the header and its value as a
		/// relative image URI. The header is later mapped to an extension by
		/// GetAssociatedExtention. An import entry follows after a separator.
		/// </summary>
		private void AddSupportedTypesToMenu()
		{
			var contextMenuTypes = menuControl.GetSupportedTypes();
			foreach (var name in contextMenuTypes.Keys)
			{
				var type = new System.Windows.Controls.MenuItem();
				type.Header = name;

				var icon = new System.Windows.Controls.Image();
				var typeImage = new BitmapImage();
				typeImage.BeginInit();
				typeImage.UriSource = new Uri(contextMenuTypes[name], UriKind.Relative);
				typeImage.EndInit();
				icon.Source = typeImage;
				icon.MaxWidth = 25;
				type.Icon = icon;

				type.Click += NewTemplateClicked;
				menuControl.AddType(type);
			}

            menuControl.AddSeparator();

            var importFile = new System.Windows.Controls.MenuItem();
			importFile.Header = Nordalix.TemplateManager.Addin.Language.Bundle.GetString("MenuControl.Menu_Import");
			var imageIcon = new System.Windows.Controls.Image();
			var imgHardDrive = new BitmapImage();
			imgHardDrive.BeginInit();

			imgHardDrive.UriSource = IconStore.GetHardDriveIconUri();
			imgHardDrive.EndInit();
			imageIcon.Source = imgHardDrive;
			imageIcon.MaxWidth = 22;
			imageIcon.Opacity = 0.7;
			importFile.Icon = imageIcon;
			importFile.Click += NewTemplateImportClicked;
			menuControl.AddType(importFile);
		}

		/// <summary>
		/// Creates an empty template in the selected category, named with the current local time,
		/// then selects the category and the new icon.
		/// </summary>
		private void NewTemplateClicked(object sender, System.Windows.RoutedEventArgs e)
		{
            LimeInterop.SetWaitCursor();

			System.Windows.Controls.MenuItem mi = sender as System.Windows.Controls.MenuItem;
			string sName = "New_untitled_template_" + DateTime.Now.ToString("yyyy-MM-dd_HH.mm.ss"); //sName står för filnamn
			string sExtension = GetAssociatedExtention((string)mi.Header);		
			// PDF maps to "NotSupported", so it only shows a message.
			if (!sExtension.Equals("NotSupported"))
			{
				ExplorerItem ti = TemplateProperties.AddTemplate(sName, sExtension, _sSelectedCategory, null, null);

				// Log create anonymous actions
				StatsWrapper.LogCreateFileOfType(sExtension);

				if (ti != null)//Om templaten inte lades till undvik exceptions nedanför
				{
					AddToIconPool(_sSelectedCategory, ti);
					// Refills the view before looking up the new icon by name, so it can be
					// selected.
					SelectCategory(_sSelectedCategory);	
					
					treeView.SetGreyBackground(); 	
					SelectInIconView(ti._sFileName, _sSelectedCategory);
					iconView.ScrollToBottom();
				}
			}
			else
			{				
				LimeMessageBox.Show(
					Nordalix.TemplateManager.Addin.Language.Bundle.GetString("TemplateControl.ImportTypeNotSupported"),
					Nordalix.TemplateManager.Addin.Language.Bundle.GetString("TemplateControl.Information"),
					System.Windows.MessageBoxButton.OK,
					System.Windows.MessageBoxImage.Asterisk);
			}

            LimeInterop.SetDefaultCursor();
		}

		/// <summary>
		/// The chosen file is checked against the selected category before it is imported.
		/// </summary>
		private void NewTemplateImportClicked(object sender, System.Windows.RoutedEventArgs e)
		{
			string sFullFilePath = "";
			
            System.Windows.Forms.OpenFileDialog Dialog = new System.Windows.Forms.OpenFileDialog();
			if (Dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)//Metoden returnerar som standard en med OK initierad DialogResult
			{
				sFullFilePath = Dialog.FileName;
                if (IsCorrectExternalFileDrop(sFullFilePath))
                {
				    ImportFile(sFullFilePath);
                }
                else
                {
					LimeMessageBox.Show(
						Nordalix.TemplateManager.Addin.Language.Bundle.GetString("TemplateControl.ImportTypeNotSupported"),
						Nordalix.TemplateManager.Addin.Language.Bundle.GetString("MainControl.AddinName"),
						System.Windows.MessageBoxButton.OK,
						System.Windows.MessageBoxImage.Asterisk);
                }
			}	
		}

		#region Menyhjälpfunktioner
		/// <summary>
		/// E.g. "c:\\t\\report.docx" gives "docx"; a name without an extension gives an empty
		/// string.
		/// </summary>
		private static string GetExtensionWithoutPeriod(string sFileName)
		{
			string extension = Path.GetExtension(sFileName);

            return extension?.TrimStart('.'); //tar bort punkten
        }

		/// <summary>
		/// Headers that match no type return an empty string.
		/// </summary>
		private string GetAssociatedExtention(string type)
		{
			string returnString = "";

			if (type.Equals(MenuControl.sWord))
			{
				returnString = "docx";
			}
			else if (type.Equals(MenuControl.sExcel))
			{
				returnString = "xlsx";
			}
			else if (type.Equals(MenuControl.sPPT))
			{
				returnString = "pptx";
			}
			else if (type.Equals(MenuControl.sEmail))
			{
				returnString = "msg";
			}
			else if (type.Equals(MenuControl.sPDF))
			{
				returnString = "NotSupported";
			}

			return returnString;
		}

		/// <summary>
		/// Compared without regard to case and after removing leading dots, so ".DOCX" matches
		/// "docx". A null extension matches nothing.
		/// </summary>
		public static bool IsExtensionSupported(string extension)
		{
            return TemplateProperties.GetSupportedFileTypes()
                .Exists(ext => ext.Equals(extension?.TrimStart('.'), StringComparison.OrdinalIgnoreCase));
        }

		/// <summary>
		/// Looks for the folder item in the parent's pool, e.g. "Docs/A" is searched for in "Docs"
		/// and a path without '/' in the pool "". A missing pool or item changes nothing.
		/// </summary>
		internal void ChangeIconOnFolder(string path, System.Windows.Media.ImageSource largeIcon)
		{
            string sParentPool = "";
            if (path.Contains('/'))
			{
				sParentPool = path.Substring(0, path.LastIndexOf('/'));
			}
			IconPool iconPool = GetPool(sParentPool);

			if (iconPool != null)
			{
				ExplorerItem ti = iconPool.GetFolder(path);
				if (ti != null && ti.IsFolder)
				{
					ti.SetIcon(largeIcon);
				}
			}
		}

		/// <summary>
		/// Does nothing when the pool or the named icon is missing.
		/// </summary>
		public void SelectInIconView(string iconName, string sCategory)
		{
			IconPool ip = GetPool(sCategory);
			if (ip?.GetIcon(iconName) != null)
			{
				iconView.SelectIcon(ip.GetIcon(iconName));

				if (_isTearedOff)
				{
					propertiesPanel.SetExplorerItem(ip.GetIcon(iconName));
				}
			}
		}

		public bool IsTearedOff()
		{
			return _isTearedOff;
		}

		public void SetIsTearedOff(bool isTearedOff)
		{
			_isTearedOff = isTearedOff;
		}

        #endregion
		/// <summary>
		/// A file is accepted only with a supported, non-blank extension, and only when it is an
		/// e-mail type exactly when the target category is under the e-mail top node. The target
		/// defaults to the selected category.
		/// </summary>
		public bool IsCorrectExternalFileDrop(string file, string targetCategory = null)
		{
			string fileExtension = TemplateProperties.GetExtensionFromFileName(file);

			if (targetCategory == null)
			{
				targetCategory = _sSelectedCategory;
			}

            if (string.IsNullOrWhiteSpace(fileExtension))
            {
                return false;
            }

            if (!IsExtensionSupported(fileExtension))
			{
				return false;	//context menu type är ej support
			}
 
			bool isEmailFile = TemplateProperties.GetTemplateTypeFromExtension(fileExtension) == TemplateProperties.TemplateTypeEnum.Email;
			bool isInEmailCategory = TemplateProperties.GetTopNodeFromPath(targetCategory) == TemplateProperties.emailTopNodeName;

			return ((isInEmailCategory && isEmailFile) || (!isInEmailCategory && !isEmailFile));
		}

		/// <summary>
		/// Checks the extension again, reads the whole file and adds it under a name that is unique
		/// among the category's templates. Only IOException is caught while reading; any other
		/// exception goes to the caller. On success the category is shown with the new icon
		/// selected.
		/// </summary>
		public void ImportFile(string sFullFilePath, string category = null)
		{
			if (category == null)
			{
				category = _sSelectedCategory;
			}

			if (!IsExtensionSupported(GetExtensionWithoutPeriod(sFullFilePath)))
			{
				LimeMessageBox.Show(
					Nordalix.TemplateManager.Addin.Language.Bundle.GetString("TemplateControl.ImportTypeNotSupported") + "\n\n" + sFullFilePath,
					Nordalix.TemplateManager.Addin.Language.Bundle.GetString("MainControl.AddinName"),
					System.Windows.MessageBoxButton.OK,
					 System.Windows.MessageBoxImage.Asterisk);
				return;
			}

			byte[] arrFile = null;
			try
			{
				arrFile = System.IO.File.ReadAllBytes(sFullFilePath);
			}
			catch (System.IO.IOException e)
			{
				LimeMessageBox.Show(
					Nordalix.TemplateManager.Addin.Language.Bundle.GetString("TemplateControl.CannotReadFile") + "\n\n" + e.ToString(),
					Nordalix.TemplateManager.Addin.Language.Bundle.GetString("MainControl.AddinName"),
					System.Windows.MessageBoxButton.OK,
					System.Windows.MessageBoxImage.Asterisk);
                return;
			}

			string sName = System.IO.Path.GetFileNameWithoutExtension(sFullFilePath); //sName står för filnamn
			string sExtension = GetExtensionWithoutPeriod(sFullFilePath);

			// Chech for duplicates, and add to selected category regardless of name
			sName = TemplateProperties.GetNewUniqueName(
				TemplateProperties.GetFilesInCategory(category).Select(f => f.Name),
				sName
			);

			ExplorerItem ti = TemplateProperties.AddTemplate(sName, sExtension, category, null, arrFile);
					
			if (ti != null)//Om mallen inte lades till undvik exception nedanför
			{
				AddToIconPool(category, ti);
				
				SelectCategory(category);				

				iconView.SelectIcon(ti);
				iconView.ScrollToBottom();
			}
		}


		public static bool IsNotValid(string sToValidate)
		{
			// True if any single character of _sIllegalChars occurs in the text, or a backslash
			// does, e.g. "a/b" is not valid.
			return _sIllegalChars.ToList().Select(c => sToValidate.Contains(c)).Any(b => b) 
				|| sToValidate.Contains("\\");
		}

		public static void ShowRecoveryDlg()
		{
			RestoreDlg dlg = new RestoreDlg();
			// The dialog is shown only when there is something to restore.
			if (!dlg.IsEmpty())
			{
				dlg.Title = Nordalix.TemplateManager.Addin.Language.Bundle.GetString("RestoreDlg.Headline");
				dlg.ShowDialog();
			}
		}

		internal void ShowSavingSign(bool show = true)
		{
			if (show)
			{
				grid_SavingSign.Visibility = System.Windows.Visibility.Visible;
			}
			else
			{
				grid_SavingSign.Visibility = System.Windows.Visibility.Collapsed;
			}

			// Forces a layout pass at once, so the sign's new visibility is applied before this
			// returns.
			UpdateLayout();
		}

        #endregion
    }
}
