// The simulated adapters are registered in one static list, so the tests run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
