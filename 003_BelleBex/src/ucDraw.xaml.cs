/*
 * Shows a drawing canvas over a background picture and lets the user place, move, resize, rotate,
 * stack, save and print picture overlays on top of it. Each overlay is a Grid holding an Image.
 * Its Tag is "selectedgrid" or "notselectedgrid", and it is kept both in gridContainer.Children
 * and in drawingCanvas.ImageGridList. Mouse handlers on each overlay grid, on its eight red resize
 * handles and on its rotator share the drag-start fields, sdDirection and MouseCaptured, so only
 * one of moving, resizing or rotating acts per drag. LoadDefaultImage sets XPath, loads the
 * drawing XML and its sibling Images and Settings files, and derives the calibration ratios. The
 * autosave, print and calibration handlers later read that state.
 */
using BelleBex.CustomClasses;
using DalriNiaCommon;
using DalriNialib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Printing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Serialization;

namespace BelleBex
{
	public partial class ucDraw : UserControl
	{
		/// <summary>
		/// Frees a GDI object handle. Bitmap2BitmapImage calls it to release the HBITMAP that
		/// System.Drawing's GetHbitmap creates.
		/// </summary>
		[DllImport("gdi32.dll")]
		public static extern bool DeleteObject(IntPtr hObject);

		/// <summary>
		/// File path of the picture that the Insert tool places on the next left click on the
		/// canvas. Nothing is inserted while it is null or empty.
		/// </summary>
		public string ImagePathToPaste { get; set; }
		/// <summary>
		/// Which resize handle, or the rotator, is being dragged. brd_MouseDown and
		/// brdRotate_MouseDown set it, and both mouse-up handlers reset it to nothing. While it is
		/// nothing, dragging an overlay grid moves it instead of resizing it.
		/// </summary>
		private enum SizeDirection
		{
			up,
			down,
			right,
			left,
			upleft,
			upright,
			downleft,
			downright,
			rotate,
			nothing
		}
		/// <summary>
		/// Grid width, height and margin, and the container-relative pointer position, all captured
		/// in brd_MouseDown. Each brd_MouseMove works from this start state and not from the
		/// previous move, so rounding never accumulates during a drag.
		/// </summary>
		private double GridStartWidth;
		private double GridStartHeight;
		private double ScaleVisio;
		/// <summary>
		/// Width-to-height ratio of the grid when a resize starts, used by the corner handles to
		/// keep proportions. A 200 by 100 grid gives 2.
		/// </summary>
		private double ImageRatio = 1d;
		/// <summary>
		/// Pointer offset inside the grid at mouse-down. grd_MouseMove subtracts it so the grid
		/// keeps the same point under the cursor while it is dragged.
		/// </summary>
		private Point GridStartPoint;
		private Point RotateStartPoint;
		private Point BorderStartPoint;
		private Thickness GridStartMargin;
		private Thickness thBorder = new Thickness(2);
		/// <summary>
		/// Image angle when a rotation drag begins. Each rotation move adds the pointer's angle to
		/// this value.
		/// </summary>
		private double ImageRotationAngle = 0;
		/// <summary>
		/// Container size restored by ResetTransform. LoadDefaultImage overwrites it with the size
		/// fitted to the background picture.
		/// </summary>
		public Point InitialPoint = new Point(700, 525);
		private double HeightCm = 0;
		private double WidthCm = 0;
		/// <summary>
		/// Timer started by LoadDefaultImage. Its tick reloads XPath through the MRU handler and
		/// then stops itself.
		/// </summary>
		private DispatcherTimer tmr;
		public int RdvID;
		public int ExamID;
		public string PatientInfos;
		private DataBaseWorker dbWorker;
		private EX_RATIOS CurrentRatio;
		/// <summary>
		/// Rotation cursor built from embedded resource bytes. Both rotator borders share it.
		/// </summary>
		Cursor RotatorCursor = new Cursor(new MemoryStream(DalriNia.MyRessources.rotate));
		private bool ShowAllFootPrints = true;
		/// <summary>
		/// True while a resize handle or the rotator holds mouse capture, so grd_MouseDown does not
		/// take capture for the grid in the middle of that drag.
		/// </summary>
		private bool MouseCaptured = false;
		private SizeDirection sdDirection = SizeDirection.nothing;
		public string SourceImage = "";
		/// <summary>
		/// Path of the drawing XML. Its folder and base name also locate the Images and Settings
		/// files and the screenshots saved by the autosave and validate handlers.
		/// </summary>
		public string XPath = "";
		/// <summary>
		/// Last pointer position in gridContainer coordinates. The Image tool moves the top layer
		/// by the difference between this and the next move.
		/// </summary>
		private double XVal, YVal;
		private bool LeftButtonPressing = false;
		/// <summary>
		/// WinForms ElementHost that embeds this control. FileCloseCommand closes its form, and
		/// ResetMainImage increments its TabIndex.
		/// </summary>
		public ElementHost CurrentHost;
		private MruManager mruManager;
		private string fileName;
		/// <summary>
		/// Orientation and paper size picked from the menus. Both print methods apply them to the
		/// print ticket before the dialog opens.
		/// </summary>
		private PageOrientation pageOrientation = PageOrientation.Portrait;
		private PageMediaSizeName pageMediaSize = PageMediaSizeName.ISOA4;

		/// <summary>
		/// Starts with an empty handler so it can be raised without a null check. Raising it
		/// reveals the reset button through ucDraw_PropertyChanged.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged = (e, j) => { };

		public string CurrentLanguage = "en-GB";
		/// <summary>
		/// When false, leaving the control or releasing a key on the canvas does not autosave, and
		/// the zoom button stays hidden.
		/// </summary>
		public bool DrawScreen = true;
		public ucDraw(string _CurrentLanguage, string _PatientInfos)
		{
			// Must run first, because every later line touches elements named in the XAML.
			InitializeComponent();
			PatientInfos = _PatientInfos;
			// The canvas gets its parent grid and an empty image list before anything can add an
			// overlay grid to them.
			this.drawingCanvas.ParentGrid = this.gridContainer;
			this.drawingCanvas.ImageGridList = new List<Grid>();
			CurrentLanguage = _CurrentLanguage;
			SubscribeToEvents();

			UpdateTitle();
			InitializeDrawingCanvas();
			InitializePropertiesControls();
			InitializeMruList();
			drawingCanvas.MouseWheel += drawingCanvas_MouseWheel;
			this.Loaded += ucDraw_Loaded;
			this.slOpacity.ValueChanged += slOpacity_ValueChanged;
			this.imgRemove.MouseLeftButtonUp += imgRemove_MouseLeftButtonUp;
			this.drawingCanvas.MouseMove += drawingCanvas_MouseMove;
			this.drawingCanvas.PreviewMouseDown += drawingCanvas_PreviewMouseDown;
			this.drawingCanvas.MouseLeftButtonUp += drawingCanvas_MouseLeftButtonUp;
			this.imgOk.MouseLeftButtonUp += imgOk_MouseLeftButtonUp;
			this.imgOk.MouseLeftButtonDown += imgOk_MouseLeftButtonDown;
			// Subscribed a second time. The handler only clears LeftButtonPressing, so running it
			// twice has the same effect as running it once.
			this.drawingCanvas.MouseLeftButtonUp += drawingCanvas_MouseLeftButtonUp;
			this.drawingCanvas.KeyUp += drawingCanvas_KeyUp;
			this.drawingCanvas.MouseLeftButtonDown += drawingCanvas_MouseLeftButtonDown;
			this.drawingCanvas.ZoomingAreaChanged += drawingCanvas_ZoomingAreaChanged;
			this.MouseLeave += ucDraw_MouseLeave;
			this.buttonZoom.Visibility = Visibility.Hidden;
			miPrinter.Click += miPrinter_Click;
			miPreview.Click += miPreview_Click;
			btnResetResizing.Click += btnResetResizing_Click;
			PropertyChanged += ucDraw_PropertyChanged;
			this.txtFocus.KeyUp += txtFocus_KeyUp;
			this.miLandscape.Click += miLandscape_Click;
			this.miPortrait.Click += miPortrait_Click;
			this.miAFour.Click += miAFour_Click;
			this.miAthree.Click += miAthree_Click;

		}

		/// <summary>
		/// The paper-size and orientation handlers only store the choice. PrintWithoutBackground
		/// and PrintWithBackgroundImage read it when they build the print ticket.
		/// </summary>
		private void miAthree_Click(object sender, RoutedEventArgs e)
		{
			pageMediaSize = PageMediaSizeName.ISOA3;
		}

		private void miAFour_Click(object sender, RoutedEventArgs e)
		{
			pageMediaSize = PageMediaSizeName.ISOA4;
		}

		private void miPortrait_Click(object sender, RoutedEventArgs e)
		{
			pageOrientation = PageOrientation.Portrait;
		}

		private void miLandscape_Click(object sender, RoutedEventArgs e)
		{
			pageOrientation = PageOrientation.Landscape;
		}

		/// <summary>
		/// txtFocus takes focus when an overlay grid is released, so arrow and Delete keys arrive
		/// here. The text is cleared each time so typed characters never build up.
		/// </summary>
		private void txtFocus_KeyUp(object sender, KeyEventArgs e)
		{
			CustomKeyDown(e);
			txtFocus.Text = "";
		}
		/// <summary>
		/// Overload for keys forwarded from a WinForms host. Each arrow key moves every grid tagged
		/// selectedgrid by one unit. The left or top margin is rebuilt and the right and bottom
		/// margins are always reset to 0.
		/// </summary>
		public void CustomKeyDown(System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == System.Windows.Forms.Keys.Right)
			{
				foreach (var gr in gridContainer.Children)
				{
					if (gr is Grid && (gr as Grid).Tag != null && (gr as Grid).Tag.ToString() == "selectedgrid")
						(gr as Grid).Margin = new Thickness((gr as Grid).Margin.Left + 1, (gr as Grid).Margin.Top, 0, 0);
				}
			}
			else if (e.KeyCode == System.Windows.Forms.Keys.Left)
			{
				foreach (var gr in gridContainer.Children)
				{
					if (gr is Grid && (gr as Grid).Tag != null && (gr as Grid).Tag.ToString() == "selectedgrid")
						(gr as Grid).Margin = new Thickness((gr as Grid).Margin.Left - 1, (gr as Grid).Margin.Top, 0, 0);
				}
			}
			else if (e.KeyCode == System.Windows.Forms.Keys.Up)
			{
				foreach (var gr in gridContainer.Children)
				{
					if (gr is Grid && (gr as Grid).Tag != null && (gr as Grid).Tag.ToString() == "selectedgrid")
						(gr as Grid).Margin = new Thickness((gr as Grid).Margin.Left, (gr as Grid).Margin.Top - 1, 0, 0);
				}
			}
			else if (e.KeyCode == System.Windows.Forms.Keys.Down)
			{
				foreach (var gr in gridContainer.Children)
				{
					if (gr is Grid && (gr as Grid).Tag != null && (gr as Grid).Tag.ToString() == "selectedgrid")
						(gr as Grid).Margin = new Thickness((gr as Grid).Margin.Left, (gr as Grid).Margin.Top + 1, 0, 0);
				}
			}
			else if (e.KeyCode == System.Windows.Forms.Keys.Delete)
			{
				// Selected grids are collected first and removed afterward, so
				// gridContainer.Children is not changed while it is being enumerated. Each one is
				// removed from both the container and the canvas list.
				List<Grid> gridsDeleted = new List<Grid>();
				foreach (var gr in gridContainer.Children)
				{
					if (gr is Grid && (gr as Grid).Tag != null && (gr as Grid).Tag.ToString() == "selectedgrid")
						gridsDeleted.Add(gr as Grid);
				}
				foreach (Grid gridDeleted in gridsDeleted)
				{
					gridContainer.Children.Remove(gridDeleted);
					drawingCanvas.ImageGridList.Remove(gridDeleted);
				}
			}
		}
		/// <summary>
		/// WPF overload, called from txtFocus_KeyUp and from each overlay grid's KeyDown. The arrow
		/// keys behave as in the WinForms overload.
		/// </summary>
		public void CustomKeyDown(KeyEventArgs e)
		{
			if (e.Key == Key.Right)
			{
				foreach (var gr in gridContainer.Children)
				{
					if (gr is Grid && (gr as Grid).Tag != null && (gr as Grid).Tag.ToString() == "selectedgrid")
						(gr as Grid).Margin = new Thickness((gr as Grid).Margin.Left + 1, (gr as Grid).Margin.Top, 0, 0);
				}
			}
			else if (e.Key == Key.Left)
			{
				foreach (var gr in gridContainer.Children)
				{
					if (gr is Grid && (gr as Grid).Tag != null && (gr as Grid).Tag.ToString() == "selectedgrid")
						(gr as Grid).Margin = new Thickness((gr as Grid).Margin.Left - 1, (gr as Grid).Margin.Top, 0, 0);
				}
			}
			else if (e.Key == Key.Up)
			{
				foreach (var gr in gridContainer.Children)
				{
					if (gr is Grid && (gr as Grid).Tag != null && (gr as Grid).Tag.ToString() == "selectedgrid")
						(gr as Grid).Margin = new Thickness((gr as Grid).Margin.Left, (gr as Grid).Margin.Top - 1, 0, 0);
				}
			}
			else if (e.Key == Key.Down)
			{
				foreach (var gr in gridContainer.Children)
				{
					if (gr is Grid && (gr as Grid).Tag != null && (gr as Grid).Tag.ToString() == "selectedgrid")
						(gr as Grid).Margin = new Thickness((gr as Grid).Margin.Left, (gr as Grid).Margin.Top + 1, 0, 0);
				}
			}
			else if (e.Key == Key.Delete)
			{
				// Delete removes only the first selected grid found on each key press. The loop
				// breaks before the removal, so the collection is never changed during
				// enumeration.
				Grid gridDeleted = null;
				foreach (var gr in gridContainer.Children)
				{
					if (gr is Grid && (gr as Grid).Tag != null && (gr as Grid).Tag.ToString() == "selectedgrid")
					{
						gridDeleted = gr as Grid;
						break;
					}
				}
				if (gridDeleted != null)
				{
					gridContainer.Children.Remove(gridDeleted);
					drawingCanvas.ImageGridList.Remove(gridDeleted);
				}
			}
		}

