// Stand-in of Telerik's DocumentPosition (not the real suite), written from its callers: the caret of a
// document is the element it was last moved to; RadDocumentEditor.InsertFragment inserts there.
using Telerik.Windows.Documents.Model;

namespace Telerik.Windows.Documents
{
    public class DocumentPosition
    {
        internal DocumentElement Element { get; private set; }

        public void MoveToDocumentElementStart(DocumentElement element)
        {
            Element = element;
        }

        public void MoveToStartOfDocumentElement(DocumentElement element)
        {
            Element = element;
        }
    }
}
