/*
 * Draws the calibration certificate on a new PdfSharp page, saves the document to a temporary file
 * and checks the saved text for the PDF header, an embedded image and a Type0 font. The file is
 * deleted whether or not the checks pass.
 */
using System;
using System.IO;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using PdfSharp.Pdf;
using Selmedex.CalibrationCertificate;

namespace Tests.Reports
{
    [TestClass]
    public class CalibrationCertificateTests
    {
        [TestMethod]
        public void CertificatePageIsDrawnIntoADocumentThatSaves()
        {
            // The certificate reads its images from ./Images, shipped beside the program.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            // A GUID name keeps test runs from writing to the same file.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            try
            {
                PdfDocument document = new PdfDocument();
                new CalibrationCertificate().GenerateCertificate(document.AddPage());
                document.Save(file);

                // The markers checked below are plain ASCII in the PDF structure, so reading the
                // file as text is enough to find them.
                string pdf = File.ReadAllText(file);
                StringAssert.StartsWith(pdf, "%PDF");
                StringAssert.Contains(pdf, "/Subtype/Image");
                StringAssert.Contains(pdf, "/Subtype/Type0");
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
