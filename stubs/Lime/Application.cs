// Stand-in for the host program's application object model (Lime). The host itself is not
// rebuilt: this plain stand-in holds a database, a user and a locale, answers message boxes on
// standard output, creates objects by ProgID from loaded assemblies (there is no COM here), and
// raises BeforeConfigure when its options are opened.
namespace Lime
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;

    public enum MousePointerEnum
    {
        Default = 0,
        Hourglass = 11
    }

    public delegate void BeforeConfigureEventHandler(PropertyPages pages, ref bool Cancel);

    /// <summary>
    /// A page of the host's options dialog.
    /// </summary>
    public interface PropertyPage
    {
        string Caption { get; }

        string Description { get; }

        bool Dirty { get; }

        object Icon { get; }

        void Activate();

        void Deactivate();

        void Apply();

        void Cancel();
    }

    public class PropertyPages : IEnumerable<PropertyPage>
    {
        private readonly List<PropertyPage> _pages = new List<PropertyPage>();

        public void Add(PropertyPage page)
        {
            _pages.Add(page);
        }

        public IEnumerator<PropertyPage> GetEnumerator()
        {
            return _pages.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Application
    {
        // Message box style bits, as LimeMessageBox composes them.
        private const int StyleButtonMask = 0x00F;
        private const int StyleDefaultButtonMask = 0x300;

        private static readonly int[][] ButtonResults =
        {
            new[] { 1 },       // OK
            new[] { 1, 2 },    // OK, Cancel
            new[] { 3, 4, 5 }, // Abort, Retry, Ignore
            new[] { 6, 7, 2 }, // Yes, No, Cancel
            new[] { 6, 7 },    // Yes, No
            new[] { 4, 2 }     // Retry, Cancel
        };

        public Application(LDE.Database database, LDE.User activeUser, string locale)
        {
            Database = database;
            ActiveUser = activeUser;
            Locale = locale;
            Explorers = new Explorers();
            Settings = new LDE.Settings();
            Log = new LDE.Log();
            LoggerFactory = new Nordalix.Logger.LoggerFactory(Path.Combine(Path.GetTempPath(), "LimeLogs"));
        }

        public event BeforeConfigureEventHandler BeforeConfigure;

        public string Locale { get; set; }

        public LDE.Database Database { get; private set; }

        public LDE.User ActiveUser { get; private set; }

        public LDE.Classes Classes
        {
            get { return Database.Classes; }
        }

        public LDE.Users Users
        {
            get { return Database.Users; }
        }

        public Explorers Explorers { get; private set; }

        public LDE.Settings Settings { get; private set; }

        public LDE.Log Log { get; private set; }

        public short MousePointer { get; set; }

        public object LoggerFactory { get; private set; }

        /// <summary>
        /// The answer the next MessageBox gives instead of its default button; a test sets it.
        /// </summary>
        public int? NextMessageBoxAnswer { get; set; }

        /// <summary>
        /// Makes the class whose ProgId attribute or full name is the ProgID, as COM would.
        /// </summary>
        public object CreateObject(string progId)
        {
            Type type = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(LoadableTypes)
                .FirstOrDefault(t => t.FullName == progId || t.GetCustomAttributes(typeof(ProgIdAttribute), false).Cast<ProgIdAttribute>().Any(p => p.Value == progId));
            if (type == null)
            {
                throw new COMException("Cannot create object: " + progId);
            }
            return Activator.CreateInstance(type);
        }

        /// <summary>
        /// Writes the text and style to standard output and answers with the default button the
        /// style names, or with the answer a test set.
        /// </summary>
        public int MessageBox(string text, int style)
        {
            Console.WriteLine("[MessageBox 0x{0:X3}] {1}", style, text);
            if (NextMessageBoxAnswer.HasValue)
            {
                int answer = NextMessageBoxAnswer.Value;
                NextMessageBoxAnswer = null;
                return answer;
            }
            int[] results = ButtonResults[style & StyleButtonMask];
            return results[Math.Min((style & StyleDefaultButtonMask) >> 8, results.Length - 1)];
        }

        private static IEnumerable<Type> LoadableTypes(System.Reflection.Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (System.Reflection.ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        public void SplashMessage(string text)
        {
            Console.WriteLine("[Splash] " + text);
        }

        /// <summary>
        /// Opens the options: every handler of BeforeConfigure may add its pages.
        /// </summary>
        public PropertyPages ShowOptions()
        {
            var pages = new PropertyPages();
            bool cancel = false;
            BeforeConfigure?.Invoke(pages, ref cancel);
            return pages;
        }
    }

    // Host explorer objects the add-in only keeps references to.
    public class Explorers
    {
    }

    public class Explorer
    {
    }

    public class ExplorerItem
    {
    }

    public class ExplorerItems
    {
    }
}
