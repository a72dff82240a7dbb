using Xunit;

// The app keeps its state in process-wide singletons (config, settings, device), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
