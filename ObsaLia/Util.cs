using System.Windows;

namespace ObsaLia
{
    static class Util
    {
        /// <summary>
        /// The screen's DPI over 96, by which the web page's canvas rectangle is scaled.
        /// </summary>
        public static double dpiXRatio = 1.0;
        public static double dpiYRatio = 1.0;

        public static void GetDpiSetting(Window window)
        {
            PresentationSource source = PresentationSource.FromVisual(window);
            if (source?.CompositionTarget == null)
                return;

            dpiXRatio = source.CompositionTarget.TransformToDevice.M11;
            dpiYRatio = source.CompositionTarget.TransformToDevice.M22;
        }
    }
}
