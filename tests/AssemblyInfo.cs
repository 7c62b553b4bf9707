using Xunit;

// One emulated logger serves every test, so they take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
