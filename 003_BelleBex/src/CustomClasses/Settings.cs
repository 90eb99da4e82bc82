using System.Collections.Generic;
using System.Windows.Media;

namespace BelleBex.CustomClasses
{
    //Réglages de l'outil de dessin (enregistrés en XML par SettingsManager)
    public class Settings
    {
        public string InitialDirectory { get; set; } = "";
        public List<string> RecentFilesList { get; set; } = new List<string>();
        public double LineWidth { get; set; } = 1;
        public Color ObjectColor { get; set; } = Colors.Red;
        //Etalonnage en cm par unité de la grille : une page de 43,1 x 32,2 cm sur la grille de 525 x 700
        public double EtalH1 { get; set; } = 43.1 / 525;
        public double EtalL1 { get; set; } = 32.2 / 700;
        public double TextFontSize { get; set; } = 12;
        public string TextFontFamilyName { get; set; } = "Arial";
        public string TextFontStyle { get; set; } = "Normal";
        public string TextFontWeight { get; set; } = "Normal";
        public string TextFontStretch { get; set; } = "Normal";
    }
}
