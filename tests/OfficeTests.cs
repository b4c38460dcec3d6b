/*
 * Walks a template through the temporary folder where Office edits it: export from the store, save
 * back, and restore of a file an earlier session left. It also checks the Office version read from
 * the registry and the fields and relations that the field-code menu offers. Each store test
 * starts with Host.Open, which empties the temporary folder and loads the store from the host's
 * database.
 */
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Nordalix.TemplateManager.Addin.RibbonControls;
using Xunit;
using TP = Nordalix.TemplateManager.Addin.TemplateProperties;

namespace Nordalix.TemplateManager.Addin.Tests
{
    /// <summary>
    /// What Mono runs of opening a template in Office, inserting field codes and saving it back.
    /// </summary>
    public class OfficeTests
    {
        [Fact]
        public void OpenAndSaveBack_StoresTheTemporaryFilesContent()
        {
            var host = new Host().Open();
            string offers = host.Documents + "/company/Offers";
            int offer = host.Stored("Offer", "docx", offers, "first").ID;

            string path = TP.ExportTemplateFile("Offer", "docx", offers);
            // The temporary name is the category with each slash turned into an underscore, then
            // the category separator, then name and extension; <Documents>/company/Offers with
            // Offer.docx gives <Documents>_company_Offers, the separator, Offer.docx.
            Assert.Equal(TP.GetTempDirectoryPath() + host.Documents + "_company_Offers" + TP._sCategorySeparator + "Offer.docx", path);
            Assert.Equal("first", File.ReadAllText(path));
            // The exported file is registered as an open template before it is edited.
            TP.addToOpenTemplates(path);

            File.WriteAllText(path, "edited in Word");
            // SetTemplateFile reads the edited temporary file back into the store as a pending
            // change, which ChangeHasOccured then reports.
            TP.SetTemplateFile("Offer", "docx", offer, offers);
            Assert.True(TP.ChangeHasOccured());
            Assert.Empty(TP.GetRecoveryFiles());

            TP.UpdateLDCAdmin();
            // Writing the changes to the database deletes the temporary file.
            Assert.False(File.Exists(path));
            // Loading again from the database shows that the edit was stored and not only held in
            // memory.
            TP.Initialize(host.Database);
            Assert.Equal("edited in Word", File.ReadAllText(TP.ExportTemplateFile("Offer", "docx", offers)));
            Assert.Null(TP.ExportTemplateFile("Missing", "docx", offers));
        }

        [Fact]
        public void Restore_StoresWhatAnEarlierSessionLeft()
        {
            var host = new Host().Open();
            string company = host.Documents + "/company";
            host.Stored("Offer", "docx", company, "saved");
            string temp = TP.ExportTemplateFile("Offer", "docx", company);
            File.WriteAllText(temp, "unsaved work");
            // Word's lock file takes the name "~$" plus the document's name without its first two
            // characters; it must not be taken for a leftover template.
            File.WriteAllText(TP.GetTempDirectoryPath() + "~$" + Path.GetFileName(temp).Substring(2), "Word's lock file");
            // A new Initialize stands for the next session, which finds the folder as the earlier
            // one left it.
            TP.Initialize(host.Database);

            // Single checks that only the document is listed and the lock file is not.
            InfoData left = new FileInfoData().Single();
            Assert.Equal(".docx", left.Extention);
            // The name parses back into category, name and extension; the category keeps its
            // underscore form, yet SetTemplateFile still reaches the template under the slash
            // path, as the export below shows.
            var parts = TP.GetFileNameFromFileNameAndExt(left.Name);
            TP.SetTemplateFile(parts["sFileName"], parts["sFileExtension"], parts["sCategory"]);

            Assert.True(TP.ChangeHasOccured());
            Assert.Equal("unsaved work", File.ReadAllText(TP.ExportTemplateFile("Offer", "docx", company)));
            Assert.Empty(TP.GetRecoveryFiles());
        }

        [Fact]
        public void OfficeVersion_IsReadFromTheProgIdsCurVer()
        {
            // No ProgId key exists yet, so it counts as not installed.
            Assert.False(TP.IsOfficeInstanceInstalled("TemplateManagerTest.Application"));
            using (RegistryKey key = Registry.ClassesRoot.CreateSubKey("TemplateManagerTest.Application\\CurVer"))
            {
                // The version is the number after the last dot of the CurVer default value, here
                // 16.
                key.SetValue("", "TemplateManagerTest.Application.16");
            }
            try
            {
                Assert.True(TP.IsOfficeInstanceInstalled("TemplateManagerTest.Application"));
                Assert.Equal(16, TP.GetOfficeVersion("TemplateManagerTest.Application"));
                Assert.Equal(0, TP.GetOfficeVersion("TemplateManagerTest.Missing"));
            }
            finally
            {
                Registry.ClassesRoot.DeleteSubKeyTree("TemplateManagerTest.Application");
            }
        }

        [Fact]
        public void FieldCodeMenu_ListsFieldsAndRelations()
        {
            var host = new Host();
            var data = new LimeData();
            data.SetDatabase(host.Database);

            var fields = data.getFields("company");
            // The built-in timestamp, the field hidden everywhere and the multi-link persons are
            // not offered.
            Assert.Equal(new[] { "Name", "Country", "Postal address" }, fields.Select(f => f.getLocalName()));
            Assert.Equal(64, fields[0].MaxFieldSize);
            // A field without a height attribute reports -1; the postal address reports the 3 from
            // its attribute.
            Assert.Equal(new[] { -1, -1, 3 }, fields.Select(f => f.getHeight()));

            // The link is named by its field name, which is also the linked table's name, so
            // getFields can take it.
            LimeItem employer = data.getRelations("person").Single();
            Assert.Equal("company", employer.getName());
            LimeItem name = data.getFields(employer.getName()).First();
            name.setParent(employer);
            // With the relation as its parent, the field sits one level deep and its code joins
            // both names with a dot.
            Assert.Equal(1, name.GetDepth());
            Assert.Equal("company.name", name.generateFieldCode());
            // The multi-link side is not offered as a relation.
            Assert.Empty(data.getRelations("company"));

            // The constructor's document list needs WPF, which Mono has not; the mapping needs
            // none of the instance.
            var app = (OfficeApplication)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(OfficeApplication));
            // Each localized active-user label maps to a script that reads that field of the
            // active user's record.
            Assert.Equal("vbscript:ActiveUser.Record.Value(\"email\")", app.CheckIfCustomProperty(Language.Bundle.GetString("OfficeCommandBar.ActiveUser_E-mail")));
            Assert.Equal("vbscript:ActiveUser.Record.Value(\"cellphone\")", app.CheckIfCustomProperty(Language.Bundle.GetString("OfficeCommandBar.ActiveUser_CellphoneNumber")));
        }
    }
}
