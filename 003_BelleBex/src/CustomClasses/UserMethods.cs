/*
 * Static helpers for a WPF window layer. They show exception details in message boxes, retranslate
 * the captions of a Grid's controls from a caption table read through DataBaseWorker, and capture
 * screen regions or render visuals into JPEG files or ImageSources. They also keep per-user
 * name/value settings in the EXAMPARAMETERS and GLOBALPARAMETERS Firebird tables, and preview a
 * FlowDocumentScrollViewer through a temporary XPS file. Most methods catch their own exceptions
 * and report them through ParseError with a distinct number, so callers get "", false or null back
 * instead of an exception. Each Insert method first reads the setting to choose between INSERT and
 * UPDATE, then reads it back again to build its return value.
 */
using BelleBex.CustomClasses;
using FirebirdSql.Data.FirebirdClient;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Xml;

namespace BelleBex.CustomClasses
{//Methodes utiles gnrales
    /// <summary>
    /// Holds only static members, so every caller shares the same StaticErrorStr and NativeMethods
    /// declarations.
    /// </summary>
    public static class UserMethods
    {
        /// <summary>
        /// Being public, static and not readonly, any assignment to this text changes it for every
        /// reader in the process.
        /// </summary>
        public static string StaticErrorStr = "La transaction a rancontré une erreur inattendue";

        /// <summary>
        /// Win32 call that frees a GDI object handle such as an HBITMAP; it returns nonzero on
        /// success.
        /// </summary>
        [DllImport("gdi32")]
        private static extern int DeleteObject(IntPtr o);

        /// <summary>
        /// Shows two blocking dialogs in a row: first the location label, number and message, then
        /// the inner exception's full ToString (stack trace included) or the text "No inner
        /// exception". Callers in this class pass "" as methodName and a distinct number (9 to 18),
        /// so the number alone tells which call site failed.
        /// </summary>
        public static void ParseError(Exception ex, string methodName,int no=0)
        {
            // The first box is the Windows Forms MessageBox, fully qualified; the unqualified
            // MessageBox below binds to the WPF one through the System.Windows using.
            System.Windows.Forms.MessageBox.Show(methodName+" "+no+"\n"+ ex.Message);
            if (ex.InnerException != null)
                MessageBox.Show(ex.InnerException.ToString());
            else
                MessageBox.Show("No inner exception");
        }

        /// <summary>
        /// Same two dialogs as the overload above, without a location label or number.
        /// </summary>
        public static void ParseError(Exception ex)
        {
            System.Windows.Forms.MessageBox.Show(ex.Message);
            if (ex.InnerException != null)
                MessageBox.Show(ex.InnerException.ToString());
            else
                MessageBox.Show("No inner exception");
        }

        /// <summary>
        /// Returns true only when the capture, the encoding and the file write all finish; any
        /// exception is swallowed and false is returned, with no dialog shown.
        /// </summary>
        public static bool ScreenShot(double x, double y, double width, double height, string ExamPath, string ImageName)
        {
            bool ok = false;
            // Convert.ToInt32 rounds to the nearest integer with ties to even, so 10.5 becomes 10
            // and 11.5 becomes 12, rather than truncating.
            int x1 = Convert.ToInt32(x);
            int y1 = Convert.ToInt32(y);
            int width1 = Convert.ToInt32(width);
            int height1 = Convert.ToInt32(height);
            var r = new Rect(new System.Windows.Point(x1, y1), new System.Windows.Size(width1, height1));

            try
            {
                // The class name must be written in full here because inside UserMethods the
                // simple name ScreenShot binds to these ScreenShot methods.
                var bitmapSource = BelleBex.CustomClasses.ScreenShot.Capture(r);
                // ExamPath is joined by plain concatenation, so it must already end with a
                // separator: "exams/" plus "p1" gives "exams/p1.jpg". FileMode.Create overwrites
                // an existing file of that name.
                FileStream stream = new FileStream(ExamPath + ImageName + ".jpg", FileMode.Create);

                JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
                // 100 is the top of the encoder's 1 to 100 range; it is set after the frame is
                // added, which still works because it is only read during Save.
                encoder.QualityLevel = 100;
                Byte[] bitmapData = new Byte[0];
                // The JPEG is encoded into memory first and the finished bytes are then copied to
                // the file.
                using (MemoryStream imgstream = new MemoryStream())
                {
                    encoder.Save(imgstream);
                    bitmapData = imgstream.ToArray();
                    imgstream.Close();
                }
                stream.Write(bitmapData, 0, bitmapData.Length);
                stream.Close();
                stream.Dispose();
                ok = true;
            }
            catch
            {
            }
            return ok;

        }


