/*
 * Lets the operator pick a left and right STL pair, writes the chosen insole settings and file
 * paths to an INI file, and reshapes the meshes through MeshLabHelper before running an external
 * program. btnBrowse_Click fills txtSource, the two path labels and missingFile; btnGenerate_Click
 * reads that state, so a browse must come first. Generation writes every combo box value to the
 * INI file and prepares the processed meshes. It then creates a timestamped output folder, records
 * it in the file, runs the program, waits for it to exit and opens the folder.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using CallaTia.Helpers;
using System.IO;
using Microsoft.Win32;
using CapronCAD.LIB.Classes;



namespace CallaTia.BelteTor
{
    /// <summary>
    /// Interaction logic for Printer3D.xaml
    /// </summary>
    public partial class Printer3D : UserControl
    {
        /// <summary>
        /// One dialog is reused across every browse click, so its filter and file name are set
        /// again before each showing.
        /// </summary>
        OpenFileDialog ofd = new OpenFileDialog();
        /// <summary>
        /// Empty means both files of the pair were found. "left" or "right" names the partner file
        /// that is absent, and btnGenerate_Click refuses to generate while it is set.
        /// </summary>
        string missingFile = string.Empty;
        /// <summary>
        /// Built in the constructor from iniFilePath_. Every settings and path write in
        /// btnGenerate_Click goes through this one editor.
        /// </summary>
        IniFileEditor iniEditor;
        public Printer3D()
        {
            InitializeComponent();
            // The settings file and the printing program are both expected in the
            // StaticValues.BelteTor_Printer3DRoot folder. The field initializers below run
            // before this body, so these assignments replace their empty values.
            iniFilePath_ = System.IO.Path.Combine(StaticValues.BelteTor_Printer3DRoot, "printing3dSettings.ini");
            sensorExePath_ = System.IO.Path.Combine(StaticValues.BelteTor_Printer3DRoot, "3dPrinter.exe");
            iniEditor = new IniFileEditor(iniFilePath_);
        }

        string iniFilePath_ = "";
        string sensorExePath_ = "";

        /// <summary>
        /// These strings are the section and key names written into the INI file exactly as they
        /// stand, so changing one changes the name the file carries. FILES holds paths, sizes and
        /// names, INSOLE_COMMONS the common settings and INSOLE_OBLIQUE the side percentages and
        /// shrinks.
        /// </summary>
        string FILES_HEADER = "FILES";
        string LEFT_STL_FILE_NAME = "LEFT_STL_FILE_NAME";
        string RIGHT_STL_FILE_NAME = "RIGHT_STL_FILE_NAME";
        string TARGET_PATH = "TARGET_PATH";

        string LEFT_INSOLE_SIZE = "LEFT_INSOLE_SIZE";
        string RIGHT_INSOLE_SIZE = "RIGHT_INSOLE_SIZE";

        string LEFT_INSOLE_NAME = "LEFT_INSOLE_NAME";
        string RIGHT_INSOLE_NAME = "RIGHT_INSOLE_NAME";

        string INSOLE_COMMONS_HEADER = "INSOLE_COMMONS";
        string INSOLE_TYPE = "INSOLE_TYPE";
        string INSOLE_TICKNESS = "INSOLE_TICKNESS";
        string INSOLE_HEEL_PERCENTAGE = "INSOLE_HEEL_PERCENTAGE";

        string INSOLE_OBLIQUE_HEADER = "INSOLE_OBLIQUE";
        string INSOLE_LATERAL_HEEL_PERCENTAGE = "INSOLE_LATERAL_HEEL_PERCENTAGE";
        string INSOLE_LATERAL_MIDFOOT_PERCENTAGE = "INSOLE_LATERAL_MIDFOOT_PERCENTAGE";
        string INSOLE_MEDIAL_HEEL_PERCENTAGE = "INSOLE_MEDIAL_HEEL_PERCENTAGE";
        string INSOLE_MEDIAL_MIDFOOT_PERCENTAGE = "INSOLE_MEDIAL_MIDFOOT_PERCENTAGE";
        string INSOLE_HEEL_SHRINK = "INSOLE_HEEL_SHRINK";
        string INSOLE_MIDFOOT_LATERAL_SHRINK = "INSOLE_MIDFOOT_LATERAL_SHRINK";
        string INSOLE_MIDFOOT_MEDIAL_SHRINK = "INSOLE_MIDFOOT_MEDIAL_SHRINK";

        /// <summary>
        /// Selecting index 0 shows the spOblique panel and any other index collapses it. The null
        /// check skips the change if the panel does not exist yet.
        /// </summary>
        private void cmbInsoleType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (spOblique != null)
            {
                if ((sender as System.Windows.Controls.Primitives.Selector).SelectedIndex == 0)
                {
                    spOblique.Visibility = Visibility.Visible;
                }
                else
                {
                    spOblique.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            // The file name is cleared so that a cancelled dialog leaves a length of 0.
            // missingFile, the source folder and both labels are reset so that an earlier pick
            // cannot block or enable generation.
            ofd.FileName = "";
            missingFile =string.Empty;
            txtSource.Text = tbSourceLeft.Text = tbSourceRight.Text = "";
            ofd.Filter = "Fichiers .stl (*.stl)|*.stl";
            ofd.ShowDialog();

            // After a cancel the source folder stays empty, so a later Generate stops at the
            // "choose the files" message.
            if (ofd.FileName.Length > 0)
            {
                txtSource.Text = Path.GetDirectoryName(ofd.FileName);

                // Both sides are lowercased before comparing, so a pick named "LEFT_TOPRODUCE.STL"
                // still counts as the left file.
                string FileName = Path.GetFileName(ofd.FileName).ToLower();
                string path = "";

                // The picked file fills its own label, and the partner is looked for in the same
                // folder under its fixed name.
                if(FileName== "Left_ToProduce.stl".ToLower())
                {
                    tbSourceLeft.Text = ofd.FileName;
                    tbSourceLeft.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Green);
                    path = Path.Combine(txtSource.Text, "Right_ToProduce.stl");
                    tbSourceRight.Text = path;
                    // Green marks a partner that exists. Red marks one that is absent, and
                    // missingFile records the side so generation is blocked.
                    if (File.Exists(path))
                    {
                        tbSourceRight.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Green);
                    }
                    else
                    {
                        tbSourceRight.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Red);
                        missingFile = "right";
                    }
                }
                else
                {
                    tbSourceRight.Text = ofd.FileName;
                    tbSourceRight.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Green);
                    path = Path.Combine(txtSource.Text, "Left_ToProduce.stl"); ;
                    tbSourceLeft.Text = path;
                    if (File.Exists(path))
                    {
                        tbSourceLeft.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Green);
                    }
                    else
                    {
                        tbSourceLeft.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Red);
                        missingFile = "left";
                    }
                }


            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The target folder is refilled from StaticValues.TargetPath each time the control
            // loads.
            txtTarget.Text = StaticValues.TargetPath;
        }



        private void btnGenerate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // btnBrowse_Click clears txtSource before each dialog and sets it only when a file
                // is picked, so an empty value means no pair is chosen.
                if (txtSource.Text == "")
                {
                    MessageBox.Show("Veuillez choisir les fichiers.");
                }
                else
                {
                    if (missingFile == string.Empty)
                    {
                        // Each value is the Content text of the selected ComboBoxItem. With no
                        // selection the cast gives null and the access throws, and the catch shows
                        // the message. The oblique values are written even while spOblique is
                        // collapsed.
                        iniEditor.IniWriteValue(INSOLE_COMMONS_HEADER, INSOLE_TYPE, (cmbInsoleType.SelectedItem as ComboBoxItem).Content.ToString());
                        iniEditor.IniWriteValue(INSOLE_COMMONS_HEADER, INSOLE_TICKNESS, (cmbTemplateThickness.SelectedItem as ComboBoxItem).Content.ToString());
                        iniEditor.IniWriteValue(INSOLE_COMMONS_HEADER, INSOLE_HEEL_PERCENTAGE, (cmbHeelPercentage.SelectedItem as ComboBoxItem).Content.ToString());
                        iniEditor.IniWriteValue(INSOLE_OBLIQUE_HEADER, INSOLE_LATERAL_HEEL_PERCENTAGE, (cmbLateralHeelPercentage.SelectedItem as ComboBoxItem).Content.ToString());
                        iniEditor.IniWriteValue(INSOLE_OBLIQUE_HEADER, INSOLE_MEDIAL_HEEL_PERCENTAGE, (cmbMedialHeelPercentage.SelectedItem as ComboBoxItem).Content.ToString());
                        iniEditor.IniWriteValue(INSOLE_OBLIQUE_HEADER, INSOLE_LATERAL_MIDFOOT_PERCENTAGE, (cmbLateralMedioFootPercentage.SelectedItem as ComboBoxItem).Content.ToString());
                        iniEditor.IniWriteValue(INSOLE_OBLIQUE_HEADER, INSOLE_MEDIAL_MIDFOOT_PERCENTAGE, (cmbMedialMedioFootPercentage.SelectedItem as ComboBoxItem).Content.ToString());
                        iniEditor.IniWriteValue(INSOLE_OBLIQUE_HEADER, INSOLE_HEEL_SHRINK, (cmbHeelShrink.SelectedItem as ComboBoxItem).Content.ToString());
                        iniEditor.IniWriteValue(INSOLE_OBLIQUE_HEADER, INSOLE_MIDFOOT_MEDIAL_SHRINK, (cmbMedialMediofootShrink.SelectedItem as ComboBoxItem).Content.ToString());
                        iniEditor.IniWriteValue(INSOLE_OBLIQUE_HEADER, INSOLE_MIDFOOT_LATERAL_SHRINK, (cmbLateralMedioFootShrink.SelectedItem as ComboBoxItem).Content.ToString());

                        // The processed meshes go beside the sources under fixed names, so each
                        // run overwrites the previous ones in that folder.
                        string leftFilePathProcessed = Path.Combine(txtSource.Text, "LeftProcessed.stl");
                        string rightFilePathProcessed = Path.Combine(txtSource.Text, "RightProcessed.stl");

                        // These locals track the input of each mesh step. They start at the picked
                        // files and move to the processed paths once a step has written there.
                        string tbSourceLeftText = tbSourceLeft.Text;
                        string tbSourceRightText = tbSourceRight.Text;

                        // In monoblock mode the rotation writes the processed file first.
                        // Switching the locals makes the remesh read the rotated mesh rather than
                        // the original.
                        if (chkMonoblock.IsChecked == true)
                        {
                            MeshLabHelper.Rotate180(tbSourceLeft.Text, leftFilePathProcessed);
                            MeshLabHelper.Rotate180(tbSourceRight.Text, rightFilePathProcessed);

                            tbSourceLeftText = leftFilePathProcessed;
                            tbSourceRightText = rightFilePathProcessed;
                        }

                        // The remesh always runs. It reads either the source or the rotated mesh
                        // and writes the processed path.
                        MeshLabHelper.IsotropicRemeshForSensor(tbSourceLeftText,leftFilePathProcessed);
                        MeshLabHelper.IsotropicRemeshForSensor(tbSourceRightText,rightFilePathProcessed);

                        // From here both input and output are the processed path, so
                        // FaceOrientation rewrites that file in place.
                        tbSourceLeftText = leftFilePathProcessed;
                        tbSourceRightText = rightFilePathProcessed;

                        if (chkMonoblock.IsChecked == true)
                        {
                            MeshLabHelper.FaceOrientation(tbSourceLeftText, leftFilePathProcessed);
                            MeshLabHelper.FaceOrientation(tbSourceRightText, rightFilePathProcessed);
                        }

                        // The folder name uses two-digit day, month, hour, minute and second and a
                        // four-digit year, joined by underscores. Two runs within the same second
                        // share one folder, since CreateDirectory accepts an existing directory.
                        string path = Path.Combine(txtTarget.Text, DateTime.Now.ToString("dd_MM_yyyy_HH_mm_ss"));
                        Directory.CreateDirectory(path);
                        iniEditor.IniWriteValue(FILES_HEADER, TARGET_PATH, path);

                        // Both sizes are written as this fixed value, whatever was picked.
                        iniEditor.IniWriteValue(FILES_HEADER, LEFT_INSOLE_SIZE, "42");
                        iniEditor.IniWriteValue(FILES_HEADER, RIGHT_INSOLE_SIZE, "42");

                        // The full processed paths are stored, not just the file names.
                        iniEditor.IniWriteValue(FILES_HEADER, LEFT_STL_FILE_NAME, leftFilePathProcessed);
                        iniEditor.IniWriteValue(FILES_HEADER, RIGHT_STL_FILE_NAME, rightFilePathProcessed);

                        iniEditor.IniWriteValue(FILES_HEADER, LEFT_INSOLE_NAME, "Gauche_a_Imprimer");
                        iniEditor.IniWriteValue(FILES_HEADER, RIGHT_INSOLE_NAME, "Droit_a_Imprimer");

                        // Every INI write above comes before the start. WaitForExit blocks the UI
                        // thread until the program ends.
                        using (System.Diagnostics.Process p = System.Diagnostics.Process.Start(sensorExePath_))
                        {
                            p.WaitForExit();
                        }
                        // The folder path is started through the shell so it opens in a window.
                        // Start may return null when no new process is created, hence the
                        // null-conditional Dispose.
                        System.Diagnostics.Process.Start(path)?.Dispose();
                    }
                    else
                    {
                        // The message names the side recorded by btnBrowse_Click.
                        MessageBox.Show("Le fichier " + (missingFile == "left" ? "Left.stl" : "Right.stl") + " est introuvable.");
                    }
                    
                }
            }
            catch (Exception ex)
            {
                // Any failure in the INI writes, mesh steps, folder creation or process start ends
                // here as a message box. Files and folders already written are not rolled back.
                MessageBox.Show(ex.Message);
            }
        }
    }
}
