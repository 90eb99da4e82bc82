/*
 * Plain data object for showing one project: identifiers, date, client code, template and size,
 * and file paths to the left and right footprints and STL meshes; the context has no DbSet for it.
 */
using System;
namespace CallaTia.EF
{
    public class ProjectToshow
    {
        public string ID { get; set; }
        public DateTime Date { get; set; }
        public string ClientCode { get; set; }

        public string LeftFootPrintPath { get; set; }
        public string RightFootPrintPath { get; set; }

        public string TemplateName { get; set; }
        public string Size { get; set; }

        public string LeftStlPath { get; set; }
        public string RightStlPath { get; set; }

        public string ProjectNo { get; set; }
    }
}
