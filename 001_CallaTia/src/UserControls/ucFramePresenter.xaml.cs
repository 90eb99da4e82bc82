/*
 * Represents one project in the main window's list. The constructor stores the project's
 * identifiers, and Loaded shows its number. Clicking the remove image asks for confirmation and
 * hands the project ID to ParentWindow.ArrangeGrids, so ParentWindow must be set before that
 * click.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot;
using PodosatLogManager;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using System.Drawing;
using CallaTia.Helpers;
using CallaTia.UserControls;
using CallaTia.Properties;
using System.Security.Policy;
using System.Data.Entity.Migrations;
using Entity = devDept.Eyeshot.Entities;
using System.CodeDom;
using Image = System.Windows.Controls.Image;
using CapronCAD.LIB.Classes;
using devDept.Geometry;
using CallaTia;

namespace CallaTia.UserControls
{
    /// <summary>
    /// Interaction logic for ucFramePresenter.xaml
    /// </summary>
    public partial class ucFramePresenter : UserControl
    {
        public string ProjectID { get; set; }

        public string ProjectNo { get; set; }

        public string ClientCode { get; set; }

        public DateTime ProjectDate { get; set; }

        public MainWindow ParentWindow { get; set; }

        public string ProjectType { get; set; }

        /// <summary>
        /// Neither centroid is set or read in this class.
        /// </summary>
        public Point3D LeftCentroid { get; set; }

        public Point3D RightCentroid { get; set; }

        public string Proj_Type { get; set; }

        /// <summary>
        /// ProjectType and Proj_Type are separate values, each taken from its own argument.
        /// </summary>
        public ucFramePresenter(string _projectID, string _projectNo, string _clientCode, DateTime _projectDate, string _projectType, string proj_type)
        {
            InitializeComponent();
            ProjectID = _projectID;
            ProjectNo = _projectNo;
            ClientCode = _clientCode;
            ProjectDate = _projectDate;
            ProjectType = _projectType;
            Proj_Type = proj_type;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            lblProjectNo.Text = this.ProjectNo;
        }

        private void imgRemove_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only a Yes answer calls ArrangeGrids. No and closing the box leave the item in
            // place.
            if (System.Windows.MessageBox.Show("Voulez-vous enlèver l'item ? ", "Usinage 3D", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
            {
                ParentWindow.ArrangeGrids(this.ProjectID);
            }
        }
    }
}
