using Xunit;

// The app keeps static state (the database path, the command semaphore of the link, the Forms platform), so
// test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
