using Xunit;

// The product keeps its settings, caches and state monitor in process-wide statics over one registry and data folder:
// the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