        /// <summary>
        /// Walks only the direct Children of grdContainer and matches each control's Name against
        /// the caption codes, descending into nested Grids, a Border's Grid child and a
        /// ScrollViewer's Grid content. Each recursive call builds a new DataBaseWorker and reloads
        /// the whole caption list. An exception stops the walk where it happens; controls already
        /// changed keep their new text, and the error is shown with number 10.
        /// </summary>
        public static void TranslatePage(Grid grdContainer, string CurrentLanguage, string ConnectionString)
        {
            // Permet de modifier automatiquement la langue en fonction du controle, de l'id, de la langue utilise lors du clic bouton et de rcuprer les informations dans la table langue.
            try
            {
                DataBaseWorker dbw = new DataBaseWorker(ConnectionString);
                List<CustomCaptions> LG = dbw.CustomCaptionsList();
                // With no captions nothing can match, so the walk is skipped and the page stays
                // unchanged.
                if (LG.Count == 0) return;
                foreach (var c in grdContainer.Children)
                {
                    // This test stands apart from the else-if chain below. Content must be a
                    // string, so buttons holding images or panels keep their content.
                    if (c is Button && (c as Button).Name != null && (c as Button).Content != null && (c as Button).Content is string)
                        (c as Button).Content = TranslateFromName((c as Button).Name, CurrentLanguage, (c as Button).Content.ToString(), LG);
                    // --------------------- Text Label----------------------
                    if (c is Label && (c as Label).Content != null)
                        (c as Label).Content = TranslateFromName((c as Label).Name, CurrentLanguage, (c as Label).Content.ToString(), LG);
                    else if (c is TextBlock && !string.IsNullOrEmpty((c as TextBlock).Text))
                        (c as TextBlock).Text = TranslateFromName((c as TextBlock).Name, CurrentLanguage, (c as TextBlock).Text, LG);

                    // --------------------- Border ----------------------
                    else if (c is Border)
                    {
                        // Only a Grid child is descended into; a Border around any other panel
                        // type is left untranslated.
                        if ((c as Border).Child != null && (c as Border).Child is Grid)
                            TranslatePage((c as Border).Child as Grid, CurrentLanguage, ConnectionString);
                    }
                    else if (c is ScrollViewer)
                    {
                        // As with Border, only a Grid held directly as the ScrollViewer's content
                        // is visited.
                        if ((c as ScrollViewer).Content != null && (c as ScrollViewer).Content is Grid)
                        {
                            TranslatePage((c as ScrollViewer).Content as Grid, CurrentLanguage, ConnectionString);

                        }
                    }

                    // --------------------- Menu ----------------------
                    else if (c is Menu)
                    {
                        // Covers two menu levels, the top items and their direct sub-items; deeper
                        // items are not visited. Only items with a non-empty Name are touched.
                        foreach (var m in (c as Menu).Items)
                        {//Menu
                            if (m is MenuItem && (m as MenuItem).Header != null && !string.IsNullOrEmpty((m as MenuItem).Name))
                                (m as MenuItem).Header = TranslateFromName((m as MenuItem).Name, CurrentLanguage, (m as MenuItem).Header.ToString(), LG);
                            // --------------------- Sub Menu ----------------------

                            if (m is MenuItem)
                                foreach (var mi in (m as MenuItem).Items)
                                { //Sub Menu
                                    // A sub-item needs both a Header and a non-empty Name, the
                                    // same as a top-level item.
                                    if (mi is MenuItem && (mi as MenuItem).Header != null && !string.IsNullOrEmpty((mi as MenuItem).Name))
                                        (mi as MenuItem).Header = TranslateFromName((mi as MenuItem).Name, CurrentLanguage, (mi as MenuItem).Header.ToString(), LG);
                                }
                        }
                    }
                    // --------------------- ToolBar ----------------------
                    else if (c is ToolBarTray)
                    {
                        // Toolbars are reached through the tray's ToolBars collection and then
                        // through each toolbar's Items.
                        foreach (var tb in (c as ToolBarTray).ToolBars)
                        {
                            // --------------------- Button ----------------------
                            foreach (var m in tb.Items)
                            {//Button
                                // A toolbar button is only handled if it already has a tooltip.
                                // The tooltip is translated from the button's Name, and a named
                                // TextBlock used as content is translated from its own Name.
                                if (m is Button && (m as Button).Name != null && ToolTipService.GetToolTip(m as Button) != null)
                                {
                                    ToolTipService.SetToolTip(m as Button, TranslateFromName((m as Button).Name, CurrentLanguage, (m as Button).ToolTip.ToString(), LG));
                                    if ((m as Button).Content != null && (m as Button).Content is TextBlock && ((m as Button).Content as TextBlock).Name != null && ((m as Button).Content as TextBlock).Text != null)
                                        ((m as Button).Content as TextBlock).Text = TranslateFromName(((m as Button).Content as TextBlock).Name, CurrentLanguage, ((m as Button).Content as TextBlock).Text, LG);
                                }
                                // This test starts a new if, and the ComboBox, Label and TextBlock
                                // branches hang off it as else-ifs. A Button is not a
                                // ToggleButton, so it also reaches that chain but matches none of
                                // its types. Any new toolbar item type must be placed with this in
                                // mind.
                                if (m is System.Windows.Controls.Primitives.ToggleButton && (m as System.Windows.Controls.Primitives.ToggleButton).Name != null && ToolTipService.GetToolTip(m as System.Windows.Controls.Primitives.ToggleButton) != null)
                                {
                                    ToolTipService.SetToolTip(m as System.Windows.Controls.Primitives.ToggleButton, TranslateFromName((m as System.Windows.Controls.Primitives.ToggleButton).Name, CurrentLanguage, (m as System.Windows.Controls.Primitives.ToggleButton).ToolTip.ToString(), LG));
                                    if ((m as System.Windows.Controls.Primitives.ToggleButton).Content != null && (m as System.Windows.Controls.Primitives.ToggleButton).Content is TextBlock && ((m as System.Windows.Controls.Primitives.ToggleButton).Content as TextBlock).Name != null && ((m as System.Windows.Controls.Primitives.ToggleButton).Content as TextBlock).Text != null)
                                        ((m as System.Windows.Controls.Primitives.ToggleButton).Content as TextBlock).Text = TranslateFromName(((m as System.Windows.Controls.Primitives.ToggleButton).Content as TextBlock).Name, CurrentLanguage, ((m as System.Windows.Controls.Primitives.ToggleButton).Content as TextBlock).Text, LG);
                                }
                                // --------------------- ComboBox ----------------------
                                else if (m is ComboBox && (m as ComboBox).Name != null && (m as ComboBox).ToolTip != null)
                                    (m as ComboBox).ToolTip = TranslateFromName((m as ComboBox).Name, CurrentLanguage, (m as ComboBox).ToolTip.ToString(), LG);
                                // --------------------- Label ----------------------
                                else if (m is Label && (m as Label).Name != null && (m as Label).Content != null)
                                    (m as Label).Content = TranslateFromName((m as Label).Name, CurrentLanguage, (m as Label).Content.ToString(), LG);
                                else if (m is TextBlock && (m as TextBlock).Name != null && (m as TextBlock).Text != null)
                                {
                                    (m as TextBlock).Text = TranslateFromName((m as TextBlock).Name, CurrentLanguage, (m as TextBlock).Text, LG);
                                    // The tooltip repeats the translated text, so it changes
                                    // whenever the TextBlock is retranslated.
                                    ToolTipService.SetToolTip(m as TextBlock, (m as TextBlock).Text);
                                }
                            }
                        }
                    }
                    // --------------------- Grid ----------------------
                    else if (c is Grid) TranslatePage(c as Grid, CurrentLanguage, ConnectionString);

                }
            }
            catch (Exception ex)
            {
                ParseError(ex,"",10);
            }
        }
        /// <summary>
        /// Scans CaptList in order and uses the first caption whose Code equals CaptCode exactly
        /// (case-sensitive). The language is chosen by prefix: "fr-FR" gives Fr, "en-US" gives En,
        /// "cs" gives Cs, "es-ES" gives Es. Any other prefix, such as "de-DE" or an upper-case
        /// "FR", returns OldValue, and so does a missing code.
        /// </summary>
        private static string TranslateFromName(string CaptCode, string CurrentLanguage, string OldValue, List<CustomCaptions> CaptList)
        {
            string s = OldValue;
            try
            {
                foreach (CustomCaptions Cap in CaptList)
                {
                    if (Cap.Code == CaptCode)
                    {
                        // A null CurrentLanguage throws here once a code matches. The catch shows
                        // error 11 and OldValue is returned through s.
                        if (CurrentLanguage.StartsWith("fr")) return Cap.Fr;
                        else if (CurrentLanguage.StartsWith("en")) return Cap.En;
                        else if (CurrentLanguage.StartsWith("cs")) return Cap.Cs;
                        else if (CurrentLanguage.StartsWith("es")) return Cap.Es;
                        else return OldValue;
                    }
                }
            }
            catch (Exception ex)
            {
                ParseError(ex, "",11);
            }
            return s;
        }

