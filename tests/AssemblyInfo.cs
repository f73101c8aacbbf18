using Xunit;

// The game and the engine stand-in hold static state: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
