using Xunit;

// The tests share process-wide state (configuration, HttpHelper, the connection cache, the
// servers on loopback), so test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