        /// <summary>
        /// Does the same lookup as TranslateFromName for one code, but reloads the caption list
        /// from the database on every call. It has no try/catch, so database errors and a null
        /// language reach the caller.
        /// </summary>
        internal static string FindTranslation(string Code, string OldValue, string ConnectionString, string CurrentLanguage)
        {
            DataBaseWorker dbw = new DataBaseWorker(ConnectionString);
            List<CustomCaptions> LG = dbw.CustomCaptionsList();
            foreach (CustomCaptions Cap in LG)
            {
                if (Cap.Code == Code)
                {
                    if (CurrentLanguage.StartsWith("fr")) return Cap.Fr;
                    else if (CurrentLanguage.StartsWith("en")) return Cap.En;
                    else if (CurrentLanguage.StartsWith("cs")) return Cap.Cs;
                    else if (CurrentLanguage.StartsWith("es")) return Cap.Es;
                    else return OldValue;
                }
            }
            return OldValue;
        }

        /// <summary>
        /// Renders SourceGrid into a bitmap of the requested size and writes it as a JPEG. It
        /// returns false after showing error 12 when any step throws.
        /// </summary>
        public static bool SaveScreen(Grid SourceGrid, Size size, string ExamPath, string ImageName)
        {
            bool ok = false;
            try
            {
                var height = SourceGrid.RenderSize.Height;
                var width = SourceGrid.RenderSize.Width;
                var hCpt = size.Height;
                var wCpt = size.Width;
                // At 96 DPI one bitmap pixel equals one device-independent unit, so a 800.7 x 600
                // size gives an 800 x 600 pixel bitmap once the int cast drops the fraction.
                RenderTargetBitmap target = new RenderTargetBitmap((int)wCpt, (int)hCpt, 96, 96, PixelFormats.Pbgra32);
                VisualBrush sourceBrush = new VisualBrush(SourceGrid);

                var r= new Rect(size);
                DrawingVisual drawingvisual = new DrawingVisual();
                DrawingContext context = drawingvisual.RenderOpen();
                using (context)
                {
                    context.PushTransform(new ScaleTransform(1,1));
                    // The brush fills a rectangle from 10 units above the bitmap's top edge down
                    // to the grid's rendered width and height. Those first 10 units of the drawn
                    // grid therefore fall outside the bitmap.
                    context.DrawRectangle(sourceBrush, null, new Rect(new Point(0, -10), new Point(width, height)));
                }
                target.Render(drawingvisual);
                JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                encoder.QualityLevel = 100;
                encoder.Frames.Add(BitmapFrame.Create(target));

                // FileMode.Create replaces any earlier image with the same ExamPath + ImageName,
                // and the using block closes the file before ok is set.
                using (var stream = new FileStream(ExamPath + ImageName + ".jpg", FileMode.Create))
                {
                    encoder.Save(stream);
                }
                ok = true;
            }
            catch (Exception ex)
            {
                ParseError(ex, "",12);
            }
            return ok;
        }

