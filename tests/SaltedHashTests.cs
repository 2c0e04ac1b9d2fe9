/*
 * Checks that SaltedHash makes a 44-character salt, that Verify accepts only the exact password
 * with case included, and that hashing the same password twice gives different hashes.
 */
using Xunit;

namespace iTor11QALibrary.Tests
{
    public class SaltedHashTests
    {
        [Fact]
        public void CreatedHashVerifiesOnlyItsOwnPassword()
        {
            SaltedHash sh = new SaltedHash("s3cret");

            Assert.Equal(44, sh.Salt.Length);
            Assert.True(SaltedHash.Verify(sh.Salt, sh.Hash, "s3cret"));
            Assert.False(SaltedHash.Verify(sh.Salt, sh.Hash, "S3cret"));
            Assert.NotEqual(sh.Hash, new SaltedHash("s3cret").Hash);
        }
    }
}
