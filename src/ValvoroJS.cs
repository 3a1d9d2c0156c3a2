using System.Runtime.InteropServices;

namespace EasyClassServer
{
    /// <summary>
    /// WebWindow交给网页脚本的宿主对象(window.chrome.webview.hostObjects.valvoroJS)
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class ValvoroJS
    {
        /// <summary>
        /// Set once in the constructor, so each object serves a single window.
        /// </summary>
        private WebWindow _window;

        public ValvoroJS(WebWindow window)
        {
            _window = window;
        }
    }
}
