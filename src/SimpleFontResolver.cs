/*
 * Maps PDFsharp font requests to TrueType files in the Windows Fonts folder. ResolveTypeface picks
 * a file name from the family and style flags, and PDFsharp passes that name back to GetFont,
 * which reads the file's bytes.
 */
using PdfSharp.Fonts;
using System;
using System.IO;

namespace pcmedibill
{
    public class SimpleFontResolver : IFontResolver
    {
        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            // Normalize family name
            string face = familyName.ToLower();
            
            // Map common aliases to standard Windows fonts
            string winFont = "cour.ttf"; // default
            // Matching is by substring on the lowercased name, so "Courier New" matches here;
            // families matching neither branch stay on plain cour.ttf whatever the style flags.
            if (face.Contains("courier"))
            {
                // Bold italic is tested first so it gets its own file.
                if (isBold && isItalic) winFont = "courbi.ttf";
                else if (isBold) winFont = "courbd.ttf";
                else if (isItalic) winFont = "couri.ttf";
                else winFont = "cour.ttf";
            }
            else if (face.Contains("arial") || face.Contains("sans"))
            {
                if (isBold && isItalic) winFont = "arialbi.ttf";
                else if (isBold) winFont = "arialbd.ttf";
                else if (isItalic) winFont = "ariali.ttf";
                else winFont = "arial.ttf";
            }

            return new FontResolverInfo(winFont);
        }

        public byte[] GetFont(string faceName)
        {
            string fontsDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Fonts");
            string fontPath = Path.Combine(fontsDir, faceName);
            
            if (File.Exists(fontPath))
            {
                return File.ReadAllBytes(fontPath);
            }
            
            // Used when the resolved file is missing; if Courier is missing too, null is returned.
            string fallback = Path.Combine(fontsDir, "cour.ttf");
            if (File.Exists(fallback))
            {
                return File.ReadAllBytes(fallback);
            }

            return null;
        }
    }
}
