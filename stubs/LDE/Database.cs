// Stand-in for the host program's database object model (LDE). The host is not rebuilt: this
// keeps classes, fields, records, users and groups in memory, so the add-in's code that reads
// the database (LimeData, the administration stand-in) runs against something real.
namespace LDE
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;

    public enum FieldTypeEnum
    {
        lkFieldTypeText,
        lkFieldTypeOption,
        lkFieldTypeLink,
        lkFieldTypeMultiLink
    }

    public enum FieldInvisibleEnum
    {
        lkFieldInvisibleNo,
        lkFieldInvisibleEverywhere
    }

    public enum FieldLabelEnum
    {
        lkFieldLabelNone,
        lkFieldLabelBusinessAddress,
        lkFieldLabelHomeAddress,
        lkFieldLabelVisitingAddress
    }

    public class Database
    {
        public Database()
        {
            Classes = new Classes();
            Users = new Users();
            Groups = new Groups();
            IsOpen = true;
        }

        public bool IsOpen { get; set; }

        public Classes Classes { get; private set; }

        public Users Users { get; private set; }

        public Groups Groups { get; private set; }

        /// <summary>
        /// What the administration stand-in has committed to this database.
        /// </summary>
        internal object AdministrationStore { get; set; }
    }

    public class Classes : IEnumerable<Class>
    {
        private readonly List<Class> _classes = new List<Class>();

        public Class Add(string name)
        {
            var ldeClass = new Class(name);
            _classes.Add(ldeClass);
            return ldeClass;
        }

        /// <summary>
        /// The class with this name; an unknown name throws, as the host's collection does.
        /// </summary>
        public object Item(object index)
        {
            Class found = _classes.FirstOrDefault(c => string.Equals(c.Name, Convert.ToString(index), StringComparison.OrdinalIgnoreCase));
            if (found == null)
            {
                throw new COMException("Class not found: " + index);
            }
            return found;
        }

        public IEnumerator<Class> GetEnumerator()
        {
            return _classes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Class
    {
        internal Class(string name)
        {
            Name = name;
            Fields = new Fields(this);
            Records = new Records();
            Attributes = new Attributes();
        }

        public string Name { get; private set; }

        public Fields Fields { get; private set; }

        public Records Records { get; private set; }

        /// <summary>
        /// Class settings, e.g. "templates" = "document" or "email" for a class that holds templates.
        /// </summary>
        public Attributes Attributes { get; private set; }

        /// <summary>
        /// The class's icon as image file bytes, or null.
        /// </summary>
        public byte[] Icon { get; set; }
    }

    public class Fields : IEnumerable
    {
        private readonly Class _owner;
        private readonly List<Field> _fields = new List<Field>();

        internal Fields(Class owner)
        {
            _owner = owner;
        }

        public Field Add(string name, string localName, FieldTypeEnum type, int length)
        {
            var field = new Field(_owner, name, localName, type, length);
            _fields.Add(field);
            return field;
        }

        public Field Item(string name)
        {
            return _fields.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator GetEnumerator()
        {
            return _fields.GetEnumerator();
        }
    }

    public class Field
    {
        internal Field(Class owner, string name, string localName, FieldTypeEnum type, int length)
        {
            Class = owner;
            Name = name;
            LocalName = localName;
            Type = type;
            Length = length;
            Attributes = new Attributes();
            Options = new Options();
        }

        public Class Class { get; private set; }

        public string Name { get; private set; }

        public string LocalName { get; private set; }

        public FieldTypeEnum Type { get; private set; }

        public int Length { get; private set; }

        public bool BuiltIn { get; set; }

        public FieldInvisibleEnum Invisible { get; set; }

        public FieldLabelEnum Label { get; set; }

        /// <summary>
        /// For a link field: the field on the other side of the relation.
        /// </summary>
        public Field LinkedField { get; set; }

        public Attributes Attributes { get; private set; }

        public Options Options { get; private set; }
    }

    public class Attributes
    {
        private readonly List<Attribute> _attributes = new List<Attribute>();

        public Attribute Add(string name, object value)
        {
            var attribute = new Attribute(name, value);
            _attributes.Add(attribute);
            return attribute;
        }

        /// <summary>
        /// The attribute with this name; an unknown name throws, as the host's collection does.
        /// </summary>
        public object Item(string name)
        {
            Attribute found = _attributes.FirstOrDefault(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase));
            if (found == null)
            {
                throw new COMException("Attribute not found: " + name);
            }
            return found;
        }
    }

    public class Attribute
    {
        internal Attribute(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public object Value { get; set; }
    }

    public class Options : IEnumerable<Option>
    {
        private readonly List<Option> _options = new List<Option>();

        public IEnumerator<Option> GetEnumerator()
        {
            return _options.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Option
    {
        public int ID { get; private set; }

        public string Text { get; private set; }
    }

    public class Records : IEnumerable<Record>
    {
        private readonly List<Record> _records = new List<Record>();

        public IEnumerator<Record> GetEnumerator()
        {
            return _records.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// One row. A link field holds the linked record's ID, an option field the option's ID.
    /// </summary>
    public class Record
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public int ID { get; private set; }

        public object this[string fieldName]
        {
            get
            {
                object value;
                return _values.TryGetValue(fieldName, out value) ? value : null;
            }
        }
    }

    public class Users : IEnumerable<User>
    {
        private readonly List<User> _users = new List<User>();

        public User Add(string name, bool administrator)
        {
            var user = new User(name, administrator);
            _users.Add(user);
            return user;
        }

        public IEnumerator<User> GetEnumerator()
        {
            return _users.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class User
    {
        internal User(string name, bool administrator)
        {
            Name = name;
            Administrator = administrator;
        }

        public string Name { get; private set; }

        public bool Administrator { get; private set; }
    }

    public class Groups : IEnumerable<Group>
    {
        private readonly List<Group> _groups = new List<Group>();

        public Group Add(string name)
        {
            var group = new Group(_groups.Count + 1, name);
            _groups.Add(group);
            return group;
        }

        public IEnumerator<Group> GetEnumerator()
        {
            return _groups.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Group
    {
        internal Group(int id, string name)
        {
            ID = id;
            Name = name;
        }

        public int ID { get; private set; }

        public string Name { get; private set; }
    }

    // Host objects the add-in only passes around or keeps references to.
    public class Filters
    {
    }

    public class Pool
    {
    }

    public class ReportContext
    {
    }

    public class Settings
    {
    }

    public class Log
    {
    }
}
