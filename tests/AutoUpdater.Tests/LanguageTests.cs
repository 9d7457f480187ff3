/*
 * Builds the Updater form directly under a chosen UI culture and checks the texts of its skip,
 * update and details controls. The thread's culture is set before the form is constructed and
 * restored in finally, so later code on the thread keeps its culture.
 */
namespace AutoUpdater.Tests
{
    using System.Globalization;
    using System.Threading;
    using System.Windows.Forms;
    using Xunit;

    public class LanguageTests
    {
        [Theory]
        [InlineData("zh-TW", "略過", "更新", "檢視詳細資料...")]
        [InlineData("en-US", "Skip", "Update", "View Details...")]
        public void UpdaterShowsTheTextsOfTheUICulture(string culture, string skip, string update, string details)
        {
            CultureInfo before = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
            try
            {
                using (Updater updater = new Updater())
                {
                    Assert.Equal(skip, updater.Controls["buttonSkip"].Text);
                    Assert.Equal(update, updater.Controls["buttonUpdate"].Text);
                    Assert.Equal(details, updater.Controls["linkDetails"].Text);
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = before;
            }
        }
    }
}
