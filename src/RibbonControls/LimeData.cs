namespace Nordalix.TemplateManager.Addin.RibbonControls
{
	using System;
	using System.Collections.Generic;
	using stdole;
	using System.Windows;
	using LDE;
	using System.Xml.Linq;
	using System.Xml.XPath;

	/// <summary>
	/// Holds and manages settings about lime and the classes we are using
	/// </summary>
	internal class LimeData
	{
		/// <summary>
		/// Reference to the database
		/// </summary>
		private LDE.Database ldeDatabase;

		/// <summary>
		/// Initializes a new instance of the <see cref="LimeData"/> class.
		/// Initializes objects
		/// </summary>
		public LimeData()
		{
			this.ldeDatabase = null;
		}

		#region Classbehaviours

		/// <summary>
		/// Finalizer, terminates the instance
		/// </summary>
		~LimeData()
		{
			// The finalizer calls Terminate, which forces a collection and waits for finalizers,
			// and so runs on the finalizer thread.
			this.Terminate();
		}

		/// <summary>
		/// Terminates the instance (cleanup and destroy stuff that can't use a normal
		/// Finalize)
		/// and called from the Release object.
		/// </summary>
		public void Terminate()
		{
			// ldeDatabase may still be null if SetDatabase was never called.
			ObjectRelease.ReleaseComObject(ldeDatabase);
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}
		#endregion

		/// <summary>
		/// Sets the ldeDatabase object
		/// </summary>
		public void SetDatabase(LDE.Database db)
		{
			this.ldeDatabase = db;
		}

		/// <summary>
		/// Gets a list with fields from a specific class
		/// </summary>
		public List<LimeItem> getFields(string className)
		{
			// On any error the items gathered so far are still returned.
			List<LimeItem> fields = new List<LimeItem>();

			try
			{
				// If SetDatabase was not called, ldeDatabase is null; the resulting exception is
				// logged and an empty list is returned.
				if (ldeDatabase.IsOpen)
				{
					LDE.Class ldeClass = this.getClass(className);

					if (ldeClass != null)
					{
						LDE.Fields ldeFields = ldeClass.Fields;

						foreach (LDE.Field ldeField in ldeFields)
						{
							// Built-in fields, fields hidden everywhere, and multi-link fields are
							// left out.
							if (!ldeField.BuiltIn && ldeField.Invisible != LDE.FieldInvisibleEnum.lkFieldInvisibleEverywhere &&
								ldeField.Type != LDE.FieldTypeEnum.lkFieldTypeMultiLink)
							{
								LimeItem field = new LimeItem(
									ldeField, ldeField.Name, ldeField.LocalName, null);
								field.MaxFieldSize = ldeField.Length;

								fields.Add(field);

								if (this.isAddress(ldeField))
								{
									string height = "0";

									try
									{
										// A missing or unreadable height attribute keeps the
										// default "0".
										LDE.Attribute addAtt = (LDE.Attribute)ldeField.Attributes.Item("height");
										height = (string)addAtt.Value;
									}
									catch (Exception)
									{
									}

									// A height value that is not numeric throws here and aborts
									// the listing; the fields gathered so far are returned.
									field.setHeight(Convert.ToInt32(height));
								}
							}
						}
						ObjectRelease.ReleaseComObject(ldeFields);
					}
					ObjectRelease.ReleaseComObject(ldeClass);
				}
			}
			catch (Exception error)
			{
				Oops.Log("LimeData.GetFieldError", error);
			}

			return fields;
		}

		/// <summary>
		/// Gets a list of relations from a class
		/// </summary>
		public List<LimeItem> getRelations(string className)
		{
			List<LimeItem> relations = new List<LimeItem>();

			try
			{
				if (ldeDatabase.IsOpen)
				{
					LDE.Class ldeClass = this.getClass(className);

					if (ldeClass != null)
					{
						LDE.Fields ldeFields = ldeClass.Fields;

						foreach (LDE.Field ldeField in ldeFields)
						{
							// Only single-link fields are kept. The item's name is the linked
							// class, and the relation name is the field.
							if (!ldeField.BuiltIn && ldeField.Invisible != LDE.FieldInvisibleEnum.lkFieldInvisibleEverywhere &&
								ldeField.Type == LDE.FieldTypeEnum.lkFieldTypeLink)
							{
								string linkedClassName = ldeField.LinkedField.Class.Name;
								string localName = ldeField.LocalName;
								string fieldName = ldeField.Name;

								LimeItem field = new LimeItem(ldeField, linkedClassName, localName, fieldName, null);
								relations.Add(field);
							}
						}
						ObjectRelease.ReleaseComObject(ldeFields);
					}
					ObjectRelease.ReleaseComObject(ldeClass);
				}
			}
			catch (Exception error)
			{
				Oops.Log("LimeData.GetRelationError", error);
			}

			return relations;
		}

		/// <summary>
		/// Retrives a class from a class
		/// </summary>
		private LDE.Class getClass(string className)
		{
			LDE.Class ldeClass = null;

			try
			{
				// An unknown class name shows a message box and returns null, and callers skip it.
				ldeClass = (LDE.Class)ldeDatabase.Classes.Item(className);
			}
			catch (Exception e)
			{
				Oops.LogAndBox(Language.Bundle.GetString("LimeData.SourceError", className), e);
			}

			return ldeClass;
		}

		/// <summary>
		/// Returns value from a field post in a table
		/// </summary>
		public string GetValueFromField(string sPostId, string sFieldName, string sClassName)
		{
			string result = null;
			LDE.Class ldeClass = this.getClass(sClassName);

			if (ldeClass != null)
			{
				// Matches the row whose "id" + class-name field equals sPostId.
				LDE.Filter filter = new LDE.Filter();

				// Filter the primary adress view
				filter.AddCondition("id" + sClassName, LDE.OperatorEnum.lkOpEqual, sPostId, LDE.ConditionTypeEnum.lkConditionTypeUnspecified, LDE.FilterDecoratorEnum.lkFilterDecoratorNone);

				// Defines the result set (cursor)
				LDE.View lookupView = new LDE.View();

				// Add view on ID field - just to get a result returned from Open
				lookupView.Add(sFieldName, LDE.SortOrderEnum.lkSortNone, true, string.Empty);

				LDE.Query query = new LDE.Query();

				// Open query in XML and Read-only mode
				query.Open(ldeClass, filter, lookupView, LDE.OpenQueryEnum.lkXML | LDE.OpenQueryEnum.lkReadOnly, 0, 0);

				// Get the response in XML
				string xmlResult = query.XMLText;

				query.Close();

				// Find the value
				try
				{
					// The ".descriptive" attribute of the first row is read first, so linked or
					// option fields give readable text; otherwise the raw attribute is used. If
					// both fail, null is returned.
					result = XElement.Parse(xmlResult).XPathSelectElement(sClassName + "[1]").Attribute(sFieldName + ".descriptive").Value;
				}
				catch (Exception)
				{
					try
					{
						result = XElement.Parse(xmlResult).XPathSelectElement(sClassName + "[1]").Attribute(sFieldName).Value;
					}
					catch (Exception e)
					{
						Oops.Log("Failed XML parsing trying to get value from field.", e);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Checks if under a field there are adresses
		/// </summary>
		private bool isAddress(LDE.Field field)
		{
			switch (field.Label)
			{
				case LDE.FieldLabelEnum.lkFieldLabelBusinessAddress:
				case LDE.FieldLabelEnum.lkFieldLabelHomeAddress:
				case LDE.FieldLabelEnum.lkFieldLabelVisitingAddress:
					return true;
			}

			return false;
		}
	}
}
