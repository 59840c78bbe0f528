using Xunit;

// The engine stand-in and the game's managers keep static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
