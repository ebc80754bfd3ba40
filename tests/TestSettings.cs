// Mono's runtime can deadlock while several test threads load classes at once: run the tests one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
