// Stand-in of Telerik's Padding (not the real suite), written from its callers: a page margin in device
// independent pixels.
namespace Telerik.Windows.Documents.Layout
{
    public struct Padding
    {
        public Padding(int all)
        {
            Left = all;
            Top = all;
            Right = all;
            Bottom = all;
        }

        public int Left { get; }

        public int Top { get; }

        public int Right { get; }

        public int Bottom { get; }
    }
}
