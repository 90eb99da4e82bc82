using P7DataCenter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Telerik.Windows.Documents.FormatProviders.Html;
using Telerik.Windows.Documents.Model;

namespace LanbeTo.Classes
{
    // Dynamic fields of the report templates are written {{Name}} in their HTML. Name is:
    // - the name of an exam value (table exam id, name, value of P7DataCenter),
    // - a property of the current patient (Pati_LastName, FullName, ...),
    // - a property of the workshop project (Proj_Type, ...).
    // Comparison templates get the values of both exams side by side ("first / second"). A field without a value is
    // left empty.
    public static class Utilities
    {
        private static readonly Regex Field = new Regex(@"\{\{\s*([^{}]+?)\s*\}\}");

        public static RadDocument FillDynamicContent(string html, HtmlFormatProvider provider, string examId, string projectId)
        {
            Dictionary<string, string> values = ExamValues(examId);
            AddProperties(values, PodosatControls.Tools.CurrentPatient);
            if (!string.IsNullOrEmpty(projectId))
            {
                AddProperties(values, PodosatDataProvider.GetWorkshopProjectByID(projectId));
            }

            return provider.Import(ReplaceFields(html, values));
        }

        public static RadDocument FillDynamicContentCompare(string html, HtmlFormatProvider provider, string firstExamId, string secondExamId)
        {
            Dictionary<string, string> first = ExamValues(firstExamId);
            Dictionary<string, string> second = ExamValues(secondExamId);

            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string name in first.Keys.Union(second.Keys))
            {
                first.TryGetValue(name, out string firstValue);
                second.TryGetValue(name, out string secondValue);
                values[name] = firstValue + " / " + secondValue;
            }
            AddProperties(values, PodosatControls.Tools.CurrentPatient);

            return provider.Import(ReplaceFields(html, values));
        }

        private static Dictionary<string, string> ExamValues(string examId)
        {
            if (string.IsNullOrEmpty(examId))
                return new Dictionary<string, string>();

            return new Dictionary<string, string>(PodosatDataProvider.GetExamValues(examId));
        }

        private static void AddProperties(Dictionary<string, string> values, object entity)
        {
            if (entity == null)
                return;

            foreach (var property in entity.GetType().GetProperties())
            {
                object value = property.GetValue(entity);
                values[property.Name] = value is DateTime date ? string.Format(PodosatControls.Tools.DateFormat, date) : Convert.ToString(value);
            }
        }

        private static string ReplaceFields(string html, Dictionary<string, string> values)
        {
            return Field.Replace(html ?? string.Empty, match =>
            {
                values.TryGetValue(match.Groups[1].Value, out string value);
                return WebUtility.HtmlEncode(value ?? string.Empty);
            });
        }
    }
}
