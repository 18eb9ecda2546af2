using Xunit;

// The engine's global state (singletons, statics) is shared: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
