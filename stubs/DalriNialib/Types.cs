// Small replacement of the drawing library DalriNialib, written from its callers (BelleBex's ucDraw) only:
// the tool list, the load/save exception, the font conversions, the calibration and the overlay list of <name>Images.xml.
using System;
using System.Collections.Generic;
using System.Windows;

namespace DalriNialib
{
    // Outils du canevas (noms repris tels quels par les Tag du XAML)
    public enum ToolType
    {
        Pointer,
        Rectangle,
        Ellipse,
        LineDessin,
        Pencil,
        Text,
        Line,
        Angle,
        LineHoriz,
        LineVerti,
        Surface,
        EtalH,
        EtalL,
        Image,
        Insert
    }

    // Toute erreur de Load ou de Save
    public class DrawingCanvasException : Exception
    {
        public DrawingCanvasException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    // Police en texte pour les réglages XML
    public static class FontConversions
    {
        public static FontStyle FontStyleFromString(string value)
        {
            return (FontStyle)new FontStyleConverter().ConvertFromInvariantString(value);
        }

        public static string FontStyleToString(FontStyle value)
        {
            return value.ToString();
        }

        public static FontWeight FontWeightFromString(string value)
        {
            return (FontWeight)new FontWeightConverter().ConvertFromInvariantString(value);
        }

        public static string FontWeightToString(FontWeight value)
        {
            return value.ToString();
        }

        public static FontStretch FontStretchFromString(string value)
        {
            return (FontStretch)new FontStretchConverter().ConvertFromInvariantString(value);
        }

        public static string FontStretchToString(FontStretch value)
        {
            return value.ToString();
        }
    }

    // Etalonnage en vigueur, en cm par unité du canevas (hauteur, largeur) : tenu égal à EtalH et EtalL du canevas
    public static class Etalonnage
    {
        public static double ratioH;
        public static double ratioL;
    }

    // Contenu de <name>Images.xml : les images posées sur le dessin
    public class SerializableGridList
    {
        public List<CustomGrid> MyGrids { get; set; } = new List<CustomGrid>();
    }

    public class CustomGrid
    {
        public string ImagePath { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Left { get; set; }
        public double top { get; set; }
        public double RotationAngle { get; set; }
    }
}
