using Xunit;

// The synchronization context provider is one for the process; tests that set it run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
