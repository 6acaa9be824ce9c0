// Stand-in for CefSharp's IJavascriptCallback (CefSharp is not served here and its browser does not run here):
// a script function that the page hands to the plug-in, with only the members SQLitePlugin calls.
using System;
using System.Threading.Tasks;

namespace CefSharp
{
    public interface IJavascriptCallback : IDisposable
    {
        Task ExecuteAsync(params object[] parms);
    }
}
