/*
 * Drives the template store as the Template Manager's tree does: it lists table folders and
 * categories, adds, renames, copies, moves and removes templates and folders, and sets policy and
 * description. Changes stay pending in memory until UpdateLDCAdmin writes them to the host's
 * database, and Initialize reloads from the database. Several tests reload to show what was
 * stored. Names that clash get a numbered suffix, and some checks cover odd input such as empty
 * names and moves into a folder's own subfolder.
 */
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using TP = Nordalix.TemplateManager.Addin.TemplateProperties;

namespace Nordalix.TemplateManager.Addin.Tests
{
    public class TemplatePropertiesTests
    {
        /// <summary>
        /// Exports the template to its temporary file and reads the text back; the template must
        /// exist.
        /// </summary>
        private static string Content(string name, string extension, string category)
        {
            return File.ReadAllText(TP.ExportTemplateFile(name, extension, category));
        }

        [Fact]
        public void Browse_ShowsTableFoldersAndFoldersThatHoldTemplates()
        {
            var host = new Host().Open();
            string docs = host.Documents;
            // Only the deepest folder is given, but every folder above it becomes a category.
            host.Stored("Offer", "docx", docs + "/company/Offers/2024");
            host.Stored("Letter", "doc", docs + "/person");
            TP.Initialize(host.Database);

            // company and person both carry the document templates attribute, so there is more
            // than one document table.
            Assert.True(TP.HasMultipleDocTables);
            Assert.Equal(new[] { "company", "person" }, TP.GetDocTables().Select(t => t.Name));
            // Categories come back sorted and include folders that hold no template themselves,
            // such as company/Offers.
            Assert.Equal(new[] { docs + "/company", docs + "/company/Offers", docs + "/company/Offers/2024", docs + "/person" }, TP.GetDocCategories());
            // Only helpdesk is an e-mail table; coworker has no templates attribute and is not
            // listed.
            Assert.Equal(new[] { host.Emails + "/helpdesk" }, TP.GetEmailCategories());
            // Below the document root, the subcategories are the table folders.
            Assert.Equal(new[] { "company", "person" }, TP.GetSubCategories(docs).Select(f => f.Name));
            Assert.Empty(TP.GetSubCategories(host.Emails));

            // Source is the table that the category lies under, and CreatorName is the host's
            // user.
            var offer = TP.GetTemplateFiles(docs + "/company/Offers/2024").Single();
            Assert.Equal(new[] { "Offer", "docx", "company", docs + "/company/Offers/2024", "Anna Admin" },
                new[] { offer.Name, offer.Extension, offer.Source, offer.Category, offer.CreatorName });
            // A template is listed only in its own folder, not in the folders above it.
            Assert.Empty(TP.GetTemplateFiles(docs + "/company/Offers"));
            // Lookup ignores the case of the name, the category and the extension.
            Assert.Equal(offer.ID, TP.GetLDCAdminTemplate("offer", docs + "/company/offers/2024", "DOCX").ID);
            // The same name with another extension is a different template.
            Assert.Null(TP.GetLDCAdminTemplate("Offer", docs + "/company/Offers/2024", "xlsx"));
        }

        [Fact]
        public void OneDocumentTable_TheRootStandsForIt()
        {
            var host = new Host(singleDocumentTable: true).Open();
            host.Stored("Offer", "docx", host.Documents);
            host.Stored("Memo", "docx", host.Documents + "/Internal");

            Assert.False(TP.HasMultipleDocTables);
            // With one document table, the root itself stands for company.
            Assert.Equal("company", TP.GetTemplateFiles(host.Documents).Single().Source);
            // The root and its table are not listed as categories, only folders below the root.
            Assert.Equal(new[] { host.Documents + "/Internal" }, TP.GetDocCategories());
        }

