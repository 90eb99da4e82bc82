// Small replacement of the drawing library's canvas (DalriNialib.DrawingCanvas), written from its callers (BelleBex's ucDraw)
// only. The drawn objects are plain data painted in OnRender (and by Draw for printing), kept in the drawing XML, with an
// undo history made of copies.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace DalriNialib
{
    public class DrawingCanvas : Canvas
    {
        private List<DrawnObject> objects = new List<DrawnObject>();
        private readonly Stack<List<DrawnObject>> undoStack = new Stack<List<DrawnObject>>();
        private readonly Stack<List<DrawnObject>> redoStack = new Stack<List<DrawnObject>>();
        // Objet en cours de tracé
        private DrawnObject current;
        // Etat avant un déplacement au pointeur, mis dans l'historique au premier mouvement
        private List<DrawnObject> moveStart;
        private Point lastPoint;
        private bool isDirty;
        private bool clip = true;
        private double actualScale = 1;
        private double etalH = 1;
        private double etalL = 1;

        public Grid ParentGrid { get; set; }
        public List<Grid> ImageGridList { get; set; }
        public ToolType Tool { get; set; }
        public double LineWidth { get; set; } = 1;
        public Color ObjectColor { get; set; } = Colors.Black;
        public double TextFontSize { get; set; } = 12;
        public string TextFontFamilyName { get; set; } = "Arial";
        public FontStyle TextFontStyle { get; set; } = FontStyles.Normal;
        public FontWeight TextFontWeight { get; set; } = FontWeights.Normal;
        public FontStretch TextFontStretch { get; set; } = FontStretches.Normal;

        public event RoutedEventHandler IsDirtyChanged;
        public event RoutedEventHandler ZoomingAreaChanged;

        // Etalonnage vertical (cm par unité du canevas), gardé aussi dans Etalonnage : les mesures l'utilisent
        public double EtalH
        {
            get { return etalH; }
            set
            {
                etalH = value;
                Etalonnage.ratioH = value;
                InvalidateVisual();
            }
        }

        // Etalonnage horizontal
        public double EtalL
        {
            get { return etalL; }
            set
            {
                etalL = value;
                Etalonnage.ratioL = value;
                InvalidateVisual();
            }
        }

        // Echelle d'affichage : l'épaisseur des traits lui est inverse, pour rester la même à l'écran
        public double ActualScale
        {
            get { return actualScale; }
            set
            {
                actualScale = value;
                InvalidateVisual();
                ZoomingAreaChanged?.Invoke(this, new RoutedEventArgs());
            }
        }

        public bool IsDirty
        {
            get { return isDirty; }
            private set
            {
                if (isDirty == value)
                    return;
                isDirty = value;
                IsDirtyChanged?.Invoke(this, new RoutedEventArgs());
            }
        }

        public bool CanDelete => objects.Any(o => o.Selected);
        public bool CanDeleteAll => objects.Count > 0;
        public bool CanMoveToBack => CanDelete;
        public bool CanMoveToFront => CanDelete;
        public bool CanSelectAll => objects.Count > 0;
        public bool CanUnselectAll => CanDelete;
        public bool CanSetProperties => CanDelete;
        public bool CanUndo => undoStack.Count > 0;
        public bool CanRedo => redoStack.Count > 0;

        #region fichiers
        public void Load(string fileName)
        {
            try
            {
                XElement root = XElement.Load(fileName);
                XElement list = root.Element("Graphics");
                if (root.Name != "Graphics" || list == null)
                    throw new InvalidDataException("Ce fichier n'est pas un dessin.");
                objects = list.Elements("Object").Select(FromXml).ToList();
            }
            catch (Exception ex)
            {
                throw new DrawingCanvasException(ex.Message, ex);
            }
            Reset();
        }

        // Ecrit le dessin, puis <name>Images.xml avec les images posées dessus (ImageGridList)
        public void Save(string fileName)
        {
            try
            {
                new XElement("Graphics", new XElement("Graphics", objects.Select(ToXml))).Save(fileName);
                SerializableGridList grids = new SerializableGridList();
                foreach (Grid grid in ImageGridList ?? new List<Grid>())
                {
                    Image img = grid.Children.OfType<Image>().First();
                    grids.MyGrids.Add(new CustomGrid
                    {
                        ImagePath = img.Tag as string,
                        Width = grid.Width,
                        Height = grid.Height,
                        Left = grid.Margin.Left,
                        top = grid.Margin.Top,
                        RotationAngle = (img.RenderTransform as RotateTransform)?.Angle ?? 0
                    });
                }
                string imagesFile = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName) + "Images.xml");
                using (FileStream stream = new FileStream(imagesFile, FileMode.Create))
                    new XmlSerializer(typeof(SerializableGridList)).Serialize(stream, grids);
            }
            catch (Exception ex)
            {
                throw new DrawingCanvasException(ex.Message, ex);
            }
            IsDirty = false;
        }

        // Etalonnage gardé à côté du dessin : X = EtalH, Y = EtalL
        public void WriteEtalonnages(double etalH, double etalL, string path)
        {
            using (FileStream stream = new FileStream(path, FileMode.Create))
                new XmlSerializer(typeof(Point)).Serialize(stream, new Point(etalH, etalL));
        }

        public void Clear()
        {
            objects = new List<DrawnObject>();
            Reset();
        }

        private void Reset()
        {
            undoStack.Clear();
            redoStack.Clear();
            current = null;
            IsDirty = false;
            InvalidateVisual();
        }
        #endregion

        #region édition
        public void Undo()
        {
            if (undoStack.Count == 0)
                return;
            redoStack.Push(objects);
            objects = undoStack.Pop();
            IsDirty = true;
            InvalidateVisual();
        }

        public void Redo()
        {
            if (redoStack.Count == 0)
                return;
            undoStack.Push(objects);
            objects = redoStack.Pop();
            IsDirty = true;
            InvalidateVisual();
        }

        public void SelectAll()
        {
            objects.ForEach(o => o.Selected = true);
            InvalidateVisual();
        }

        public void UnselectAll()
        {
            objects.ForEach(o => o.Selected = false);
            InvalidateVisual();
        }

        public void Delete()
        {
            Change(() => objects.RemoveAll(o => o.Selected));
        }

        public void DeleteAll()
        {
            if (objects.Count > 0)
                Change(() => objects.Clear());
        }

        public void MoveToFront()
        {
            Change(() =>
            {
                List<DrawnObject> selection = objects.Where(o => o.Selected).ToList();
                objects.RemoveAll(o => o.Selected);
                objects.AddRange(selection);
            });
        }

        public void MoveToBack()
        {
            Change(() =>
            {
                List<DrawnObject> selection = objects.Where(o => o.Selected).ToList();
                objects.RemoveAll(o => o.Selected);
                objects.InsertRange(0, selection);
            });
        }

        // Applique l'épaisseur, la couleur et la police courantes à la sélection
        public void SetProperties()
        {
            Change(() => objects.Where(o => o.Selected).ToList().ForEach(SetStyle));
        }

        // Retire les traits d'étalonnage
        public void DeleteEtal()
        {
            if (objects.Any(o => o.Type == ToolType.EtalH || o.Type == ToolType.EtalL))
                Change(() => objects.RemoveAll(o => o.Type == ToolType.EtalH || o.Type == ToolType.EtalL));
        }

        public void RemoveClip()
        {
            clip = false;
            InvalidateVisual();
        }

        public void RefreshClip()
        {
            clip = true;
            InvalidateVisual();
        }

        // Toute modification passe par ici : l'état d'avant va dans l'historique
        private void Change(Action action)
        {
            undoStack.Push(objects.Select(o => o.Copy()).ToList());
            redoStack.Clear();
            action();
            IsDirty = true;
            InvalidateVisual();
        }

        private void SetStyle(DrawnObject o)
        {
            o.Color = ObjectColor;
            o.LineWidth = LineWidth;
            o.FontFamilyName = TextFontFamilyName;
            o.FontSize = TextFontSize;
            o.FontStyle = TextFontStyle;
            o.FontWeight = TextFontWeight;
            o.FontStretch = TextFontStretch;
        }
        #endregion

        #region souris
        public DrawingCanvas()
        {
            Focusable = true;
        }

        // Surface de dessin : elle prend le clavier quand un bouton de la souris s'y enfonce
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            Point p = e.GetPosition(this);
            if (current != null && current.Type == ToolType.Angle && current.Points.Count == 3)
            {
                // Troisième clic de l'angle : fixe le second côté
                current.Points[2] = p;
                Finish();
                return;
            }
            switch (Tool)
            {
                case ToolType.Image:
                case ToolType.Insert:
                    // ucDraw traite ces clics
                    return;
                case ToolType.Pointer:
                    DrawnObject hit = objects.LastOrDefault(o => Bounds(o).Contains(p));
                    if (Keyboard.Modifiers != ModifierKeys.Control && (hit == null || !hit.Selected))
                        objects.ForEach(o => o.Selected = false);
                    if (hit != null)
                    {
                        hit.Selected = true;
                        moveStart = objects.Select(o => o.Copy()).ToList();
                        lastPoint = p;
                        CaptureMouse();
                    }
                    InvalidateVisual();
                    return;
                case ToolType.Text:
                    string text = InputBox.Ask("Texte :");
                    if (!string.IsNullOrEmpty(text))
                        Change(() => objects.Add(NewObject(p, text)));
                    return;
                default:
                    current = NewObject(p, null);
                    current.Points.Add(p);
                    CaptureMouse();
                    return;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Point p = e.GetPosition(this);
            if (current != null)
            {
                if (current.Type == ToolType.Pencil || current.Type == ToolType.Surface)
                {
                    if (e.LeftButton == MouseButtonState.Pressed)
                        current.Points.Add(p);
                }
                else
                    current.Points[current.Points.Count - 1] = Constrain(current.Type, current.Points[0], p);
                InvalidateVisual();
            }
            else if (Tool == ToolType.Pointer && IsMouseCaptured)
            {
                if (moveStart != null)
                {
                    undoStack.Push(moveStart);
                    redoStack.Clear();
                    moveStart = null;
                }
                Vector delta = p - lastPoint;
                lastPoint = p;
                foreach (DrawnObject o in objects.Where(o => o.Selected))
                    o.Points = o.Points.Select(pt => pt + delta).ToList();
                IsDirty = true;
                InvalidateVisual();
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            ReleaseMouseCapture();
            moveStart = null;
            if (current == null)
                return;
            if (current.Type == ToolType.Angle && current.Points.Count == 2)
                current.Points.Add(current.Points[1]); // le second côté suit la souris jusqu'au clic suivant
            else
                Finish();
        }

        private DrawnObject NewObject(Point p, string text)
        {
            DrawnObject o = new DrawnObject { Type = Tool, Text = text };
            o.Points.Add(p);
            SetStyle(o);
            return o;
        }

        // Lignes horizontales et verticales (mesures et étalonnages)
        private static Point Constrain(ToolType type, Point start, Point p)
        {
            if (type == ToolType.LineHoriz || type == ToolType.EtalL)
                return new Point(p.X, start.Y);
            if (type == ToolType.LineVerti || type == ToolType.EtalH)
                return new Point(start.X, p.Y);
            return p;
        }

        private void Finish()
        {
            DrawnObject o = current;
            current = null;
            InvalidateVisual();
            Vector size = o.Points[o.Points.Count - 1] - o.Points[0];
            if (o.Points.Count == 2 && size.Length == 0)
                return; // simple clic : rien à dessiner
            if (o.Type == ToolType.EtalH || o.Type == ToolType.EtalL)
            {
                // Le trait d'étalonnage et sa longueur réelle donnent les cm par unité
                string answer = InputBox.Ask("Longueur réelle du trait (cm) :");
                if (!double.TryParse(answer?.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double cm) || cm <= 0)
                    return;
                if (o.Type == ToolType.EtalH)
                    EtalH = cm / Math.Abs(size.Y);
                else
                    EtalL = cm / Math.Abs(size.X);
            }
            Change(() => objects.Add(o));
        }
        #endregion

        #region dessin
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            Draw(dc);
            Pen selection = new Pen(Brushes.Blue, 1 / actualScale) { DashStyle = DashStyles.Dash };
            foreach (DrawnObject o in objects.Where(o => o.Selected))
                dc.DrawRectangle(null, selection, Bounds(o));
        }

        public void Draw(DrawingContext dc)
        {
            if (clip)
                dc.PushClip(new RectangleGeometry(new Rect(RenderSize)));
            foreach (DrawnObject o in objects)
                DrawObject(dc, o);
            if (current != null)
                DrawObject(dc, current);
            if (clip)
                dc.Pop();
        }

        private void DrawObject(DrawingContext dc, DrawnObject o)
        {
            Brush brush = new SolidColorBrush(o.Color);
            Pen pen = new Pen(brush, o.LineWidth / actualScale);
            List<Point> p = o.Points;
            Point first = p[0];
            Point last = p[p.Count - 1];
            switch (o.Type)
            {
                case ToolType.Rectangle:
                    dc.DrawRectangle(null, pen, new Rect(first, last));
                    break;
                case ToolType.Ellipse:
                    Rect r = new Rect(first, last);
                    dc.DrawEllipse(null, pen, new Point(r.X + r.Width / 2, r.Y + r.Height / 2), r.Width / 2, r.Height / 2);
                    break;
                case ToolType.Text:
                    dc.DrawText(TextOf(o), first);
                    break;
                case ToolType.Pencil:
                case ToolType.Surface:
                    StreamGeometry geometry = new StreamGeometry();
                    using (StreamGeometryContext context = geometry.Open())
                    {
                        context.BeginFigure(first, false, o.Type == ToolType.Surface);
                        context.PolyLineTo(p.Skip(1).ToList(), true, true);
                    }
                    dc.DrawGeometry(null, pen, geometry);
                    break;
                case ToolType.Angle:
                    dc.DrawLine(pen, first, p[1]);
                    if (p.Count > 2)
                        dc.DrawLine(pen, first, p[2]);
                    break;
                default:
                    // LineDessin, et les traits de mesure et d'étalonnage
                    dc.DrawLine(pen, first, last);
                    break;
            }
            string measure = Measure(o);
            if (measure != null)
                dc.DrawText(new FormattedText(measure, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Arial"),
                    12 / actualScale, brush, VisualTreeHelper.GetDpi(this).PixelsPerDip), last + new Vector(4, 4) / actualScale);
        }

        // Valeur affichée par un outil de mesure : cm, degrés ou cm², d'après EtalH et EtalL
        private string Measure(DrawnObject o)
        {
            List<Point> p = o.Points;
            switch (o.Type)
            {
                case ToolType.Line:
                case ToolType.LineHoriz:
                case ToolType.LineVerti:
                case ToolType.EtalH:
                case ToolType.EtalL:
                    return Math.Round(ToCm(p[p.Count - 1] - p[0]).Length, 2) + " cm";
                case ToolType.Angle:
                    if (p.Count < 3)
                        return null;
                    return Math.Round(Math.Abs(Vector.AngleBetween(ToCm(p[1] - p[0]), ToCm(p[2] - p[0]))), 1) + "°";
                case ToolType.Surface:
                    double area = 0;
                    for (int i = 0; i < p.Count; i++)
                    {
                        Point a = p[i];
                        Point b = p[(i + 1) % p.Count];
                        area += a.X * b.Y - b.X * a.Y;
                    }
                    return Math.Round(Math.Abs(area) / 2 * etalL * etalH, 2) + " cm²";
                default:
                    return null;
            }
        }

        private Vector ToCm(Vector v)
        {
            return new Vector(v.X * etalL, v.Y * etalH);
        }

        private FormattedText TextOf(DrawnObject o)
        {
            return new FormattedText(o.Text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(new FontFamily(o.FontFamilyName), o.FontStyle, o.FontWeight, o.FontStretch),
                o.FontSize, new SolidColorBrush(o.Color), VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }

        // Zone de sélection d'un objet
        private Rect Bounds(DrawnObject o)
        {
            Rect r = new Rect(o.Points[0], o.Points[0]);
            if (o.Type == ToolType.Text)
            {
                FormattedText text = TextOf(o);
                r.Size = new Size(text.Width, text.Height);
            }
            foreach (Point p in o.Points)
                r.Union(p);
            r.Inflate(4, 4);
            return r;
        }
        #endregion

        #region XML
        private static XElement ToXml(DrawnObject o)
        {
            return new XElement("Object",
                new XAttribute("Type", o.Type),
                new XAttribute("Points", new PointCollection(o.Points).ToString(CultureInfo.InvariantCulture)),
                new XAttribute("Color", o.Color),
                new XAttribute("LineWidth", o.LineWidth),
                o.Text == null ? null : new XAttribute("Text", o.Text),
                new XAttribute("FontFamily", o.FontFamilyName),
                new XAttribute("FontSize", o.FontSize),
                new XAttribute("FontStyle", FontConversions.FontStyleToString(o.FontStyle)),
                new XAttribute("FontWeight", FontConversions.FontWeightToString(o.FontWeight)),
                new XAttribute("FontStretch", FontConversions.FontStretchToString(o.FontStretch)));
        }

        private static DrawnObject FromXml(XElement e)
        {
            return new DrawnObject
            {
                Type = (ToolType)Enum.Parse(typeof(ToolType), (string)e.Attribute("Type")),
                Points = PointCollection.Parse((string)e.Attribute("Points")).ToList(),
                Color = (Color)ColorConverter.ConvertFromString((string)e.Attribute("Color")),
                LineWidth = (double)e.Attribute("LineWidth"),
                Text = (string)e.Attribute("Text"),
                FontFamilyName = (string)e.Attribute("FontFamily"),
                FontSize = (double)e.Attribute("FontSize"),
                FontStyle = FontConversions.FontStyleFromString((string)e.Attribute("FontStyle")),
                FontWeight = FontConversions.FontWeightFromString((string)e.Attribute("FontWeight")),
                FontStretch = FontConversions.FontStretchFromString((string)e.Attribute("FontStretch"))
            };
        }
        #endregion
    }

    // Un objet dessiné : ses points (un pour le texte, deux pour les formes, trois pour l'angle, n au crayon) et son style
    internal class DrawnObject
    {
        public ToolType Type;
        public List<Point> Points = new List<Point>();
        public Color Color;
        public double LineWidth;
        public string Text;
        public string FontFamilyName;
        public double FontSize;
        public FontStyle FontStyle;
        public FontWeight FontWeight;
        public FontStretch FontStretch;
        public bool Selected;

        public DrawnObject Copy()
        {
            DrawnObject copy = (DrawnObject)MemberwiseClone();
            copy.Points = new List<Point>(Points);
            return copy;
        }
    }
}
