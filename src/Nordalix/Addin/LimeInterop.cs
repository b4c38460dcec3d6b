using System;

namespace Nordalix.Addin {
    /// <summary>
    /// Static shortcuts to the host. Initialize must run first. Until then, ActiveUser, Classes,
    /// Database, Explorers, Users, MousePointer and Logger throw NullReferenceException, while
    /// Settings and Log return null.
    /// </summary>
    internal static class LimeInterop {
    
        private static LDE.User m_pActiveUser;
        private static Lime.Application m_pApplication;
        private static ComReferences m_pCache = null;
        private static LDE.Classes m_pClasses;
        private static LDE.Database m_pDatabase;
        private static Lime.Explorers m_pExplorers;
        private static LDE.Users m_pUsers;
        private static LDE.Settings m_pSettings;
        private static LDE.Log m_pLog;
        private static Nordalix.Logger.ILogger _logger;

        ///<summary>
        /// Shortcut to retrieve the active user of the running Lime instance.
        /// This object holds information about the user. See Lime Pro 3 object
        /// reference manual for the actual implementation.
        ///</summary>
        public static LDE.User ActiveUser {
            
            get {
                
                // Read from the host once and then served from the field.
                if (m_pActiveUser == null) {
                    m_pActiveUser = m_pApplication.ActiveUser;
                }
                
                return m_pActiveUser;
            }
        }
        
        ///<summary>
        /// Lime Pro 3 specific application object that encapsulates all the
        /// running Lime Pro 3 instance. See Lime Pro 3 object reference.
        ///</summary>
        public static Lime.Application Application {
            
            get {
                
                return m_pApplication;
            }
        }

        ///<summary>
        /// Lime logger object.
        ///</summary>
        public static Nordalix.Logger.ILogger Logger {
            
            get {

                // Created once. Unhandled-exception logging for the app domain is hooked at the
                // same moment, on the first log call.
                if (_logger == null) {
                    Nordalix.Logger.LoggerHelper.HookDomainUnhandledExceptionLogging();
                    // The host's LoggerFactory is cast to ILoggerFactory. The cast throws
                    // InvalidCastException if the host returns another type.
                    _logger = ((Nordalix.Logger.ILoggerFactory)Application.LoggerFactory).CreateLogger("General", "TemplateManager");
                }

                return _logger;
            }
        }
        
        ///<summary>
        /// This object is now utilizing the new Cache mechanism introduced in
        /// Lime 4.6 (Reference counting handling)
        ///</summary>
        public static ComReferences Cache {
            
            get {
                
                // Null until Initialize assigns it.
                return m_pCache;
            }
        }
        
        ///<summary>
        /// Holds all the different classes in Lime Pro 3. More information is to
        /// be found in the object reference manual of Lime Pro 3.
        ///</summary>
        public static LDE.Classes Classes {
            
            get {
                
                if (m_pClasses == null) {
                    m_pClasses = m_pApplication.Classes;
                }
                
                return m_pClasses;
            }
        }
        
        ///<summary>
        /// All classes can be retreived from this Database property. For
        /// information about the actual methods and property see Lime Pro 3
        /// manual.
        ///</summary>
        public static LDE.Database Database {
            
            get {
                
                if (m_pDatabase == null) {
                    m_pDatabase = m_pApplication.Database;
                }
                
                return m_pDatabase;
            }
        }
        
        ///<summary>
        /// Returns an application object specific for Lime Pro 3 exploring functionality.
        /// Information about the properties and methods are to be found in Lime Pro 3
        /// reference manual.
        ///</summary>
        public static Lime.Explorers Explorers {
            
            get {
                
                if (m_pExplorers == null) {
                    m_pExplorers = m_pApplication.Explorers;
                }
                
                return m_pExplorers;
            }
        }
        
        ///<summary>
        /// Contains database specific settings. For more information about the properties
        /// and methods, see Lime Pro 3 reference manual.
        ///</summary>
        public static LDE.Settings Settings {
            
            get {
                
                if (m_pSettings == null) {
                    // Settings and Log check for a missing application and return null instead of
                    // throwing.
                    if(m_pApplication != null) {
                        m_pSettings = m_pApplication.Settings;
                    }
                }
                return m_pSettings;
            }
        }
        
        ///<summary>
        /// For accessing the log. See Lime Pro 3 object reference manual for further
        /// information.
        ///</summary>
        public static LDE.Log Log {
            
            get {
                
                if (m_pLog == null) {
                    if(m_pApplication != null) {
                        m_pLog = m_pApplication.Log;
                    }
                }
                return m_pLog;
            }
        }
        
        ///<summary>
        /// Simple property to check if LimeInterOp has been initialized
        /// properly.
        ///</summary>
        public static bool Initialized {
            
            get {
                
                return (m_pApplication != null);
            }
        }
        
