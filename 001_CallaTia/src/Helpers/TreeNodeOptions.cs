/*
 * Holds the context menu and, depending on the constructor, a setup and an operation for one tree
 * node. Each TryGet method returns the stored value and whether it is non-null, so a value never
 * passed to the constructor yields false.
 */
using System.Windows.Forms;

namespace CallaTia.Helpers
{
    public class TreeNodeOptions
    {
        private readonly ContextMenuStrip _rightClickContextMenu;
        private readonly Operation _operation;
        private readonly MySetup _setup;

        public TreeNodeOptions(ContextMenuStrip cm, MySetup setup, Operation op)
        {
            _rightClickContextMenu = cm;
            _setup = setup;
            _operation = op;
        }

        public TreeNodeOptions(ContextMenuStrip cm, MySetup setup)
        {
            _rightClickContextMenu = cm;
            _setup = setup;
        }

        public TreeNodeOptions(ContextMenuStrip cm)
        {
            _rightClickContextMenu = cm;
        }

        /// <summary>
        /// For a value-type argument the null check is always true.
        /// </summary>
        public bool TryGetGeneric<E>(out E var, E val)
        {
            var = val;
            return val != null;
        }

        public bool TryGetOperation(out Operation operation)
        {
            return TryGetGeneric(out operation, _operation);
        }

        public bool TryGetSetup(out MySetup setup)
        {
            return TryGetGeneric(out setup, _setup);
        }

        public bool TryGetContextMenuStrip(out ContextMenuStrip cms)
        {
            return TryGetGeneric(out cms, _rightClickContextMenu);
        }

    }
}
