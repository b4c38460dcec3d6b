namespace Nordalix.TemplateManager.Addin
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Windows.Media.Imaging;
    using Microsoft.Win32;
    using Nordalix.Addin;
    using Nordalix.Database.Administration.Full;
    using Nordalix.TemplateManager.Addin.Utils.Extensions;

    /// <summary>
    /// The template store under every screen. Initialize loads a working copy of the host
    /// database's templates; every change is pending until UpdateLDCAdmin writes it back.
    /// Folders are not stored: a category path ("&lt;documents&gt;/Offers/2024") is the table
    /// folder a template is made for followed by the template's folder within that table, so a
    /// folder exists while a template lies in or below it.
    /// WPF types stay out of the fields and of every member that does not name them.
    /// </summary>
    public static class TemplateProperties
    {
        #region Fields

        /// <summary>
        /// Stands between the category and the file name in the temporary files' names.
        /// </summary>
        public const string _sCategorySeparator = "#~#";

        public static string docTopNodeName;
        public static string emailTopNodeName;

        /// <summary>
        /// The host database, handed to the Office wrappers.
        /// </summary>
        public static LDE.Database _ldeDatabase;

        private static LDCAdmin _ldcAdmin;
        private static bool _bChangeHasOccured;
        private static readonly List<string> _openTemplates = new List<string>();

        // Attributes of a template file.
        private const string AttrName = "name";
        private const string AttrExtension = "extension";
        private const string AttrTable = "table";
        private const string AttrFolder = "folder";
        private const string AttrDescription = "description";
        private const string AttrCreatedBy = "createdby";
        private const string AttrCreated = "created";
        private const string AttrLastUsed = "lastused";
        private const string AttrLastUsedBy = "lastusedby";
        private const string AttrPolicy = "policy";

        private static readonly StringComparer IgnoreCase = StringComparer.OrdinalIgnoreCase;

        #endregion

        public enum TemplateTypeEnum
        {
            Document,
            Email
        }

        /// <summary>
        /// A template, or a folder (ID -1, only Name and Category), as the screens show it.
        /// </summary>
        public class LDCAdminFileWrapper
        {
            public string Name { get; set; }
            public string Extension { get; set; }
            public string Source { get; set; }
            public string Policy { get; set; }
            public string CreatorName { get; set; }
            public string CreatedDate { get; set; }
            public string LastAccessTime { get; set; }
            public string LastAccessUser { get; set; }
            public string Category { get; set; }
            public string Description { get; set; }
            public int ID { get; set; }
        }

        #region Life cycle

        /// <summary>
        /// Loads the database's tables, groups and templates into a new working copy; whatever
        /// was pending in an earlier one is dropped.
        /// </summary>
        public static void Initialize(LDE.Database ldeDatabase)
        {
            docTopNodeName = Language.Bundle.GetString("TemplateProperties.DocTopNode");
            emailTopNodeName = Language.Bundle.GetString("TemplateProperties.EmailTopNode");
            _ldeDatabase = ldeDatabase;
            _ldcAdmin = new LDCAdmin(ldeDatabase);
            _bChangeHasOccured = false;
        }

        /// <summary>
        /// Drops the working copy, unless a change is pending: a second window of the same
        /// session may still be open, and the next Initialize drops it anyway.
        /// </summary>
        public static void Terminate()
        {
            if (!_bChangeHasOccured)
            {
                _ldcAdmin = null;
            }
        }

        public static bool ChangeHasOccured()
        {
            return _bChangeHasOccured;
        }

        /// <summary>
        /// Writes the pending changes to the database and removes the temporary files.
        /// </summary>
        public static void UpdateLDCAdmin()
        {
            Admin.Commit();
            _bChangeHasOccured = false;
            RemoveAllLocalTemporaryFiles();
        }

        private static LDCAdmin Admin
        {
            get { return _ldcAdmin ?? (_ldcAdmin = new LDCAdmin(_ldeDatabase)); }
        }

        private static void Changed()
        {
            _bChangeHasOccured = true;
        }

        #endregion

        #region Tables

        public static List<Table> GetDocTables()
        {
            return Admin.Tables.AsEnumerable().Where(t => t.HoldsDocuments).ToList();
        }

        public static List<Table> GetEmailTables()
        {
            return Admin.Tables.AsEnumerable().Where(t => t.HoldsEmails).ToList();
        }

        /// <summary>
        /// The tables that can hold templates.
        /// </summary>
        public static List<Table> GetLDCAdminTables()
        {
            return GetDocTables().Concat(GetEmailTables()).ToList();
        }

        /// <summary>
        /// With several document tables each is a folder under the documents root; with one, the
        /// root stands for it.
        /// </summary>
        public static bool HasMultipleDocTables
        {
            get { return GetDocTables().Count > 1; }
        }

        /// <summary>
        /// The table's icon at the given size, or null when it has none.
        /// </summary>
        public static BitmapImage GetByteToImage(Table table, int width, int height)
        {
            if (table?.Icon == null || table.Icon.Length == 0)
            {
                return null;
            }

            var image = new BitmapImage();
            image.BeginInit();
            image.StreamSource = new MemoryStream(table.Icon);
            image.DecodePixelWidth = width;
            image.DecodePixelHeight = height;
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            return image;
        }

        /// <summary>
        /// The folder that stands for the table.
        /// </summary>
        internal static string GetTableFolder(Table table)
        {
            if (table.HoldsEmails)
            {
                return emailTopNodeName + "/" + table.Name;
            }
            return HasMultipleDocTables ? docTopNodeName + "/" + table.Name : docTopNodeName;
        }

        /// <summary>
        /// Finds the folder the category's templates are kept relative to: the table folder the
        /// category is or lies in, else its root, where a template is made for no table. sFolder
        /// is the category's path below that folder ("" for the folder itself).
        /// </summary>
        private static bool ResolveCategory(string sCategory, out Table table, out string sFolder)
        {
            table = GetLDCAdminTables().FirstOrDefault(t => IsSameOrBelow(sCategory, GetTableFolder(t)));
            string sBase = table != null ? GetTableFolder(table)
                : new[] { docTopNodeName, emailTopNodeName }.FirstOrDefault(root => IsSameOrBelow(sCategory, root));
            sFolder = sBase == null ? null : sCategory.Substring(Math.Min(sBase.Length + 1, sCategory.Length));
            return sBase != null;
        }

        private static bool IsSameOrBelow(string sCategory, string sFolder)
        {
            return IgnoreCase.Equals(sCategory, sFolder) || (sCategory != null && sCategory.StartsWith(sFolder + "/", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The two roots and the table folders.
        /// </summary>
        internal static bool IsSystemCategory(string sCategory)
        {
            return IgnoreCase.Equals(sCategory, docTopNodeName) || IgnoreCase.Equals(sCategory, emailTopNodeName)
                || GetLDCAdminTables().Any(t => IgnoreCase.Equals(sCategory, GetTableFolder(t)));
        }

        #endregion

        #region Categories

        public static List<string> GetDocCategories()
        {
            return GetCategories(docTopNodeName, HasMultipleDocTables ? GetDocTables() : new List<Table>());
        }

        public static List<string> GetEmailCategories()
        {
            return GetCategories(emailTopNodeName, GetEmailTables());
        }

        /// <summary>
        /// Every folder path under the root: the given table folders, and every folder that holds
        /// a template, with the folders above it.
        /// </summary>
        private static List<string> GetCategories(string sRoot, IEnumerable<Table> tableFolders)
        {
            var categories = tableFolders.Select(GetTableFolder).ToList();
            foreach (TemplateFile file in Admin.Files)
            {
                string sCategory = GetCategory(file);
                while (GetTopNodeFromPath(sCategory) == sRoot && sCategory.Contains('/') && !categories.Contains(sCategory, IgnoreCase))
                {
                    categories.Add(sCategory);
                    sCategory = GetParentCategory(sCategory);
                }
            }

            categories.Sort(IgnoreCase);
            return categories;
        }

        /// <summary>
        /// The folders right under the category. An e-mail table's folder counts once it holds a
        /// template: TemplateControl.ConstructIconPools adds the empty ones itself.
        /// </summary>
        public static List<LDCAdminFileWrapper> GetSubCategories(string sCategory)
        {
            return GetDocCategories().Concat(GetCategories(emailTopNodeName, new List<Table>()))
                .Where(c => IgnoreCase.Equals(GetParentCategory(c), sCategory))
                .Select(c => new LDCAdminFileWrapper { Name = GetNameFromCategory(c), Category = c, ID = -1 })
                .ToList();
        }

        /// <summary>
        /// The templates right in the category.
        /// </summary>
        public static List<LDCAdminFileWrapper> GetTemplateFiles(string sCategory)
        {
            return FilesIn(sCategory).Select(Wrap).ToList();
        }

        public static List<LDCAdminFileWrapper> GetFilesInCategory(string sCategory)
        {
            return GetTemplateFiles(sCategory);
        }

        public static LDCAdminFileWrapper GetLDCAdminTemplate(string sName, string sCategory, string sExtension)
        {
            TemplateFile file = FilesIn(sCategory).FirstOrDefault(f => IgnoreCase.Equals(f[AttrName], sName) && IgnoreCase.Equals(f[AttrExtension], sExtension));
            return file == null ? null : Wrap(file);
        }

        public static string GetNameFromCategory(string sCategory)
        {
            return sCategory.Substring(sCategory.LastIndexOf('/') + 1);
        }

        public static string GetParentCategory(string sCategory)
        {
            int index = sCategory.LastIndexOf('/');
            return index < 0 ? string.Empty : sCategory.Substring(0, index);
        }

        public static string GetTopNodeFromPath(string sPath)
        {
            return sPath.Split('/')[0];
        }

        public static bool CheckIfSameTopnode(string sCategory, string sOtherCategory)
        {
            return GetTopNodeFromPath(sCategory) == GetTopNodeFromPath(sOtherCategory);
        }

        /// <summary>
        /// The folder the template lies in: below its table's folder, or below the root its type
        /// belongs to when it is made for no table.
        /// </summary>
        private static string GetCategory(TemplateFile file)
        {
            Table table = GetLDCAdminTables().FirstOrDefault(t => t.Name == file[AttrTable]);
            string sBase = table != null ? GetTableFolder(table)
                : GetTemplateTypeFromExtension(file[AttrExtension]) == TemplateTypeEnum.Email ? emailTopNodeName : docTopNodeName;
            string sFolder = file[AttrFolder];
            return string.IsNullOrEmpty(sFolder) ? sBase : sBase + "/" + sFolder;
        }

        private static IEnumerable<TemplateFile> FilesIn(string sCategory)
        {
            return Admin.Files.AsEnumerable().Where(f => IgnoreCase.Equals(GetCategory(f), sCategory));
        }

        /// <summary>
        /// The templates in the category and in every folder below it.
        /// </summary>
        private static List<TemplateFile> FilesBelow(string sCategory)
        {
            return Admin.Files.AsEnumerable().Where(f => IsSameOrBelow(GetCategory(f), sCategory)).ToList();
        }

        /// <summary>
        /// Puts the file in the category's table and folder.
        /// </summary>
        private static void SetCategory(TemplateFile file, string sCategory)
        {
            Table table;
            string sFolder;
            if (!ResolveCategory(sCategory, out table, out sFolder))
            {
                throw new ArgumentException("No root holds " + sCategory, "sCategory");
            }
            file[AttrTable] = table?.Name ?? string.Empty;
            file[AttrFolder] = sFolder;
        }

        private static LDCAdminFileWrapper Wrap(TemplateFile file)
        {
            return new LDCAdminFileWrapper
            {
                Name = file[AttrName],
                Extension = file[AttrExtension],
                Source = file[AttrTable],
                Policy = string.Join(", ", GetGroupsByPolicy(file).Select(g => g.DisplayName.GetString())),
                CreatorName = file[AttrCreatedBy] ?? string.Empty,
                CreatedDate = file[AttrCreated] ?? string.Empty,
                LastAccessTime = file[AttrLastUsed] ?? string.Empty,
                LastAccessUser = file[AttrLastUsedBy] ?? string.Empty,
                Category = GetCategory(file),
                Description = file[AttrDescription] ?? string.Empty,
                ID = file.Id
            };
        }

        #endregion

        #region Folders

        /// <summary>
        /// Renames a folder and every path below it. A root or table folder cannot be renamed,
        /// nor moved into another table, nor given a name another folder has. A folder without templates lives
        /// only in the view, so its rename succeeds here at once.
        /// </summary>
        public static bool ChangeFolderName(string sNewCategory, string sOldCategory)
        {
            if (sNewCategory == sOldCategory)
            {
                return true;
            }

            Table oldTable, newTable;
            string sOldFolder, sNewFolder;
            if (IsSystemCategory(sOldCategory) || !ResolveCategory(sOldCategory, out oldTable, out sOldFolder)
                || !ResolveCategory(sNewCategory, out newTable, out sNewFolder) || oldTable != newTable || sNewFolder.Length == 0)
            {
                return false;
            }

            if (!IgnoreCase.Equals(sNewCategory, sOldCategory) && GetSubCategories(GetParentCategory(sNewCategory)).Any(c => IgnoreCase.Equals(c.Category, sNewCategory)))
            {
                return false;
            }

            MoveFiles(FilesBelow(sOldCategory), sOldCategory, sNewCategory);
            return true;
        }

        /// <summary>
        /// Moves a folder with everything below it into the target and returns its new path. A
        /// root or table folder, or a move into itself, stays where it is.
        /// </summary>
        public static string MoveFolder(string sCategory, string sTargetCategory)
        {
            Table table;
            string sFolder;
            if (IsSystemCategory(sCategory) || IsSameOrBelow(sTargetCategory, sCategory)
                || !ResolveCategory(sTargetCategory, out table, out sFolder))
            {
                return sCategory;
            }

            string sNewCategory = sTargetCategory + "/" + GetUniqueFolderName(sTargetCategory, GetNameFromCategory(sCategory));
            MoveFiles(FilesBelow(sCategory), sCategory, sNewCategory);
            return sNewCategory;
        }

        /// <summary>
        /// Copies a folder's templates and subfolders into the target under a unique name and
        /// returns the new folder's path. The callback gets (parent category, new subfolder path)
        /// for each copied subfolder and (category, ExplorerItem) for each copied template.
        /// </summary>
        public static string CopyFolder(string sTargetCategory, string sSourceCategory, Action<string, object> callback)
        {
            return CopyFolderContents(sTargetCategory, sSourceCategory, GetNameFromCategory(sSourceCategory),
                path => callback(GetParentCategory(path), path),
                file => callback(file.Category, TemplateControl._CreateExplorerItemFromWrapper(file)));
        }

        /// <summary>
        /// Copies the folder into the target under a unique variant of the name and returns the
        /// new folder's name.
        /// </summary>
        public static string PasteTemplateFolder(string sSourceCategory, string sTargetCategory, string sName)
        {
            return GetNameFromCategory(CopyFolderContents(sTargetCategory, sSourceCategory, sName, null, null));
        }

        private static string CopyFolderContents(string sTargetCategory, string sSourceCategory, string sName, Action<string> onFolder, Action<LDCAdminFileWrapper> onTemplate)
        {
            string sNewCategory = sTargetCategory + "/" + GetUniqueFolderName(sTargetCategory, sName);

            List<string> subFolders = GetDocCategories().Concat(GetEmailCategories())
                .Where(c => c.StartsWith(sSourceCategory + "/", StringComparison.OrdinalIgnoreCase))
                .OrderBy(c => c.Length).ToList();
            foreach (string sSubFolder in subFolders)
            {
                onFolder?.Invoke(sNewCategory + sSubFolder.Substring(sSourceCategory.Length));
            }

            foreach (TemplateFile file in FilesBelow(sSourceCategory))
            {
                TemplateFile copy = CopyFile(file, sNewCategory + GetCategory(file).Substring(sSourceCategory.Length), file[AttrName]);
                onTemplate?.Invoke(Wrap(copy));
            }
            return sNewCategory;
        }

        private static void MoveFiles(List<TemplateFile> files, string sOldCategory, string sNewCategory)
        {
            foreach (TemplateFile file in files)
            {
                SetCategory(file, sNewCategory + GetCategory(file).Substring(sOldCategory.Length));
                Changed();
            }
        }

        private static string GetUniqueFolderName(string sCategory, string sName)
        {
            return GetNewUniqueName(GetSubCategories(sCategory).Select(c => c.Name), sName);
        }

        #endregion

        #region Templates

        /// <summary>
        /// Adds a template made for the table its folder belongs to (none outside the table
        /// folders) and returns its item, or null where it was not added: without a name or
        /// outside the roots. A null content stores an empty file.
        /// </summary>
        public static ExplorerItem AddTemplate(string sName, string sExtension, string sCategory, string sDescription, byte[] content)
        {
            LDCAdminFileWrapper file = AddTemplateFile(sName, sExtension, sCategory, sDescription, content);
            return file == null ? null : TemplateControl._CreateExplorerItemFromWrapper(file);
        }

        /// <summary>
        /// AddTemplate's work, without the view's item.
        /// </summary>
        internal static LDCAdminFileWrapper AddTemplateFile(string sName, string sExtension, string sCategory, string sDescription, byte[] content)
        {
            Table table;
            string sFolder;
            if (string.IsNullOrEmpty(sName) || !ResolveCategory(sCategory, out table, out sFolder))
            {
                return null;
            }

            TemplateFile file = Admin.AddFile();
            file[AttrExtension] = sExtension;
            SetCategory(file, sCategory);
            file[AttrName] = GetNewUniqueName(FilesIn(sCategory).Where(f => f != file).Select(f => f[AttrName]), sName);
            file[AttrDescription] = sDescription ?? string.Empty;
            file.Content = content ?? new byte[0];
            SetCreated(file);
            Changed();
            return Wrap(file);
        }

        public static bool CheckIfEmptyTemplate(int nID)
        {
            return FindFile(nID).Content.Length == 0;
        }

        public static void RemoveTemplate(string sFileName, string sCategory, int nID)
        {
            TemplateFile file = FindFile(nID) ?? FilesIn(sCategory).FirstOrDefault(f => IgnoreCase.Equals(f[AttrName] + "." + f[AttrExtension], sFileName));
            if (file != null && Admin.RemoveFile(file))
            {
                Changed();
            }
        }

        /// <summary>
        /// Renames the template and returns the "name.extension" actually stored.
        /// </summary>
        public static string ChangeName(ExplorerItem item, string sNewNameAndExtension)
        {
            return RenameTemplate(item._nID, sNewNameAndExtension);
        }

        public static string ChangeName(string sOldNameAndExtension, string sNewNameAndExtension, string sCategory, string sExtension)
        {
            string sOldName = GetFileNameFromFileNameAndExt(sOldNameAndExtension)["sFileName"];
            TemplateFile file = FilesIn(sCategory).First(f => IgnoreCase.Equals(f[AttrName], sOldName) && IgnoreCase.Equals(f[AttrExtension], sExtension));
            return RenameTemplate(file.Id, sNewNameAndExtension);
        }

        public static string ChangeName(string sOldNameAndExtension, string sNewNameAndExtension, string sCategory, int nID)
        {
            return RenameTemplate(nID, sNewNameAndExtension);
        }

        /// <summary>
        /// Renames the template with the ID. The extension stays; a name another template in the
        /// category has gets a numbered variant, and an empty name keeps the old one. Returns the
        /// "name.extension" stored.
        /// </summary>
        internal static string RenameTemplate(int nID, string sNewNameAndExtension)
        {
            TemplateFile file = FindFile(nID);
            string sExtension = file[AttrExtension];

            string sNewName = sNewNameAndExtension;
            if (sNewName.EndsWith("." + sExtension, StringComparison.OrdinalIgnoreCase))
            {
                sNewName = sNewName.Substring(0, sNewName.Length - sExtension.Length - 1);
            }

            if (sNewName.Length > 0 && sNewName != file[AttrName])
            {
                file[AttrName] = GetNewUniqueName(FilesIn(GetCategory(file)).Where(f => f != file).Select(f => f[AttrName]), sNewName);
                Changed();
            }
            return file[AttrName] + "." + sExtension;
        }

        public static void ChangeCategoryForTemplate(string sCategory, int nID)
        {
            SetCategory(FindFile(nID), sCategory);
            Changed();
        }

        /// <summary>
        /// Copies the template's content and attributes into the category under a unique name
        /// and returns the copy's item.
        /// </summary>
        public static ExplorerItem PasteTemplateFile(ExplorerItem item, int nID, string sCategory, string sName)
        {
            return TemplateControl._CreateExplorerItemFromWrapper(CopyTemplate(nID, sCategory, sName));
        }

        /// <summary>
        /// PasteTemplateFile's work, without the view's item.
        /// </summary>
        internal static LDCAdminFileWrapper CopyTemplate(int nID, string sCategory, string sName)
        {
            return Wrap(CopyFile(FindFile(nID), sCategory, sName));
        }

        private static TemplateFile CopyFile(TemplateFile source, string sCategory, string sName)
        {
            TemplateFile copy = Admin.AddFile();
            source.CopyAttributesTo(copy);
            SetCategory(copy, sCategory);
            copy[AttrName] = GetNewUniqueName(FilesIn(sCategory).Where(f => f != copy).Select(f => f[AttrName]), sName);
            copy.Content = (byte[])source.Content.Clone();
            SetCreated(copy);
            Changed();
            return copy;
        }

        private static void SetCreated(TemplateFile file)
        {
            file[AttrCreated] = DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
            file[AttrCreatedBy] = LimeInterop.Initialized ? LimeInterop.ActiveUser.Name : string.Empty;
            file[AttrLastUsed] = string.Empty;
            file[AttrLastUsedBy] = string.Empty;
        }

        private static TemplateFile FindFile(int nID)
        {
            return Admin.Files.AsEnumerable().FirstOrDefault(f => f.Id == nID);
        }

        /// <summary>
        /// The name where none of the existing names has it, ignoring case, else the first free
        /// "name (2)", "name (3)", ...
        /// </summary>
        public static string GetNewUniqueName(IEnumerable<string> existingNames, string sName)
        {
            var names = new HashSet<string>(existingNames, IgnoreCase);
            string sUnique = sName;
            for (int i = 2; names.Contains(sUnique); i++)
            {
                sUnique = sName + " (" + i + ")";
            }
            return sUnique;
        }

        /// <summary>
        /// What a name may not contain.
        /// </summary>
        public static List<string> GetSystemStrings()
        {
            return new List<string> { _sCategorySeparator };
        }

        #endregion

        #region File types

        /// <summary>
        /// The extensions the Template Manager opens and creates.
        /// </summary>
        public static List<string> GetSupportedFileTypes()
        {
            return new List<string> { "doc", "docx", "xls", "xlsx", "ppt", "pptx", "msg", "pdf" };
        }

        public static string GetExtensionFromFileName(string sPath)
        {
            return sPath.GetExtensionWithPeriod().TrimStart('.');
        }

        public static TemplateTypeEnum GetTemplateTypeFromExtension(string sExtension)
        {
            return IgnoreCase.Equals(sExtension?.TrimStart('.'), "msg") ? TemplateTypeEnum.Email : TemplateTypeEnum.Document;
        }

        /// <summary>
        /// Splits a (temporary) file name "&lt;category&gt;#~#&lt;name&gt;.&lt;extension&gt;"
        /// into sCategory, sFileName and sFileExtension; a name without category gives "" as
        /// sCategory.
        /// </summary>
        public static Dictionary<string, string> GetFileNameFromFileNameAndExt(string sFileName)
        {
            string sCategory = string.Empty;
            int separator = sFileName.LastIndexOf(_sCategorySeparator, StringComparison.Ordinal);
            if (separator >= 0)
            {
                sCategory = sFileName.Substring(0, separator);
                sFileName = sFileName.Substring(separator + _sCategorySeparator.Length);
            }

            int dot = sFileName.LastIndexOf('.');
            return new Dictionary<string, string>
            {
                { "sCategory", sCategory },
                { "sFileName", dot < 0 ? sFileName : sFileName.Substring(0, dot) },
                { "sFileExtension", dot < 0 ? string.Empty : sFileName.Substring(dot + 1) }
            };
        }

        #endregion

        #region Description and policy

        public static bool IsDescriptionSupported()
        {
            return true;
        }

        public static void SetDescription(int nID, string sDescription)
        {
            TemplateFile file = FindFile(nID);
            if (file[AttrDescription] != sDescription)
            {
                file[AttrDescription] = sDescription;
                Changed();
            }
        }

        public static List<Group> GetGroups()
        {
            return Admin.Groups.AsEnumerable().ToList();
        }

        /// <summary>
        /// The groups that may use the template; none means every user may.
        /// </summary>
        public static List<Group> GetGroupsByPolicy(int nID)
        {
            return GetGroupsByPolicy(FindFile(nID));
        }

        private static List<Group> GetGroupsByPolicy(TemplateFile file)
        {
            string[] ids = (file[AttrPolicy] ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            return GetGroups().Where(g => ids.Contains(g.Id.ToString(CultureInfo.InvariantCulture))).ToList();
        }

        public static void ChangePolicy(int nID, IEnumerable<Group> groups)
        {
            TemplateFile file = FindFile(nID);
            string sPolicy = string.Join(",", groups.Select(g => g.Id.ToString(CultureInfo.InvariantCulture)));
            if ((file[AttrPolicy] ?? string.Empty) != sPolicy)
            {
                file[AttrPolicy] = sPolicy;
                Changed();
            }
        }

        #endregion

        #region Temporary files

        /// <summary>
        /// The folder of the temporary copies, ending with a separator; created where missing.
        /// </summary>
        public static string GetTempDirectoryPath()
        {
            string sPath = Path.Combine(Path.GetTempPath(), "TemplateManager") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(sPath);
            return sPath;
        }

        private static string GetTempFilePath(string sName, string sExtension, string sCategory)
        {
            return GetTempDirectoryPath() + sCategory.Replace('/', '_') + _sCategorySeparator + sName + "." + sExtension;
        }

        /// <summary>
        /// Writes the template's content to its temporary file and returns the path, or null
        /// where it cannot.
        /// </summary>
        public static string ExportTemplateFile(string sName, string sExtension, string sCategory)
        {
            TemplateFile file = FilesIn(sCategory).FirstOrDefault(f => IgnoreCase.Equals(f[AttrName], sName) && IgnoreCase.Equals(f[AttrExtension], sExtension));
            if (file == null)
            {
                return null;
            }

            string sPath = GetTempFilePath(sName, sExtension, sCategory);
            try
            {
                File.WriteAllBytes(sPath, file.Content);
                return sPath;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Oops.Log("TemplateProperties.CannotExport", sPath, e);
                return null;
            }
        }

        /// <summary>
        /// Stores the content of the template's temporary file as the template's (saving in
        /// Office).
        /// </summary>
        public static void SetTemplateFile(string sName, string sExtension, int nID, string sCategory)
        {
            FindFile(nID).Content = ReadTempFile(GetTempFilePath(sName, sExtension, sCategory));
            Changed();
        }

        /// <summary>
        /// Stores a recovery file as its template's content (restoring). The category may be the
        /// file name's form, with '_' for '/'.
        /// </summary>
        public static void SetTemplateFile(string sName, string sExtension, string sCategory)
        {
            string sPath = GetTempFilePath(sName, sExtension, sCategory);
            TemplateFile file = Admin.Files.AsEnumerable().FirstOrDefault(f => IgnoreCase.Equals(f[AttrName], sName) && IgnoreCase.Equals(f[AttrExtension], sExtension)
                && IgnoreCase.Equals(GetCategory(f).Replace('/', '_'), sCategory.Replace('/', '_')));
            if (file == null)
            {
                Oops.Log("TemplateProperties.CannotRestore", sPath);
                return;
            }

            file.Content = ReadTempFile(sPath);
            addToOpenTemplates(sPath);
            Changed();
        }

        /// <summary>
        /// Reads a temporary file that Office may still hold open for writing.
        /// </summary>
        private static byte[] ReadTempFile(string sPath)
        {
            using (FileStream stream = new FileStream(sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (MemoryStream memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        /// <summary>
        /// Remembers a temporary file in use, so it is removed at the end and not offered for
        /// recovery.
        /// </summary>
        public static void addToOpenTemplates(string sPath)
        {
            if (!_openTemplates.Contains(sPath, IgnoreCase))
            {
                _openTemplates.Add(sPath);
            }
        }

        /// <summary>
        /// Deletes the temporary files in use; false where one could not be deleted.
        /// </summary>
        public static bool RemoveAllLocalTemporaryFiles()
        {
            bool bAllRemoved = true;
            foreach (string sPath in _openTemplates.ToList())
            {
                try
                {
                    File.Delete(sPath);
                    _openTemplates.Remove(sPath);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    bAllRemoved = false;
                }
            }
            return bAllRemoved;
        }

        /// <summary>
        /// The temporary files an earlier session left.
        /// </summary>
        public static List<FileInfo> GetRecoveryFiles()
        {
            return new DirectoryInfo(GetTempDirectoryPath()).GetFiles()
                .Where(fi => fi.Name.Contains(_sCategorySeparator) && !fi.Name.StartsWith("~$") && !_openTemplates.Contains(fi.FullName, IgnoreCase))
                .ToList();
        }

        #endregion

        #region Office

        public static bool IsOfficeInstanceInstalled(string sProgId)
        {
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(sProgId))
            {
                return key != null;
            }
        }

        /// <summary>
        /// The major version the registry's ProgID\CurVer names ("Word.Application.16" is 16), 0
        /// where it names none.
        /// </summary>
        public static int GetOfficeVersion(string sProgId)
        {
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(sProgId + "\\CurVer"))
            {
                string sCurVer = key?.GetValue(string.Empty) as string;
                int version;
                return sCurVer != null && int.TryParse(sCurVer.Substring(sCurVer.LastIndexOf('.') + 1), out version) ? version : 0;
            }
        }

        #endregion

        #region Settings

        public static void SaveTreePath(string sCategory)
        {
            Properties.Settings.Default.TreePath = sCategory;
            Properties.Settings.Default.Save();
        }

        public static string GetTreePath()
        {
            return Properties.Settings.Default.TreePath ?? string.Empty;
        }

        public static void SaveSettingWindowState(System.Windows.Rect rect, bool bMaximized)
        {
            Properties.Settings.Default.WindowRect = string.Join(",", new[] { rect.X, rect.Y, rect.Width, rect.Height }.Select(v => v.ToString(CultureInfo.InvariantCulture)));
            Properties.Settings.Default.WindowMaximized = bMaximized;
            Properties.Settings.Default.Save();
        }

        public static System.Windows.Rect GetSettingWindowRect()
        {
            double[] values = Properties.Settings.Default.WindowRect.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            return new System.Windows.Rect(values[0], values[1], values[2], values[3]);
        }

        public static bool GetSettingIsMaximized()
        {
            return Properties.Settings.Default.WindowMaximized;
        }

        #endregion
    }
}
