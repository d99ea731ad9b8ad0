using Xunit;

// The program's parts keep process-wide state (the image cache, the current folder, environment settings
// the stand-ins read), as the single-threaded program does: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
