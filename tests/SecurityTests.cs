/*
 * Round-trips a string through Security's encryption and decryption, with the same salt and third
 * string on both sides.
 */
using System;
using Xunit;

namespace CoreLib.Tests
{
    public class SecurityTests
    {
        [Fact]
        public void DecryptGivesTheTextBackOnlyWithTheSamePhrase()
        {
            string text = "launch the game";
            string encrypted = Security.EncryptString(text, "phrase", "saltsalt", "0123456789abcdef");

            Assert.NotEqual(text, encrypted);
            Assert.Equal(text, Security.DecryptString(encrypted, "phrase", "saltsalt", "0123456789abcdef"));
            string wrong = null;
            // A wrong phrase may either throw or yield other text, so the assert accepts either.
            Exception failure = Record.Exception(() => wrong = Security.DecryptString(encrypted, "other", "saltsalt", "0123456789abcdef"));
            Assert.True(failure != null || wrong != text);
        }
    }
}
