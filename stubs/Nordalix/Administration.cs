// Stand-in for the maker's administration library over the host database
// (Nordalix.Database.Administration.Full). LDCAdmin loads a working copy of what the database
// holds (its template tables, groups and template files) and Commit writes the files back. The
// tables come from the classes whose "templates" attribute says "document" or "email", the
// groups from the database; the committed files are kept in memory with the database.
namespace Nordalix.Database.Administration.Full
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// An item with named text attributes; an attribute that was never set reads as null.
    /// </summary>
    public abstract class AttributedItem
    {
        private readonly Dictionary<string, string> _attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string this[string name]
        {
            get
            {
                string value;
                return _attributes.TryGetValue(name, out value) ? value : null;
            }
            set { _attributes[name] = value; }
        }

        public void CopyAttributesTo(AttributedItem target)
        {
            foreach (KeyValuePair<string, string> attribute in _attributes)
            {
                target[attribute.Key] = attribute.Value;
            }
        }
    }

    public class AttributedItemCollection<T> : IEnumerable<T> where T : AttributedItem
    {
        private readonly List<T> _items;

        internal AttributedItemCollection(IEnumerable<T> items)
        {
            _items = items.ToList();
        }

        internal void Add(T item)
        {
            _items.Add(item);
        }

        internal bool Remove(T item)
        {
            return _items.Remove(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Table : AttributedItem
    {
        internal Table(LDE.Class ldeClass, bool holdsEmails)
        {
            Name = ldeClass.Name;
            Icon = ldeClass.Icon;
            HoldsEmails = holdsEmails;
        }

        public string Name { get; private set; }

        /// <summary>
        /// The table's icon as image file bytes, or null.
        /// </summary>
        public byte[] Icon { get; private set; }

        public bool HoldsEmails { get; private set; }

        public bool HoldsDocuments
        {
            get { return !HoldsEmails; }
        }
    }

    public class LocalizedString
    {
        private readonly string _text;

        public LocalizedString(string text)
        {
            _text = text;
        }

        public string GetString()
        {
            return _text;
        }
    }

    public class Group : AttributedItem
    {
        internal Group(LDE.Group group)
        {
            Id = group.ID;
            DisplayName = new LocalizedString(group.Name);
        }

        public int Id { get; private set; }

        public LocalizedString DisplayName { get; private set; }
    }

    /// <summary>
    /// A template file: its content and its attributes.
    /// </summary>
    public class TemplateFile : AttributedItem
    {
        internal TemplateFile(int id)
        {
            Id = id;
            Content = new byte[0];
        }

        public int Id { get; private set; }

        public byte[] Content { get; set; }

        internal TemplateFile Clone()
        {
            var copy = new TemplateFile(Id) { Content = (byte[])Content.Clone() };
            CopyAttributesTo(copy);
            return copy;
        }
    }

    public class LDCAdmin
    {
        private readonly LDE.Database _database;
        private readonly Store _store;
        private int _nextId;

        /// <summary>
        /// Loads a working copy of the database's template tables, groups and files.
        /// </summary>
        public LDCAdmin(LDE.Database database)
        {
            _database = database;
            _store = database.AdministrationStore as Store ?? new Store();
            _nextId = _store.NextId;
            Tables = new AttributedItemCollection<Table>(
                from LDE.Class ldeClass in database.Classes
                let kind = TemplateKind(ldeClass)
                where kind == "document" || kind == "email"
                select new Table(ldeClass, kind == "email"));
            Groups = new AttributedItemCollection<Group>(database.Groups.Select(g => new Group(g)));
            Files = new AttributedItemCollection<TemplateFile>(_store.Files.Select(f => f.Clone()));
        }

        public AttributedItemCollection<Table> Tables { get; private set; }

        public AttributedItemCollection<Group> Groups { get; private set; }

        public AttributedItemCollection<TemplateFile> Files { get; private set; }

        public TemplateFile AddFile()
        {
            var file = new TemplateFile(_nextId++);
            Files.Add(file);
            return file;
        }

        public bool RemoveFile(TemplateFile file)
        {
            return Files.Remove(file);
        }

        /// <summary>
        /// Writes the working copy's files to the database.
        /// </summary>
        public void Commit()
        {
            _store.Files = Files.Select(f => f.Clone()).ToList();
            _store.NextId = Math.Max(_store.NextId, _nextId);
            _database.AdministrationStore = _store;
        }

        private static string TemplateKind(LDE.Class ldeClass)
        {
            try
            {
                return Convert.ToString(((LDE.Attribute)ldeClass.Attributes.Item("templates")).Value).ToLowerInvariant();
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                return null;
            }
        }

        private class Store
        {
            public List<TemplateFile> Files = new List<TemplateFile>();
            public int NextId = 1;
        }
    }
}
