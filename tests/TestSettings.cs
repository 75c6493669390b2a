// Mono's assembly loader can crash when several test threads at once fail to load the WPF assemblies
// that the program's classes name, so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
