/*
 * Checks that HashlessDictionary still finds an entry after the hash code of its key changes. Key
 * hashes by its mutable Id, which the test moves from 1 to 2 after inserting.
 */
using Vector.HardwareConfigurator.Migration;
using Xunit;

namespace MigrationWizard.Tests
{
    public class HashlessDictionaryTests
    {
        [Fact]
        public void IndexerAndContainsKey_FindAKeyWhoseHashChanged()
        {
            var key = new Key { Id = 1 };
            var dictionary = new HashlessDictionary<Key, string> { [key] = "value" };

            // A hash-based lookup would now search under hash 2 and miss the entry stored under
            // hash 1.
            key.Id = 2;

            Assert.Equal("value", dictionary[key]);
            Assert.True(dictionary.ContainsKey(key));
        }

        private class Key
        {
            public int Id;

            public override int GetHashCode() => Id;
        }
    }
}
