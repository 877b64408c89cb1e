using Xunit;

// The engine stand-in's player loop is one static world: tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
