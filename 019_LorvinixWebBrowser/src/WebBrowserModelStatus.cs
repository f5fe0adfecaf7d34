/*
 * Lists the six states a web browser model can report.
 */
namespace Lorvinix.WebBrowser
{
    public enum WebBrowserModelStatus
    {
        /// <summary>
        /// First member, so it has value zero and is the enum's default.
        /// </summary>
        Ready,
        Navigating,
        LoadingDom,
        LoadingPage,
        Crashed,
        Disposed
    }
}
