/*
 * Holds the ExplorerItem entries of one category, both templates and folder items, and serves them
 * as a data source through enumeration. Items are looked up by file name, ID or category, filtered
 * by a multi-word search, and sorted with folders first. ChangeNameAndCategory renames the pool
 * and rewrites every item's category to match. The two dummy-folder queries pick folder entries
 * either by an ID of -1 or by having no template files in TemplateProperties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Nordalix.TemplateManager.Addin
{

    /// <summary>
    /// A container for icons
    ///  Designed to be used as Explorerview datasource
    /// </summary>
    internal class IconPool : IEnumerable<ExplorerItem>
    {
        /// <summary>
        /// Backing list for every query; GetIcons hands out this same list, so changes made through
        /// it change the pool.
        /// </summary>
        readonly List<ExplorerItem> _mExplorerItems;
        public string _sName { get; set; }

        public IconPool(string name)
        {
            _mExplorerItems = new List<ExplorerItem>();
            _sName = name;
        }

        /// <summary>
        /// Get all icons in the pool
        /// </summary>
        /// <returns></returns>
        public List<ExplorerItem> GetIcons()
        {
            return _mExplorerItems;
        }

        /// <summary>
        /// Culture-sensitive, case-sensitive match on _sFileName; returns the first match, or null
        /// when nothing matches.
        /// </summary>
        public ExplorerItem GetIcon(string sName)
        {
            return _mExplorerItems.Find(
                    delegate (ExplorerItem item)
                    {
                        return item._sFileName.Equals(sName, StringComparison.CurrentCulture);
                    });
        }

        public ExplorerItem GetIcon(int nID)
        {
            return _mExplorerItems.Find(
                    delegate (ExplorerItem item)
                    {
                        return item._nID == nID;
                    });
        }

        public bool RemoveItem(ExplorerItem item)
        {
            return _mExplorerItems.Remove(item);
        }

        public void Add(ExplorerItem item)
        {
            _mExplorerItems.Add(item);
        }

        /// <summary>
        /// Returns the dummy folders that match the category
        /// </summary>
        /// <param name="sCategory">the category, complete category including parents with help of '/'</param>
        /// <returns>A list of the matching dummy folders</returns>
        public List<ExplorerItem> GetDummyFolders(string sCategory) // OperationsOnly Methods
        {
            // Runs the word search on the category text first, then keeps only the matches whose
            // ID is -1.
            List<ExplorerItem> result = Find(sCategory);
            List<ExplorerItem> returnValue = new List<ExplorerItem>();
            foreach (ExplorerItem newFolder in result)
            {
                if (newFolder._nID == -1)
                {
                    returnValue.Add(newFolder);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// An item is kept only if every space-separated word, lowercased, occurs in its
        /// GetSearchString() text; "sales offer" splits into "sales" and "offer", and both must
        /// occur. An empty string or doubled spaces give an empty part, which String.Contains
        /// matches everywhere, so an empty search returns every item.
        /// </summary>
        public List<ExplorerItem> Find(string sSearchString)
        {
            return (
                from ExplorerItem item in _mExplorerItems
                select new // create the following dummy items 
                {
                    item,
                    parts = sSearchString.Split(' ')
                } // search string, seperated by whitespace
                into a
                where a.parts.All(
                    delegate (string part)
                    {
                        return a.item.GetSearchString().Contains(part.ToLower());
                    })
                select a.item
                ).ToList();
        }

        internal int Count { get { return _mExplorerItems.Count; } }

        /// <summary>
        /// Folders sort before templates, and names within each group compare with
        /// culture-sensitive String.Compare, so a folder "Z" still comes before a template "A".
        /// </summary>
        internal void SortAlphabetically()
        {
            _mExplorerItems.Sort(delegate (ExplorerItem itemA, ExplorerItem itemB)
            {
                if (itemA.IsFolder && !itemB.IsFolder) return -1;
                if (!itemA.IsFolder && itemB.IsFolder) return 1;

                return String.Compare(itemA._sFileName, itemB._sFileName);
            });
        }

        /// <summary>
        /// Example: with sNewCategory "Sales/Offers", a template gets "Sales/Offers" and a folder
        /// item named "Old" gets "Sales/Offers/Old".
        /// </summary>
        internal void ChangeNameAndCategory(string sNewCategory)  // OperationsOnly Methods
        {
            _sName = sNewCategory;
            // Every template moves to the new category; a folder item keeps its own path, now
            // below the new category.
            _mExplorerItems.ForEach(item => item._sCategory = item.IsFolder ? sNewCategory + "/" + item._sFileName : sNewCategory);
        }

        /// <summary>
        /// Only folder items are considered; returns the first whose category equals sCategory
        /// exactly, or null.
        /// </summary>
        public ExplorerItem GetFolder(string sCategory)
        {
            return _mExplorerItems.Find((ExplorerItem item) =>
            {
                return (item.IsFolder) ? item._sCategory == sCategory : false;
            });
        }

        /// <summary>
        /// Removes only the first matching folder, and does nothing when none matches.
        /// </summary>
        public void RemoveFolder(string sCategory)
        {
            ExplorerItem curFolder = _mExplorerItems.Find((ExplorerItem item) =>
            {
                return (item.IsFolder) ? item._sCategory == sCategory : false;
            });
            if (curFolder != null)
            {
                RemoveItem(curFolder);
            }
        }

        internal bool HasSubFolders() // OperationsOnly Methods
        {
            return _mExplorerItems.Exists((ExplorerItem item) => item.IsFolder);
        }

        /// <summary>
        /// Drops every template and keeps the folder items.
        /// </summary>
        public void ClearIconsFromPool()
        {
            _mExplorerItems.RemoveAll(item => !item.IsFolder);
        }

        /// <summary>
        /// A folder counts as a dummy folder when TemplateProperties.GetTemplateFiles returns null
        /// or an empty set for its file name, which means one lookup per folder.
        /// </summary>
        public List<ExplorerItem> GetDummyFolders()
        {
            return _mExplorerItems.FindAll(
                (ExplorerItem item) =>
                {
                    if (item.IsFolder)
                    {
                        var templateFiles = TemplateProperties.GetTemplateFiles(item._sFileName);
                        if (templateFiles == null || !templateFiles.Any())
                        {
                            return true;
                        }
                    }
                    return false;
                });
        }

        // implementations of the iterator function
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Enumerates the backing list directly, so the pool must not be changed during a foreach
        /// over it.
        /// </summary>
        public IEnumerator<ExplorerItem> GetEnumerator()
            => _mExplorerItems.GetEnumerator();
    }
}
