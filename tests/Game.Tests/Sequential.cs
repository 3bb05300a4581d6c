using Xunit;

// The engine stand-in is one process-wide world (as Unity is), so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