        /// <summary>
        /// Returns the PARAM text for one NAME and USERID pair, or "" when no row matches.
        /// ExecuteScalar yields null for no row, and Convert.ToString turns both null and DBNull
        /// into "". With duplicate rows, only the first row the server returns is used. Errors show
        /// number 13 and also return "".
        /// </summary>
        public static string SingleExamParameter(string Name, int UserID, string ConnectionString)
        {

            string StrReturn = "";
            try
            {
                using (FbConnection connection = new FbConnection(ConnectionString))
                {

                    // The values are passed as parameters, so a Name holding quotes is sent as
                    // data and not as SQL text.
                    FbCommand ExamCommand = new FbCommand("SELECT PARAM FROM EXAMPARAMETERS WHERE NAME = @Name AND USERID = @UserID");
                    ExamCommand.Parameters.AddWithValue("@Name", Name);
                    ExamCommand.Parameters.AddWithValue("@UserID", UserID);
                    ExamCommand.Connection = connection;
                    // The connection opens only after the command is fully built; the using block
                    // disposes it even when ExecuteScalar throws.
                    connection.Open();
                    StrReturn = Convert.ToString(ExamCommand.ExecuteScalar());
                    connection.Close();
                }

            }
            catch (Exception ex)
            {
                ParseError(ex, "",13);
            }
            return StrReturn;
        }