        ///<summary>
        /// Setting or getting the mouse pointer within Lime Pro 3 (changing
        /// between wait and standard cursor). This is especially useful when
        /// using AddIn's for Lime Pro 3.
        ///</summary>
        public static MousePointerEnum MousePointer {

            get {
                // The getter casts the host's short straight to MousePointerEnum. The setter maps
                // only HourGlass to Hourglass and sends every other value as Default.
                return (MousePointerEnum)m_pApplication.MousePointer;
            }

            set {

                if(value == MousePointerEnum.HourGlass) {
                    m_pApplication.MousePointer = (short)Lime.MousePointerEnum.Hourglass;
                } else {
                    m_pApplication.MousePointer = (short)Lime.MousePointerEnum.Default;
                }
            }
        }
        
        ///<summary>
        /// For accessing users within Lime Pro 3. More information to be
        /// found in the Lime Pro 3 object reference manual.
        ///</summary>
        public static LDE.Users Users {
            
            get {
                if (m_pUsers == null) {
                    m_pUsers = m_pApplication.Users;
                }
                
                return m_pUsers;
            }
        }
        
        /// <summary>
        /// The COM object created by this method will automatically be released
        /// when RELEASE gets called (which in turn is always called when the
        /// Globals.ThisAddIn.OnShutdown method is called).
        ///</summary>
        public static object CreateObject(string sProgId) {
            
            // Throws if called before Initialize, because m_pCache is still null.
            return m_pCache.CreateObject(sProgId);
        }
        
        /// <summary>
        /// The COM object created by this method will NEVER automatically be released
        /// when RELEASE gets called.
        /// It is only released if a specific Release is called.
        ///</summary>
        public static object CreateObjectNV(string sProgId) {
            
            return m_pCache.CreateObjectNV(sProgId);
        }
        
        ///<summary>
        /// This method is for initialization of the LimeInterOp class, typically
        /// called when the Globals.This.Addin.OnAppInitialize method is executed.
        ///</summary>
        public static void Initialize(Lime.Application pApplication) {
            
            m_pApplication = pApplication;
            // Each call creates a cache with a new key. Objects registered under an earlier key
            // stay in the container until Remove or Terminate.
            m_pCache = new ComReferences();
        }
        
        ///<summary>
        /// Method is called when Globals.ThisAddIn.Application.OnShutdown method
        /// gets called.
        ///</summary>
        public static void Release() {
            
            // Releases the keyed caches of every ComReferences instance, not only this class's.
            // Singletons such as Database and Class stay alive until Terminate.
            ComReferenceContainer.Remove();
        }

        /// <summary>
        /// Sets the cursor to the standard "default" cursor.
        /// Will do nothing if the <code>m_pApplication</code> is null
        /// (e.g. if the addin is initialized outside of Lime).
        /// </summary>
        public static void SetDefaultCursor() {

            if (m_pApplication != null) {
                m_pApplication.MousePointer = (short)Lime.MousePointerEnum.Default;
            }
        }

        ///<summary>
        /// Sets the cursor to wait.
        /// Will do nothing if the <code>m_pApplication</code> is null
        /// (e.g. if the addin is initialized outside of Lime).
        ///</summary>
        public static void SetWaitCursor() {

            if (m_pApplication != null) {
                m_pApplication.MousePointer = (short)Lime.MousePointerEnum.Hourglass;
            }
        }

        /// <summary>
        /// Captures the current pointer and hands SetWaitCursor, together with a restore action, to
        /// LambdaDisposable; meant for a using block. The restore writes back the captured value,
        /// not Default, so nested calls unwind to the outer state. Without an application, a
        /// do-nothing disposable is returned.
        /// </summary>
        public static IDisposable SetWaitCursorAndRevert()
        {
            if (m_pApplication == null) return TemplateManager.Addin.Utils.LambdaDisposable.Dummy;
            var currentPointer = m_pApplication.MousePointer;
            return new TemplateManager.Addin.Utils.LambdaDisposable(
                SetWaitCursor,
                () => {
                    // Checked again because Terminate may have cleared the application before the
                    // disposable is disposed.
                    if(m_pApplication != null) {
                        m_pApplication.MousePointer = currentPointer;
                    }
                });
        }

        ///<summary>
        /// Clean up all the objects.
        ///</summary>
        public static void Terminate() {
            
            // COM references are released first. The cached fields are then cleared so the lazy
            // getters read from the new application after a later Initialize. The logger is
            // kept, so code that logs after Terminate (finalizers) still can.
            ComReferenceContainer.Terminate();
            m_pActiveUser = null;
            m_pUsers = null;
            m_pExplorers = null;
            m_pClasses = null;
            m_pDatabase = null;
            m_pSettings = null;
            m_pLog = null;
            m_pApplication = null;
        }
    }
}

namespace Nordalix.Addin {

    /// <summary>
    /// The pointers LimeInterop.MousePointer sets, with the host's values.
    /// </summary>
    internal enum MousePointerEnum {
        Default = Lime.MousePointerEnum.Default,
        HourGlass = Lime.MousePointerEnum.Hourglass
    }
}
