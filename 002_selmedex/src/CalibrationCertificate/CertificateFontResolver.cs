using System.IO;
using System.Linq;
using PdfSharp.Fonts;

namespace Selmedex.CalibrationCertificate
{
    /// <summary>
    /// Gives PDFsharp a font file of this machine for any family the system itself cannot
    /// supply (on Linux: "Arial" and "WingDings"). A sans-serif face stands in for both; italic is
    /// simulated.
    /// </summary>
    public class CertificateFontResolver : IFontResolver
    {
        static readonly string[] regularFiles =
        {
            @"C:\Windows\Fonts\arial.ttf",
            "/usr/share/fonts/truetype/liberation/LiberationSans-Regular.ttf",
            "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf"
        };

        static readonly string[] boldFiles =
        {
            @"C:\Windows\Fonts\arialbd.ttf",
            "/usr/share/fonts/truetype/liberation/LiberationSans-Bold.ttf",
            "/usr/share/fonts/truetype/dejavu/DejaVuSans-Bold.ttf"
        };

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            string file = (isBold ? boldFiles : regularFiles).FirstOrDefault(File.Exists);
            if (file == null)
                return null;
            return new FontResolverInfo(file, false, isItalic);
        }

        /// <summary>
        /// The face name is the path of the font file that ResolveTypeface chose.
        /// </summary>
        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes(faceName);
        }
    }
}