        /// <summary>
        /// Updates every row with this NAME and USERID. Zero matching rows is not treated as an
        /// error, because rowsAffected is never checked. Its own catch shows error 14, so a failed
        /// update never reaches InsertExamParameter's catch.
        /// </summary>
        private static void UpdateExamParameter(string Name, string Value, int UserID, string ConnectionString)
        {

            try
            {
                using (FbConnection connection = new FbConnection(ConnectionString))
                {
                    FbCommand command = new FbCommand(@"UPDATE EXAMPARAMETERS SET PARAM = @Value WHERE NAME = @Name AND USERID = @UserID");
                    command.Parameters.AddWithValue("@Name", Name);
                    command.Parameters.AddWithValue("@Value", Value);
                    command.Parameters.AddWithValue("@UserID", UserID);
                    command.Connection = connection;
                    connection.Open();
                    int rowsAffected = command.ExecuteNonQuery();
                    connection.Close();
                }


            }
            catch (Exception ex)
            {
                ParseError(ex, "",14);

            }
        }

        /// <summary>
        /// Writes a setting by insert or update and returns what the table then holds for it. The
        /// choice rests on SingleExamParameter: "" (no row, NULL PARAM, empty PARAM, or a failed
        /// read) leads to INSERT, and anything else to UPDATE. Only an exception thrown directly in
        /// this method returns "" after showing error 15.
        /// </summary>
        public static string InsertExamParameter(string Name, string Value, int UserID, string ConnectionString)
        {
            try
            {
                if (string.IsNullOrEmpty(SingleExamParameter(Name, UserID, ConnectionString)))
                {
                    using (FbConnection connection = new FbConnection(ConnectionString))
                    {
                        FbCommand command = new FbCommand(@"INSERT INTO EXAMPARAMETERS (NAME, PARAM, USERID)" +
                            @"VALUES (@Name, @Value, @UserID)");
                        command.Parameters.AddWithValue("@Name", Name);
                        command.Parameters.AddWithValue("@Value", Value);
                        command.Parameters.AddWithValue("@UserID", UserID);
                        command.Connection = connection;
                        connection.Open();
                        int rowsAffected = command.ExecuteNonQuery();
                        connection.Close();
                    }
                }
                else UpdateExamParameter(Name, Value, UserID, ConnectionString);

            }
            catch (Exception ex)
            {
                ParseError(ex, "",15);
                return "";
            }
            // The value is read back after the write, so the caller gets the stored value, and a
            // failed update still returns the old value.
            return SingleExamParameter(Name, UserID, ConnectionString);

        }

