using Xunit;

// The tests change process-wide state (current folder, environment, Mono's registry and trust store): one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
