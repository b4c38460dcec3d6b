/*
 * Lays out a scrollable explorer pane by stacking rows of ExplorerItem icons, separators and info
 * labels inside one grid. Each new child is placed by a top margin and a Z-index taken from two
 * running counters. AddIcon fills the last WrapPanel row or starts a new one, while the separator
 * and info bar methods always append a new child and advance the same counters. Clear empties
 * everything and resets both counters, so a refill starts again at the top. The selection is kept
 * in one field, and lookups walk the rows in grid order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Nordalix.TemplateManager.Addin
{
    /// <summary>
    /// Interaction logic for FolderView
    /// </summary>
    public partial class ExplorerView : ScrollViewer
    {
        /// <summary>
        /// Fixed height step for every icon row, also used as the item height when scrolling to an
        /// item that has not been rendered yet.
        /// </summary>
        public int _ICONHEIGHT = 81;
        /// <summary>
        /// The single highlighted item, or null; SelectIcon and UnSelectSelected keep it in step
        /// with the items' own selected state.
        /// </summary>
        private ExplorerItem selectedItem;

        #region Private fields
        /// <summary>
        /// Starts at 0 and drops by one per row or separator, so each earlier child gets a higher
        /// Z-index than the children placed below it.
        /// </summary>
        private int _iNextZValue = 0;
        /// <summary>
        /// Top margin for the next row, separator or info bar; all children share the grid cell and
        /// are stacked only by this offset.
        /// </summary>
        private int _iNextTopValue = 0;
        #endregion

        #region Constructors

        public ExplorerView()
        {
            InitializeComponent();
            selectedItem = null;
        }
        #endregion
        internal void AddIcon(ExplorerItem item)
        {
            List<WrapPanel> wpanels = grid.Children.OfType<WrapPanel>().ToList();
            WrapPanel browseRow;
            // A new row starts when there is none yet, when the grid width fits no more than the
            // current row plus one item, or when the last grid child is a separator or label. With
            // ActualWidth 400 and item Width 100 the ratio is 4, so a row already holding 3 items
            // gets a new row after it. Before layout ActualWidth is 0, so every item starts its
            // own row.
            if (wpanels.Count() == 0 ||
               (grid.ActualWidth / item.Width) <= (wpanels[wpanels.Count - 1].Children.Count + 1) ||
                grid.Children[grid.Children.Count - 1].GetType() != new WrapPanel().GetType())
            {
                browseRow = new WrapPanel();
                grid.Children.Add(browseRow);
                SetZTopPosition(browseRow);
            }
            else
            {
                browseRow = wpanels[wpanels.Count - 1];
            }
            browseRow.Children.Add(item);
        }

        public void AddDummyFolder(string sCategory)
        {
            string sName = sCategory;
            // Only the last path segment is shown, e.g. "Konsult/Licens" gives "Licens", while the
            // full category is still passed to the item.
            if (sCategory.Contains('/'))
            {
                string[] ssparts = sCategory.Split('/');
                sName = ssparts[ssparts.Length - 1];
            }
            ExplorerItem itemDummy = new ExplorerItem(sName, "", "", "", "", "", "", "", sCategory, "", true, -1);
            AddIcon(itemDummy);
        }

        internal void AddSeparator(string sTitle, System.Windows.Media.ImageSource imageSource)
        {
            FolderSeparator sep = new FolderSeparator(sTitle, imageSource);
            grid.Children.Add(sep);
            SetZTopPosition(sep);
            // Set once from the grid's current width, so a later resize of the grid does not
            // change the separator's width.
            sep.Width = Math.Max(sep.Width, this.grid.ActualWidth);
            sep.SetSepLineWidht();
        }

        internal FolderSeparator AddSeparator(string sTitle, string sCount, System.Windows.Media.ImageSource imageSource)
        {
            FolderSeparator sep = new FolderSeparator(sTitle, sCount, imageSource);
            this.grid.Children.Add(sep);
            this.SetZTopPosition(sep);
            sep.Width = Math.Max(sep.Width, grid.ActualWidth);
            sep.SetSepLineWidht();
            return sep;
        }
        /// <summary>
        /// Works like the titled separator overload, but passes the search text and the small
        /// search icon to the separator.
        /// </summary>
        internal FolderSeparator AddSearchSeparator(string sTitle, string sCount, string sSearchString)
        {
            FolderSeparator sep = new FolderSeparator(sTitle, sCount, sSearchString, IconStore.GetSearchSmall());
            this.grid.Children.Add(sep);
            this.SetZTopPosition(sep);
            sep.Width = Math.Max(sep.Width, grid.ActualWidth);
            sep.SetSepLineWidht();
            return sep;
        }

        private void SetZTopPosition(WrapPanel wpBrowseRow)
        {
           Panel.SetZIndex(wpBrowseRow, _iNextZValue);
            // Rows always advance by _ICONHEIGHT, whatever the actual height of their icons.
            wpBrowseRow.Margin = new Thickness(0.0, _iNextTopValue, 0.0, 0.0);
            _iNextTopValue += this._ICONHEIGHT;
            _iNextZValue--;
        }

        private void SetZTopPosition(FolderSeparator fs)
        {
            Panel.SetZIndex(fs, _iNextZValue);
            fs.Margin = new Thickness(0.0, _iNextTopValue, 0.0, 0.0);
            // The separator's fixed Height (FolderSeparator.xaml) is cast to int before it is
            // added, so a fractional height would be truncated.
            _iNextTopValue += (int)fs.Height;
            _iNextZValue--;
        }

        internal void Clear()
        {
            // Items are first removed from their rows so they are no longer children of a panel
            // and can be added to another one; then the grid is emptied and both counters are
            // reset.
            foreach (WrapPanel wPanel in this.grid.Children.OfType<WrapPanel>().ToList())
            {
                wPanel.Children.Clear();
            }
            grid.Children.Clear();
            _iNextZValue = 0;
            _iNextTopValue = 0;
        }

        internal IEnumerable<ExplorerItem> GetAllItems()
        {
            List<ExplorerItem> items = new List<ExplorerItem>();
            // Collects items row by row in grid order; separators and info labels are skipped
            // because only WrapPanel children are searched.
            foreach (WrapPanel wPanel in this.grid.Children.OfType<WrapPanel>().ToList())
            {
                foreach (ExplorerItem item in wPanel.Children.OfType<ExplorerItem>())
                {
                    items.Add(item);
                }
            }
            return items;
        }

        public void SelectIcon(ExplorerItem icon)
        {
            if (selectedItem != null)
                this.selectedItem.Unselect();
            // The previous item is unselected first, so at most one item is highlighted; selecting
            // the same item again leaves it selected.
            icon.Select();
            this.selectedItem = icon;
            ScrollToShow(icon);
        }

        public void ScrollToShowSelectedIcon()
        {
            ScrollToShow(selectedItem);
        }

        public void ScrollToShow(ExplorerItem icon)
        {
            if (icon != null)
            {
                System.Windows.Media.GeneralTransform trans;
                try
                {
                    // TransformToVisual throws InvalidOperationException when the item is not in
                    // this view's visual tree, e.g. after Clear; in that case nothing is scrolled.
                    trans = icon.TransformToVisual(this);
                }
                catch (InvalidOperationException)
                {
                    return;
                }
                System.Windows.Rect box;
                // A zero render height means the item has not been laid out yet, so a box of the
                // item's Width and _ICONHEIGHT at its origin is used instead.
                if (0.0 != icon.RenderSize.Height)
                {
                    box = trans.TransformBounds(new Rect(new Point(icon.Margin.Left, icon.Margin.Top), icon.RenderSize));
                }
                else
                {
                    box = trans.TransformBounds(new Rect(new Point(0.0, 0.0), new Point(icon.Width, (double)this._ICONHEIGHT)));
                }
                // The offset puts the item's bottom at the viewport's bottom: with VerticalOffset
                // 100, box.Bottom 350 and ViewportHeight 300 it scrolls to 150. It is applied only
                // when the item extends below or above the viewport.
                double offset = this.VerticalOffset + (box.Bottom - this.ViewportHeight);
                if (((box.Top + box.Height) > this.ViewportHeight) || (box.Top < 0.0))
                {
                    this.ScrollToVerticalOffset(offset);
                }
            }
        }

        /// <summary>
        /// Rebuilds the full item list on every call.
        /// </summary>
        internal int Count()
        {
            return GetAllItems().Count();
        }
        public ExplorerItem GetExplorerItem(string sFileName, string sFileExtension)
        {
            foreach (ExplorerItem item in GetAllItems())
            {
                // Returns the first item whose name and extension both match by ordinal,
                // case-sensitive comparison, or null when none matches.
                if (sFileName == item._sFileName
                    && sFileExtension == item._sFileExtension)
                    return item;
            }
            return null;
        }

        public ExplorerItem GetExplorerItemAt(System.Windows.Point point)
        {
            // The point is in this view's coordinates. The hit is usually an inner element of an
            // item, so the loop climbs visual parents until it reaches an ExplorerItem, and
            // returns null if nothing was hit or no item encloses the hit.
            System.Windows.Media.HitTestResult hitTestResult = System.Windows.Media.VisualTreeHelper.HitTest(this, point);
            System.Windows.DependencyObject visualHit = hitTestResult?.VisualHit;
            ExplorerItem itemFound = visualHit as ExplorerItem;
            while (visualHit != null)
            {
                if (itemFound != null)
                {
                    return itemFound;
                }
                visualHit = System.Windows.Media.VisualTreeHelper.GetParent(visualHit);
                itemFound = visualHit as ExplorerItem;
            }
            return null;
        }

        public ExplorerItem GetSelectedItem() { return selectedItem; }

        public void UnSelectSelected()
        {
            // Does nothing when no item is selected.
            if (selectedItem == null)
                return;          
            selectedItem.Unselect();
            selectedItem = null;
        }

        internal void AddInfoBar(string sInfo)
        {
            // An empty text adds nothing and leaves the top offset unchanged.
            if (sInfo.Length == 0)
                return;
            Label lblInfo = new Label();
            lblInfo.VerticalAlignment = VerticalAlignment.Top;
            lblInfo.HorizontalAlignment = HorizontalAlignment.Left;
            lblInfo.Height = 24.0;
            // The label is indented 38 units and advances the top offset by its 24-unit height. It
            // gets no Z-index, and because it becomes the last grid child, the next AddIcon starts
            // a new row.
            lblInfo.Margin = new Thickness(38.0, _iNextTopValue, 0.0, 0.0);
            _iNextTopValue += (int)lblInfo.Height;
            lblInfo.Foreground = System.Windows.Media.Brushes.DarkBlue;
            lblInfo.Background = System.Windows.Media.Brushes.LemonChiffon;
            lblInfo.Content = sInfo;
            grid.Children.Add(lblInfo);
        }
    }
}