        /// <summary>
        /// Same lookup as SingleExamParameter but on GLOBALPARAMETERS, with UserID passed as a
        /// string parameter instead of an int; errors show number 16.
        /// </summary>
        public static string SingleGlobalExamParameter(string Name, string UserID, string ConnectionString)
        {
            string StrReturn = "";

            try
            {
                using (FbConnection connection = new FbConnection(ConnectionString))
                {

                    FbCommand ExamCommand = new FbCommand(@"SELECT PARAM FROM GLOBALPARAMETERS WHERE NAME = @Name AND USERID = @UserID");
                    ExamCommand.Parameters.AddWithValue("@Name", Name);
                    ExamCommand.Parameters.AddWithValue("@UserID", UserID);
                    ExamCommand.Connection = connection;
                    connection.Open();
                    StrReturn = Convert.ToString(ExamCommand.ExecuteScalar());
                    connection.Close();
                }

            }
            catch (Exception ex)
            {
                ParseError(ex, "",16);
            }
            return StrReturn;
        }

        /// <summary>
        /// Unlike the EXAMPARAMETERS update this one is public, so callers can update a row without
        /// the existence check; errors show number 17.
        /// </summary>
        public static void UpdateGlobalExamParameter(string Name, string Value, string UserID, string ConnectionString)
        {

            try
            {
                using (FbConnection connection = new FbConnection(ConnectionString))
                {
                    FbCommand command = new FbCommand(@"UPDATE GLOBALPARAMETERS SET PARAM = @Value WHERE NAME = @Name AND USERID = @UserID");
                    command.Parameters.AddWithValue("@Name", Name);
                    command.Parameters.AddWithValue("@Value", Value);
                    command.Parameters.AddWithValue("@UserID", UserID);
                    command.Connection = connection;
                    connection.Open();
                    int rowsAffected = command.ExecuteNonQuery();
                    connection.Close();
                }


            }
            catch (Exception ex)
            {
                ParseError(ex,"",17);

            }
        }

        /// <summary>
        /// Same insert-or-update-then-read-back flow as InsertExamParameter, on GLOBALPARAMETERS;
        /// errors show number 18 and return "".
        /// </summary>
        public static string InsertExamGlobalParameter(string Name, string Value, string UserID, string ConnectionString)
        {
            try
            {
                if (string.IsNullOrEmpty(SingleGlobalExamParameter(Name, UserID, ConnectionString)))
                {
                    using (FbConnection connection = new FbConnection(ConnectionString))
                    {
                        FbCommand command = new FbCommand(@"INSERT INTO GLOBALPARAMETERS (NAME, PARAM, USERID)" +
                            @"VALUES (@Name, @Value, @UserID)");
                        command.Parameters.AddWithValue("@Name", Name);
                        command.Parameters.AddWithValue("@Value", Value);
                        command.Parameters.AddWithValue("@UserID", UserID);
                        command.Connection = connection;
                        connection.Open();
                        int rowsAffected = command.ExecuteNonQuery();
                        connection.Close();
                    }
                }
                else UpdateGlobalExamParameter(Name, Value, UserID, ConnectionString);

            }
            catch (Exception ex)
            {
                ParseError(ex, "",18);
                return "";
            }
            return SingleGlobalExamParameter(Name, UserID, ConnectionString);

        }



        /// <summary>
        /// Writes the viewer into a temporary XPS package and reopens it read-only. It then builds
        /// a preview Window from the XAML template and shows the document in that window's
        /// DocumentViewer as a modal dialog. Path.GetRandomFileName returns a bare file name, so
        /// the package is created in the current working directory. The finally block removes it
        /// whether the preview succeeds or throws.
        /// </summary>
        public static void PrintPreview(string title, FlowDocumentScrollViewer visual)
        {
            const string PREVIEW_XAML =
        @"<Window
        xmlns                 ='http://schemas.microsoft.com/netfx/2007/xaml/presentation'
        xmlns:x               ='http://schemas.microsoft.com/winfx/2006/xaml'
        Title                 ='Print Preview - @@TITLE'
        Height                ='800'
        Width                 ='1200'
        WindowStartupLocation ='CenterOwner'>
        <DocumentViewer Name='dv1'/>
     </Window>";

            string filepath = Path.GetRandomFileName();

            try
            {
                // Closing this first package at the end of its using block completes the written
                // content before it is opened again for reading.
                using (var xps = new XpsDocument(filepath, FileAccess.ReadWrite))
                {
                    XpsDocumentWriter writer = XpsDocument.CreateXpsDocumentWriter(xps);
                    writer.Write(visual);
                }
                using (var xps = new XpsDocument(filepath, FileAccess.Read))
                {
                    FixedDocumentSequence sequence = xps.GetFixedDocumentSequence();
                    string xaml = PREVIEW_XAML;
                    // The title is escaped for XML (apostrophes too, since the Title attribute is
                    // delimited by single quotes).
                    xaml = xaml.Replace("@@TITLE", System.Security.SecurityElement.Escape(title));
                    using (XmlTextReader reader = new XmlTextReader(new StringReader(xaml)))
                    {
                        // XamlReader builds the window from the markup, and the viewer is then
                        // found in its logical tree by the name 'dv1'. That name must stay the
                        // same in the template and here.
                        Window window = XamlReader.Load(reader) as Window;
                        DocumentViewer viewer = LogicalTreeHelper.FindLogicalNode(window, "dv1") as DocumentViewer;
                        viewer.Document = sequence;
                        // ShowDialog blocks until the preview closes. The read package therefore
                        // stays open while the document is shown, and the file is deleted only
                        // afterwards.
                        window.ShowDialog();
                    }
                }
            }
            finally
            {
                // There is no catch here, so errors while writing or previewing still propagate.
                // Only a failed delete is ignored.
                if (File.Exists(filepath))
                {
                    try { File.Delete(filepath); } catch { }
                }
            }
        }