        [Fact]
        public void Changes_ArePendingUntilUpdateAndGoneOnDiscard()
        {
            var host = new Host().Open();
            string company = host.Documents + "/company", person = host.Documents + "/person";
            int offer = host.Stored("Offer", "docx", company, "offer text").ID;

            // The same edits are made twice: the first time they are discarded, the second time
            // they are stored.
            void Edit()
            {
                int added = TP.AddTemplateFile("Sheet", "xlsx", company + "/New", null, null).ID;
                // Renaming keeps the ID, so the copy and the removal below still refer to the
                // renamed template by it.
                TP.RenameTemplate(offer, "Quote.docx");
                TP.CopyTemplate(offer, person, "Quote");
                TP.ChangeCategoryForTemplate(person, added);
                // Removal takes the current name and category as well as the ID.
                TP.RemoveTemplate("Quote.docx", company, offer);
            }

            Edit();
            // Terminating, even twice, keeps the pending changes.
            TP.Terminate();
            TP.Terminate();
            Assert.True(TP.ChangeHasOccured());
            // The added sheet was moved to person, and the copy is there as well.
            Assert.Equal(new[] { "Quote", "Sheet" }, TP.GetTemplateFiles(person).Select(f => f.Name).OrderBy(n => n));

            // Initialize discards pending changes and reloads what the database holds.
            TP.Initialize(host.Database);
            Assert.False(TP.ChangeHasOccured());
            Assert.Equal("Offer", TP.GetTemplateFiles(company).Single().Name);
            Assert.Empty(TP.GetTemplateFiles(person));

            Edit();
            // Once the changes are written, nothing is pending.
            TP.UpdateLDCAdmin();
            Assert.False(TP.ChangeHasOccured());
            TP.Initialize(host.Database);
            Assert.Empty(TP.GetTemplateFiles(company));
            TP.GetTemplateFiles(person).Single(f => f.Name == "Quote");
            // The copy carries the original's content.
            Assert.Equal("offer text", Content("Quote", "docx", person));
            // A template added with null content is stored as empty.
            Assert.True(TP.CheckIfEmptyTemplate(TP.GetTemplateFiles(person).Single(f => f.Name == "Sheet").ID));
        }

        [Fact]
        public void AddTemplate_IsMadeForTheTableOfItsFolderUnderANewName()
        {
            var host = new Host().Open();
            string company = host.Documents + "/company";

            // A category outside the document and e-mail roots gives null.
            Assert.Null(TP.AddTemplateFile("Letter", "docx", "Elsewhere", null, null));
            Assert.Null(TP.AddTemplateFile("", "docx", company, null, null));
            // Failed additions leave nothing pending.
            Assert.False(TP.ChangeHasOccured());

            Assert.Equal("helpdesk", TP.AddTemplateFile("Mail", "msg", host.Emails + "/helpdesk/Answers", "Answer", null).Source);
            // A folder under the document root but outside any table gives an empty Source and
            // becomes a category of its own.
            Assert.Equal("", TP.AddTemplateFile("Letter", "docx", host.Documents + "/General", null, null).Source);
            Assert.Contains(host.Documents + "/General", TP.GetDocCategories());
            TP.AddTemplateFile("Offer", "docx", company, null, null);
            // Clashes ignore case and extension: "offer" clashes with "Offer" of another extension
            // and becomes "offer (2)".
            Assert.Equal("offer (2)", TP.AddTemplateFile("offer", "xlsx", company, null, null).Name);
        }

        [Fact]
        public void ChangeName_KeepsTheExtensionAndMakesTheNameUnique()
        {
            var host = new Host().Open();
            string company = host.Documents + "/company";
            int offer = host.Stored("Offer", "docx", company).ID;
            host.Stored("Letter", "doc", company);

            Assert.Equal("Quote.docx", TP.RenameTemplate(offer, "Quote.docx"));
            // Renaming to the current name clashes with nothing and keeps it.
            Assert.Equal("Quote.docx", TP.RenameTemplate(offer, "Quote.docx"));
            // The template's own extension is added, and "letter" clashes with "Letter.doc"
            // regardless of case and extension.
            Assert.Equal("letter (2).docx", TP.RenameTemplate(offer, "letter"));
            // An empty name leaves the current name unchanged.
            Assert.Equal("letter (2).docx", TP.RenameTemplate(offer, ".docx"));
            // A different extension in the new name is kept as part of the name.
            Assert.Equal("Final.xlsx.docx", TP.RenameTemplate(offer, "Final.xlsx"));
        }

        [Fact]
        public void FolderRename_TakesEverythingBelowAlong()
        {
            var host = new Host().Open();
            string company = host.Documents + "/company";
            host.Stored("Offer", "docx", company + "/Offers/2024");
            host.Stored("Price", "xlsx", company + "/Prices");

            // The new path comes first; the folder's subfolders and templates move with it.
            Assert.True(TP.ChangeFolderName(company + "/Sales", company + "/Offers"));
            Assert.Equal(new[] { company, company + "/Prices", company + "/Sales", company + "/Sales/2024" }, TP.GetDocCategories().Take(4));
            Assert.Equal("Offer", TP.GetTemplateFiles(company + "/Sales/2024").Single().Name);

            // Renaming a folder that does not exist still succeeds.
            Assert.True(TP.ChangeFolderName(company + "/Empty2", company + "/Empty"));
            // A folder cannot be renamed onto an existing one.
            Assert.False(TP.ChangeFolderName(company + "/Prices", company + "/Sales"));
            // A table folder cannot be renamed.
            Assert.False(TP.ChangeFolderName(host.Documents + "/customer", company));
            // A rename cannot move a folder into another table.
            Assert.False(TP.ChangeFolderName(host.Documents + "/person/Sales", company + "/Sales"));
        }

