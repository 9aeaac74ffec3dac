using Xunit;

// WinForms under Mono is not thread-safe: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
