/*
 * Checks that the {{field}} placeholders of an HTML report template are filled from exam values,
 * the current patient and a workshop project, first for one exam and then in a compare form that
 * joins two exams' values with " / ". The patient is read from the static Tools.CurrentPatient, so
 * it must be set before filling, and the exam and project rows are registered through the base
 * class so they are deleted after the test.
 */
using System;
using System.Linq;
using Dapper;
using LanbeTo.Classes;
using P7DataCenter;
using PodosatControls;
using Telerik.Windows.Documents.FormatProviders.Html;
using Telerik.Windows.Documents.Model;
using Xunit;

namespace FrontEnd.Tests
{
    // 002: the {{fields}} of a report template filled from the exams, the current patient and the workshop project.
    public class LanbeToTests : P7DataCenterRows
    {
        /// <summary>
        /// Joins the text of every span in every paragraph of every section, so the result does not
        /// depend on how the document splits text into runs; blocks other than paragraphs are
        /// skipped.
        /// </summary>
        private static string Text(RadDocument document) =>
            string.Concat(document.Sections.SelectMany(s => s.Blocks).OfType<Paragraph>().SelectMany(p => p.Inlines).OfType<Span>().Select(s => s.Text));

        [Fact]
        public void ReportFields_FilledFromExamPatientAndProject()
        {
            string firstExam = Written("examvalue", "exva_examid", NewId()), secondExam = Written("examvalue", "exva_examid", NewId());
            string projectId = Written("workshopproject", "proj_id", NewId());
            using (var db = Connection())
            {
                db.Execute("INSERT INTO examvalue (exva_examid, exva_name, exva_value) VALUES (@firstExam, 'Pointure', '42'), (@secondExam, 'Pointure', '43')",
                    new { firstExam, secondExam });
                db.Execute("INSERT INTO workshopproject (proj_id, proj_type) VALUES (@projectId, 'MONO-BLOCK-MILLED')", new { projectId });
            }
            Tools.CurrentPatient = new Patient { Pati_LastName = "MARTIN", Pati_BirthDate = new DateTime(1970, 5, 12) };
            const string html = "<p>{{Pati_LastName}} {{Pati_BirthDate}} {{ Pointure }} {{Proj_Type}} [{{Inconnu}}]</p>";

            // The expected text shows the birth date as day/month/year, spaces inside the braces
            // ignored, the project type found by Proj_Type, and an unknown field left empty
            // between the brackets.
            Assert.Equal("MARTIN 12/05/1970 42 MONO-BLOCK-MILLED []",
                Text(Utilities.FillDynamicContent(html, new HtmlFormatProvider(), firstExam, projectId)));
            Assert.Equal("MARTIN 12/05/1970 42 / 43 []",
                Text(Utilities.FillDynamicContentCompare(html, new HtmlFormatProvider(), firstExam, secondExam)));
        }
    }
}
