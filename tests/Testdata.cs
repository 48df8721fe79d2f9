/*
 * Gives each test its own writable copy of the sample data, and a context opened on the DEMO
 * company in such a copy, so no test changes another's files.
 */
using System;
using System.IO;

namespace Tests
{
    /// <summary>
    /// A fresh copy of the sample data (RestApiServer/Resources/Testdata) in a temp folder.
    /// </summary>
    public static class Testdata
    {
        public static string Kopia()
        {
            var källa = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Testdata");
            var mål = Path.Combine(Path.GetTempPath(), "draravo-test-" + Guid.NewGuid().ToString("N"));
            foreach (var fil in Directory.GetFiles(källa, "*", SearchOption.AllDirectories))
            {
                // Substring drops the source path and its separator, so
                // Testdata/DEMO/2601/KONTO.EXD lands at mål/DEMO/2601/KONTO.EXD; folders without
                // files are not recreated.
                var ny = Path.Combine(mål, fil.Substring(källa.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(ny));
                File.Copy(fil, ny);
            }
            return mål;
        }

        public static Draravo.DraravoContext Demo(DateTime datum)
        {
            var context = new Draravo.DraravoContext(Kopia());
            context.SelectCompany("DEMO");
            // The company is selected first, then the fiscal year by date; with 2026-05-01 the
            // tests get year 2601.
            context.SelectFiscalYear(datum);
            return context;
        }
    }
}
