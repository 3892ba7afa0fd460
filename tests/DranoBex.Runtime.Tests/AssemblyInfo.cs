// The engine stand-in keeps one world per process, as Unity does: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DranoBex.Runtime.Tests
{
    internal static class ThreadPoolSetup
    {
        // A test blocks its own pool thread while it runs frames; on 2 cores the pool's other thread alone then
        // carries the local servers and the HTTP client, and answers come late by the pool's ~1 s thread injection.
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init() => System.Threading.ThreadPool.SetMinThreads(8, 8);
    }
}
