using System.Windows.Controls;
using System.Windows.Input;

namespace PodosatControls
{
    /// <summary>
    /// Show/hide switch: a click flips On, then raises Click.
    /// </summary>
    public partial class PodosatShowHide : UserControl
    {
        private bool on = true;

        /// <summary>
        /// Occurs when the user has flipped the switch.
        /// </summary>
        public event ClickEventHandler Click;

        public PodosatShowHide()
        {
            InitializeComponent();
        }

        /// <summary>
        /// true while the content is shown. The link offers the other state.
        /// </summary>
        public bool On
        {
            get { return on; }
            set
            {
                on = value;
                tbState.Text = on ? "Masquer" : "Afficher";
            }
        }

        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            On = !On;
            Click?.Invoke(this);
        }

        /// <summary>
        /// Handler of Click.
        /// </summary>
        public delegate void ClickEventHandler(object sender);
    }
}
