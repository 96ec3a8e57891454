/*
 * Draws a fixed one-page calibration certificate layout onto a PDF page supplied by the caller,
 * using PDFsharp. GenerateCertificate first sets process-wide font options, then places four
 * images loaded from files relative to the working directory, then draws each text item at an
 * absolute position in points measured from the page's top-left corner. All texts, values and
 * addresses are literals, so every call draws the same content. Single-line text goes through
 * XGraphics.DrawString, which does not wrap; the address block at the bottom right goes through
 * XTextFormatter over white-filled boxes.
 */
using System;
using PdfSharp.Pdf;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Fonts;
using System.Windows;

namespace Selmedex.CalibrationCertificate
{
    public class CalibrationCertificate
    {
        /// <summary>
        /// These relative image paths resolve against the process's current working directory, so
        /// the Images folder must be there when GenerateCertificate runs.
        /// </summary>
        readonly string calCertLogo = @"./Images/CalCertLogo.png";
        readonly string redLine = @"./Images/RedLine.png";
        readonly string stampSQS = @"./Images/SQS_Stamp.png";
        readonly string stampIQNet = @"./Images/IQNet_Stamp.png";
        /// <summary>
        /// Replaced with a new, empty PdfDocument on every call to GenerateCertificate.
        /// </summary>
        PdfDocument document;

