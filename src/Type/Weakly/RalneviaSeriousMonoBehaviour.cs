using DranoBex.Runtime.MacroLibrary;

namespace DranoBex.Runtime.Type.Weakly
{
    //  解决ILR类无法继承mono问题
#if ILRuntime
#else
    public class RalneviaSeriousMonoBehaviour : UnityEngine.MonoBehaviour
    {
        public void DebugLogAssertion(string message) => RalneviaLogger.CCAssertion(message, this);
        public void DebugLogException(System.Exception message) => RalneviaLogger.CCException(message, this);
        public void DebugLog(string message) => RalneviaLogger.CCLog(message, this);
        public void DebugLogWarning(string message) => RalneviaLogger.CCWarning(message, this);
        public void DebugLogError(string message) => RalneviaLogger.CCError(message, this);
    }
#endif
}