        internal static void Print(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Renders a scaled region of a Grid into an in-memory JPEG and returns it as a
        /// BitmapImage, or null after showing error 9. A SourceGrid that is not a Grid makes the
        /// cast yield null, which throws and takes that error path.
        /// </summary>
        public static ImageSource CopyScreen(UIElement SourceGrid, Size size,double scale ,double scaleh,System.Windows.Point StartPoint)
        {
            ImageSource target =null;
            try
            {
                var height = (SourceGrid as Grid).RenderSize.Height;
                var width = (SourceGrid as Grid).RenderSize.Width;
                var hCpt = size.Height;
                var wCpt = size.Width;
                // The width is divided by scale and the height by scaleh; for example size 1000x800
                // with scales 2 gives a 500x400 bitmap, and the (int) casts truncate any fraction.
                RenderTargetBitmap RenderBitmap = new RenderTargetBitmap((int)(wCpt/scale), (int)(hCpt/scaleh), 96, 96, PixelFormats.Default);
                VisualBrush sourceBrush = new VisualBrush(SourceGrid);

                var r = new Rect(size);
                DrawingVisual drawingvisual = new DrawingVisual();
                DrawingContext context = drawingvisual.RenderOpen();
                using (context)
                {
                    // Every drawn coordinate is multiplied by the scales. With scale 2, StartPoint
                    // (0,0), a 1000-unit-wide grid and a size width of 1000, the bitmap is 500
                    // pixels wide while the grid is drawn 2000 wide. The bitmap therefore holds
                    // the left quarter of the grid, magnified twice.
                    context.PushTransform(new ScaleTransform(scale,scaleh));
                    // The brush is stretched over the rectangle from StartPoint to the grid's
                    // rendered size. Moving StartPoint therefore shifts and squeezes the content
                    // rather than cropping it.
                    context.DrawRectangle(sourceBrush, null, new Rect(new Point(StartPoint.X, StartPoint.Y), new Point(width, height)));
                }
                RenderBitmap.Render(drawingvisual);
                JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                encoder.QualityLevel = 100;

                encoder.Frames.Add(BitmapFrame.Create(RenderBitmap));
                using (var stream = new MemoryStream())
                {
                    encoder.Save(stream);
                    // The WPF JPEG is decoded by System.Drawing and encoded again with its default
                    // JPEG settings before being loaded as a BitmapImage.
                    System.Drawing.Bitmap oldBitmap = new System.Drawing.Bitmap(stream);

                    MemoryStream newStream = new MemoryStream();
                    oldBitmap.Save(newStream, ImageFormat.Jpeg);
                    oldBitmap.Dispose();
                    // The stream is rewound so that BitmapImage reads from the first byte and not
                    // from the end where Save left it. newStream is handed to the BitmapImage and
                    // is not disposed in this method.
                    newStream.Position = 0;
                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.StreamSource = newStream;
                    bitmap.EndInit();
                    target = bitmap;

                }
            }
            catch (Exception ex)
            {
                ParseError(ex, "",9);
            }
            return target;
        }

        internal class NativeMethods
        {
            [DllImport("user32.dll")]
            public static extern IntPtr GetDesktopWindow();

            [DllImport("user32.dll")]
            public static extern IntPtr GetWindowDC(IntPtr hwnd);

            [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true, SetLastError = false)]
            public static extern IntPtr GetForegroundWindow();

            [DllImport("gdi32.dll")]
            public static extern UInt64 BitBlt(IntPtr hDestDC, int x, int y, int nWidth, int nHeight, IntPtr hSrcDC, int xSrc, int ySrc, int dwRop);

        }

