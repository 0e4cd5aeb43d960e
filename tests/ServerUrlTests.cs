/*
 * Checks how CompleteServerUrl builds the servlet URL from the saved address. A bare host gets
 * https and the servlet path, a trailing slash isn't doubled, and a complete URL is kept
 * unchanged. The second test shows the value follows the current address each time it is read.
 */
using Core;
using Xunit;

namespace Tests
{
    public class ServerUrlTests
    {
        public ServerUrlTests()
        {
            CoreTestContext.Start();
        }

        [Theory]
        [InlineData("cloud.example", "https://cloud.example/WE/servlet/XamarinServlet")]
        [InlineData("http://127.0.0.1:8085/", "http://127.0.0.1:8085/WE/servlet/XamarinServlet")]
        [InlineData("https://host/WE/servlet/XamarinServlet", "https://host/WE/servlet/XamarinServlet")]
        public void CompleteServerUrl_CompletesTheAddress(string address, string expected)
        {
            AppSettings.Instance.ServerAddress = address;

            Assert.Equal(expected, CoreContext.Current.CompleteServerUrl);
        }

        [Fact]
        public void CompleteServerUrl_FollowsAChangedAddress()
        {
            AppSettings.Instance.ServerAddress = "one.example";
            Assert.StartsWith("https://one.example/", CoreContext.Current.CompleteServerUrl);

            AppSettings.Instance.ServerAddress = "two.example";
            Assert.StartsWith("https://two.example/", CoreContext.Current.CompleteServerUrl);
        }
    }
}
