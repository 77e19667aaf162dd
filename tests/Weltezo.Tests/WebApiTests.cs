/*
 * Tests the Web API over HTTP and its two URL presentation layers, each against a fresh
 * MenuManager. The first test opens the REST service, reads its root document and sends a CORS
 * preflight. The second registers DeskProvider through an ActionProvider, then turns script and
 * property URLs into actions and values and checks what they produce.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.WebAPI;
using Weltezo.WebAPI.Preprocessor;
using Xunit;

namespace Weltezo.Tests
{
    /// <summary>The Web API (043): its service on http://localhost:{webapi.port}/titan and the
    /// presentation layers that turn a request into a menu-system call.</summary>
    [Collection("Menu system")]
    public class WebApiTests
    {
        /// <summary>
        /// Registered as "Desk": the property "Level" starts at 20, and the two actions are reached
        /// as Desk/Double and Desk/Name in the URLs below.
        /// </summary>
        [MenuProvider("Desk")]
        public class DeskProvider
        {
            [MenuProperty("Level")]
            private readonly MenuProperty<int> level = new MenuProperty<int>(20);

            [MenuAction("Double")]
            public int Double(int value) => value * 2;

            [MenuAction("Name")]
            public string Name(string text) => text.ToUpperInvariant();
        }

        /// <summary>
        /// Url("") gives the service root, ending in "/titan/".
        /// </summary>
        private static Uri Url(string path) => new Uri("http://localhost:" + WebAPIRestService.Port + "/titan/" + path);

        [Fact]
        public void ServiceRootLinksTheHandlesAndAPreflightAllowsTheApisMethods()
        {
            var api = new WebAPIRestService(new MenuManager());
            api.Open();
            try
            {
                // The expected JSON writes its slashes as "\/" and names port 14430, so this check
                // assumes WebAPIRestService.Port is 14430.
                using (var client = new WebClient())
                    Assert.Equal("{\"handles\":\"http:\\/\\/localhost:14430\\/titan\\/handles\"}", client.DownloadString(Url("")));

                // a browser's CORS preflight before it sets a property
                var preflight = WebRequest.CreateHttp(Url("property/Desk/Level"));
                preflight.Method = "OPTIONS";
                // The preflight asks whether a PUT may follow, so the answer's
                // Access-Control-Allow-Methods must list PUT.
                preflight.Headers.Add("Access-Control-Request-Method", "PUT");
                using (var response = preflight.GetResponse())
                    Assert.Contains("PUT", response.Headers["Access-Control-Allow-Methods"]);
            }
            finally
            {
                // Closing in finally frees the port even when an assertion fails.
                api.Close();
            }
        }

        [Fact]
        public void ScriptsAndPropertiesAreReadFromTheUrlAndRunThroughTheMenuSystem()
        {
            var menus = new MenuManager();
            using (var provider = new ActionProvider())
            {
                provider.RegisterProvider(new DeskProvider());
                var two = new PresentationProcessorTwo(menus.Executor);

                // layer two takes the arguments by name, from the query or a form body
                Assert.True(two.TryParseUrlToWebAction(Url("script/2/Desk/Name?text=wash%20one"), null, out var action));
                Assert.Equal("WASH ONE", action.Run().Value);
                // The same action read from a form body, where "+" decodes to a space.
                two.TryParseUrlToWebAction(Url("script/2/Desk/Name"), new MemoryStream(Encoding.UTF8.GetBytes("text=spot+two")), out action);
                Assert.Equal("SPOT TWO", action.Run().Value);
                // An argument name the action lacks ("name" instead of "text") throws rather than
                // returning false.
                Assert.Throws<ArgumentException>(() => two.TryParseUrlToWebAction(Url("script/2/Desk/Name?name=x"), null, out action));

                // layer one calls the script with the values, in their order, as data
                new PresentationProcessor(menus).TryParseUrlToWebAction(Url("script/Desk/Double?value=9"), null, out action);
                // The value 9 reaches Double as an int, so the result is 18.
                Assert.Equal(18, action.Run().Value);
                new PresentationProcessor(menus).TryParseUrlToWebAction(Url("script/Desk/Name?text=Spot%20(front)"), null, out action);
                Assert.Equal("SPOT (FRONT)", action.Run().Value);

                // "property/2/Desk/Level" maps to the dotted path "Desk.Level".
                Assert.True(two.GetPropertyFromURL(Url("property/2/Desk/Level"), out var path, out var level));
                Assert.Equal("Desk.Level", path);
                var answer = new MemoryStream();
                two.SetWebResponse(answer, level, out var contentType);
                Assert.Equal("20", Encoding.UTF8.GetString(answer.ToArray()));
                // The body "35" is read as the requested int type.
                Assert.Equal(35, two.GetMessageBodyContent(typeof(int), new MemoryStream(Encoding.UTF8.GetBytes("35"))));
                Assert.False(two.GetPropertyFromURL(Url("property/Desk/Missing"), out path, out level));
            }
        }
    }
}
