// Stand-in of Telerik's DocumentSelection (not the real suite), written from its callers: the whole document
// can be selected and its blocks copied as a fragment.
using Telerik.Windows.Documents.Model;

namespace Telerik.Windows.Documents.Selection
{
    public class DocumentSelection
    {
        private readonly RadDocument document;
        private bool allSelected;

        internal DocumentSelection(RadDocument document)
        {
            this.document = document;
        }

        public void SelectAll()
        {
            allSelected = true;
        }

        public DocumentFragment CopySelectedDocumentElements()
        {
            return new DocumentFragment(allSelected ? document : new RadDocument());
        }
    }
}