        /// <summary>
        /// The caller owns the page and the document it belongs to; this method only draws on it
        /// and returns nothing, so saving is left to the caller. Page width and height serve only
        /// as oversized text boxes, so positions are fixed and do not scale with the page size.
        /// </summary>
        public void GenerateCertificate(PdfPage page) {
            // Ez kell a pdf-generaláshoz
            GlobalFontSettings.DefaultFontEncoding = PdfFontEncoding.Unicode;
            // Windows fonts are used where the system has them; elsewhere a font file of the
            // machine stands in. PDFsharp takes its resolvers only once.
            if (GlobalFontSettings.FallbackFontResolver == null)
            {
                // This is set only together with the fallback resolver, so the first call decides
                // both settings and later calls leave them alone.
                GlobalFontSettings.UseWindowsFontsUnderWindows = true;
                GlobalFontSettings.FallbackFontResolver = new CertificateFontResolver();
            }

            string tempFileName = String.Format("{0}_tempfile.pdf", Guid.NewGuid().ToString("D").ToUpper());

            // Create a new PDF document
            document = new PdfDocument();
            document.Info.Title = "PDFsharp XGraphic Sample";
            document.Info.Author = "Chris Example";
            document.Info.Subject = "Created with code snippets that show the use of graphical functions";
            document.Info.Keywords = "PDFsharp, XGraphics";

            // Create a graphical object for the page
            XGraphics gfx = XGraphics.FromPdfPage(page);
            
            // Each image is scaled into its rectangle (x, y, width, height in points). The logo
            // box is 160 by 40, a 4:1 ratio, and x = 373.5 puts its right edge at 533.5.
            XImage image = XImage.FromFile(calCertLogo);
            gfx.DrawImage(image, 373.5, 80, 160, 40);

            image = XImage.FromFile(redLine);
            // The red line's box runs from x 256.5 to 631.5 and is only 13.5 points tall, starting
            // at y 45, above the logo.
            gfx.DrawImage(image, 256.5, 45, 375, 13.5);

            image = XImage.FromFile(stampSQS);
            // Both stamps are 54-point squares at x = 72, the left margin used throughout, and the
            // second starts 72 points lower (590, then 662). The texts at x = 146.25 further down
            // sit to their right, past the stamp edge at 126.
            gfx.DrawImage(image, 72, 590, 54, 54);

            image = XImage.FromFile(stampIQNet);
            gfx.DrawImage(image, 72, 662, 54, 54);

            // Family names are resolved through the settings made at the top of the method:
            // installed Windows fonts under Windows, otherwise CertificateFontResolver. The
            // WingDings faces are used only for the two result-row characters further down.
            XFont fontAlrinor = new XFont("Arial", 20, XFontStyleEx.Regular);
            XFont fontCalibration = new XFont("Arial", 20, XFontStyleEx.Bold);
            XFont fontCert = new XFont("Arial", 12, XFontStyleEx.Bold);
            XFont fontNormal = new XFont("Arial", 10, XFontStyleEx.Regular);
            XFont fontNormalBold = new XFont("Arial", 10, XFontStyleEx.Bold);
            XFont fontWingdingsSimple = new XFont("WingDings", 10, XFontStyleEx.Regular);
            XFont fontWingdingsBold = new XFont("WingDings", 10, XFontStyleEx.Bold);
            XFont smallFont = new XFont("Arial", 8, XFontStyleEx.Regular);
            XFont addressFont = new XFont("Arial", 6, XFontStyleEx.Regular);
            XFont addressFontBold = new XFont("Arial", 6, XFontStyleEx.Bold);

            // Every DrawString below anchors its text at the rectangle's top-left corner. The
            // rectangle is as large as the page, so only x and y matter, and text that runs long
            // is not wrapped into a column.
            gfx.DrawString("Contoso Instruments", fontAlrinor, XBrushes.Black,
            new XRect(72, 136.8, page.Width, page.Height),
            XStringFormats.TopLeft);
            //Kalibráló cert.
            gfx.DrawString("Calibration Certificate Bronze", fontCalibration, XBrushes.Black,
            new XRect(72, 162, page.Width, page.Height),
            XStringFormats.TopLeft);
            //"Calibration Certificate Bronze with measurement values issued by Authorized Service Center"
            gfx.DrawString("Calibration Certificate Bronze with measurement values issued by Authorized Service Center", fontNormal, XBrushes.Black,
            new XRect(72, 189, page.Width, page.Height),
            XStringFormats.TopLeft);
            //Product
            gfx.DrawString("Product", fontNormalBold, XBrushes.Black,
            new XRect(72, 212.4, page.Width, page.Height),
            XStringFormats.TopLeft);
            //DD230 SMART
            gfx.DrawString("DD230 SMART", fontNormal, XBrushes.Black,
            new XRect(164.16, 212.4, page.Width, page.Height),
            XStringFormats.TopLeft);
            //Article No
            gfx.DrawString("Article No.", fontNormalBold, XBrushes.Black,
            new XRect(72, 232.4, page.Width, page.Height),
            XStringFormats.TopLeft);
            //Not Known
            gfx.DrawString("Not Known", fontNormal, XBrushes.Black,
            new XRect(164.16, 232.4, page.Width, page.Height),
            XStringFormats.TopLeft);
            //Serial No
            gfx.DrawString("Serial No.", fontNormalBold, XBrushes.Black,
            new XRect(72, 252.4, page.Width, page.Height),
            XStringFormats.TopLeft);
            //000146
            gfx.DrawString("000146", fontNormal, XBrushes.Black,
            new XRect(164.16, 252.4, page.Width, page.Height),
            XStringFormats.TopLeft);
            //Equipment No
            gfx.DrawString("Equipment No.", fontNormalBold, XBrushes.Black,
            new XRect(72, 272.4, page.Width, page.Height),
            XStringFormats.TopLeft);
            //Not Known
            gfx.DrawString("Not Known", fontNormal, XBrushes.Black,
            new XRect(164.16, 272.4, page.Width, page.Height),
            XStringFormats.TopLeft);
            //Issued By
            gfx.DrawString("Issued by", fontNormalBold, XBrushes.Black,
            new XRect(72, 292.4, page.Width, page.Height),
            XStringFormats.TopLeft);
            // Multi-line values are stacked by hand in 13-point steps (292.4, 305.4, and so on to
            // 344.4), so adding a line means shifting every later y value.
            gfx.DrawString("Fabrikam Devices", fontNormal, XBrushes.Black,
            new XRect(164.16, 292.4, page.Width, page.Height),
            XStringFormats.TopLeft);
            gfx.DrawString("12 Example Road", fontNormal, XBrushes.Black,
            new XRect(164.16, 305.4, page.Width, page.Height),
            XStringFormats.TopLeft);
            gfx.DrawString("Sampletown", fontNormal, XBrushes.Black,
            new XRect(164.16, 318.4, page.Width, page.Height),
            XStringFormats.TopLeft);
            gfx.DrawString("Exampleshire EX1 2MP", fontNormal, XBrushes.Black,
            new XRect(164.16, 331.4, page.Width, page.Height),
            XStringFormats.TopLeft);
            gfx.DrawString("United Kingdom", fontNormal, XBrushes.Black,
            new XRect(164.16, 344.4, page.Width, page.Height),
            XStringFormats.TopLeft);
            //Cert No
            gfx.DrawString("Certificate No.", fontNormalBold, XBrushes.Black,
            new XRect(301.5, 212.4, page.Width, page.Height),
            XStringFormats.TopLeft);
            //Not Known
            gfx.DrawString("Not Known", fontNormal, XBrushes.Black,
            new XRect(396, 212.4, page.Width, page.Height),
            XStringFormats.TopLeft);
            //Inspection Date
            gfx.DrawString("Inspection Date", fontNormalBold, XBrushes.Black,
            new XRect(301.5, 232.4, page.Width, page.Height),
            XStringFormats.TopLeft);
            //05.10.1965
            gfx.DrawString("05.10.1965", fontNormal, XBrushes.Black,
            new XRect(396, 232.4, page.Width, page.Height),
            XStringFormats.TopLeft);
            //Order No
            gfx.DrawString("Order No.", fontNormalBold, XBrushes.Black,
            new XRect(301.5, 272.4, page.Width, page.Height),
            XStringFormats.TopLeft);
            //Not Known
            gfx.DrawString("Not Known", fontNormal, XBrushes.Black,
            new XRect(396, 272.4, page.Width, page.Height),
            XStringFormats.TopLeft);
            //Order By
            gfx.DrawString("Ordered by", fontNormalBold, XBrushes.Black,
            new XRect(301.5, 292.4, page.Width, page.Height),
            XStringFormats.TopLeft);
            gfx.DrawString("Northwind Traders", fontNormal, XBrushes.Black,
            new XRect(396, 292.4, page.Width, page.Height),
            XStringFormats.TopLeft);
            gfx.DrawString("Melbourne, Victoria", fontNormal, XBrushes.Black,
            new XRect(396, 305.4, page.Width, page.Height),
            XStringFormats.TopLeft);
            gfx.DrawString("Australia", fontNormal, XBrushes.Black,
            new XRect(396, 318.4, page.Width, page.Height),
            XStringFormats.TopLeft);
            //Customer
            gfx.DrawString("Customer", fontNormalBold, XBrushes.Black,
            new XRect(301.5, 342, page.Width, page.Height),
            XStringFormats.TopLeft);
            gfx.DrawString("Northwind Traders", fontNormal, XBrushes.Black,
            new XRect(396, 342, page.Width, page.Height),
            XStringFormats.TopLeft);
            gfx.DrawString("Melbourne, Victoria", fontNormal, XBrushes.Black,
            new XRect(396, 355, page.Width, page.Height),
            XStringFormats.TopLeft);
            gfx.DrawString("Australia", fontNormal, XBrushes.Black,
            new XRect(396, 368, page.Width, page.Height),
            XStringFormats.TopLeft);

            //Compliance
            gfx.DrawString("Compliance", fontCert, XBrushes.Black,
            new XRect(72, 391.5, page.Width, page.Height),
            XStringFormats.TopLeft);
            // This sentence and the next are split across two DrawString calls 13.5 points apart
            // (409.5, 423) because each call draws a single unwrapped line.
            gfx.DrawString("The Calibration Certificate Bronze with measurement values issued by Authorized Service Center", fontNormal, XBrushes.Black,
            new XRect(72, 409.5, page.Width, page.Height),
            XStringFormats.TopLeft);
            gfx.DrawString("corresponds to the Producer Inspection Certificate M in accordance with DIN 55 350 Part 18-4.2.2.", fontNormal, XBrushes.Black,
            new XRect(72, 423, page.Width, page.Height),
            XStringFormats.TopLeft);
            //Certificate
            gfx.DrawString("Certificate", fontCert, XBrushes.Black,
            new XRect(72, 452, page.Width, page.Height),
            XStringFormats.TopLeft);
            gfx.DrawString("We hereby certify that the product described has been tested with the following result:", fontNormal, XBrushes.Black,
            new XRect(72, 470, page.Width, page.Height),
            XStringFormats.TopLeft);
            // Each result row has three parts at fixed x positions: a WingDings character at
            // 104.4, the label at 117 and its explanation at 212. The Compliance row differs from
            // the Non-Compliance row 12 points below only in its character and its bold label, and
            // both rows are fixed text.
            gfx.DrawString("þ", fontWingdingsBold, XBrushes.Black,
            new XRect(104.4, 488, page.Width, page.Height),
            XStringFormats.TopLeft);
            gfx.DrawString("Compliance", fontNormalBold, XBrushes.Black,
            new XRect(117, 488, page.Width, page.Height),
            XStringFormats.TopLeft);
            gfx.DrawString("The test results are within the specification of the product.", fontNormal, XBrushes.Black,
            new XRect(212, 488, page.Width, page.Height),
            XStringFormats.TopLeft);
            gfx.DrawString("¨", fontWingdingsBold, XBrushes.Black,
            new XRect(104.4, 500, page.Width, page.Height),
            XStringFormats.TopLeft);
            gfx.DrawString("Non-Compliance", fontNormal, XBrushes.Black,
            new XRect(117, 500, page.Width, page.Height),
            XStringFormats.TopLeft);
            gfx.DrawString("The test results are not within the specification of the product.", fontNormal, XBrushes.Black,
            new XRect(212, 500, page.Width, page.Height),
            XStringFormats.TopLeft);

            gfx.DrawString("The test equipment used is traceable to national standards or to recognized procedures.", fontNormal, XBrushes.Black,
            new XRect(72, 518, page.Width, page.Height),
            XStringFormats.TopLeft);
            gfx.DrawString("This is established by our Quality Management System, audited and certified to ISO 9001 by an", fontNormal, XBrushes.Black,
            new XRect(72, 531, page.Width, page.Height),
            XStringFormats.TopLeft);
            gfx.DrawString("independent national accredited body.", fontNormal, XBrushes.Black,
            new XRect(72, 544, page.Width, page.Height),
            XStringFormats.TopLeft);

            // The issuer name at x 146.25 and the date at x 337.5 share the y 626 row, which lies
            // inside the first stamp's vertical span of 590 to 644.
            gfx.DrawString("Contoso Instruments", fontNormal, XBrushes.Black,
            new XRect(146.25, 626, page.Width, page.Height),
            XStringFormats.TopLeft);
            gfx.DrawString("05.10.1965", fontNormal, XBrushes.Black,
            new XRect(337.5, 626, page.Width, page.Height),
            XStringFormats.TopLeft);

            // The name and title lines sit beside the second stamp (662 to 716), 13 points apart.
            gfx.DrawString("Alex Sample", fontNormal, XBrushes.Black,
            new XRect(146.25, 684, page.Width, page.Height),
            XStringFormats.TopLeft);

            gfx.DrawString("Service Department Manager", fontNormal, XBrushes.Black,
            new XRect(146.25, 697, page.Width, page.Height),
            XStringFormats.TopLeft);

            // The footer lines use the 8-point font and are 8 points apart (752, 760); the
            // certificate number line follows 16 points further down at 776.
            gfx.DrawString("This Certificate may not be reproduced other than in full except with prior", smallFont, XBrushes.Black,
            new XRect(72, 752, page.Width, page.Height),
            XStringFormats.TopLeft);
            gfx.DrawString("written approval of the issuing authority.", smallFont, XBrushes.Black,
            new XRect(72, 760, page.Width, page.Height),
            XStringFormats.TopLeft);

            gfx.DrawString("Certificate No. Unknown", smallFont, XBrushes.Black,
            new XRect(72, 776, page.Width, page.Height),
            XStringFormats.TopLeft);
            //Lapszám
            gfx.DrawString("1/2", smallFont, XBrushes.Black,
            new XRect(297, 778.25, page.Width, page.Height),
            XStringFormats.TopLeft);

            #region Address

            // Environment.NewLine separates the address lines. XTextFormatter starts a new line at
            // each break and also wraps any words that do not fit the 100-point box width.
            String address =    "Contoso Instruments" + Environment.NewLine +
                                "12 Example Road," + Environment.NewLine +
                                "Sampletown," + Environment.NewLine +
                                "Exampleshire EX1 2MP" + Environment.NewLine +
                                "United Kingdom";
            String hyperLink = "www.contoso-instruments.example";

            // The box spans x 468 to 568 and y 742 to 778. The white fill is painted first, so the
            // address is drawn on a blank background over anything already on the page at that
            // spot.
            XRect layout1 = new XRect(468, 742, 100, 36);
            gfx.DrawRectangle(XBrushes.White, layout1);
            // Unlike DrawString, XTextFormatter lays text out inside the rectangle. It accepts
            // only XStringFormats.TopLeft as the format, and it does not draw lines that would
            // fall below the box's bottom edge.
            XTextFormatter tf1 = new XTextFormatter(gfx);
            tf1.Alignment = PdfSharp.Drawing.Layout.XParagraphAlignment.Justify;
            tf1.DrawString(address, addressFont, XBrushes.Black, layout1, XStringFormats.TopLeft);

            // The second box is 108 wide and starts at 460, so its right edge at 568 lines up with
            // the address box above. It is 9 points tall, which fits one line of the 6-point bold
            // font.
            layout1 = new XRect(460, 776.25, 108, 9);
            gfx.DrawRectangle(XBrushes.White, layout1);
            tf1.Alignment = PdfSharp.Drawing.Layout.XParagraphAlignment.Justify;
            tf1.DrawString(hyperLink, addressFontBold, XBrushes.Black, layout1, XStringFormats.TopLeft);
            #endregion
        }


    }
}
