/*
 * Sets process-wide Windows Forms defaults: visual styles and GDI text rendering, before any
 * window exists. net48's Windows Forms has no SetHighDpiMode, so DPI awareness is left as it is.
 */
namespace Hamlib_Mittari;

static class ApplicationConfiguration
{
    public static void Initialize()
    {
        System.Windows.Forms.Application.EnableVisualStyles();
        System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
    }
}
