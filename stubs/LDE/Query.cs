// Stand-in for the host database's query objects (LDE.Filter, LDE.View, LDE.Query). Query.Open
// evaluates the filter over the class's records in memory and returns the view's fields as the
// XML the host gives: <data><class idclass="1" field="value" field.descriptive="text"/></data>.
namespace LDE
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;

    public enum OperatorEnum
    {
        lkOpEqual
    }

    public enum ConditionTypeEnum
    {
        lkConditionTypeUnspecified
    }

    public enum FilterDecoratorEnum
    {
        lkFilterDecoratorNone
    }

    public enum SortOrderEnum
    {
        lkSortNone
    }

    [Flags]
    public enum OpenQueryEnum
    {
        lkXML = 1,
        lkReadOnly = 2
    }

    public class Filter
    {
        internal readonly List<KeyValuePair<string, object>> Conditions = new List<KeyValuePair<string, object>>();

        /// <summary>
        /// This stub ignores the operator, condition type and decorator and keeps only an equality
        /// test on invariant text, unlike the host's filter, which applies the given operator.
        /// </summary>
        public void AddCondition(string fieldName, OperatorEnum op, object value, ConditionTypeEnum type, FilterDecoratorEnum decorator)
        {
            Conditions.Add(new KeyValuePair<string, object>(fieldName, value));
        }
    }

    public class View
    {
        internal readonly List<ViewItem> Items = new List<ViewItem>();

        public ViewItem Add(string fieldName, SortOrderEnum sortOrder, bool visible, string label)
        {
            var item = new ViewItem(fieldName);
            Items.Add(item);
            return item;
        }
    }

    public class ViewItem
    {
        internal ViewItem(string fieldName)
        {
            FieldName = fieldName;
        }

        public string FieldName { get; private set; }
    }

    public class Query
    {
        public string XMLText { get; private set; }

        /// <summary>
        /// The options, top and skip are ignored here, so every matching record comes back as XML,
        /// where the host would limit and offset the rows.
        /// </summary>
        public void Open(Class ldeClass, Filter filter, View view, OpenQueryEnum options, int top, int skip)
        {
            var data = new XElement("data");
            foreach (Record record in ldeClass.Records.Where(r => filter.Conditions.All(c => Text(ValueOf(ldeClass, r, c.Key)) == Text(c.Value))))
            {
                var row = new XElement(ldeClass.Name);
                foreach (ViewItem item in view.Items)
                {
                    row.SetAttributeValue(item.FieldName, Text(ValueOf(ldeClass, record, item.FieldName)));
                    string descriptive = Descriptive(ldeClass.Fields.Item(item.FieldName), record[item.FieldName]);
                    if (descriptive != null)
                    {
                        row.SetAttributeValue(item.FieldName + ".descriptive", descriptive);
                    }
                }
                data.Add(row);
            }
            XMLText = data.ToString();
        }

        public void Close()
        {
            XMLText = null;
        }

        private static object ValueOf(Class ldeClass, Record record, string fieldName)
        {
            return string.Equals(fieldName, "id" + ldeClass.Name, StringComparison.OrdinalIgnoreCase) ? record.ID : record[fieldName];
        }

        /// <summary>
        /// The readable text of a link (the linked record's first text field) or an option.
        /// </summary>
        private static string Descriptive(Field field, object value)
        {
            if (field == null || value == null)
            {
                return null;
            }
            if (field.Type == FieldTypeEnum.lkFieldTypeOption)
            {
                return field.Options.Where(o => o.ID == Convert.ToInt32(value)).Select(o => o.Text).FirstOrDefault();
            }
            if (field.Type == FieldTypeEnum.lkFieldTypeLink)
            {
                Class linked = field.LinkedField.Class;
                Field text = linked.Fields.Cast<Field>().FirstOrDefault(f => f.Type == FieldTypeEnum.lkFieldTypeText);
                Record target = linked.Records.FirstOrDefault(r => r.ID == Convert.ToInt32(value));
                return target == null || text == null ? null : Text(target[text.Name]);
            }
            return null;
        }

        private static string Text(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
        }
    }
}