        [Fact]
        public void MoveFolder_TakesItsContentsUnderAUniqueName()
        {
            var host = new Host().Open();
            string company = host.Documents + "/company", person = host.Documents + "/person";
            host.Stored("Offer", "docx", company + "/Offers/2024");
            host.Stored("Other", "docx", person + "/Offers");

            // The moved folder clashes with person/Offers and is given the suffix " (2)"; the new
            // path is returned.
            Assert.Equal(person + "/Offers (2)", TP.MoveFolder(company + "/Offers", person));
            // Templates in a moved folder take the target folder's table as their Source.
            Assert.Equal("person", TP.GetTemplateFiles(person + "/Offers (2)/2024").Single().Source);
            Assert.DoesNotContain(company + "/Offers", TP.GetDocCategories());

            // Moving a folder into its own subfolder leaves it where it was and returns its old
            // path.
            Assert.Equal(person + "/Offers", TP.MoveFolder(person + "/Offers", person + "/Offers/Sub"));
            // A table folder is not moved either.
            Assert.Equal(company, TP.MoveFolder(company, person));
        }

        [Fact]
        public void PasteTemplateFolder_CopiesTemplatesAndSubfolders()
        {
            var host = new Host().Open();
            string company = host.Documents + "/company";
            host.Stored("Offer", "docx", company + "/Offers/2024", "text");

            // Pasting copies the folder under a unique name, which is returned, and keeps the
            // original.
            Assert.Equal("Offers (2)", TP.PasteTemplateFolder(company + "/Offers", company, "Offers"));
            Assert.Equal("Offer", TP.GetTemplateFiles(company + "/Offers/2024").Single().Name);
            TP.GetTemplateFiles(company + "/Offers (2)/2024").Single();
            Assert.Equal("text", Content("Offer", "docx", company + "/Offers (2)/2024"));
        }

        [Fact]
        public void PolicyAndDescription_AreStoredWithTheTemplate()
        {
            var host = new Host().Open();
            string company = host.Documents + "/company";
            int offer = host.Stored("Offer", "docx", company).ID;

            // The policy is the set of groups; here it is only Sales.
            TP.ChangePolicy(offer, TP.GetGroups().Where(g => g.DisplayName.GetString() == "Sales"));
            TP.SetDescription(offer, "For new customers");
            TP.UpdateLDCAdmin();
            TP.Initialize(host.Database);

            Assert.Equal(new[] { "Sales" }, TP.GetGroupsByPolicy(offer).Select(g => g.DisplayName.GetString()));
            var wrapper = TP.GetTemplateFiles(company).Single();
            // The wrapper shows the policy as its group names.
            Assert.Equal("Sales", wrapper.Policy);
            Assert.Equal("For new customers", wrapper.Description);
            TP.ChangePolicy(offer, TP.GetGroupsByPolicy(offer));
            TP.SetDescription(offer, "For new customers");
            // Setting the same groups and description again counts as no change.
            Assert.False(TP.ChangeHasOccured());
        }

        [Fact]
        public void TemporaryFileName_ParsesBackForRestore()
        {
            // The name is split at the category separator, and the last dot separates name from
            // extension, so "My.offer.docx" gives "My.offer" and "docx".
            var parts = TP.GetFileNameFromFileNameAndExt("Documents_company" + TP._sCategorySeparator + "My.offer.docx");
            Assert.Equal(new[] { "Documents_company", "My.offer", "docx" }, new[] { parts["sCategory"], parts["sFileName"], parts["sFileExtension"] });
            // A name without the separator has an empty category.
            Assert.Equal("", TP.GetFileNameFromFileNameAndExt("Offer.docx")["sCategory"]);
            // With nothing before the dot, the name is empty.
            Assert.Equal("", TP.GetFileNameFromFileNameAndExt(".docx")["sFileName"]);
            // The separator is among the system strings.
            Assert.Contains(TP._sCategorySeparator, TP.GetSystemStrings());
        }
    }
}
