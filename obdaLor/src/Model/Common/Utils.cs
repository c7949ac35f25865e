using System;
using System.Collections.Generic;
using System.Globalization;
using System.Printing;
using System.Resources;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents.Serialization;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Xps;

namespace obdaLor.Model.Common
{
    /// <summary>
    /// Texts of the string table, exception texts and small helpers shared by the program.
    /// </summary>
    public static class Utils
    {
        private static readonly ResourceManager _strings = new ResourceManager("obdaLor.Model.Common.Strings", typeof(Utils).Assembly);

        #region Resource strings

        /// <summary>
        /// The text stored under the key, in the language of ResourceStrings.CultureInfo; null
        /// when the table has no such key.
        /// </summary>
        public static string GetResourceString(string key)
        {
            return _strings.GetString(key, ResourceStrings.CultureInfo);
        }

        /// <summary>
        /// The text stored under the number, e.g. 267 reads the key "267".
        /// </summary>
        public static string GetResourceString(int id)
        {
            return GetResourceString(id.ToString(CultureInfo.InvariantCulture));
        }

        public static string GetResourceString(StringResources.Index index)
        {
            return GetResourceString(index.ToString());
        }

        public static string GetResourceString(ResourceStringEnum resourceString)
        {
            return GetResourceString(resourceString.ToString());
        }

        #endregion

        #region Exceptions

        /// <summary>
        /// Adds the message of the exception and of each inner exception, outermost first, one
        /// entry each.
        /// </summary>
        public static void ExpandExceptionMsg(ref List<string> messages, Exception ex)
        {
            if (messages == null)
                messages = new List<string>();

            for (Exception e = ex; e != null; e = e.InnerException)
            {
                messages.Add(e.Message);
            }
        }

        /// <summary>
        /// The messages of the exception and its inner exceptions, one line each.
        /// </summary>
        public static string ExpandExceptionToParagraphString(this Exception ex)
        {
            List<string> messages = new List<string>();
            ExpandExceptionMsg(ref messages, ex);
            return string.Join(Environment.NewLine, messages);
        }

        #endregion

        /// <summary>
        /// How much of count the counter stands for, from 0 to 100: 3 of 12 gives 25. A count of
        /// zero gives 0.
        /// </summary>
        public static double Percent(int counter, int count)
        {
            if (count == 0)
                return 0;
            return (double)counter * 100 / count;
        }

        public static Task WaitForSecondsAsync(int seconds)
        {
            return Task.Delay(TimeSpan.FromSeconds(seconds));
        }

        #region Keys

        /// <summary>
        /// Whether the key types a digit: a number key of the keyboard or of the keypad.
        /// </summary>
        public static bool IsNumeric(Key key)
        {
            return (key >= Key.D0 && key <= Key.D9) || (key >= Key.NumPad0 && key <= Key.NumPad9);
        }

        /// <summary>
        /// Whether the key types a letter, A to Z.
        /// </summary>
        public static bool IsAlpha(Key key)
        {
            return key >= Key.A && key <= Key.Z;
        }

        public static bool IsAlphaNumeric(Key key)
        {
            return IsAlpha(key) || IsNumeric(key);
        }

        #endregion

        #region Printing

        /// <summary>
        /// Asks for a printer and prints the visual on one page, within the margin, as a print
        /// job of that description. Nothing is printed when the user cancels.
        /// </summary>
        public static void PrintVisual(Visual visual, string description, Thickness margin)
        {
            PrintVisuals(new List<Visual>() { visual }, description, margin);
        }

        /// <summary>
        /// As PrintVisual, the job's description led by the prefix text (e.g. the pricebook's
        /// service and region before a mailing date).
        /// </summary>
        public static void PrintVisual(Visual visual, string description, Thickness margin, string prefixText)
        {
            PrintVisual(visual, string.Format("{0} {1}", prefixText, description).Trim(), margin);
        }

        /// <summary>
        /// Prints the visual on the printer and with the settings of the dialog, without asking.
        /// </summary>
        public static void PrintVisual(Visual visual, string description, Thickness margin, PrintDialog printDialog)
        {
            Print(new List<Visual>() { visual }, description, margin, printDialog);
        }

        /// <summary>
        /// Asks for a printer and prints the visuals, one a page, in one print job.
        /// </summary>
        public static void PrintVisuals(List<Visual> visuals, string description, Thickness margin)
        {
            PrintDialog printDialog = new PrintDialog();
            if (printDialog.ShowDialog() == true)
            {
                Print(visuals, description, margin, printDialog);
            }
        }

        /// <summary>
        /// Writes each visual, scaled to fit the page less the margin, to the dialog's printer. A
        /// margin that leaves no room on the page gives way to the printable area.
        /// </summary>
        private static void Print(List<Visual> visuals, string description, Thickness margin, PrintDialog printDialog)
        {
            double width = printDialog.PrintableAreaWidth - margin.Left - margin.Right;
            double height = printDialog.PrintableAreaHeight - margin.Top - margin.Bottom;
            Rect area = (width > 0 && height > 0)
                ? new Rect(margin.Left, margin.Top, width, height)
                : new Rect(0, 0, printDialog.PrintableAreaWidth, printDialog.PrintableAreaHeight);

            printDialog.PrintQueue.CurrentJobSettings.Description = description;
            XpsDocumentWriter writer = PrintQueue.CreateXpsDocumentWriter(printDialog.PrintQueue);
            SerializerWriterCollator collator = writer.CreateVisualsCollator(printDialog.PrintTicket, printDialog.PrintTicket);
            collator.BeginBatchWrite();
            foreach (Visual visual in visuals)
            {
                collator.Write(FitToArea(visual, area));
            }
            collator.EndBatchWrite();
        }

        /// <summary>
        /// A page that paints the visual, its proportions kept, at the top left of the area.
        /// </summary>
        private static Visual FitToArea(Visual visual, Rect area)
        {
            FrameworkElement element = visual as FrameworkElement;
            Rect bounds = (element != null && element.ActualWidth > 0)
                ? new Rect(0, 0, element.ActualWidth, element.ActualHeight)
                : VisualTreeHelper.GetDescendantBounds(visual);
            if (bounds.IsEmpty || bounds.Width <= 0 || bounds.Height <= 0)
                return visual;

            double scale = Math.Min(area.Width / bounds.Width, area.Height / bounds.Height);
            VisualBrush brush = new VisualBrush(visual) { Viewbox = bounds, ViewboxUnits = BrushMappingMode.Absolute };
            DrawingVisual page = new DrawingVisual();
            using (DrawingContext context = page.RenderOpen())
            {
                context.DrawRectangle(brush, null, new Rect(area.X, area.Y, bounds.Width * scale, bounds.Height * scale));
            }
            return page;
        }

        #endregion
    }
}
