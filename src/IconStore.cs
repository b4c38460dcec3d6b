/*
 * Keeps WPF icons in two static dictionaries, small and large, indexed by string keys. Callers
 * register icons with AddIcon or AddTableIcon, and GetSmall and GetLarge return null for unknown
 * keys. The category lookups give the email top node its own fixed icon and fall back to a folder
 * icon when nothing is registered. Fixed icons are built as a new BitmapImage on every call from a
 * relative URI that appends a file name to IconPath. The search icon is decoded from a frame of an
 * icon file and falls back to a default file image when decoding fails.
 */
using System;
using System.IO;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Forms;

namespace Nordalix.TemplateManager.Addin {
    internal static class IconStore {

        /// <summary>
        /// Every fixed icon URI is this prefix plus a file name, for example "docTopNode24.png"
        /// becomes the prefix followed by that name.
        /// </summary>
        public static string IconPath {
            get {
                return "/TemplateManager;component/IconUtils/res/";
            }
        }

        /// <summary>
        /// Keys are compared with the default string comparer, so they are case-sensitive.
        /// </summary>
        private static Dictionary<string, ImageSource> smallIcons = new Dictionary<string, ImageSource>();
        private static Dictionary<string, ImageSource> largeIcons = new Dictionary<string, ImageSource>();


        /// <summary>
        /// A missing size is filled with the Lime table default, so a table key always gets both a
        /// small and a large icon.
        /// </summary>
        public static void AddTableIcon(string sPath, ImageSource small, ImageSource large) {
            if (small == null) {
                small = GetDefaultLimeTableSmall();
            }
            if (large == null) {
                large = GetDefaultLimeTableLarge();
            }
            AddIcon(sPath, small, large);
        }

        /// <summary>
        /// A null size leaves that size's existing entry untouched. A non-null size replaces any
        /// earlier icon, and the remove-then-add order avoids the exception a duplicate Add would
        /// throw. A null key throws only when at least one icon is non-null.
        /// </summary>
        public static void AddIcon(string key, ImageSource small, ImageSource large) {
            ImageSource old = null;
            if (small != null) {
                if (smallIcons.TryGetValue(key, out old)) {
                    smallIcons.Remove(key);
                }
                smallIcons.Add(key, small);
            }
            if (large != null) {
                if (largeIcons.TryGetValue(key, out old)) {
                    largeIcons.Remove(key);
                }
                largeIcons.Add(key, large);
            }
        }
        
        public static ImageSource GetCategoryIconSmall(string sPath)
        {
            ImageSource icon = null;
            // A path equal to the email top node name always gets the mail icon, even if an icon
            // was registered under that key. A null path throws here.
            if (sPath.CompareTo(TemplateProperties.emailTopNodeName) == 0)
            {
                icon = GetMailTopNodeSmall();
            }
            else
            {
                icon = GetSmall(sPath);
            }

            // Reached only when nothing is registered for the key, because the mail icon is never
            // null.
            if (icon == null)
            {
                icon = GetFolderSmall();
            }
            return icon;
        }

        public static ImageSource GetCategoryIconLarge(string sPath) {
            ImageSource icon = null;
            if (sPath.CompareTo(TemplateProperties.emailTopNodeName) == 0) {
                icon = GetMailTopNodeLarge();
            }
            else {
                icon = GetLarge(sPath);
            }
            if (icon == null) {
                icon = GetFolderLarge();
            }
            return icon;
        }

        /// <summary>
        /// Returns null rather than throwing for an unknown key, which lets the category lookups
        /// fall back.
        /// </summary>
        public static ImageSource GetSmall(string key) {
            ImageSource icon = null;
            smallIcons.TryGetValue(key, out icon);
            return icon;
        }

        public static ImageSource GetLarge(string key) {
            ImageSource icon = null;
            largeIcons.TryGetValue(key, out icon);
            return icon;
        }

        /// <summary>
        /// A new image is created on every call and nothing is cached.
        /// </summary>
        public static ImageSource GetDocTopNodeSmall() {
            return new BitmapImage(new Uri(IconPath + "docTopNode24.png", UriKind.Relative));
        }
        public static ImageSource GetDocTopNodeLarge() {
            return new BitmapImage(new Uri(IconPath + "docTopNode64.png", UriKind.Relative));
        }

        public static ImageSource GetMailTopNodeSmall() {
            return new BitmapImage(new Uri(IconPath + "mailTopNode24.png", UriKind.Relative));
        }
        public static ImageSource GetMailTopNodeLarge() {
            return new BitmapImage(new Uri(IconPath + "mailTopNode64.png", UriKind.Relative));
        }

        private static ImageSource GetFolderSmall() {
            return new BitmapImage(new Uri(IconPath + "DefaultFolder16.png", UriKind.Relative));
        }
        private static ImageSource GetFolderLarge() {
            return new BitmapImage(new Uri(IconPath + "DefaultFolder64.png", UriKind.Relative));
        }

        private static ImageSource GetDefaultLimeTableSmall() {
            return new BitmapImage(new Uri(IconPath + "LimeTable24.png", UriKind.Relative));
        }
        private static ImageSource GetDefaultLimeTableLarge() {
            return new BitmapImage(new Uri(IconPath + "LimeTable256.png", UriKind.Relative));
        }

        private static ImageSource GetDefaultFileSmall() {
            return new BitmapImage(new Uri(IconPath + "DefaultFile16.png", UriKind.Relative));
        }

        private static ImageSource GetDefaultFileLarge() {
            return new BitmapImage(new Uri(IconPath + "DefaultFile64.png", UriKind.Relative));
        }

        /// <summary>
        /// Small and large read different frames of the same view.ico file.
        /// </summary>
        public static ImageSource GetSearchSmall() {
            return GetSearchIcon(4);
        }
        public static ImageSource GetSearchLarge() {
            return GetSearchIcon(1);
        }

        /// <summary>
        /// Method for loading the icon bundled with the assembly
        /// </summary>
        /// <param name="frame">Index of the icon http://msdn.microsoft.com/en-us/library/aa511280.aspx</param>
        /// <returns>The icon</returns>
        private static ImageSource GetSearchIcon(int frame) {
            // Any failure is caught, including a missing resource or an index past the last frame.
            // The fallback is the small default file image, for large requests as well.
            ImageSource icon = null;
            Uri iconUri = new Uri(IconPath + "view.ico", UriKind.Relative);
            try {
                // Taken from: http://msdn.microsoft.com/en-us/library/aa970062.aspx             
                icon = new IconBitmapDecoder(System.Windows.Application.GetResourceStream(iconUri).Stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None).Frames[frame];
            } catch {
                icon = GetDefaultFileSmall();
            }           
            return icon;
        }

        /// <summary>
        /// Returns only the URI, not a loaded image.
        /// </summary>
        internal static Uri GetHardDriveIconUri() {
            return new Uri(IconPath + "HardDrive.png", UriKind.Relative);
        }
    }
}
