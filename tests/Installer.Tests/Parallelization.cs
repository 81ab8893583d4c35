using Xunit;

// Under Mono every upload blocks a thread-pool thread, and the pool grows slowly, so test classes
// posting side by side could outlast the five seconds that Dispose waits for each upload.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
