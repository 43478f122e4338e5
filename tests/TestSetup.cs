using Xunit;

// The engine stand-in's world is static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
