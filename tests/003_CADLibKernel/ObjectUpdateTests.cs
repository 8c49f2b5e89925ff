/*
 * Runs the generated SOAP client for the object update service against a one-shot local HTTP
 * listener. Each test captures the request envelope the client sends and answers with a canned
 * response body. It then checks both sides of the exchange: the SOAPAction header and the
 * serialized arguments on the way out, and the parsed result delivered through the matching
 * Completed event on the way back. The client raises that event on another thread, so each test
 * waits on a ManualResetEventSlim before reading the captured values.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using CADLibKernel.ObjectUpdate;
using Xunit;

namespace Tests
{
	public class ObjectUpdateTests
	{
		/// <summary>
		/// The SOAP envelope namespace and the service namespace, used to navigate the captured
		/// request and to build the response envelope.
		/// </summary>
		static readonly XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/", ns = "http://zenvalia.com/";

		// Answers one request on a free local port with the given SOAP body and hands back its SOAPAction and envelope.
		static Task<(string action, XDocument request)> serveOnce(out string url, string responseBody)
		{
			// Binding to port 0 lets the OS choose a free port; the TCP listener is stopped at
			// once so HttpListener can take the same port.
			var tcp = new TcpListener(IPAddress.Loopback, 0);
			tcp.Start();
			var prefix = $"http://127.0.0.1:{((IPEndPoint)tcp.LocalEndpoint).Port}/";
			tcp.Stop();
			var listener = new HttpListener();
			listener.Prefixes.Add(prefix);
			listener.Start();
			url = prefix + "ObjectUpdateService.asmx";
			return Task.Run(() =>
			{
				// GetContext blocks until the client sends its request, which is why this runs
				// inside Task.Run while the test goes on to call the client.
				var ctx = listener.GetContext();
				// The request body is read before the response is written, so the returned
				// envelope is exactly what the client sent.
				var request = XDocument.Load(ctx.Request.InputStream);
				// Only the Body content varies between tests; the envelope around it is fixed.
				var bytes = Encoding.UTF8.GetBytes($"<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"{soap}\"><soap:Body>{responseBody}</soap:Body></soap:Envelope>");
				ctx.Response.ContentType = "text/xml; charset=utf-8";
				ctx.Response.ContentLength64 = bytes.Length;
				ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
				ctx.Response.Close();
				// The listener closes after this single exchange, so each test must call serveOnce
				// again for each request it expects.
				listener.Close();
				return (ctx.Request.Headers["SOAPAction"], request);
			});
		}

		[Fact]
		public void UploadObjectExAsync_SendsAuthenticatedObjectAndParsesNeedsData()
		{
			var server = serveOnce(out var url, "<UploadObjectExResponse xmlns=\"http://zenvalia.com/\"><UploadObjectExResult result=\"opNeedsData\" message=\"m\">" +
				"<ParamDefs><string>LEN</string><string>MASS</string></ParamDefs></UploadObjectExResult></UploadObjectExResponse>");
			// AuthenticationValue is what the client serializes into the SOAP Header, which the
			// test checks on the server side.
			var svc = new ObjectUpdateService { Url = url, AuthenticationValue = new Authentication { User = "u", Password = "p" } };
			UploadObjectExCompletedEventArgs done = null;
			var completed = new ManualResetEventSlim();
			svc.UploadObjectExCompleted += (s, e) => { done = e; completed.Set(); };
			var fileUid = Guid.NewGuid();
			svc.UploadObjectExAsync(new ObjectData { uid = "obj-1", Data = new byte[] { 1, 2, 3 },
				Files = new[] { new DataFile { name = "a.dwg", category = "DWG", UID = fileUid, Data = new byte[] { 9 } } } }, "state");

			// The Completed event fires on another thread; a 20 second wait turns a hang into a
			// failure instead of a stuck run.
			Assert.True(completed.Wait(20000));
			var (action, request) = server.Result;
			// The client sends the SOAPAction value wrapped in double quotes.
			Assert.Equal("\"http://zenvalia.com/UploadObjectEx\"", action);
			var auth = request.Root.Element(soap + "Header").Element(ns + "Authentication");
			Assert.Equal(new[] { "u", "p" }, new[] { (string)auth.Element(ns + "User"), (string)auth.Element(ns + "Password") });
			var od = request.Root.Element(soap + "Body").Element(ns + "UploadObjectEx").Element(ns + "objectData");
			Assert.Equal("obj-1", (string)od.Attribute("uid"));
			// "AQID" is the base64 text of the bytes 1, 2, 3 set in Data.
			Assert.Equal("AQID", (string)od.Element(ns + "Data"));
			var file = od.Element(ns + "Files").Element(ns + "DataFile");
			Assert.Equal(new[] { "a.dwg", "DWG", fileUid.ToString() }, new[] { (string)file.Attribute("name"), (string)file.Attribute("category"), (string)file.Attribute("UID") });

			Assert.Null(done.Error);
			// The user state passed as the last argument of the async call comes back unchanged in
			// the event args.
			Assert.Equal("state", done.UserState);
			Assert.Equal(CADLibKernel.EObjectOperationResult.opNeedsData, done.Result.result);
			Assert.Equal(new[] { "LEN", "MASS" }, done.Result.ParamDefs);
			Assert.Equal("m", done.Result.message);
		}

		[Fact]
		public void GetObject3DShapesInfoByPageAsync_ShortFormSendsPageAndRaisesCompleted()
		{
			// The response carries one shape with nGraphicsId 7, plus a trailing nLastGraphicsSize
			// element outside the result.
			var server = serveOnce(out var url, "<GetObject3DShapesInfoByPageResponse xmlns=\"http://zenvalia.com/\"><GetObject3DShapesInfoByPageResult>" +
				"<CSShapeInfo><nGraphicsId>7</nGraphicsId></CSShapeInfo></GetObject3DShapesInfoByPageResult><nLastGraphicsSize>42</nLastGraphicsSize></GetObject3DShapesInfoByPageResponse>");
			var svc = new ObjectUpdateService { Url = url, AuthenticationValue = new Authentication() };
			GetObject3DShapesInfoByPageCompletedEventArgs done = null;
			var completed = new ManualResetEventSlim();
			svc.GetObject3DShapesInfoByPageCompleted += (s, e) => { done = e; completed.Set(); };
			// The call passes no user state.
			svc.GetObject3DShapesInfoByPageAsync("F:Root", 100, 2000, 5, 17);

			Assert.True(completed.Wait(20000));
			var (action, request) = server.Result;
			Assert.Equal("\"http://zenvalia.com/GetObject3DShapesInfoByPage\"", action);
			var body = request.Root.Element(soap + "Body").Element(ns + "GetObject3DShapesInfoByPage");
			// The body's child elements, in document order, must match the five arguments as text,
			// which also checks their order.
			Assert.Equal(new[] { "F:Root", "100", "2000", "5", "17" }, body.Elements().Select(e => e.Value));
			Assert.Null(done.Error);
			Assert.Equal(new[] { 7 }, done.Result.Select(i => i.nGraphicsId));
		}
	}
}
