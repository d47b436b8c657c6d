using DeviceData;
using Xunit;

namespace Tests
{
    public class SecurityManagerTests
    {
        [Fact]
        public void EncryptedTextDecryptsToTheSameText()
        {
            string text = "<Device Tag=\"Ünïcode tag\">" + new string('x', 1000) + "</Device>";
            string encrypted = SecurityManager.EncryptText(text);
            Assert.NotEqual(text, encrypted);
            Assert.Equal(text, SecurityManager.DecryptText(encrypted));
        }
    }
}
