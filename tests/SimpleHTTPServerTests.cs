/*
 * Checks SimpleHTTPServer over real HTTP. Files in a temp folder come back with their own body and
 * the content type for their extension. Unknown names get 404, and requests fail once Stop has
 * been called.
 */
using System.IO;
using System.Threading.Tasks;
using System.Net.Http;
using Xunit;

namespace gWebUI.Tests
{
    public class SimpleHTTPServerTests
    {
        [Fact]
        public async Task ServesFilesWithTheirContentType_404ForOthers_AndNothingAfterStop()
        {
            string _Folder = Directory.CreateTempSubdirectory().FullName;
            // Each file holds its own name, so a response body shows which file was served.
            foreach (string _Name in new[] { "a.html", "b.css", "c.png", "d.bin" })
            {
                File.WriteAllText(Path.Combine(_Folder, _Name), _Name);
            }
            SimpleHTTPServer _Server = new SimpleHTTPServer(_Folder);
            string _Root = string.Format("http://localhost:{0}/", _Server.Port);

            using (HttpClient _Client = new HttpClient())
            {
                // The query string must not affect which file is found.
                HttpResponseMessage _Page = await _Client.GetAsync(_Root + "a.html?options=1");
                Assert.Equal("a.html", await _Page.Content.ReadAsStringAsync());
                Assert.Equal("text/html", _Page.Content.Headers.ContentType.MediaType);
                Assert.Equal("text/css", (await _Client.GetAsync(_Root + "b.css")).Content.Headers.ContentType.MediaType);
                Assert.Equal("image/png", (await _Client.GetAsync(_Root + "c.png")).Content.Headers.ContentType.MediaType);
                Assert.Equal("application/octet-stream", (await _Client.GetAsync(_Root + "d.bin")).Content.Headers.ContentType.MediaType);
                Assert.Equal(404, (int)(await _Client.GetAsync(_Root + "missing.html")).StatusCode);

                _Server.Stop();

                // Once the listener is closed, the connection attempt fails. ThrowsAnyAsync also
                // accepts a subclass of HttpRequestException.
                await Assert.ThrowsAnyAsync<HttpRequestException>(() => _Client.GetAsync(_Root + "a.html"));
            }
        }
    }
}
