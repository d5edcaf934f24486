using Xunit;

// The forms, the shared UI configuration and the in-process servers are process-wide: test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
