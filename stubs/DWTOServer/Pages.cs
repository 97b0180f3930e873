// Stand-in for the document server's thumbnail and preview renderer: an image file is scaled; any
// other file gets pages drawn from its name and content (text lines, or a hex dump of binary data).
namespace DWTOServer
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Page count and page images of a stored file.
    /// </summary>
    public static class Pages
    {
        private const int PageWidth = 595, PageHeight = 842, LinesPerPage = 60, MaxChars = 90, ThumbnailBox = 128, PreviewBox = 842;
        private const int MaxRead = 1 << 20;

        /// <summary>
        /// Number of pages: 1 for an image, else the content's lines per page.
        /// </summary>
        public static int Count(string path)
        {
            using (Image image = LoadImage(path))
            {
                return image != null ? 1 : Math.Max(1, (Lines(path).Count + LinesPerPage - 1) / LinesPerPage);
            }
        }

        /// <summary>
        /// PNG of a page, scaled to fit the thumbnail or the preview box.
        /// </summary>
        public static byte[] Render(string path, string name, bool thumbnail, int page)
        {
            using (Image image = LoadImage(path) ?? DrawPage(path, name, page))
            {
                int box = thumbnail ? ThumbnailBox : PreviewBox;
                double scale = Math.Min((double)box / image.Width, (double)box / image.Height);
                using (Bitmap scaled = new Bitmap(Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale))))
                using (MemoryStream png = new MemoryStream())
                {
                    using (Graphics g = Graphics.FromImage(scaled))
                    {
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        g.DrawImage(image, 0, 0, scaled.Width, scaled.Height);
                    }

                    scaled.Save(png, ImageFormat.Png);
                    return png.ToArray();
                }
            }
        }

        private static Image LoadImage(string path)
        {
            try
            {
                using (MemoryStream content = new MemoryStream(File.ReadAllBytes(path)))
                using (Image image = Image.FromStream(content))
                {
                    return new Bitmap(image);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static Image DrawPage(string path, string name, int page)
        {
            List<string> lines = Lines(path);
            int pages = Math.Max(1, (lines.Count + LinesPerPage - 1) / LinesPerPage);
            if (page < 1 || page > pages)
            {
                throw new StoreException(StoreException.InvalidParameter, "The page does not exist.");
            }

            Bitmap bitmap = new Bitmap(PageWidth, PageHeight);
            using (Graphics g = Graphics.FromImage(bitmap))
            using (Font title = new Font(FontFamily.GenericSansSerif, 14, FontStyle.Bold, GraphicsUnit.Pixel))
            using (Font text = new Font(FontFamily.GenericMonospace, 10, GraphicsUnit.Pixel))
            {
                g.Clear(Color.White);
                g.DrawRectangle(Pens.Gray, 0, 0, PageWidth - 1, PageHeight - 1);
                g.DrawString(name, title, Brushes.Black, 30, 24);
                g.DrawLine(Pens.Gray, 30, 46, PageWidth - 30, 46);
                for (int i = 0; i < LinesPerPage && (page - 1) * LinesPerPage + i < lines.Count; ++i)
                {
                    g.DrawString(lines[(page - 1) * LinesPerPage + i], text, Brushes.Black, 30, 56 + i * 12.5f);
                }

                g.DrawString(page + " / " + pages, text, Brushes.Gray, PageWidth / 2 - 15, PageHeight - 24);
            }

            return bitmap;
        }

        /// <summary>
        /// The content as lines: text as it is, binary data as a hex dump.
        /// </summary>
        private static List<string> Lines(string path)
        {
            byte[] content;
            using (FileStream file = File.OpenRead(path))
            {
                content = new byte[Math.Min(file.Length, MaxRead)];
                file.Read(content, 0, content.Length);
            }

            List<string> lines = new List<string>();
            int control = 0;
            foreach (byte b in content)
            {
                control += b < 32 && b != '\r' && b != '\n' && b != '\t' ? 1 : 0;
            }

            if (control * 10 > content.Length)
            {
                for (int i = 0; i < content.Length; i += 16)
                {
                    StringBuilder line = new StringBuilder(i.ToString("x8")).Append(' ');
                    for (int j = i; j < i + 16 && j < content.Length; ++j)
                    {
                        line.Append(' ').Append(content[j].ToString("x2"));
                    }

                    lines.Add(line.ToString());
                }

                return lines;
            }

            foreach (string line in Encoding.UTF8.GetString(content).Replace("\r\n", "\n").Split('\n'))
            {
                string plain = line.Replace("\t", "    ");
                lines.Add(plain.Length > MaxChars ? plain.Substring(0, MaxChars) : plain);
            }

            return lines;
        }
    }
}
