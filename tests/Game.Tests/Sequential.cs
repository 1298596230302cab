// The game keeps one state tree, one config and one user folder (statics): the tests run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
