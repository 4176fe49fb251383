using Xunit;

// The tests share the engine stand-in's objects and the serial library's clock and logger.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
