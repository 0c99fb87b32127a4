using Xunit;

// Tests that run the engine stand-in in-process share its static state, so they run one at a time.
[CollectionDefinition("engine")]
public class EngineCollection { }
