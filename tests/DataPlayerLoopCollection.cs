using Xunit;

namespace IxvoNo.Tests
{
    /// <summary>
    /// the engine stand-in is one static world: tests that run the player loop take turns
    /// </summary>
    [CollectionDefinition(Name)]
    public class PlayerLoopCollection
    {
        /// <summary>
        /// ConnectorTests names this collection by its literal text, so the two must stay equal
        /// </summary>
        public const string Name = "Player loop";
    }
}
