// WinForms tests in parallel crash Mono's test host.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
