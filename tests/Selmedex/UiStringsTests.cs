/*
 * Checks through reflection that every public static string property of UiStrings has a non-empty
 * value, and that an English resource set exists on its own, without relying on parent cultures.
 */
using System.Globalization;
using System.Linq;
using System.Reflection;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using selmedex.StringTables;

namespace Tests.SelmedexShell
{
    [TestClass]
    public class UiStringsTests
    {
        [TestMethod]
        public void EveryKeyOfTheDesignerHasAnEnglishString()
        {
            var missing = typeof(UiStrings).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(p => p.PropertyType == typeof(string) && string.IsNullOrEmpty((string)p.GetValue(null)))
                .Select(p => p.Name).ToList();

            // Joining the missing names means a failure message lists every empty key.
            Assert.AreEqual("", string.Join(",", missing));
            // DeleteFormat takes the format name as its {0} placeholder.
            Assert.AreEqual("Delete format f1?", string.Format(UiStrings.DeleteFormat, "f1"));
        }

        [TestMethod]
        public void EnglishIsOfferedAsALanguage()
        {
            // The language list keeps a culture only if it has its own resource set, without parents.
            Assert.IsNotNull(UiStrings.ResourceManager.GetResourceSet(new CultureInfo("en"), true, false));
        }
    }
}
