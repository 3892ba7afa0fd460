/*
 * Tests how RalneviaLogger starts and ends its debug mode around Unity's log handler. When
 * EngineHost runs as the editor, BegineRalneviaDebug installs MacroDebug.logHandler and keeps the
 * engine's handler in MacroDebug.defaultHandler. Messages are passed on as "[Type] text" lines,
 * and EndRalneviaDebug puts the engine's handler back. As a player, neither call changes the
 * installed handler. The CC helpers log at Log level inside a colour tag chosen by helper.
 */
using System;
using DranoBex.Runtime.MacroLibrary;
using UnityEngine;
using Xunit;
using static DranoBex.Runtime.Tests.TestLog;

namespace DranoBex.Runtime.Tests
{
    public class MacroLibraryDebugTests
    {
        [Fact]
        public void EditorSwapsInTheColouredHandlerWhichForwardsToTheEngineAndSwapsBack()
        {
            EngineHost.Boot();
            // The engine's handler is kept so finally can restore it if an assertion fails between
            // the swap and the swap back.
            var engine = Debug.unityLogger.logHandler;
            EngineHost.RunAsEditor = true;
            try
            {
                RalneviaLogger.BegineRalneviaDebug();
                Assert.Same(MacroDebug.logHandler, Debug.unityLogger.logHandler);
                Assert.Same(engine, MacroDebug.defaultHandler);

                var crate = new GameObject("Crate");
                // The installed handler passes messages on in the form "[Type] text", adds the
                // context object's name in parentheses, and writes exceptions as "[Exception]
                // TypeName: message". CCWarning still arrives at Log level, wrapped in a colour
                // tag.
                string log = Capture(() =>
                {
                    Debug.Log("hello");
                    Debug.LogWarning("careful", crate);
                    RalneviaLogger.CCWarning("amber");
                    Debug.LogException(new InvalidOperationException("bad"));
                }).Replace("\r", "");
                Assert.Equal("[Log] hello\n[Warning] careful (Crate)\n[Log] <color=#FFC107>amber</color>\n[Exception] InvalidOperationException: bad\n", log);

                RalneviaLogger.EndRalneviaDebug();
                Assert.Same(engine, Debug.unityLogger.logHandler);
            }
            finally
            {
                // The editor flag is static host state, so it is cleared here for later tests.
                EngineHost.RunAsEditor = false;
                Debug.unityLogger.logHandler = engine;
            }
        }

        [Fact]
        public void PlayersKeepTheEngineHandlerAndColoursFollowTheLogType()
        {
            var engine = Debug.unityLogger.logHandler;
            RalneviaLogger.BegineRalneviaDebug();
            // Without the editor flag, Begin leaves the engine's handler in place.
            Assert.Same(engine, Debug.unityLogger.logHandler);

            var other = new MacroDebugSink();
            // A different handler is put in before End; it is still installed afterwards, so End
            // as a player does not reset the handler.
            Debug.unityLogger.logHandler = other;
            try
            {
                RalneviaLogger.EndRalneviaDebug();
                Assert.Same(other, Debug.unityLogger.logHandler);
            }
            finally { Debug.unityLogger.logHandler = engine; }

            string log = Capture(() =>
            {
                RalneviaLogger.CCLog("plain");
                RalneviaLogger.CCError("red");
                RalneviaLogger.CCAssertion("grey");
                RalneviaLogger.CCException(new FormatException("oops") { Source = "Parser" });
            }).Replace("\r", "");
            // Errors and assertions come out at Log level with their own colour. An exception
            // writes its message, a newline, and its Source inside a white tag, all wrapped in the
            // error colour.
            Assert.Equal("[Log] <color=#F0F0F0>plain</color>\n[Log] <color=#FF534A>red</color>\n[Log] <color=#C4C4C4>grey</color>\n"
                + "[Log] <color=#FF534A>oops\n<color=white>Parser</color></color>\n", log);
        }

        /// <summary>
        /// A handler that discards everything; it serves only as a handler distinct from the
        /// engine's.
        /// </summary>
        class MacroDebugSink : ILogHandler
        {
            public void LogFormat(LogType logType, UnityEngine.Object context, string format, params object[] args) { }
            public void LogException(Exception exception, UnityEngine.Object context) { }
        }
    }
}
