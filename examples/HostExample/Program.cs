// Does the host's part for the Template Manager add-in, and no more: it makes the host stand-in
// with a small database, connects the add-in as the host does, opens the options, opens the
// Template Manager window and shuts the add-in down, printing what each step did.
using System;
using System.Linq;
using Extensibility;
using Nordalix.Database.Administration.Full;
using Nordalix.TemplateManager.Addin;

namespace HostExample
{
    /// <summary>
    /// The add-in instance object the host hands to OnConnection; the add-in sets its Object.
    /// </summary>
    public class AddInInstance
    {
        public object Object { get; set; }
    }

    public static class Program
    {
        public static void Main()
        {
            LDE.Database database = CreateDatabase();
            var stored = new LDCAdmin(database);
            Console.WriteLine("Database: template tables " + string.Join(", ", stored.Tables.Select(t => t.Name + (t.HoldsEmails ? " (e-mail)" : " (documents)")))
                + "; templates " + string.Join(", ", stored.Files.Select(f => f["name"] + "." + f["extension"])));
            var application = new Lime.Application(database, database.Users.First(), "en-us");
            var addin = new Addin();
            var instance = new AddInInstance();
            Array custom = new object[0];

            addin.OnConnection(application, ext_ConnectMode.ext_cm_AfterStartup, instance, ref custom);
            Console.WriteLine("OnConnection: the add-in set the instance's Object: " + (instance.Object == addin));

            try
            {
                foreach (Lime.PropertyPage page in application.ShowOptions())
                {
                    Console.WriteLine("Options page: " + page.Caption);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Options: the page could not be made here; it hosts WPF (" + e.Message + ")");
            }

            try
            {
                addin.OpenTearOff();
            }
            catch (Exception e)
            {
                Console.WriteLine("OpenTearOff: the window could not open here; it is WPF (" + e.Message + ")");
            }

            addin.OnBeginShutdown(ref custom);
            addin.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            Console.WriteLine("OnBeginShutdown, OnDisconnection: both returned.");
        }

        /// <summary>
        /// Two document tables and an e-mail table with fields, a user, a group and a few
        /// templates.
        /// </summary>
        private static LDE.Database CreateDatabase()
        {
            var database = new LDE.Database();
            LDE.Class company = database.Classes.Add("company");
            company.Attributes.Add("templates", "document");
            company.Fields.Add("name", "Name", LDE.FieldTypeEnum.lkFieldTypeText, 64);
            LDE.Class person = database.Classes.Add("person");
            person.Attributes.Add("templates", "document");
            person.Fields.Add("firstname", "First name", LDE.FieldTypeEnum.lkFieldTypeText, 32);
            LDE.Class helpdesk = database.Classes.Add("helpdesk");
            helpdesk.Attributes.Add("templates", "email");
            helpdesk.Fields.Add("title", "Title", LDE.FieldTypeEnum.lkFieldTypeText, 128);
            database.Users.Add("Anna Admin", true);
            database.Groups.Add("Sales");

            var admin = new LDCAdmin(database);
            AddTemplate(admin, "company", "Offers", "Offer", "docx");
            AddTemplate(admin, "company", "Offers/2024", "Price list", "xlsx");
            AddTemplate(admin, "person", "", "Welcome letter", "doc");
            AddTemplate(admin, "helpdesk", "", "Case answer", "msg");
            admin.Commit();
            return database;
        }

        private static void AddTemplate(LDCAdmin admin, string table, string folder, string name, string extension)
        {
            TemplateFile file = admin.AddFile();
            file["table"] = table;
            file["folder"] = folder;
            file["name"] = name;
            file["extension"] = extension;
        }
    }
}