        /// <summary>
        /// Captures a screen rectangle like the file-writing ScreenShot, with the same rounding,
        /// but returns the image as a BitmapImage. Any exception is swallowed silently and null is
        /// returned.
        /// </summary>
        public static ImageSource ScreenShot(double x, double y, double width, double height)
        {
            ImageSource target = null;
            int x1 = Convert.ToInt32(x);
            int y1 = Convert.ToInt32(y);
            int width1 = Convert.ToInt32(width);
            int height1 = Convert.ToInt32(height);
            var r = new Rect(new System.Windows.Point(x1, y1), new System.Windows.Size(width1, height1));

            try
            {
                var bitmapSource = BelleBex.CustomClasses.ScreenShot.Capture(r);

                MemoryStream stream = new MemoryStream();

                JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
                encoder.QualityLevel = 100;
                Byte[] bitmapData = new Byte[0];
                using (MemoryStream imgstream = new MemoryStream())
                {
                    encoder.Save(imgstream);
                    // A System.Drawing.Bitmap built from a stream needs that stream open for its
                    // whole lifetime. It is disposed below while still inside the using block,
                    // before imgstream closes.
                    System.Drawing.Bitmap oldBitmap = new System.Drawing.Bitmap(imgstream);

                    MemoryStream newStream = new MemoryStream();
                    oldBitmap.Save(newStream, ImageFormat.Jpeg);
                    oldBitmap.Dispose();
                    // Rewinding to 0 lets BitmapImage read the re-encoded JPEG from its start.
                    newStream.Position = 0;
                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.StreamSource = newStream;
                    bitmap.EndInit();
                    target = bitmap;

                    imgstream.Close();
                }
                stream.Write(bitmapData, 0, bitmapData.Length);
                stream.Close();
                stream.Dispose();

            }
            catch
            {
            }
            return target;

        }

        /// <summary>
        /// Renders source at the given scale and returns the JPEG in a new MemoryStream, which the
        /// caller owns and must dispose. Its size is RenderSize times scale with the fraction
        /// dropped: 300 x 200 at scale 1.5 gives 450 x 300 pixels. There is no try/catch, so errors
        /// reach the caller.
        /// </summary>
        public static MemoryStream GetJpgImage(UIElement source, double scale)
        {
            var scaleTransform = new ScaleTransform(scale, scale);
            double actualHeight = source.RenderSize.Height;
            double actualWidth = source.RenderSize.Width;

            double renderHeight = actualHeight * scale;
            double renderWidth = actualWidth * scale;

            var renderTarget = new RenderTargetBitmap((int)renderWidth, (int)renderHeight, 96, 96, PixelFormats.Pbgra32);
            var sourceBrush = new VisualBrush(source);

            var drawingVisual = new DrawingVisual();
            var drawingContext = drawingVisual.RenderOpen();

            using (drawingContext)
            {
                // The same factor scales both the bitmap size and the drawing, so the whole
                // element fills the bitmap exactly.
                drawingContext.PushTransform(scaleTransform);
                drawingContext.DrawRectangle(sourceBrush, null, new Rect(new System.Windows.Point(0, 0), new System.Windows.Point(actualWidth, actualHeight)));
            }
            renderTarget.Render(drawingVisual);

            var jpgEncoder = new JpegBitmapEncoder();
            jpgEncoder.QualityLevel = 100;
            jpgEncoder.Frames.Add(BitmapFrame.Create(renderTarget));

            var stream = new MemoryStream();
            jpgEncoder.Save(stream);
            // The stream is rewound after Save so that a reader starts at the JPEG's first byte.
            stream.Position = 0;
            return stream;
        }
    }
}
