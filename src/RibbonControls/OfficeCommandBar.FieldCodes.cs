using System.Reflection;
using Nordalix.Addin;

namespace Nordalix.TemplateManager.Addin.RibbonControls
{
    /// <summary>
    /// The field code half of the command bar: fills the "insert field code" popup.
    /// </summary>
    internal partial class OfficeCommandBar
    {
        /// <summary>
        /// Relations are followed this many levels deep at most, since relations can loop (for
        /// example person to company and back). Depth 0 is a relation of the template's own class.
        /// </summary>
        private const int MaxRelationDepth = 2;

        /// <summary>
        /// Keys of the built-in entries that OfficeApplication.CheckIfCustomProperty maps to
        /// expressions.
        /// </summary>
        private static readonly string[] StaticFieldCodeKeys =
        {
            "OfficeCommandBar.ActiveUser_Name",
            "OfficeCommandBar.ActiveUser_Description",
            "OfficeCommandBar.ActiveUser_E-mail",
            "OfficeCommandBar.ActiveUser_Office_Address",
            "OfficeCommandBar.ActiveUser_Title",
            "OfficeCommandBar.ActiveUser_DirectNumber",
            "OfficeCommandBar.ActiveUser_CellphoneNumber",
            "OfficeCommandBar.Date_Now"
        };

        /// <summary>
        /// Adds a button per field of the class, and a sub-popup per relation filled with the
        /// related class's fields. A parent relation makes the field codes "relation.field".
        /// </summary>
        /// <param name="oPopup">Popup to fill.</param>
        /// <param name="sClassName">Class whose fields and relations are listed.</param>
        /// <param name="parent">Relation that led here, null for the template's own class.</param>
        public void FillMenu(object oPopup, string sClassName, LimeItem parent)
        {
            foreach (LimeItem field in _limeData.getFields(sClassName))
            {
                field.setParent(parent);
                AddPopupButton(GetControlCodePopupItem(oPopup, field.getLocalName()), field.generateFieldCode() + ";" + field.getHeight() + ";" + field.MaxFieldSize);
            }

            foreach (LimeItem relation in _limeData.getRelations(sClassName))
            {
                relation.setParent(parent);

                if (relation.GetDepth() < MaxRelationDepth)
                {
                    // The relation item's name is the linked class.
                    object oRelationPopup = GetControlCodePopup(oPopup, relation.getLocalName());
                    FillMenu(oRelationPopup, relation.getName(), relation);
                }
            }

            LimeLog.AddDebugLog(_logLocalizationText, "Filled menu for class: " + sClassName);
        }

        /// <summary>
        /// Adds the active user and date entries under their own sub-popup of the head popup.
        /// </summary>
        public void AddStaticFieldCodes()
        {
            object oStaticPopup = GetControlCodePopup(null, Language.Bundle.GetString("OfficeCommandBar.StaticFieldCodes"));

            foreach (string sKey in StaticFieldCodeKeys)
            {
                // The tag holds the translated text, which CheckIfCustomProperty maps on click.
                string sText = Language.Bundle.GetString(sKey);
                AddPopupButton(GetControlCodePopupItem(oStaticPopup, sText), sText + ";-1;0");
            }

            LimeLog.AddDebugLog(_logLocalizationText, "Added static field codes.");
        }

        /// <summary>
        /// Tags a popup button with "code;height;size", sends its clicks to the parent
        /// application and keeps it, so its events stay hooked until Terminate releases it.
        /// </summary>
        private void AddPopupButton(object oButton, string sTag)
        {
            oButton.GetType().InvokeMember("Tag", BindingFlags.SetProperty, null, oButton, new object[] { sTag });
            ((Microsoft.Office.Core.CommandBarButton)oButton).Click += officeApplication.popupItem_Click;
            _popupButtons.Add(oButton);
        }
    }
}
