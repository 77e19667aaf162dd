// Stand-in for WkHtmlToXSharp (an HTML to PDF converter over the native wkhtmltopdf library, with its
// Win32/Win64 native bundles), which is not served here. Written from 030's ReportsController: it
// converts the page named in ObjectSettings.Page to a PDF of its text (tags dropped, block elements
// and table cells broken into lines, entities decoded), in Helvetica on A4 pages of the chosen
// orientation and margins. It needs no native bundle: registering one does nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace WkHtmlToXSharp
{
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T value) { Value = value; }
        public T Value { get; private set; }
    }

    public class EventArgs<T1, T2> : EventArgs
    {
        public EventArgs(T1 value, T2 value2) { Value = value; Value2 = value2; }
        public T1 Value { get; private set; }
        public T2 Value2 { get; private set; }
    }

    public enum PdfOrientation
    {
        Portrait,
        Landscape
    }

    public interface INativeBundle
    {
    }

    public class Win32NativeBundle : INativeBundle
    {
    }

    public class Win64NativeBundle : INativeBundle
    {
    }

    public static class WkHtmlToXLibrariesManager
    {
        /// <summary>Takes the native library for the platform; the text converter here needs none.</summary>
        public static void Register(INativeBundle bundle)
        {
        }
    }

    public class PdfMargin
    {
        public string Top { get; set; }
        public string Bottom { get; set; }
        public string Left { get; set; }
        public string Right { get; set; }
    }

    public class PdfGlobalSettings
    {
        public PdfGlobalSettings() { Margin = new PdfMargin(); }
        public PdfMargin Margin { get; private set; }
        public PdfOrientation Orientation { get; set; }
    }

    public class WebSettings
    {
        public bool PrintMediaType { get; set; }
        public bool EnablePlugins { get; set; }
        public bool EnableJavascript { get; set; }
    }

    public class PdfObjectSettings
    {
        public PdfObjectSettings() { Web = new WebSettings(); }
        public WebSettings Web { get; private set; }
        public string Page { get; set; }
    }

    public class MultiplexingConverter : IDisposable
    {
        private const double PointsPerMm = 72 / 25.4;
        private const double FontSize = 9;
        private const double LineHeight = 11;

        public MultiplexingConverter()
        {
            GlobalSettings = new PdfGlobalSettings();
            ObjectSettings = new PdfObjectSettings();
        }

        public PdfGlobalSettings GlobalSettings { get; private set; }
        public PdfObjectSettings ObjectSettings { get; private set; }

        public event EventHandler<EventArgs<int>> Begin;
        public event EventHandler<EventArgs<int, string>> PhaseChanged;
        public event EventHandler<EventArgs<int, string>> ProgressChanged;
        public event EventHandler<EventArgs<string>> Error;
        public event EventHandler<EventArgs<bool>> Finished;

        /// <summary>Runs the three phases (loading, laying out, printing) and returns the PDF bytes.</summary>
        public byte[] Convert()
        {
            Raise(Begin, new EventArgs<int>(3));
            Raise(PhaseChanged, new EventArgs<int, string>(1, "Loading pages"));
            string html;
            try
            {
                // Page is read here only as a local file path. wkhtmltopdf also accepts a URL and
                // fetches it, but a URL fails in this stub, which then raises Error and
                // Finished(false) and returns null.
                html = File.ReadAllText(ObjectSettings.Page);
            }
            catch (Exception e)
            {
                Raise(Error, new EventArgs<string>(e.Message));
                Raise(Finished, new EventArgs<bool>(false));
                return null;
            }

            Raise(PhaseChanged, new EventArgs<int, string>(2, "Laying out pages"));
            bool landscape = GlobalSettings.Orientation == PdfOrientation.Landscape;
            double width = landscape ? 842 : 595, height = landscape ? 595 : 842;
            double left = Length(GlobalSettings.Margin.Left), right = Length(GlobalSettings.Margin.Right);
            double top = Length(GlobalSettings.Margin.Top), bottom = Length(GlobalSettings.Margin.Bottom);
            // The line width assumes every character takes half the font size. A4 portrait with
            // 10mm margins (about 28.3 points each) gives (595 - 56.7) / 4.5, or 119 columns.
            var lines = Wrap(Text(html), (int)((width - left - right) / (FontSize * 0.5)));
            int linesPerPage = Math.Max(1, (int)((height - top - bottom) / LineHeight));

            Raise(PhaseChanged, new EventArgs<int, string>(3, "Printing pages"));
            var pages = new List<string>();
            for (int i = 0; i < Math.Max(lines.Count, 1); i += linesPerPage)
            {
                var content = new StringBuilder();
                content.AppendFormat(CultureInfo.InvariantCulture, "BT /F1 {0} Tf {1} TL {2} {3} Td\n", FontSize, LineHeight, left, height - top - FontSize);
                for (int j = i; j < Math.Min(i + linesPerPage, lines.Count); j++)
                {
                    content.Append('(').Append(Escape(lines[j])).Append(") Tj T*\n");
                }
                content.Append("ET");
                pages.Add(content.ToString());
                Raise(ProgressChanged, new EventArgs<int, string>(100 * (i + linesPerPage) / Math.Max(lines.Count, linesPerPage), "Page " + pages.Count));
            }
            var pdf = Write(pages, width, height);
            Raise(Finished, new EventArgs<bool>(true));
            return pdf;
        }

        public void Dispose()
        {
        }

        private void Raise<T>(EventHandler<T> handler, T args) where T : EventArgs
        {
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>"10mm", "1cm", "0.5in" or points ("12", "12pt").</summary>
        private static double Length(string value)
        {
            var match = Regex.Match(value ?? string.Empty, @"^\s*([0-9.]+)\s*(mm|cm|in|pt)?\s*$");
            if (!match.Success)
            {
                return 0;
            }
            double number = double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
            switch (match.Groups[2].Value)
            {
                case "mm": return number * PointsPerMm;
                case "cm": return number * 10 * PointsPerMm;
                case "in": return number * 72;
                default: return number;
            }
        }

        /// <summary>The text of the page: scripts and styles dropped, one line per block or row, cells apart.</summary>
        private static string Text(string html)
        {
            // The Web settings (PrintMediaType, EnablePlugins, EnableJavascript) are never read in
            // this stub. wkhtmltopdf renders the page with scripts and styles in effect, whereas
            // this code strips them and keeps only the text.
            html = Regex.Replace(html, @"<(script|style|head)\b.*?</\1\s*>", string.Empty, RegexOptions.Singleline | RegexOptions.IgnoreCase);
            html = Regex.Replace(html, @"\s+", " ");
            html = Regex.Replace(html, @"</?(br|p|div|tr|h[1-6]|li|table|ul|ol)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            html = Regex.Replace(html, @"</t[dh]\s*>|<t[dh]\b[^>]*/>", "  ", RegexOptions.IgnoreCase);
            html = Regex.Replace(html, @"<[^>]*>", string.Empty);
            return WebUtility.HtmlDecode(html);
        }

        private static List<string> Wrap(string text, int columns)
        {
            var lines = new List<string>();
            foreach (var raw in text.Split('\n'))
            {
                var line = raw.Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                while (line.Length > columns)
                {
                    int cut = line.LastIndexOf(' ', columns);
                    if (cut <= 0)
                    {
                        cut = columns;
                    }
                    lines.Add(line.Substring(0, cut));
                    line = line.Substring(cut).TrimStart();
                }
                lines.Add(line);
            }
            return lines;
        }

        /// <summary>PDF string escapes; characters outside Latin-1 become '?'.</summary>
        private static string Escape(string text)
        {
            var escaped = new StringBuilder();
            foreach (char c in text)
            {
                if (c == '(' || c == ')' || c == '\\')
                {
                    escaped.Append('\\');
                }
                escaped.Append(c > 0xFF ? '?' : c);
            }
            return escaped.ToString();
        }

        /// <summary>A PDF 1.4 file: catalog, page tree, one font, and a page with a content stream each.</summary>
        private static byte[] Write(List<string> pages, double width, double height)
        {
            var encoding = Encoding.GetEncoding(28591);
            var objects = new List<string>();
            var kids = new StringBuilder();
            for (int i = 0; i < pages.Count; i++)
            {
                kids.AppendFormat("{0} 0 R ", 4 + 2 * i);
            }
            objects.Add("<< /Type /Catalog /Pages 2 0 R >>");
            objects.Add(string.Format(CultureInfo.InvariantCulture, "<< /Type /Pages /Kids [{0}] /Count {1} /MediaBox [0 0 {2} {3}] >>", kids, pages.Count, width, height));
            objects.Add("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>");
            for (int i = 0; i < pages.Count; i++)
            {
                objects.Add(string.Format("<< /Type /Page /Parent 2 0 R /Resources << /Font << /F1 3 0 R >> >> /Contents {0} 0 R >>", 5 + 2 * i));
                objects.Add(string.Format("<< /Length {0} >>\nstream\n{1}\nendstream", encoding.GetByteCount(pages[i]), pages[i]));
            }

            using (var stream = new MemoryStream())
            {
                var offsets = new List<long>();
                Action<string> write = s => { var b = encoding.GetBytes(s); stream.Write(b, 0, b.Length); };
                write("%PDF-1.4\n");
                for (int i = 0; i < objects.Count; i++)
                {
                    offsets.Add(stream.Position);
                    write(string.Format("{0} 0 obj\n{1}\nendobj\n", i + 1, objects[i]));
                }
                long xref = stream.Position;
                write(string.Format("xref\n0 {0}\n0000000000 65535 f \n", objects.Count + 1));
                foreach (var offset in offsets)
                {
                    write(offset.ToString("D10") + " 00000 n \n");
                }
                write(string.Format("trailer\n<< /Size {0} /Root 1 0 R >>\nstartxref\n{1}\n%%EOF\n", objects.Count + 1, xref));
                return stream.ToArray();
            }
        }
    }
}
