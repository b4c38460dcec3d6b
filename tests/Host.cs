using System;
using System.IO;
using Extensibility;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Nordalix.TemplateManager.Addin.Tests
{
    /// <summary>
    /// The add-in instance object the host hands to OnConnection; the add-in sets its Object.
    /// </summary>
    public class AddInInstance
    {
        public object Object { get; set; }
    }

    /// <summary>
    /// Does the host's part: a database with two document tables (company with fields and a
    /// relation, person) and one e-mail table (helpdesk), a user and two groups, and an add-in
    /// connected to it as the host connects it.
    /// </summary>
    internal sealed class Host
    {
        public LDE.Database Database { get; } = new LDE.Database();
        public Lime.Application Application { get; }
        public Addin Addin { get; } = new Addin();
        public AddInInstance Instance { get; } = new AddInInstance();

        public Host(string locale = "en-us", bool singleDocumentTable = false)
        {
            LDE.Class company = Database.Classes.Add("company");
            company.Attributes.Add("templates", "document");
            company.Fields.Add("name", "Name", LDE.FieldTypeEnum.lkFieldTypeText, 64);
            company.Fields.Add("country", "Country", LDE.FieldTypeEnum.lkFieldTypeOption, 0);
            LDE.Field address = company.Fields.Add("postaladdress", "Postal address", LDE.FieldTypeEnum.lkFieldTypeText, 256);
            address.Label = LDE.FieldLabelEnum.lkFieldLabelBusinessAddress;
            address.Attributes.Add("height", "3");
            company.Fields.Add("timestamp", "Timestamp", LDE.FieldTypeEnum.lkFieldTypeText, 20).BuiltIn = true;
            company.Fields.Add("secret", "Secret", LDE.FieldTypeEnum.lkFieldTypeText, 20).Invisible = LDE.FieldInvisibleEnum.lkFieldInvisibleEverywhere;
            LDE.Field persons = company.Fields.Add("persons", "Persons", LDE.FieldTypeEnum.lkFieldTypeMultiLink, 0);

            if (!singleDocumentTable)
            {
                LDE.Class person = Database.Classes.Add("person");
                person.Attributes.Add("templates", "document");
                person.Fields.Add("firstname", "First name", LDE.FieldTypeEnum.lkFieldTypeText, 32);
                LDE.Field employer = person.Fields.Add("company", "Employer", LDE.FieldTypeEnum.lkFieldTypeLink, 0);
                employer.LinkedField = persons;
                persons.LinkedField = employer;
            }

            LDE.Class helpdesk = Database.Classes.Add("helpdesk");
            helpdesk.Attributes.Add("templates", "email");
            Database.Classes.Add("coworker");

            Database.Groups.Add("Sales");
            Database.Groups.Add("Support");
            LDE.User user = Database.Users.Add("Anna Admin", true);

            Application = new Lime.Application(Database, user, locale);
            Language.ResourceBundle = null;
            Array custom = new object[0];
            Addin.OnConnection(Application, ext_ConnectMode.ext_cm_AfterStartup, Instance, ref custom);
        }

        public string Documents => TemplateProperties.docTopNodeName;

        public string Emails => TemplateProperties.emailTopNodeName;

        /// <summary>
        /// Opens the Template Manager's store as Addin.OpenTearOff does, with no templates left in
        /// the temporary folder.
        /// </summary>
        public Host Open()
        {
            foreach (FileInfo file in new DirectoryInfo(TemplateProperties.GetTempDirectoryPath()).GetFiles())
            {
                file.Delete();
            }
            TemplateProperties.Initialize(Application.Database);
            return this;
        }

        /// <summary>
        /// Adds a template and saves it to the database, as a user of an earlier session did.
        /// </summary>
        public TemplateProperties.LDCAdminFileWrapper Stored(string name, string extension, string category, string content = "")
        {
            var file = TemplateProperties.AddTemplateFile(name, extension, category, null, System.Text.Encoding.UTF8.GetBytes(content));
            TemplateProperties.UpdateLDCAdmin();
            return file;
        }
    }
}