		private void ucDraw_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Any PropertyChanged, such as the one raised on wheel zoom, reveals the button that
			// undoes pan and zoom.
			btnResetResizing.Visibility = Visibility.Visible;
		}

		private void btnResetResizing_Click(object sender, RoutedEventArgs e)
		{
			// Puts the viewbox, container size, translation and scale back to their defaults, then
			// hides the button until the next zoom.
			ResetTransform();
			btnResetResizing.Visibility = Visibility.Hidden;
		}

		private void miPreview_Click(object sender, RoutedEventArgs e)
		{
			// Snapshots gridContainer at its current render size into an Image and wraps it in a
			// FlowDocument. The viewer is measured and arranged at that size so it has a layout
			// before UserMethods.PrintPreview shows it.
			Size size = gridContainer.RenderSize;
			FlowDocumentScrollViewer viewer = new FlowDocumentScrollViewer();
			viewer.Document = new System.Windows.Documents.FlowDocument(new System.Windows.Documents.BlockUIContainer(
				new Image { Source = UserMethods.CopyScreen(gridContainer, size, 1, 1, new Point(0, 0)) }));
			viewer.Measure(size);
			viewer.Arrange(new Rect(size));
			UserMethods.PrintPreview(DalriNia.Properties.Resources.ApplicationTitle, viewer);
		}

		private void miPrinter_Click(object sender, RoutedEventArgs e)
		{
			// Makes the queue picked in the dialog the system default printer. Cancelling the
			// dialog changes nothing.
			PrintDialog dlg = new PrintDialog();
			if ((bool)dlg.ShowDialog())
				myPrinters.SetDefaultPrinter(dlg.PrintQueue.FullName);
		}

		private void drawingCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// With the Insert tool and a path set, a picture is placed with its top-left corner 40
			// units left of and 30 units above the click.
			if (drawingCanvas.Tool == ToolType.Insert)
			{
				if (!string.IsNullOrEmpty(ImagePathToPaste))
					InsertImageLayer(e.GetPosition(this.drawingCanvas).X - 40, e.GetPosition(this.drawingCanvas).Y - 30);

			}
			// Unless left Ctrl is held, every grid loses its handles and is marked
			// notselectedgrid, so a Ctrl-click keeps the current selection. The new grid from the
			// insert above is included and is already tagged notselectedgrid.
			if (!Keyboard.IsKeyDown(Key.LeftCtrl))
			{
				foreach (var gr in gridContainer.Children)
				{
					if (gr is Grid)
					{
						// Only non-Image children are removed. The index advances only past kept
						// images. For children [Image, Border, Border], i=0 keeps the image and
						// sets index to 1, then i=1 and i=2 each remove whatever sits at index 1.
						int index = 0;
						for (int i = 0, j = (gr as Grid).Children.Count; i < j; i++)
						{
							UIElement uie = (gr as Grid).Children[index];
							if (uie is Image)
								index++;
							else
								(gr as Grid).Children.Remove(uie as FrameworkElement);
						}
						(gr as Grid).Tag = "notselectedgrid";
					}
				}
			}
		}

		/// <summary>
		/// Builds an overlay grid whose top-left is at (x, y) in canvas coordinates, gives it a
		/// context menu and mouse handlers, and registers it in both the canvas list and the
		/// container. Any failure, such as an unreadable file, is reported through ParseError, and
		/// nothing is added.
		/// </summary>
		public void InsertImageLayer(double x, double y)
		{
			try
			{
				Grid gr = new Grid();
				BitmapImage bmp = new BitmapImage(new Uri(ImagePathToPaste));
				ImageSource imgs = bmp;

				gr.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
				gr.VerticalAlignment = System.Windows.VerticalAlignment.Top;
				// Pixel count divided by DPI is the picture's size in inches. That is multiplied
				// by a fixed factor and divided by the canvas calibration ratio. For example, 300
				// px at 100 dpi is 3, times 2.52 is 7.56, and with EtalH 0.05 the height is 151.2.
				double height = ((double)bmp.PixelHeight / bmp.DpiY)* 2.52 / drawingCanvas.EtalH;
				double width = ((double)bmp.PixelWidth / bmp.DpiX) * 2.65 / drawingCanvas.EtalL;
				gr.Height = height;
				gr.Width = width;
				// The tag marks this Grid as an overlay. Selection, deletion, clearing and
				// printing all find overlays by this value.
				gr.Tag = "notselectedgrid";
				Image img = new Image();
				// The image keeps its source path in its Tag. CreateImagesFromList does the same
				// for restored overlays.
				img.Tag = ImagePathToPaste;
				img.Stretch = Stretch.Fill;
				img.HorizontalAlignment = HorizontalAlignment.Left;
				img.VerticalAlignment = VerticalAlignment.Top;
				img.Width = gr.Width;
				img.Height = gr.Height;
				img.Source = imgs;
				img.Margin = new Thickness(0, 0, 0, 0);
				// The image and the grid both get a centred RotateTransform. Rotation drags change
				// the image's transform, and brdRotate_MouseDown reads its current angle.
				img.RenderTransform = new RotateTransform(0);
				img.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
				gr.Children.Add(img);
				gr.Margin = new Thickness(x, y, 0, 0);
				gr.RenderTransformOrigin = new Point(.5, .5);
				gr.RenderTransform = new RotateTransform(0);
				// Each menu item carries the grid in its Tag, so a single handler serves the items
				// of every overlay.
				ContextMenu cm = new ContextMenu();

				MenuItem miR = new MenuItem();
				miR.Header = TranslateMenu(1);
				miR.Tag = gr;
				miR.Click += miDelete_Click;
				cm.Items.Add(miR);
				MenuItem miSupprT = new MenuItem();
				miSupprT.Header = TranslateMenu(2);
				miSupprT.Tag = gr;
				miSupprT.Click += cmDeleteAll_Click;
				cm.Items.Add(miSupprT);
				MenuItem miSendToBack = new MenuItem();
				miSendToBack.Header = TranslateMenu(3);
				miSendToBack.Tag = gr;
				miSendToBack.Click += miSendToBack_Click;
				cm.Items.Add(miSendToBack);
				MenuItem miBringToFront = new MenuItem();
				miBringToFront.Header = TranslateMenu(4);
				miBringToFront.Tag = gr;
				miBringToFront.Click += miBringToFront_Click;
				cm.Items.Add(miBringToFront);
				gr.ContextMenu = cm;
				gr.MouseUp += grd_MouseUp;
				gr.MouseMove += grd_MouseMove;
				gr.MouseDown += grd_MouseDown;
				gr.KeyDown += grd_KeyDown;
				// The grid is tracked in two places. Every removal path here takes it out of both,
				// and ClearGridContainer empties the canvas list wholesale.
				drawingCanvas.ImageGridList.Add(gr);
				gridContainer.Children.Add(gr);
			}
			catch (System.Exception ex)
			{
				UserMethods.ParseError(ex, "", 6);
			}
		}

		private string TranslateMenu(int headerIndex)
		{
			// Returns a context-menu caption for index 1 to 4 (delete, delete all, send to back,
			// bring to front). Any language other than en-GB, es-ES and cs-CZ gets the French
			// text. Any other index returns an empty caption.
			string msgStaticLang = "";

			if (headerIndex == 1)
			{
				if (CurrentLanguage == "en-GB")
					msgStaticLang = "Delete image";
				else if (CurrentLanguage == "es-ES")
					msgStaticLang = "Eliminar la imagen";

				else if (CurrentLanguage == "cs-CZ")
					msgStaticLang = "Odstranit obrázek";
				else
					msgStaticLang = "Supprimer image";
			}
			else if (headerIndex == 2)
			{
				if (CurrentLanguage == "en-GB")
					msgStaticLang = "Delete all images";
				else if (CurrentLanguage == "es-ES")
					msgStaticLang = "Eliminar todas las imágenes";

				else if (CurrentLanguage == "cs-CZ")
					msgStaticLang = "Odstranit všechny obrázky";
				else
					msgStaticLang = "Supprimer toutes les images";
			}

			else if (headerIndex == 3)
			{
				if (CurrentLanguage == "en-GB")
					msgStaticLang = "Send to back";
				else if (CurrentLanguage == "es-ES")
					msgStaticLang = "Desarrollar fondo";

				else if (CurrentLanguage == "cs-CZ")
					msgStaticLang = "Rozvíjet pozadí";
				else
					msgStaticLang = "Envoyer à l'arrière";
			}

			else if (headerIndex == 4)
			{
				if (CurrentLanguage == "en-GB")
					msgStaticLang = "Bring to front";
				else if (CurrentLanguage == "es-ES")
					msgStaticLang = "Traer al frente";

				else if (CurrentLanguage == "cs-CZ")
					msgStaticLang = "Přiveďte k přední";
				else
					msgStaticLang = "Mettre en avant";
			}
			return msgStaticLang;
		}
		private void grd_KeyDown(object sender, KeyEventArgs e)
		{
			// Keys pressed while an overlay grid has focus get the same arrow-move and delete
			// handling as txtFocus.
			CustomKeyDown(e);
		}

		private void miBringToFront_Click(object sender, RoutedEventArgs e)
		{
			// Removing and re-adding puts the grid last among gridContainer's children, so it is
			// drawn above all of them.
			gridContainer.Children.Remove((sender as MenuItem).Tag as Grid);
			gridContainer.Children.Add((sender as MenuItem).Tag as Grid);
		}

		private void CreateImagesFromList(SerializableGridList sgObj)
		{
			// Rebuilds overlay grids from the deserialized list, restoring size, position and the
			// image's rotation angle. Unlike InsertImageLayer, no RenderTransform is set on the
			// grid itself; brdRotate_MouseDown adds one when it finds none. The try surrounds the
			// whole loop, so one failing entry stops the entries after it.
			try
			{
				foreach (CustomGrid obj in sgObj.MyGrids)
				{
					Grid gr = new Grid();
					ImageSource imgs = new BitmapImage(new Uri(obj.ImagePath));

					gr.HorizontalAlignment = HorizontalAlignment.Left;
					gr.VerticalAlignment = VerticalAlignment.Top;
					gr.Width = obj.Width;
					gr.Height = obj.Height;
					gr.Tag = "notselectedgrid";
					gr.Margin = new Thickness(obj.Left, obj.top, 0, 0);
					gr.RenderTransformOrigin = new Point(.5, .5);
					Image img = new Image();
					img.Stretch = Stretch.Fill;
					img.HorizontalAlignment = HorizontalAlignment.Left;
					img.VerticalAlignment = VerticalAlignment.Top;
					img.Width = gr.Width;
					img.Height = gr.Height;
					img.Source = imgs;
					img.Tag = obj.ImagePath;
					img.Margin = new Thickness(0);
					img.RenderTransform = new RotateTransform(obj.RotationAngle);
					img.RenderTransformOrigin = new Point(.5, .5);
					gr.Children.Add(img);
					ContextMenu cm = new ContextMenu();

					MenuItem miR = new MenuItem();
					miR.Header = TranslateMenu(1);
					miR.Tag = gr;
					miR.Click += miDelete_Click;
					cm.Items.Add(miR);
					MenuItem miSupprT = new MenuItem();
					miSupprT.Header = TranslateMenu(2);
					miSupprT.Tag = gr;
					miSupprT.Click += cmDeleteAll_Click;
					cm.Items.Add(miSupprT);
					MenuItem miSendToBack = new MenuItem();
					miSendToBack.Header = TranslateMenu(3);
					miSendToBack.Tag = gr;
					miSendToBack.Click += miSendToBack_Click;
					cm.Items.Add(miSendToBack);
					MenuItem miBringToFront = new MenuItem();
					miBringToFront.Header = TranslateMenu(4);
					miBringToFront.Tag = gr;
					miBringToFront.Click += miBringToFront_Click;
					cm.Items.Add(miBringToFront);
					gr.ContextMenu = cm;
					gr.MouseUp += grd_MouseUp;
					gr.MouseMove += grd_MouseMove;
					gr.MouseDown += grd_MouseDown;
					gr.KeyDown += grd_KeyDown;
					drawingCanvas.ImageGridList.Add(gr);
					gridContainer.Children.Add(gr);
				}
			}
			catch (System.Exception ex)
			{
				UserMethods.ParseError(ex, "", 7);
			}
		}

		private void miSendToBack_Click(object sender, RoutedEventArgs e)
		{
			// Reinserting at position 3 leaves the first three children of gridContainer beneath
			// the grid and puts it under everything after them. Insert needs at least three
			// children to remain once this grid is removed.
			gridContainer.Children.Remove((sender as MenuItem).Tag as Grid);
			gridContainer.Children.Insert(3, (sender as MenuItem).Tag as Grid);
		}

		private void cmDeleteAll_Click(object sender, RoutedEventArgs e)
		{
			// Context-menu "delete all" removes every overlay grid, whichever grid's menu was
			// used.
			ClearGridContainer();
		}

		private void ClearGridContainer()
		{
			// Same counting pattern as the handle stripping: index advances only past children
			// that are kept. Every Grid tagged selectedgrid or notselectedgrid is removed, and all
			// other children stay.
			int index = 0;
			for (int i = 0, j = gridContainer.Children.Count; i < j; i++)
			{
				UIElement uie = gridContainer.Children[index];
				if (uie is Grid && (uie as Grid).Tag != null && ((uie as Grid).Tag.ToString() == "selectedgrid" || (uie as Grid).Tag.ToString() == "notselectedgrid"))
				{
					gridContainer.Children.Remove(uie as Grid);
					// The canvas list is emptied on the first removal. Because every tagged grid
					// is removed, the container and the list agree once the loop ends.
					if (drawingCanvas.ImageGridList != null)
						drawingCanvas.ImageGridList.Clear();
				}
				else
					index++;
			}
		}

		private void miDelete_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Removes the grid carried in the clicked menu item's Tag from the container and
				// from the canvas list.
				gridContainer.Children.Remove((sender as MenuItem).Tag as Grid);
				drawingCanvas.ImageGridList.Remove((sender as MenuItem).Tag as Grid);
			}
			catch (System.Exception ex)
			{
				UserMethods.ParseError(ex, "", 8);
			}
		}

		private void grd_MouseDown(object sender, MouseButtonEventArgs e)
		{
			(sender as Grid).Cursor = Cursors.SizeAll;
			// A handle's MouseDown bubbles up to this grid after the handle has set MouseCaptured,
			// so the grid does not steal capture during a resize. The rotator marks its event
			// handled, so it never reaches here.
			if (!MouseCaptured)
				(sender as Grid).CaptureMouse();
			// Offset inside the grid, later subtracted in grd_MouseMove so the grab point stays
			// under the cursor.
			GridStartPoint = new Point(e.GetPosition(sender as Grid).X, e.GetPosition(sender as Grid).Y);
		}

		private void grd_MouseUp(object sender, MouseButtonEventArgs e)
		{
			// Focus moves to txtFocus so that later arrow and Delete keys reach CustomKeyDown.
			this.txtFocus.Focus();
			(sender as Grid).ReleaseMouseCapture();
			// Shapes selected on the drawing canvas are unselected when an overlay is clicked.
			drawingCanvas.UnselectAll();
			// Without left Ctrl, the handles of every other overlay are stripped and they are
			// marked notselectedgrid. With Ctrl, earlier selections and their handles stay.
			if (!Keyboard.IsKeyDown(Key.LeftCtrl))
			{
				foreach (var gr in gridContainer.Children)
				{
					if (gr is Grid)
					{
						int index = 0;
						for (int i = 0, j = (gr as Grid).Children.Count; i < j; i++)
						{
							UIElement uie = (gr as Grid).Children[index];
							if (uie is Image)
								index++;
							else
								(gr as Grid).Children.Remove(uie as FrameworkElement);
						}
						(gr as Grid).Tag = "notselectedgrid";
					}
				}
			}
			(sender as Grid).Tag = "selectedgrid";
			// Handles are added after the stripping above so they are not removed at once. A
			// Ctrl-click on an already selected grid adds a second set of handles.
			InsertResizerBorders(sender as Grid);
			(sender as Grid).Cursor = Cursors.Arrow;
		}

		private void InsertResizerBorders(Grid grid)
		{
			#region coins de redi
			// Adds eight resize handles, a marker label and a rotator to the grid, then forces a
			// render so they appear before the method returns.
			Border brd;
			Grid gridRotate;
			Label lbl;
			Border brdRotator;
			Border brdChildRotator;
			// Handle Tags run clockwise from 0 at the top-left corner to 7 at the middle of the
			// left edge. brd_MouseDown maps each Tag to a SizeDirection. Position comes from
			// alignment alone, since every margin is zero.
			for (int i = 0; i < 8; i++)
			{
				brd = new Border();
				brd.Height = brd.Width = 8;
				brd.BorderThickness = new Thickness(2);
				brd.Background = new SolidColorBrush(Colors.White);
				brd.BorderBrush = new SolidColorBrush(Colors.Red);
				brd.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
				brd.VerticalAlignment = System.Windows.VerticalAlignment.Top;
				// The handle's DataContext is the grid's last Image child. brd_MouseMove resizes
				// that image to the grid's new size.
				foreach (var child in grid.Children)
				{
					if (child is Image)
						brd.DataContext = (child as Image);
				}
				double left = .0, top = .0;
				brd.Tag = i;
				switch (i)
				{
					case 0:
						left = .0;
						top = .0;
						brd.Cursor = Cursors.SizeNWSE;
						brd.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
						brd.VerticalAlignment = System.Windows.VerticalAlignment.Top;
						brd.Margin = new Thickness(left, top, 0, 0);

						break;
					case 1:
						left = .0;
						top = .0;
						brd.Cursor = Cursors.SizeNS;
						brd.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
						brd.VerticalAlignment = System.Windows.VerticalAlignment.Top;
						brd.Margin = new Thickness(0, top, 0, 0);
						break;
					case 2:
						left = .0;
						top = .0;
						brd.Cursor = Cursors.SizeNESW;
						brd.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
						brd.VerticalAlignment = System.Windows.VerticalAlignment.Top;
						brd.Margin = new Thickness(left, top, 0, 0);
						break;
					case 3:
						left = .0;
						top = .0;
						brd.Cursor = Cursors.SizeWE;
						brd.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
						brd.VerticalAlignment = System.Windows.VerticalAlignment.Center;
						brd.Margin = new Thickness(left, top, 0, 0);
						break;
					case 4:
						left = .0;
						top = .0;
						brd.Cursor = Cursors.SizeNWSE;
						brd.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
						brd.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
						brd.Margin = new Thickness(left, top, 0, 0);
						break;
					case 5:
						left = .0;
						top = .0;
						brd.Cursor = Cursors.SizeNS;
						brd.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
						brd.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
						brd.Margin = new Thickness(left, top, 0, 0);
						break;
					case 6:
						left = .0;
						top = .0;
						brd.Cursor = Cursors.SizeNESW;
						brd.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
						brd.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
						brd.Margin = new Thickness(left, top, 0, 0);
						break;
					case 7:
						left = .0;
						top = .0;
						brd.Cursor = Cursors.SizeWE;
						brd.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
						brd.VerticalAlignment = System.Windows.VerticalAlignment.Center;
						brd.Margin = new Thickness(left, top, 0, 0);
						break;
				}
				brd.MouseMove += brd_MouseMove;
				brd.MouseDown += brd_MouseDown;
				brd.MouseUp += brd_MouseUp;
				grid.Children.Add(brd);
			}
			#endregion
			#region rotator
			// The 50 by 36 rotator area hugs the grid's right edge with its top at mid-height, and
			// the round black-and-red knob sits centred on its right side.
			gridRotate = new Grid();
			gridRotate.Height = 36;
			gridRotate.Width = 50;
			gridRotate.VerticalAlignment = System.Windows.VerticalAlignment.Top;
			gridRotate.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
			gridRotate.Margin = new Thickness(0, grid.Height / 2, 0, 0);
			lbl = new Label();
			lbl.Foreground = new SolidColorBrush(Colors.Red);
			lbl.Content = "o";
			lbl.FontSize = 12;
			lbl.FontWeight = FontWeights.Bold;
			lbl.VerticalAlignment = System.Windows.VerticalAlignment.Center;
			lbl.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
			// The label is a direct child of the overlay grid, not of the rotator area, so it does
			// not turn when the rotator turns.
			lbl.Margin = new Thickness(0, 30, 0, 0);
			lbl.Effect = ReturnEffect();
			grid.Children.Add(lbl);
			brdRotator = new Border();
			brdRotator.Background = new SolidColorBrush(Colors.Black);
			brdRotator.BorderBrush = new SolidColorBrush(Colors.White);
			brdRotator.BorderThickness = new Thickness(2);
			brdRotator.CornerRadius = new CornerRadius(20);
			brdRotator.Margin = new Thickness(0, 0, 0, 0);
			brdRotator.Cursor = RotatorCursor;
			brdRotator.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
			brdRotator.VerticalAlignment = System.Windows.VerticalAlignment.Center;
			brdRotator.Height = brdRotator.Width = 10;
			brdRotator.Effect = ReturnEffect();
			gridRotate.Children.Add(brdRotator);
			brdChildRotator = new Border();
			brdChildRotator.BorderBrush = new SolidColorBrush(Colors.Red);
			brdChildRotator.BorderThickness = new Thickness(2);
			brdChildRotator.CornerRadius = new CornerRadius(10);
			brdChildRotator.Margin = new Thickness(2);
			brdChildRotator.Background = new SolidColorBrush(Colors.Black);
			brdChildRotator.Cursor = RotatorCursor;
			brdChildRotator.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
			brdChildRotator.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
			brdRotator.Child = brdChildRotator;
			brdRotator.MouseDown += brdRotate_MouseDown;
			brdRotator.MouseUp += brdRotate_MouseUp;
			brdRotator.MouseMove += brdRotate_MouseMove;
			// The rotator area turns about its own top-left corner. brdRotate_MouseMove sets its
			// angle to match the image.
			gridRotate.RenderTransform = new RotateTransform(0);
			(gridRotate.RenderTransform as RotateTransform).CenterX = 0;
			(gridRotate.RenderTransform as RotateTransform).CenterY = 0;
			grid.Children.Add(gridRotate);
			#endregion
			// Forces a render pass so the new handles are drawn before the caller continues.
			RefreshFrame();
		}

		private Effect ReturnEffect()
		{
			// A fresh DropShadowEffect is returned on each call, so the label and the knob each
			// get their own instance.
			DropShadowEffect dse = new DropShadowEffect();
			dse.Opacity = 1;
			dse.ShadowDepth = 4;
			dse.BlurRadius = 5;
			dse.Color = Colors.Black;
			return dse;
		}

		private void brdRotate_MouseMove(object sender, MouseEventArgs e)
		{
			try
			{
				// Only acts during a rotator drag, when brdRotate_MouseDown has set MouseCaptured
				// and the left button is still down.
				if (MouseCaptured && e.LeftButton == MouseButtonState.Pressed)
				{
					// The knob sits in the rotator area, whose parent is the overlay grid. The
					// pointer is read in that grid's coordinates.
					Grid pgrd = ((sender as Border).Parent as Grid).Parent as Grid;
					Point currentPos = Mouse.GetPosition(pgrd);
					/*Angle setting*/
					RotateStartPoint = new Point(pgrd.Width / 2, pgrd.Height / 2 + 16);
					Image img = new Image();
					foreach (var child in pgrd.Children)
					{
						if (child is Image)
						{
							img = child as Image;
							break;
						}
					}
					// Math.Atan gives -90 to +90 degrees from the slope. A pointer 10 right of and
					// 10 below the pivot gives 45. When the pointer is straight above or below,
					// the division yields an infinity, and Atan returns ±90.
					double angle = Math.Atan((currentPos.Y - RotateStartPoint.Y) / (currentPos.X - RotateStartPoint.X));
					(img.RenderTransform as RotateTransform).Angle = ImageRotationAngle + (angle * 180 / Math.PI);
					(((sender as Border).Parent as Grid).RenderTransform as RotateTransform).Angle = (angle * 180 / Math.PI);
					// A pointer left of the pivot adds 180, covering the other half-circle. 10
					// left of and 10 above the pivot gives atan(1) = 45, then 225.
					if (currentPos.X - RotateStartPoint.X < 0)
					{
						(img.RenderTransform as RotateTransform).Angle += 180;
						(((sender as Border).Parent as Grid).RenderTransform as RotateTransform).Angle += 180;
					}
					/*End of angle setting*/
				}
			}
			catch (System.Exception ex)
			{
				UserMethods.ParseError(ex, "", 19);
			}
		}

		private void brdRotate_MouseUp(object sender, MouseButtonEventArgs e)
		{
			((sender as Border)).ReleaseMouseCapture();
			// Ending the drag clears the shared flags, so the next press on the grid starts a move
			// again.
			MouseCaptured = false;
			sdDirection = SizeDirection.nothing;
		}

		private void brdRotate_MouseDown(object sender, MouseButtonEventArgs e)
		{
			Grid grd = ((((sender as Border).Parent as Grid).Parent as Grid));
			sdDirection = SizeDirection.rotate;
			// Marking the event handled keeps the grid's MouseDown from starting a move at the
			// same time.
			e.Handled = true;
			// Overlays rebuilt by CreateImagesFromList have no RotateTransform on the grid, so one
			// is added around the centre here.
			if ((grd.RenderTransform as RotateTransform) == null)
			{
				grd.RenderTransform = new RotateTransform(0);
				grd.RenderTransformOrigin = new Point(.5, .5);
			}
			// The empty Image is a fallback until the grid's first Image child is found. With no
			// Image child, reading its RenderTransform as RotateTransform gives null.
			Image img = new Image();
			foreach (var child in grd.Children)
			{
				if (child is Image)
				{
					img = child as Image;
					break;
				}
			}
			// The image's current angle becomes the base that each rotation move adds to.
			ImageRotationAngle = (img.RenderTransform as RotateTransform).Angle;
			((sender as Border)).CaptureMouse();
			MouseCaptured = true;
			// Recorded in container coordinates, but brdRotate_MouseMove overwrites it with the
			// pivot derived from the grid size.
			RotateStartPoint = new Point(e.GetPosition(gridContainer).X, e.GetPosition(gridContainer).Y);
		}

		private void brd_MouseUp(object sender, MouseButtonEventArgs e)
		{
			((sender as Border)).ReleaseMouseCapture();
			MouseCaptured = false;
			sdDirection = SizeDirection.nothing;
		}

		private void brd_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Captures the whole start state for the drag that follows. All later sizes come from
			// these values plus the pointer's offset from BorderStartPoint.
			BorderStartPoint = new Point(e.GetPosition(gridContainer).X, e.GetPosition(gridContainer).Y);
			GridStartWidth = ((sender as Border).Parent as Grid).Width;
			GridStartHeight = ((sender as Border).Parent as Grid).Height;
			GridStartMargin = ((sender as Border).Parent as Grid).Margin;
			// A grid height of 0 makes this ratio infinite, and the corner handles then compute an
			// infinite width or a zero height.
			ImageRatio = ((sender as Border).Parent as Grid).Width / ((sender as Border).Parent as Grid).Height;
			((sender as Border)).CaptureMouse();
			MouseCaptured = true;
			// Converts the handle Tag (0 to 7) to a direction. Any other Tag leaves the direction
			// at nothing.
			switch (Convert.ToInt32((sender as Border).Tag))
			{
				case 0:
					#region upleft
					sdDirection = SizeDirection.upleft;
					break;
				#endregion
				case 1:
					#region up
					sdDirection = SizeDirection.up;
					break;
				#endregion
				case 2:
					#region upright
					sdDirection = SizeDirection.upright;
					break;
				#endregion
				case 3:
					#region right
					sdDirection = SizeDirection.right;
					break;
				#endregion
				case 4:
					#region downright
					sdDirection = SizeDirection.downright;
					break;
				#endregion
				case 5:
					#region down
					sdDirection = SizeDirection.down;
					break;
				#endregion
				case 6:
					#region downleft
					sdDirection = SizeDirection.downleft;
					break;
				#endregion
				case 7:
					#region left
					sdDirection = SizeDirection.left;
					break;
				default:
					#endregion
					sdDirection = SizeDirection.nothing;
					break;
			}
		}

		private void brd_MouseMove(object sender, MouseEventArgs e)
		{
			try
			{
				// Resizing only happens while the left button is down; otherwise capture is
				// released in the else branch below.
				if (e.LeftButton == MouseButtonState.Pressed)
				{
					#region directions
					switch (sdDirection)
					{
						case SizeDirection.upleft:
							#region upleft
							// Dragging the top-left corner left or up grows the grid. The width
							// candidate is start width + start X − pointer X, and the height
							// candidate is the same on Y. Nothing changes unless at least one
							// candidate is positive.
							if (((GridStartWidth + BorderStartPoint.X) - e.GetPosition(gridContainer).X > 0) | ((GridStartHeight + BorderStartPoint.Y) - e.GetPosition(gridContainer).Y > 0))
							{
								// The larger candidate drives the size and the other follows
								// ImageRatio. With start 100×50, ratio 2, and the pointer 20 left
								// and 5 up, the candidates are 120 and 55, so width is 120, height
								// 60, and the margin moves by −20 and −10.
								if ((GridStartWidth + BorderStartPoint.X) - e.GetPosition(gridContainer).X > (GridStartHeight + BorderStartPoint.Y) - e.GetPosition(gridContainer).Y)
								{
									((sender as Border).Parent as Grid).Width = (GridStartWidth + BorderStartPoint.X) - e.GetPosition(gridContainer).X;
									((sender as Border).Parent as Grid).Height = ((sender as Border).Parent as Grid).Width / ImageRatio;
									((sender as Border).Parent as Grid).Margin = new Thickness((GridStartMargin.Left + (e.GetPosition(gridContainer).X - BorderStartPoint.X)), GridStartMargin.Top + ((e.GetPosition(gridContainer).X - BorderStartPoint.X) / ImageRatio), 0, 0);
								}
								else
								{
									((sender as Border).Parent as Grid).Height = (GridStartHeight + BorderStartPoint.Y) - e.GetPosition(gridContainer).Y;
									((sender as Border).Parent as Grid).Width = ((sender as Border).Parent as Grid).Height * ImageRatio;
									((sender as Border).Parent as Grid).Margin = new Thickness(GridStartMargin.Left + ((e.GetPosition(gridContainer).Y - BorderStartPoint.Y) * ImageRatio), GridStartMargin.Top + (e.GetPosition(gridContainer).Y - BorderStartPoint.Y), 0, 0);
								}

							}
							break;
						#endregion
						case SizeDirection.up:
							#region up
							// Only height changes. It updates only while positive, but the top
							// margin always follows the pointer.
							if ((GridStartHeight + BorderStartPoint.Y) - e.GetPosition(gridContainer).Y > 0)
								((sender as Border).Parent as Grid).Height = (GridStartHeight + BorderStartPoint.Y) - e.GetPosition(gridContainer).Y;
							((sender as Border).Parent as Grid).Margin = new Thickness(GridStartMargin.Left, GridStartMargin.Top + (e.GetPosition(gridContainer).Y - BorderStartPoint.Y), 0, 0);
							break;
						#endregion
						case SizeDirection.upright:
							#region upright
							// Upper-right corner: the width grows with rightward movement and the
							// height grows with upward movement. The larger candidate drives, and
							// the top margin shifts so the bottom edge stays where it was.
							if (((GridStartWidth + (e.GetPosition(gridContainer).X - BorderStartPoint.X)) > 0) | (GridStartHeight + BorderStartPoint.Y) - e.GetPosition(gridContainer).Y > 0)
							{
								if ((GridStartWidth + (e.GetPosition(gridContainer).X - BorderStartPoint.X)) > (GridStartHeight + BorderStartPoint.Y) - e.GetPosition(gridContainer).Y)
								{
									((sender as Border).Parent as Grid).Width = (GridStartWidth + (e.GetPosition(gridContainer).X - BorderStartPoint.X));
									((sender as Border).Parent as Grid).Height = ((sender as Border).Parent as Grid).Width / ImageRatio;
									((sender as Border).Parent as Grid).Margin = new Thickness(GridStartMargin.Left, GridStartMargin.Top - ((e.GetPosition(gridContainer).X - BorderStartPoint.X) / ImageRatio), 0, 0);
								}
								else
								{
									((sender as Border).Parent as Grid).Height = (GridStartHeight + BorderStartPoint.Y) - e.GetPosition(gridContainer).Y;
									((sender as Border).Parent as Grid).Width = ((sender as Border).Parent as Grid).Height * ImageRatio;
									((sender as Border).Parent as Grid).Margin = new Thickness(GridStartMargin.Left, GridStartMargin.Top + (e.GetPosition(gridContainer).Y - BorderStartPoint.Y), 0, 0);
								}
							}
							break;
						#endregion
						case SizeDirection.right:
							#region right
							// With start width 100 and the pointer moved 30 right, the width
							// becomes 130. A result of zero or less leaves the grid unchanged. The
							// margin is reset to the start margin.
							if (GridStartWidth + (e.GetPosition(gridContainer).X - BorderStartPoint.X) > 0)
							{
								((sender as Border).Parent as Grid).Width = GridStartWidth + (e.GetPosition(gridContainer).X - BorderStartPoint.X);
								((sender as Border).Parent as Grid).Margin = GridStartMargin;
							}
							break;
						#endregion
						case SizeDirection.downright:
							#region downright
							// Lower-right corner: the top-left stays put. With start 100×50, ratio
							// 2, and the pointer moved 30 right and 10 down, the candidates are
							// 130 and 60, so width is 130 and height 65.
							if ((GridStartWidth + (e.GetPosition(gridContainer).X - BorderStartPoint.X) > 0) | (GridStartHeight + (e.GetPosition(gridContainer).Y - BorderStartPoint.Y)) > 0)
							{
								if ((GridStartWidth + (e.GetPosition(gridContainer).X - BorderStartPoint.X)) > (GridStartHeight + (e.GetPosition(gridContainer).Y - BorderStartPoint.Y)))
								{
									((sender as Border).Parent as Grid).Width = (GridStartWidth + (e.GetPosition(gridContainer).X - BorderStartPoint.X));
									((sender as Border).Parent as Grid).Height = ((sender as Border).Parent as Grid).Width / ImageRatio;
									((sender as Border).Parent as Grid).Margin = new Thickness(GridStartMargin.Left, GridStartMargin.Top, 0, 0);
								}
								else
								{
									((sender as Border).Parent as Grid).Height = (GridStartHeight + (e.GetPosition(gridContainer).Y - BorderStartPoint.Y));
									((sender as Border).Parent as Grid).Width = ((sender as Border).Parent as Grid).Height * ImageRatio;
									((sender as Border).Parent as Grid).Margin = new Thickness(GridStartMargin.Left, GridStartMargin.Top, 0, 0);
								}
							}
							break;
						#endregion
						case SizeDirection.down:
							#region down
							// Only the height changes, and only while positive. The top-left
							// margin stays at its start value.
							if ((GridStartHeight + (e.GetPosition(gridContainer).Y - BorderStartPoint.Y)) > 0)
								((sender as Border).Parent as Grid).Height = (GridStartHeight + (e.GetPosition(gridContainer).Y - BorderStartPoint.Y));
							((sender as Border).Parent as Grid).Margin = new Thickness(GridStartMargin.Left, GridStartMargin.Top, 0, 0);
							break;
						#endregion
						case SizeDirection.downleft:
							#region downleft
							// Lower-left corner: width grows with leftward movement and height
							// with downward movement. The larger candidate drives, and the left
							// margin shifts so the right edge stays where it was.
							if ((GridStartWidth + BorderStartPoint.X) - e.GetPosition(gridContainer).X > 0 | ((GridStartHeight + (e.GetPosition(gridContainer).Y - BorderStartPoint.Y)) > 0))
							{
								if ((GridStartWidth + BorderStartPoint.X) - e.GetPosition(gridContainer).X > GridStartHeight + (e.GetPosition(gridContainer).Y - BorderStartPoint.Y))
								{
									((sender as Border).Parent as Grid).Width = (GridStartWidth + BorderStartPoint.X) - e.GetPosition(gridContainer).X;
									((sender as Border).Parent as Grid).Height = ((sender as Border).Parent as Grid).Width / ImageRatio;
									((sender as Border).Parent as Grid).Margin = new Thickness((GridStartMargin.Left - (BorderStartPoint.X - e.GetPosition(gridContainer).X)), GridStartMargin.Top, 0, 0);
								}
								else
								{
									((sender as Border).Parent as Grid).Height = (GridStartHeight + (e.GetPosition(gridContainer).Y - BorderStartPoint.Y));
									((sender as Border).Parent as Grid).Width = ((sender as Border).Parent as Grid).Height * ImageRatio;
									((sender as Border).Parent as Grid).Margin = new Thickness(GridStartMargin.Left - ((e.GetPosition(gridContainer).Y - BorderStartPoint.Y) * ImageRatio), GridStartMargin.Top, 0, 0);
								}
							}
							break;
						#endregion
						case SizeDirection.left:
							#region left
							// Width grows with leftward movement and updates only while positive,
							// but the left margin always follows the pointer.
							if ((GridStartWidth + BorderStartPoint.X) - e.GetPosition(gridContainer).X > 0)
								((sender as Border).Parent as Grid).Width = (GridStartWidth + BorderStartPoint.X) - e.GetPosition(gridContainer).X;
							((sender as Border).Parent as Grid).Margin = new Thickness(GridStartMargin.Left + (e.GetPosition(gridContainer).X - BorderStartPoint.X), GridStartMargin.Top, 0, 0);
							break;
						#endregion
						default:
							break;
					}
					#endregion
					((sender as Border).DataContext as Image).Height = ((sender as Border).Parent as Grid).Height;
					((sender as Border).DataContext as Image).Width = ((sender as Border).Parent as Grid).Width;
				}
				else
					((sender as Border)).ReleaseMouseCapture();

			}
			catch (System.Exception ex)
			{
				UserMethods.ParseError(ex, "", 20);
			}
		}

		private void grd_MouseMove(object sender, MouseEventArgs e)
		{
			// Moves an overlay grid only while the left button is held and no handle or rotator
			// drag is active.
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				if (sdDirection == SizeDirection.nothing)
				{
					(sender as Grid).Margin = new Thickness((e.GetPosition(gridContainer).X - GridStartPoint.X), (e.GetPosition(gridContainer).Y - GridStartPoint.Y), 0, 0);
				}
			}
		}

		public void ChangeVisibilityOfImages(bool ShowAll)
		{
			// With ShowAll true, every Grid child is made visible. With false, each Grid child's
			// visibility flips, so two calls in a row restore the previous state. Non-overlay Grid
			// children of the container are included.
			ShowAllFootPrints = ShowAll;
			foreach (var child in gridContainer.Children)
			{
				if (ShowAll)
				{
					if (child is Grid)
						(child as Grid).Visibility = Visibility.Visible;
				}
				else
				{
					if (child is Grid)
						(child as Grid).Visibility = (child as Grid).Visibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
				}
			}
		}

		public void ChangeVisibilityOfBgImage()
		{
			// Toggles the background picture between visible and collapsed.
			imageBackground.Visibility = imageBackground.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
		}

		private void drawingCanvas_ZoomingAreaChanged(object sender, RoutedEventArgs e)
		{
			try
			{
			}
			catch (System.Exception ex)
			{
				UserMethods.ParseError(ex, "", 21);
			}
		}

		private void ucDraw_MouseLeave(object sender, MouseEventArgs e)
		{
			// Autosave on leaving: a screenshot of the container is written next to XPath, then
			// the drawing is saved to XPath.
			if (DrawScreen)
			{
				#region save screen
				Point ptAbs = this.viewBoxContainer.PointToScreen(new Point(0, 0));
				// String.Replace is case-sensitive, so only an upper-case ".XML" suffix is
				// stripped from the screenshot folder path.
				UserMethods.SaveScreen(gridContainer, new Size(gridContainer.Width, gridContainer.Height), XPath.Replace(".XML", ""), "XMLDesign");
				#endregion
				Save(XPath);
			}
		}

		private void drawingCanvas_KeyUp(object sender, KeyEventArgs e)
		{
			// Same screenshot and save as on mouse leave, run after each key release on the
			// canvas.
			if (DrawScreen)
			{
				#region save screen
				Point ptAbs = this.viewBoxContainer.PointToScreen(new Point(0, 0));
				UserMethods.SaveScreen(gridContainer, new Size(gridContainer.Width, gridContainer.Height), XPath.Replace(".XML", ""), "XMLDesign");
				#endregion
				Save(XPath);
			}
		}

		private void imgOk_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// The opacity slider is hidden on press, before the release handler captures the
			// screen, so it is not in the picture.
			slOpacity.Visibility = Visibility.Hidden;
		}

		private void imgOk_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				/*enregistrement avec l'image*/
				Point ptAbs = this.viewBoxContainer.PointToScreen(new Point(0, 0));
				// The container is saved under XPath with a random six-character name. On success
				// the background and layers are reset and all drawn shapes are deleted; on failure
				// UserMethods.StaticErrorStr is shown.
				if (UserMethods.SaveScreen(gridContainer, new Size(gridContainer.Width, gridContainer.Height), XPath, Guid.NewGuid().ToString().Substring(0, 6)))
				{
					ResetMainImage();
					drawingCanvas.DeleteAll();
				}
				else
					MessageBox.Show(UserMethods.StaticErrorStr);
			}
			catch (System.Exception ex)
			{
				UserMethods.ParseError(ex, "", 22);
			}

		}

		private void drawingCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Ends a layer drag started in drawingCanvas_PreviewMouseDown.
			LeftButtonPressing = false;
		}

		private void drawingCanvas_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// With the Image tool, any mouse button records the start position and arms layer
			// dragging.
			if (drawingCanvas.Tool == ToolType.Image)
			{
				XVal = e.GetPosition(gridContainer).X;
				YVal = e.GetPosition(gridContainer).Y;
				LeftButtonPressing = true;

			}
		}

		private void drawingCanvas_MouseMove(object sender, MouseEventArgs e)
		{

			if (drawingCanvas.Tool == ToolType.Image)
			{
				try
				{
					// The last child of grdLayers, the top layer, moves by the pointer's change
					// since the previous event, and the stored position then advances. Moving 5
					// right and 3 down adds (5, 3) to its margin.
					if (grdLayers.Children.Count > 0 && LeftButtonPressing)
					{
						(grdLayers.Children[grdLayers.Children.Count - 1] as Grid).Margin =
							new Thickness((grdLayers.Children[grdLayers.Children.Count - 1] as Grid).Margin.Left + (e.GetPosition(gridContainer).X - XVal),
							(grdLayers.Children[grdLayers.Children.Count - 1] as Grid).Margin.Top + (e.GetPosition(gridContainer).Y - YVal)
							, 0, 0);
						XVal = e.GetPosition(gridContainer).X;
						YVal = e.GetPosition(gridContainer).Y;
					}
				}
				catch (System.Exception ex)
				{
					UserMethods.ParseError(ex, "", 23);
				}
			}
		}

		private void imgRemove_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				// Removes the top layer and points the slider at the new top one. When the last
				// layer goes, the slider and move button are hidden and opacity returns to 100.
				// With no layers at all, the background itself is reset.
				if (grdLayers.Children.Count > 0)
				{
					grdLayers.Children.Remove(grdLayers.Children[grdLayers.Children.Count - 1]);
					if (grdLayers.Children.Count > 0)
						slOpacity.Tag = grdLayers.Children[grdLayers.Children.Count - 1];
					else
					{
						slOpacity.Visibility = Visibility.Hidden;
						buttonMove.Visibility = Visibility.Hidden;
						slOpacity.Value = 100;
					}
				}
				else
				{
					ResetMainImage();
				}

			}
			catch (System.Exception ex)
			{
				UserMethods.ParseError(ex, "", 24);
			}
		}

		private void slOpacity_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			try
			{
				// Slider values 0 to 100 map to opacity 0 to 1 on the layer stored in the slider's
				// Tag. A value of 40 gives 0.4.
				if (slOpacity.Tag != null)
					(slOpacity.Tag as Grid).Opacity = e.NewValue / 100;
			}
			catch (System.Exception ex)
			{
				UserMethods.ParseError(ex, "", 25);
			}

		}

		public void AddNewLayer(string ImagePath)
		{
			try
			{
				if (!string.IsNullOrEmpty(ImagePath))
				{
					// While the background is tagged "noimage", the file becomes the background.
					// Otherwise it is added as a new top layer.
					if (imageBackground.Tag != null && imageBackground.Tag.ToString() == "noimage")
					{
						// The whole file is read into memory and the file is closed before
						// decoding, so the decoder works from the in-memory stream.
						FileStream backFile = new FileStream(ImagePath, FileMode.Open);
						byte[] backBuffer = new byte[backFile.Length];
						backFile.Read(backBuffer, 0, backBuffer.Length);
						backFile.Close();
						MemoryStream backStream = new MemoryStream(backBuffer);
						BitmapFrame backFrame = BitmapDecoder.Create(backStream,
							BitmapCreateOptions.None, BitmapCacheOption.Default).Frames[0];
						// Clearing the tag means the next call adds a layer instead of replacing
						// the background.
						imageBackground.Tag = null;
						imageBackground.Source = backFrame;
						imgOk.Visibility = imgRemove.Visibility = Visibility.Visible;
					}
					else
					{

						Grid grd = new Grid();
						FileStream backFile = new FileStream(ImagePath, FileMode.Open);
						byte[] backBuffer = new byte[backFile.Length];
						backFile.Read(backBuffer, 0, backBuffer.Length);
						backFile.Close();
						MemoryStream backStream = new MemoryStream(backBuffer);
						BitmapFrame backFrame = BitmapDecoder.Create(backStream,
							BitmapCreateOptions.None, BitmapCacheOption.Default).Frames[0];
						// Each layer is a fixed 700×500 grid holding the picture stretched to fill
						// it.
						grd.Width = 700;
						grd.Height = 500;
						grdLayers.HorizontalAlignment = HorizontalAlignment.Stretch;
						grdLayers.VerticalAlignment = VerticalAlignment.Stretch;
						grd.Background = new SolidColorBrush(Colors.Blue);
						grdLayers.Margin = new Thickness(0);
						Image img = new Image();
						img.Source = backFrame;
						img.Stretch = Stretch.Fill;
						img.Margin = new Thickness(0);
						grd.Children.Add(img);
						grdLayers.Children.Add(grd);
						// The slider now controls this newest layer, which is also the one the
						// Image tool drags.
						slOpacity.Tag = grd;
						slOpacity.Visibility = buttonMove.Visibility = imgOk.Visibility = imgRemove.Visibility = Visibility.Visible;
						slOpacity.Value = 100;
					}
				}
			}
			catch (System.Exception ex)
			{
				UserMethods.ParseError(ex, "", 26);
			}
		}

		public void ResetMainImage()
		{

			// Returns the background to an empty 700×500 picture tagged "noimage", removes all
			// layers and hides the layer controls.
			imageBackground.Width = 700;
			imageBackground.Height = 500;
			imageBackground.Source = new BitmapImage();
			imageBackground.Tag = "noimage";
			grdLayers.Children.Clear();
			slOpacity.Visibility = Visibility.Hidden;
			slOpacity.Value = 100;
			imgRemove.Visibility = imgOk.Visibility = buttonMove.Visibility = Visibility.Hidden;
			// CurrentHost must be set before this runs, since its TabIndex is changed here.
			CurrentHost.TabIndex++;
		}

		private void ucDraw_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// Only the print-menu captions are localised here. Languages other than the three
				// listed keep the captions from the XAML.
				if (CurrentLanguage == "en-GB")
				{
					miPrinter.Header = "Default printer";
					miPreview.Header = "Print preview";
				}
				else if (CurrentLanguage == "es-ES")
				{
					miPrinter.Header = "predeterminado de la impresora";
					miPreview.Header = "vista preliminar";
				}
				else if (CurrentLanguage == "cs-CZ")
				{
					miPrinter.Header = "Výchozí tiskárna";
					miPreview.Header = "vytisknout náhled";
				}
				if (!DrawScreen)
					buttonZoom.Visibility = Visibility.Hidden;
			}
			catch (System.Exception ex)
			{
				UserMethods.ParseError(ex, "load", 34);

			}

		}

		public void ResetTransform()
		{
			// NaN lets the viewbox size itself again, and the stored transform is put back before
			// the size, translation and scale are reset.
			this.viewBoxContainer.Height = this.viewBoxContainer.Width = double.NaN;
			this.viewBoxContainer.RenderTransform = this.wbTransform;
			this.gridContainer.Width = this.InitialPoint.X;
			this.gridContainer.Height = this.InitialPoint.Y;
			this.trnTransform.X = this.trnTransform.Y = 0;
			this.wbTransform.ScaleY = this.wbTransform.ScaleX = 1;
		}

		public void ChangeMarginOfGrid(double Left, double Top)
		{
			// Only acts when the viewbox width is unset (NaN). It then pins both dimensions at one
			// more than their actual size. The Left and Top arguments are not read.
			if (viewBoxContainer.Width.ToString() == "Non Numérique" || double.IsNaN(viewBoxContainer.Width))
			{
				viewBoxContainer.Height = viewBoxContainer.ActualHeight + 1;
				viewBoxContainer.Width = viewBoxContainer.ActualWidth + 1;
			}
		}

		/// <summary>
		/// Each wheel notch changes the zoom by 0.1 regardless of the delta's size. Zooming out
		/// stops at about 0.1, so the drawing never vanishes or turns over. Raising
		/// PropertyChanged shows the reset button.
		/// </summary>
		private void drawingCanvas_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (e.Delta > 0)
			{
				this.wbTransform.ScaleX += 0.1;
				this.wbTransform.ScaleY += 0.1;
			}
			else if (this.wbTransform.ScaleX > 0.15)
			{
				this.wbTransform.ScaleX -= 0.1;
				this.wbTransform.ScaleY -= 0.1;

			}
			PropertyChanged(this.viewBoxContainer, new PropertyChangedEventArgs("Width"));
		}
		/// <summary>
		/// Load image destinée pour le drawingcanvas pour afficher le silhouette
		/// </summary>
		/// <param name="imgSource">chemin d'accès du fichier impression</param>
		/// <param name="XmlPath">chemin d'accès du fichier xml</param>
		public void LoadDefaultImage(string imgSource, string XmlPath, string RDVID)
		{
			try
			{
				// Prepares the control for one exam. Settings-based canvas values are reapplied,
				// the calibration file is read, an empty drawing file is created if needed, the
				// drawing and its overlay list are loaded, and the background picture and
				// calibration ratios are set up. A canvas load error removes the file from the
				// recent list and returns before the picture is touched.
				SourceImage = imgSource;

				InitializeDrawingCanvas();
				InitializeMruList();
				InitializePropertiesControls();

				//Chargement des étalonages
				string defaultEtalonage = Path.GetDirectoryName(XmlPath) + "\\" + Path.GetFileNameWithoutExtension(XmlPath) + "Settings.xml";
				// Default (1, 1), replaced only when a Settings file sits beside the XML.
				Point valEtal = new Point(1f, 1f);
				if (File.Exists(defaultEtalonage))
				{
					XmlSerializer deserializer = new XmlSerializer(typeof(Point));
					using (System.IO.Stream reader = new FileStream(defaultEtalonage, FileMode.Open, FileAccess.Read, FileShare.Read))
					{
						valEtal = (Point)deserializer.Deserialize(reader);
					}
				}

				gridContainer.Margin = new Thickness(0);
				XPath = XmlPath;
				// Reloads XPath once, half a second later, through the MRU handler.
				tmr = new DispatcherTimer();
				tmr.Interval = new TimeSpan(0, 0, 0, 0, 500);
				tmr.Tick += new EventHandler(tmr_Tick);
				tmr.Start();
				// A missing drawing file is created with an empty Graphics root so
				// drawingCanvas.Load has something to read.
				if (!File.Exists(XmlPath))
				{
					using (StreamWriter sw = new StreamWriter(XmlPath))
					{
						sw.WriteLine("<?xml version=\"1.0\"?><Graphics xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
							"  <Graphics /></Graphics>");
						sw.Close();
					}
				}
				try
				{
					drawingCanvas.Load(XmlPath);
					#region load images
					// Overlays from any previous exam are removed before this exam's list is read.
					ClearGridContainer();
					drawingCanvas.ImageGridList.Clear();
					// The overlay list lives beside the drawing as <name>Images.xml. Without that
					// file, no overlays are restored.
					string XMLGridPath = Path.GetDirectoryName(XmlPath) + "\\" + Path.GetFileNameWithoutExtension(XmlPath) + "Images.xml";
					if (File.Exists(XMLGridPath))
					{
						XmlSerializer serializer = new XmlSerializer(typeof(SerializableGridList));
						SerializableGridList myObject;
						using (System.IO.Stream reader = new FileStream(XMLGridPath, FileMode.Open, FileAccess.Read))
						{
							myObject = (SerializableGridList)serializer.Deserialize(reader);
							reader.Close();
						}

						CreateImagesFromList(myObject);
					}
					#endregion
				}
				catch (DrawingCanvasException exc)
				{
					ShowError(exc.Message, 1);
					mruManager.Delete(XmlPath);
					UserMethods.ParseError(exc, "LoadDefaultImage", 36);
					return;
				}
				// Only a successful load records the file name and adds it to the recent list.
				fileName = XmlPath;
				UpdateTitle();
				mruManager.Add(fileName);
				SettingsManager.ApplicationSettings.InitialDirectory = Path.GetDirectoryName(XmlPath);

				#region silhouette
				if (!string.IsNullOrEmpty(imgSource))
				{
					System.Drawing.Bitmap bitmap;
					// The picture is read through a stream that is closed once the bitmap exists,
					// converted to a WPF source, and then the GDI bitmap is disposed.
					using (FileStream fs = new FileStream(imgSource, FileMode.Open, FileAccess.Read))
					{
						bitmap = new System.Drawing.Bitmap(fs);
					}
					var bitmapImg = Bitmap2BitmapImage(bitmap);
					bitmap.Dispose();
					ImageSource img = bitmapImg;
					imageBackground.Source = img;
					#region Calcul du ratio
					System.Drawing.Image im;
					using (FileStream fs = new FileStream(imgSource, FileMode.Open))
					{
						im = new System.Drawing.Bitmap(fs);
					}
					im.Dispose();
					// The container keeps its height and takes the picture's aspect ratio. A
					// height of 525 with a 1000×750 picture gives a width of 700, and that size
					// becomes InitialPoint.
					gridContainer.Width = (gridContainer.Height) * (img.Width / img.Height);
					InitialPoint = new Point(gridContainer.Width, gridContainer.Height);
					//Calcul des ratios et affectation a un variable static
					if (imgSource.Contains("fromplateforme"))
					{
						// Paths containing "fromplateforme" use fixed factors, with a separate set
						// when the path also contains "reel". For a 1900-wide picture in that
						// case, relWidth = 1900 / 80 × 2.56 = 60.8 and WidthCm = 60.8 × 1900 /
						// 1900 = 60.8.
						if (imgSource.Contains("reel"))
						{
							double relheight = imageBackground.Source.Height / 80 * 2.64;
							double relWidth = imageBackground.Source.Width / 80 * 2.56;
							WidthCm = relWidth * imageBackground.Source.Width / 1900;
							HeightCm = relheight * imageBackground.Source.Height / 1900;
						}
						else
						{
							double relheight = imageBackground.Source.Height / 34.8 * 2.585;
							double relWidth = imageBackground.Source.Width / 34.8 * 2.57;
							WidthCm = relWidth * imageBackground.Source.Width / 548;
							HeightCm = relheight * imageBackground.Source.Height / 548;
						}
					}
					else
					{
						//avec OOXML WORD
						WidthCm = GetDocumentWidth() * imageBackground.Source.Width / 1852;
						// Other paths take the width factor from GetDocumentWidth and a fixed
						// height factor. A 1852-wide picture gives WidthCm = 32.2.
						HeightCm = 43.1 * imageBackground.Source.Height / 2550;

					}
					// Each ratio is centimetres per container unit. 32.2 cm across a 700-wide
					// container gives 0.046.
					Etalonnage.ratioH = HeightCm / this.gridContainer.Height;//régles existantes
					Etalonnage.ratioL = WidthCm / this.gridContainer.Width;//régles existantes
					Etalonnage.ratioH = HeightCm / this.gridContainer.Height;//ratio vertical img en CM
					Etalonnage.ratioL = WidthCm / this.gridContainer.Width;//ratio horizontal img en CM
					// Un étalonnage enregistré (X vertical, Y horizontal) remplace les ratios calculés.
					if (File.Exists(defaultEtalonage))
					{
						Etalonnage.ratioH = valEtal.X;
						Etalonnage.ratioL = valEtal.Y;
					}
					// The ratios in force are shown rounded to four places and handed to the
					// canvas for measuring.
					this.echLtb.Text = Math.Round(Etalonnage.ratioL, 4).ToString();
					this.echHtb.Text = Math.Round((Etalonnage.ratioH), 4).ToString();
					this.drawingCanvas.EtalH = Etalonnage.ratioH;
					this.drawingCanvas.EtalL = Etalonnage.ratioL;
					#endregion
				}
				#endregion
			}
			catch (System.Exception exp)
			{
				UserMethods.ParseError(exp, "LoadDefaultImage2", 37);
			}

		}

		private double GetDocumentWidth()
		{
			// Fixed width factor used by LoadDefaultImage for sources outside the platform paths.
			return 32.2;
		}
		/// <summary>
		/// Load image destinée pour le drawingcanvas pour afficher le silhouette
		/// </summary>
		/// <param name="imgeSource">chemin d'accès du fichier impression</param>
		/// <param name="XmlPath">chemin d'accès du fichier xml</param>
		public void LoadDefaultImage(ImageSource imgeSource, string XmlPath)
		{
			try
			{
				// Lighter variant: it prepares and loads the drawing file like the other overload.
				// It restores no overlays, reads no calibration, and only replaces the background
				// when a source is given.
				gridContainer.Margin = new Thickness(0);
				XPath = XmlPath;
				tmr = new DispatcherTimer();
				tmr.Interval = new TimeSpan(0, 0, 0, 0, 500);
				tmr.Tick += new EventHandler(tmr_Tick);
				tmr.Start();
				if (!File.Exists(XmlPath))
				{
					using (StreamWriter sw = new StreamWriter(XmlPath))
					{
						sw.WriteLine("<?xml version=\"1.0\"?>\r\n" +
							"<Graphics xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n" +
							"  <Graphics />\r\n" +
							"</Graphics>");
						sw.Close();
					}
				}
				try
				{
					drawingCanvas.Load(XmlPath);
				}
				catch (DrawingCanvasException exc)
				{
					ShowError(exc.Message, 2);
					mruManager.Delete(XmlPath);
					UserMethods.ParseError(exc, "LoadDefaultImage3", 38);
					return;
				}
				fileName = XmlPath;
				UpdateTitle();
				mruManager.Add(fileName);
				SettingsManager.ApplicationSettings.InitialDirectory = Path.GetDirectoryName(XmlPath);

				if (imgeSource != null)
					imageBackground.Source = imgeSource;
			}
			catch (System.Exception ex)
			{
				UserMethods.ParseError(ex, "LoadDefaultImage3", 39);
			}

		}

		private BitmapSource Bitmap2BitmapImage(System.Drawing.Bitmap bitmap)
		{
			// GetHbitmap creates a GDI handle that the .NET bitmap does not own. The finally block
			// frees it even when the conversion throws.
			IntPtr hBitmap = bitmap.GetHbitmap();
			BitmapSource destination;
			try
			{
				destination = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
			}
			finally
			{
				DeleteObject(hBitmap);
			}
			return destination;
		}

		/// <summary>
		/// Runs once per timer, because the timer that ticked is stopped after the first reload.
		/// </summary>
		private void tmr_Tick(object sender, EventArgs e)
		{
			// Goes through the MRU handler, so a dirty drawing prompts to save before XPath is
			// reloaded from disk.
			mruManager_FileSelected(this, new MruFileOpenEventArgs(XPath));
			((DispatcherTimer)sender).Stop();

		}

		#region commandes
		private void FileNewCommand(object sender, ExecutedRoutedEventArgs args)
		{
			// Cancelling the save prompt keeps the current drawing.
			if (!PromptToSave())
				return;

			drawingCanvas.Clear();
			fileName = "";
			UpdateTitle();
		}

		private void FilePrintCommand(object sender, ExecutedRoutedEventArgs args)
		{
			// Looks up the background Image by name. When it is found, the canvas is printed over
			// it; otherwise only the canvas is printed.
			var img = this.FindName("imageBackground");
			if (img != null)
			{
				if (img is Image && (img as Image) != null)
				{
					PrintWithBackgroundImage(img as Image);
					return;
				}
			}
			PrintWithoutBackground();
		}

		private void FileCloseCommand(object sender, ExecutedRoutedEventArgs args)
		{
			if (!PromptToSave())
				return;
			// When hosted in WinForms, the host's form is closed; otherwise the WPF window
			// containing the control is closed.
			if (CurrentHost != null)
				CurrentHost.FindForm().Close();
			else
				Window.GetWindow(this).Close();
		}

		private void FileOpenCommand(object sender, ExecutedRoutedEventArgs args)
		{
			if (!PromptToSave())
				return;

			Microsoft.Win32.OpenFileDialog form = new Microsoft.Win32.OpenFileDialog();
			form.Filter = "XML files (*.xml)|*.xml|All Files|*.*";
			form.DefaultExt = "xml";
			form.InitialDirectory = SettingsManager.ApplicationSettings.InitialDirectory;
			form.RestoreDirectory = true;

			// ShowDialog returns a nullable bool. Cancel or close yields false and ends the
			// command.
			if (!(bool)form.ShowDialog())
				return;

			try
			{
				drawingCanvas.Load(form.FileName);
			}
			catch (DrawingCanvasException exc)
			{
				// A file that fails to load is dropped from the recent list, and the current name
				// stays as it was.
				ShowError(exc.Message, 3);
				mruManager.Delete(form.FileName);
				return;
			}
			fileName = form.FileName;
			UpdateTitle();
			mruManager.Add(fileName);
			SettingsManager.ApplicationSettings.InitialDirectory = Path.GetDirectoryName(form.FileName);

		}

		private void FileSaveCommand(object sender, ExecutedRoutedEventArgs args)
		{
			// With no file name yet, saving falls through to Save As.
			if (string.IsNullOrEmpty(fileName))
			{
				FileSaveAsCommand(sender, args);
			}
			else
				Save(fileName);
		}

		private void FileSaveAsCommand(object sender, ExecutedRoutedEventArgs args)
		{
			Microsoft.Win32.SaveFileDialog form = new Microsoft.Win32.SaveFileDialog();
			form.Filter = "XML files (*.xml)|*.xml|All Files|*.*";
			form.OverwritePrompt = true;
			form.DefaultExt = "xml";
			form.InitialDirectory = SettingsManager.ApplicationSettings.InitialDirectory;
			form.RestoreDirectory = true;
			if (!(bool)form.ShowDialog())
				return;

			// A failed save leaves the initial folder unchanged.
			if (!Save(form.FileName))
				return;

			SettingsManager.ApplicationSettings.InitialDirectory = Path.GetDirectoryName(form.FileName);
		}

		private void EditUndoCommand(object sender, ExecutedRoutedEventArgs args)
		{
			drawingCanvas.Undo();
		}

		private void EditRedoCommand(object sender, ExecutedRoutedEventArgs args)
		{
			drawingCanvas.Redo();
		}

		public void ChangeTool(string Tool)
		{
			// Enum.Parse matches the name case-sensitively and throws ArgumentException for any
			// string that is not a ToolType name.
			drawingCanvas.Tool = (ToolType)Enum.Parse(
				typeof(ToolType), Tool);
		}

		private void ToolMenuItem_Click(object sender, RoutedEventArgs e)
		{
			// The menu item's Tag holds the ToolType name.
			drawingCanvas.Tool = (ToolType)Enum.Parse(
				typeof(ToolType), (sender as MenuItem).Tag.ToString());
		}

		private void ToolButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			drawingCanvas.Tool = (ToolType)Enum.Parse(
				typeof(ToolType), (sender as ButtonBase).Tag.ToString());
			// Marking the preview handled stops the button from processing the press itself.
			e.Handled = true;
		}

		private void menuEditSelectAll_Click(object sender, RoutedEventArgs e)
		{
			drawingCanvas.SelectAll();
		}

		private void menuImageEtal_Click(object sender, RoutedEventArgs e)
		{

		}

		private void menuImageeajust_Click(object sender, RoutedEventArgs e)
		{

		}

		private void menuEditUnselectAll_Click(object sender, RoutedEventArgs e)
		{
			drawingCanvas.UnselectAll();
		}

		private void menuEditDelete_Click(object sender, RoutedEventArgs e)
		{
			drawingCanvas.Delete();
		}

		private void menuEditDeleteAll_Click(object sender, RoutedEventArgs e)
		{

			drawingCanvas.DeleteAll();
		}

		private void menuEditMoveToFront_Click(object sender, RoutedEventArgs e)
		{
			drawingCanvas.MoveToFront();
		}

		private void menuEditMoveToBack_Click(object sender, RoutedEventArgs e)
		{
			drawingCanvas.MoveToBack();
		}

		private void menuEditSetProperties_Click(object sender, RoutedEventArgs e)
		{
			drawingCanvas.SetProperties();
		}

		private void PropertiesFont_Click(object sender, RoutedEventArgs e)
		{
			// The chosen font is applied to the canvas and also written to the application
			// settings, so InitializeDrawingCanvas restores it later.
			ChooseFont.FontDialog dlg = new ChooseFont.FontDialog();
			dlg.Background = System.Windows.SystemColors.ControlBrush;
			dlg.Title = "Sélectionnez la police";
			dlg.FaceSize = drawingCanvas.TextFontSize;
			dlg.Typeface = new Typeface(new FontFamily(drawingCanvas.TextFontFamilyName),
				drawingCanvas.TextFontStyle,
				drawingCanvas.TextFontWeight,
				drawingCanvas.TextFontStretch);
			if (!(bool)dlg.ShowDialog())
				return;

			drawingCanvas.TextFontSize = dlg.FaceSize;
			drawingCanvas.TextFontFamilyName = dlg.Typeface.FontFamily.ToString();
			drawingCanvas.TextFontStyle = dlg.Typeface.Style;
			drawingCanvas.TextFontWeight = dlg.Typeface.Weight;
			drawingCanvas.TextFontStretch = dlg.Typeface.Stretch;

			SettingsManager.ApplicationSettings.TextFontSize = dlg.FaceSize;
			SettingsManager.ApplicationSettings.TextFontFamilyName = dlg.Typeface.FontFamily.ToString();
			SettingsManager.ApplicationSettings.TextFontStyle = FontConversions.FontStyleToString(dlg.Typeface.Style);
			SettingsManager.ApplicationSettings.TextFontWeight = FontConversions.FontWeightToString(dlg.Typeface.Weight);
			SettingsManager.ApplicationSettings.TextFontStretch = FontConversions.FontStretchToString(dlg.Typeface.Stretch);
		}

		private void PropertiesColor_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				wndColor wndC = new wndColor();
				wndC.cpColor.SelectedColor = SettingsManager.ApplicationSettings.ObjectColor;

				wndC.ShowDialog();

				// The colour is applied and stored only when the dialog closes with OK.
				if (wndC.DialogResult == true)
				{
					drawingCanvas.ObjectColor = wndC.cpColor.SelectedColor;
					SettingsManager.ApplicationSettings.ObjectColor = drawingCanvas.ObjectColor;
				}

			}
			catch (System.Exception exc)
			{
				MessageBox.Show(exc.Message);
			}
		}

		private void PropertiesLineWidth_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			// Combo items are the strings "1" to "10", written with the invariant culture and
			// parsed back the same way.
			double width = double.Parse(comboPropertiesLineWidth.SelectedValue as string,
				CultureInfo.InvariantCulture);
			drawingCanvas.LineWidth = width;
			SettingsManager.ApplicationSettings.LineWidth = width;
		}

		private void mruManager_FileSelected(object sender, MruFileOpenEventArgs e)
		{
			// Same load path as File Open, used by recent-file picks and by the reload timer. A
			// failed load drops the entry from the list.
			if (!PromptToSave())
				return;
			try
			{
				drawingCanvas.Load(e.FileName);
			}
			catch (DrawingCanvasException exc)
			{
				ShowError(exc.Message, 4);
				mruManager.Delete(e.FileName);
				return;
			}
			fileName = e.FileName;
			UpdateTitle();
			mruManager.Add(fileName);
		}

		private void drawingCanvas_IsDirtyChanged(object sender, RoutedEventArgs e)
		{
			UpdateTitle();
		}

		private void menuTools_SubmenuOpened(object sender, RoutedEventArgs e)
		{
			// Each time the menu opens, its check marks are synced with the current tool.
			menuToolsPointer.IsChecked = (drawingCanvas.Tool == ToolType.Pointer);
			menuToolsRectangle.IsChecked = (drawingCanvas.Tool == ToolType.Rectangle);
			menuToolsEllipse.IsChecked = (drawingCanvas.Tool == ToolType.Ellipse);
			menuToolsLineDessin.IsChecked = (drawingCanvas.Tool == ToolType.LineDessin);
			menuToolsText.IsChecked = (drawingCanvas.Tool == ToolType.Text);
			menuToolsPencil.IsChecked = (drawingCanvas.Tool == ToolType.Pencil);
		}

		private void menuDimensions_SubmenuOpened(object sender, RoutedEventArgs e)
		{
			menuToolsLine.IsChecked = (drawingCanvas.Tool == ToolType.Line);
			menuToolsAngle.IsChecked = (drawingCanvas.Tool == ToolType.Angle);
			menuToolsLineHoriz.IsChecked = (drawingCanvas.Tool == ToolType.LineHoriz);
			menuToolsLineVerti.IsChecked = (drawingCanvas.Tool == ToolType.LineVerti);
			menuImageEtalH.IsChecked = (drawingCanvas.Tool == ToolType.EtalH);
			menuImageEtalL.IsChecked = (drawingCanvas.Tool == ToolType.EtalL);
			menuToolsSurface.IsChecked = (drawingCanvas.Tool == ToolType.Surface);
		}

		private void menuEdit_SubmenuOpened(object sender, RoutedEventArgs e)
		{
			// Edit items are enabled from the canvas's current capabilities each time the menu
			// opens.
			menuEditDelete.IsEnabled = drawingCanvas.CanDelete;
			menuEditDeleteAll.IsEnabled = drawingCanvas.CanDeleteAll;
			menuEditMoveToBack.IsEnabled = drawingCanvas.CanMoveToBack;
			menuEditMoveToFront.IsEnabled = drawingCanvas.CanMoveToFront;
			menuEditSelectAll.IsEnabled = drawingCanvas.CanSelectAll;
			menuEditUnselectAll.IsEnabled = drawingCanvas.CanUnselectAll;
			menuEditSetProperties.IsEnabled = drawingCanvas.CanSetProperties;
			menuEditUndo.IsEnabled = drawingCanvas.CanUndo;
			menuEditRedo.IsEnabled = drawingCanvas.CanRedo;
		}

		private void HelpCommand(object sender, ExecutedRoutedEventArgs args)
		{
			AboutWindow dlg = new AboutWindow();
			try
			{
				dlg.ShowDialog();
			}
			catch (System.Net.WebException exc)
			{
				// On a network error, the about dialog is closed and the message is shown with
				// code 6.
				if (dlg != null)
				{
					dlg.Close();
				}
				this.ShowError(exc.Message, 6);
			}
		}

		private void EchelleHCommand(object sender, ExecutedRoutedEventArgs args)
		{

		}

		private void MainWindow_Closing(object sender, CancelEventArgs e)
		{
			// Closing is cancelled when the user cancels the save prompt or the save leaves the
			// drawing dirty.
			if (!PromptToSave())
				e.Cancel = true;
		}

		private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Without the background Image, only the canvas clip is refreshed. Otherwise the
			// canvas scale follows the viewbox size.
			var img = this.FindName("imageBackground");
			if (img == null)
			{
				drawingCanvas.RefreshClip();
				return;
			}
			if (!(img is Image)) return;

			var image = img as Image;
			var viewbox = this.FindName("viewBoxContainer");
			if (viewbox == null) return;
			if (!(viewbox is Viewbox)) return;

			var viewboxObject = viewbox as Viewbox;
			var width = viewboxObject.ActualWidth;
			var height = viewboxObject.ActualHeight;
			var bitmapWidth = image.Source.Width;
			var bitmapHeight = image.Source.Height;
			double scale;
			// largeur plus "grosse" que hauteur
			if (width / bitmapWidth > height / bitmapHeight)
			{
				scale = width / bitmapWidth;
			}
			else
			{
				scale = height / bitmapHeight;
			}
			drawingCanvas.ActualScale = scale;
		}

		private bool PromptToSave()
		{
			// A clean drawing needs no prompt.
			if (!drawingCanvas.IsDirty)
				return true;

			MessageBoxResult r = MessageBox.Show("Voulez-vous enregistrer les modifications ?",
				DalriNia.Properties.Resources.ApplicationTitle,
				MessageBoxButton.YesNoCancel,
				MessageBoxImage.Question,
				MessageBoxResult.Yes);
			switch (r)
			{
				case MessageBoxResult.Yes:
					FileSaveCommand(null, null);
					// After Yes, the result reports whether the save really cleared the dirty
					// flag. A cancelled Save As leaves it dirty and returns false.
					return !drawingCanvas.IsDirty;
				case MessageBoxResult.No:
					return true;
				case MessageBoxResult.Cancel:
					return false;
			}

			// Any other dialog result is treated as permission to continue.
			return true;
		}

		private void SubscribeToEvents()
		{
			drawingCanvas.IsDirtyChanged += drawingCanvas_IsDirtyChanged;

			menuTools.SubmenuOpened += menuTools_SubmenuOpened;
			menuDimensions.SubmenuOpened += menuDimensions_SubmenuOpened;
			menuEdit.SubmenuOpened += menuEdit_SubmenuOpened;
			menuToolsPointer.Click += ToolMenuItem_Click;
			menuToolsRectangle.Click += ToolMenuItem_Click;
			menuToolsEllipse.Click += ToolMenuItem_Click;
			menuToolsLineDessin.Click += ToolMenuItem_Click;
			menuToolsLine.Click += ToolMenuItem_Click;
			menuToolsPencil.Click += ToolMenuItem_Click;
			menuToolsText.Click += ToolMenuItem_Click;
			menuToolsAngle.Click += ToolMenuItem_Click;
			menuToolsLineHoriz.Click += ToolMenuItem_Click;
			menuToolsLineVerti.Click += ToolMenuItem_Click;
			// The two calibration items are subscribed again at the end of this method.
			// ToolMenuItem_Click only sets the tool, so the repeat gives the same result.
			menuImageEtalH.Click += ToolMenuItem_Click;
			menuImageEtalL.Click += ToolMenuItem_Click;
			menuToolsSurface.Click += ToolMenuItem_Click;

			// tools buttons
			buttonToolPointer.PreviewMouseDown += ToolButton_PreviewMouseDown;
			buttonToolRectangle.PreviewMouseDown += ToolButton_PreviewMouseDown;
			buttonToolEllipse.PreviewMouseDown += ToolButton_PreviewMouseDown;
			buttonToolLineDessin.PreviewMouseDown += ToolButton_PreviewMouseDown;
			buttonToolLine.PreviewMouseDown += ToolButton_PreviewMouseDown;
			buttonToolPencil.PreviewMouseDown += ToolButton_PreviewMouseDown;
			buttonToolText.PreviewMouseDown += ToolButton_PreviewMouseDown;
			buttonToolAngle.PreviewMouseDown += ToolButton_PreviewMouseDown;
			buttonToolLineHoriz.PreviewMouseDown += ToolButton_PreviewMouseDown;
			buttonToolLineVerti.PreviewMouseDown += ToolButton_PreviewMouseDown;
			buttonToolSurface.PreviewMouseDown += ToolButton_PreviewMouseDown;
			buttonMove.PreviewMouseDown += ToolButton_PreviewMouseDown;
			buttonZoom.PreviewMouseDown += ToolButton_PreviewMouseDown;

			menuEditSelectAll.Click += menuEditSelectAll_Click;

			menuEditUnselectAll.Click += menuEditUnselectAll_Click;

			menuEditDelete.Click += menuEditDelete_Click;

			menuEditDeleteAll.Click += menuEditDeleteAll_Click;

			menuEditMoveToFront.Click += menuEditMoveToFront_Click;

			menuEditMoveToBack.Click += menuEditMoveToBack_Click;

			menuEditSetProperties.Click += menuEditSetProperties_Click;

			// Second subscription of the same two items, so ToolMenuItem_Click runs twice per
			// click for them.
			menuImageEtalH.Click += ToolMenuItem_Click;
			menuImageEtalL.Click += ToolMenuItem_Click;
		}

		private void InitializePropertiesControls()
		{
			// The combo is filled only once, even though this runs from both the constructor and
			// LoadDefaultImage.
			if (comboPropertiesLineWidth.Items.Count == 0)
			{
				// Add some item to the combo
				for (int i = 1; i <= 10; i++)
				{
					comboPropertiesLineWidth.Items.Add(i.ToString(CultureInfo.InvariantCulture));
				}
			}
			// and select a proper one
			int index = (int)(drawingCanvas.LineWidth + 0.5);
			if (index < 1)
				index = 1;
			if (index > 10)
				index = 10;
			comboPropertiesLineWidth.SelectedIndex = index - 1;

			// Install handlers
			buttonPropertiesFont.Click -= PropertiesFont_Click;
			buttonPropertiesColor.Click -= PropertiesColor_Click;
			comboPropertiesLineWidth.SelectionChanged -= PropertiesLineWidth_SelectionChanged;

			// With the removals just above, each handler stays subscribed exactly once however
			// many times this runs.
			buttonPropertiesFont.Click += PropertiesFont_Click;
			buttonPropertiesColor.Click += PropertiesColor_Click;
			comboPropertiesLineWidth.SelectionChanged += PropertiesLineWidth_SelectionChanged;
		}

		private void InitializeMruList()
		{
			// A new manager is built on each call, bound to the stored recent-file list and the
			// Recent Files menu.
			mruManager = new MruManager(
				SettingsManager.ApplicationSettings.RecentFilesList, menuFileRecentFiles);
			mruManager.FileSelected += mruManager_FileSelected;
		}

		private void InitializeDrawingCanvas()
		{
			// Copies the stored settings into the canvas. Calibration values are shown rounded to
			// two places, and font strings are converted back to WPF font values.
			drawingCanvas.LineWidth = SettingsManager.ApplicationSettings.LineWidth;
			drawingCanvas.ObjectColor = SettingsManager.ApplicationSettings.ObjectColor;
			drawingCanvas.EtalH = SettingsManager.ApplicationSettings.EtalH1;
			drawingCanvas.EtalL = SettingsManager.ApplicationSettings.EtalL1;
			this.echHtb.Text = Math.Round(SettingsManager.ApplicationSettings.EtalH1, 2).ToString();
			this.echLtb.Text = Math.Round(SettingsManager.ApplicationSettings.EtalL1, 2).ToString();
			drawingCanvas.TextFontSize = SettingsManager.ApplicationSettings.TextFontSize;
			drawingCanvas.TextFontFamilyName = SettingsManager.ApplicationSettings.TextFontFamilyName;
			drawingCanvas.TextFontStyle = FontConversions.FontStyleFromString(SettingsManager.ApplicationSettings.TextFontStyle);
			drawingCanvas.TextFontWeight = FontConversions.FontWeightFromString(SettingsManager.ApplicationSettings.TextFontWeight);
			drawingCanvas.TextFontStretch = FontConversions.FontStretchFromString(SettingsManager.ApplicationSettings.TextFontStretch);
		}
		private void ShowError(string message, int no)
		{
			// The number identifies which path raised the error.
			MessageBox.Show(
				message + " no : " + no,
				DalriNia.Properties.Resources.ApplicationTitle,
				MessageBoxButton.OK, MessageBoxImage.Error);
		}

		private void UpdateTitle()
		{
			// Composes the application title, a dash, the file name or the untitled label, and an
			// asterisk when the drawing is dirty.
			string title = DalriNia.Properties.Resources.ApplicationTitle + " - ";
			if (string.IsNullOrEmpty(fileName))
			{
				title += DalriNia.Properties.Resources.Untitled;
			}
			else
			{
				title += Path.GetFileName(fileName);
			}

			if (drawingCanvas.IsDirty)
			{
				title += " *";
			}
		}

		private bool Save(string file)
		{
			try
			{
				// A canvas save error shows code 5, returns false, and leaves the file name and
				// recent list unchanged.
				drawingCanvas.Save(file);
			}
			catch (DrawingCanvasException exc)
			{
				ShowError(exc.Message, 5);
				return false;
			}
			fileName = file;
			UpdateTitle();
			mruManager.Add(fileName);
			return true;
		}
		#endregion

		#region print method

		private void PrintWithoutBackground()
		{
			try
			{
				// The stored orientation and paper size are applied before the dialog, so it opens
				// with them selected.
				PrintDialog dlg = new PrintDialog();
				dlg.PrintTicket.PageOrientation = pageOrientation;
				dlg.PrintTicket.PageMediaSize = new PageMediaSize(pageMediaSize);
				if (!(bool)dlg.ShowDialog())
					return;

				// Taille des objets
				double width = dlg.PrintableAreaWidth / 2;
				double height = width *
					drawingCanvas.ActualHeight / drawingCanvas.ActualWidth;
				// The canvas prints at half the printable width, keeps its aspect ratio and is
				// centred. A printable area of 800×1100 with a 600×400 canvas gives width 400,
				// height 266.7, left 200 and top 416.7.
				double left = (dlg.PrintableAreaWidth - width) / 2;
				double top = (dlg.PrintableAreaHeight - height) / 2;
				Rect rect = new Rect(left, top, width, height);

				// create the visual to print
				DrawingVisual topLevelVisual = new DrawingVisual();
				DrawingContext topLevelContext = topLevelVisual.RenderOpen();

				// Configure DrawingCanvas for printing
				double resizeScale = width / drawingCanvas.ActualWidth;
				// The canvas scale and clip are changed only for drawing into the visual and are
				// restored immediately after.
				double oldScale = drawingCanvas.ActualScale;
				drawingCanvas.ActualScale = resizeScale;
				drawingCanvas.RemoveClip();

				// A one-unit black frame is drawn just outside the print rectangle, before the
				// clip is pushed, so it is not clipped away.
				topLevelContext.DrawRectangle(null, new Pen(Brushes.Black, 1),
					new Rect(rect.Left - 1, rect.Top - 1, rect.Width + 2,
						rect.Height + 2));
				// Clip, translate and scale are pushed in that order and popped in reverse, so
				// each Pop removes the last one pushed.
				topLevelContext.PushClip(new RectangleGeometry(rect));
				topLevelContext.PushTransform(new TranslateTransform(left, top));
				topLevelContext.PushTransform(new ScaleTransform(resizeScale,
					resizeScale));
				drawingCanvas.Draw(topLevelContext);

				// Restore DrawingCanvas state.
				drawingCanvas.ActualScale = oldScale;
				drawingCanvas.RefreshClip();

				topLevelContext.Pop();  // Pop the scale.
				topLevelContext.Pop();  // Pop the translate.
				topLevelContext.Pop();  // Pop the clip.

				topLevelContext.Close();

				dlg.PrintVisual(topLevelVisual, "Graphics");
			}
			catch (System.Exception ex)
			{
				UserMethods.ParseError(ex, "Print without background", 27);
				// The inner exception's message is shown when there is one.
				MessageBox.Show((ex.InnerException ?? ex).Message);
			}

		}
		private void PrintWithBackgroundImage_(Image image)
		{
			// Prints the background picture across the full printable width, centred vertically,
			// with the canvas drawn over it at the same scale.
			PrintDialog dlg = new PrintDialog();
			if (!(bool)dlg.ShowDialog())
				return;

			// Largeur.
			double width = dlg.PrintableAreaWidth;
			// Hauteur.
			double height = width * image.Source.Height / image.Source.Width;

			double left = 0;

			double top = (dlg.PrintableAreaHeight - height) / 2;
			Rect rect = new Rect(left, top, width, height);

			// create the visual to print
			DrawingVisual topLevelVisual = new DrawingVisual();
			DrawingContext topLevelContext = topLevelVisual.RenderOpen();
			topLevelContext.DrawImage(image.Source, rect);

			// Configure DrawingCanvas for printing
			double resizeScale = width / image.Source.Width;
			double oldScale = drawingCanvas.ActualScale;
			drawingCanvas.ActualScale = resizeScale;
			drawingCanvas.RemoveClip();

			topLevelContext.PushClip(new RectangleGeometry(rect));
			topLevelContext.PushTransform(new TranslateTransform(left, top));
			topLevelContext.PushTransform(new ScaleTransform(resizeScale, resizeScale));
			drawingCanvas.Draw(topLevelContext);

			// Restore DrawingCanvas state.
			drawingCanvas.ActualScale = oldScale;
			drawingCanvas.RefreshClip();

			topLevelContext.Pop();  // Pop the scale.
			topLevelContext.Pop();  // Pop the translate.
			topLevelContext.Pop();  // Pop the clip.

			topLevelContext.Close();

			dlg.PrintVisual(topLevelVisual, "Graphics");

		}
		private void PrintWithBackgroundImage(Image image)
		{
			// Records how far printing got. The catch includes it in the error text so a failure
			// can be located.
			int step = 0;
			try
			{
				PrintDialog dlg = new PrintDialog();
				dlg.PrintTicket.PageOrientation = pageOrientation;
				dlg.PrintTicket.PageMediaSize = new PageMediaSize(pageMediaSize);
				step = 1;
				System.Drawing.Printing.PrinterSettings ps = new System.Drawing.Printing.PrinterSettings();
				step = 2;
				step = 3;
				double width = dlg.PrintableAreaWidth;
				step = 7;
				if (!(bool)dlg.ShowDialog())
				{
					step = 8;
					return;
				}
				//get pagesize
				PrintQueue pQueue = dlg.PrintQueue;
				PrintCapabilities pCapabilities = pQueue.GetPrintCapabilities(dlg.PrintTicket);
				// The container is resized to the picture's size for printing. The old size is
				// restored after the job is sent.
				double oldWidth = gridContainer.Width;
				double oldHeight = gridContainer.Height;
				gridContainer.Width = image.Source.Width;
				gridContainer.Height = image.Source.Height;
				// Ratio of picture width to the container's laid-out width. Overlay margins and
				// scales are multiplied by it for printing and divided by it afterward.
				ScaleVisio = imageBackground.Source.Width / gridContainer.ActualWidth;
				double scPodoX = 0.661, scPodoY = 0.640;//coef appliquer a tous les exams afin de les mettre a la meme echelle 
				if (XPath.Contains("fromplateforme"))
				{
					scPodoX = 0.963;
					scPodoY = 0.995;
				}
				step = 12;
				// A blue text block with the patient details is added to the container for the
				// printout and removed again at the end.
				TextBlock tbPersonalInf = new TextBlock();
				tbPersonalInf.Margin = new Thickness(30, 30, 0, 0);
				tbPersonalInf.HorizontalAlignment = HorizontalAlignment.Stretch;
				tbPersonalInf.VerticalAlignment = VerticalAlignment.Top;
				tbPersonalInf.Text = PatientInfos;
				tbPersonalInf.Foreground = new SolidColorBrush(Colors.Blue);
				tbPersonalInf.FontSize = 28;
				step = 13;
				if (XPath.Contains("fromplateforme"))
				{
					tbPersonalInf.FontSize = 18;
					tbPersonalInf.Margin = new Thickness(15, 30, 0, 0);
				}
				gridContainer.Children.Add(tbPersonalInf);
				// Extra scale factor for platform pictures, applied only to the background's
				// layout transform below.
				double div = imageBackground.Source.Width / 538.0;
				step = 14;
				gridContainer.LayoutTransform = new ScaleTransform(scPodoX, scPodoY);
				step = 15;
				if (XPath.Contains("fromplateforme"))
					imageBackground.LayoutTransform = new ScaleTransform(scPodoX * div, scPodoY * div);
				else
					imageBackground.LayoutTransform = new ScaleTransform(scPodoX, scPodoY);
				step = 15;
				drawingCanvas.LayoutTransform = new ScaleTransform(ScaleVisio, ScaleVisio);
				step = 16;
				// The container is measured and arranged to the printer's imageable area and
				// placed at its origin before printing.
				Size sz = new Size(pCapabilities.PageImageableArea.ExtentWidth, pCapabilities.PageImageableArea.ExtentHeight);
				step = 17;
				gridContainer.Measure(sz);
				gridContainer.Arrange(new Rect(new System.Windows.Point(
					pCapabilities.PageImageableArea.OriginWidth, pCapabilities.PageImageableArea.OriginHeight),
					sz));
				step = 18;
				// Because | binds tighter than &&, the test reads as "is a Grid with a non-null
				// Tag, and the Tag is either overlay value". With ScaleVisio 1.5, a margin of
				// (100, 40) becomes (150, 60).
				foreach (var grid in gridContainer.Children)
				{
					if (grid is Grid && (grid as Grid).Tag != null && (grid as Grid).Tag.ToString() == "selectedgrid" | (grid as Grid).Tag.ToString() == "notselectedgrid")
					{
						(grid as Grid).Margin = new Thickness((grid as Grid).Margin.Left * ScaleVisio, (grid as Grid).Margin.Top * ScaleVisio, 0, 0);
						(grid as Grid).LayoutTransform = new ScaleTransform(ScaleVisio, ScaleVisio);
					}
				}

				step = 19;
				// Flushes pending layout and render work so the rescaled overlays are in place
				// when the visual is printed.
				RefreshFrame();

				step = 20;
				dlg.PrintVisual(gridContainer, PatientInfos);
				step = 21;
				// After the job is sent, the transforms go back to identity and the container size
				// is restored.
				drawingCanvas.LayoutTransform = new ScaleTransform(1, 1);
				step = 22;
				gridContainer.LayoutTransform = new ScaleTransform(1, 1);
				step = 23;
				imageBackground.LayoutTransform = new ScaleTransform(1, 1);
				step = 24;
				gridContainer.Width = oldWidth;
				gridContainer.Height = oldHeight;
				step = 25;
				// Dividing by ScaleVisio returns each overlay to its pre-print margin, for example
				// (150, 60) back to (100, 40).
				foreach (var grid in gridContainer.Children)
				{
					if (grid is Grid && (grid as Grid).Tag != null && (grid as Grid).Tag.ToString() == "selectedgrid" | (grid as Grid).Tag.ToString() == "notselectedgrid")
					{
						(grid as Grid).Margin = new Thickness((grid as Grid).Margin.Left / ScaleVisio, (grid as Grid).Margin.Top / ScaleVisio, 0, 0);
						(grid as Grid).LayoutTransform = new ScaleTransform(1, 1);
					}
				}
				step = 26;
				gridContainer.Children.Remove(tbPersonalInf);
				step = 27;
			}
			catch (System.Exception ex)
			{
				UserMethods.ParseError(ex, step.ToString() + "\nPrintWithBackgroundImage", 28);
			}
		}

		private void RefreshFrame()
		{
			// Runs a nested dispatcher loop until a callback queued at Render priority executes.
			// Work already queued at that priority or higher runs first, so the screen is up to
			// date when this returns.
			System.Windows.Threading.DispatcherFrame frame = new System.Windows.Threading.DispatcherFrame();
			System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render,
					new System.Windows.Threading.DispatcherOperationCallback(delegate(object parameter)
					{
						frame.Continue = false;
						return null;
					}), null);
			System.Windows.Threading.Dispatcher.PushFrame(frame);
		}

		private void pd_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
		{
		}

		#endregion

		private void bt_validratio_Click(object sender, RoutedEventArgs e)
		{
			// The current ratios become the stored defaults, and the text boxes show the canvas
			// values rounded to two places. Settings are persisted through SettingsManager.OnExit
			// after each value.
			SettingsManager.ApplicationSettings.EtalH1 = Etalonnage.ratioH;
			this.echHtb.Text = Math.Round(this.drawingCanvas.EtalH, 2).ToString();
			SettingsManager.OnExit();
			this.drawingCanvas.RefreshClip();
			SettingsManager.ApplicationSettings.EtalL1 = Etalonnage.ratioL;
			this.echLtb.Text = Math.Round(this.drawingCanvas.EtalL, 2).ToString();
			SettingsManager.OnExit();
			this.drawingCanvas.RefreshClip();

			//Save Etalonnage
			string defaultEtalonage = Path.GetDirectoryName(XPath) + "\\" + Path.GetFileNameWithoutExtension(XPath) + "Settings.xml";
			// The ratios are written to <name>Settings.xml beside XPath, the file LoadDefaultImage
			// reads. The calibration marks are then removed and the validate button hidden.
			this.drawingCanvas.WriteEtalonnages(SettingsManager.ApplicationSettings.EtalH1, SettingsManager.ApplicationSettings.EtalL1, defaultEtalonage);
			this.drawingCanvas.DeleteEtal();
			bt_validratio.Visibility = Visibility.Hidden;
			if (DrawScreen)
			{
				#region save screen
				Point ptAbs = this.viewBoxContainer.PointToScreen(new Point(0, 0));
				// The screenshot covers the viewbox's screen area, offset 30 units down, and goes
				// into the folder left after removing "Default.xml" from XPath.
				UserMethods.ScreenShot(ptAbs.X, ptAbs.Y + 30, this.viewBoxContainer.ActualWidth, this.viewBoxContainer.ActualHeight
						, XPath.Replace("Default.xml", "")
						, "Design");
				#endregion
			}
		}

		public void SetTool(ToolType toolType)
		{
			// Lets outside code pick the active tool directly, without parsing a name.
			this.drawingCanvas.Tool = toolType;
		}

		private void menuImageEtalH_Click(object sender, RoutedEventArgs e)
		{
			// Choosing either calibration tool shows the validate button, which stores the new
			// ratios when pressed.
			bt_validratio.Visibility = Visibility.Visible;
		}

		private void menuImageEtalL_Click(object sender, RoutedEventArgs e)
		{
			bt_validratio.Visibility = Visibility.Visible;
		}
	}
}
