// Stand-in for the ObjectUpdate SOAP web service (ObjectUpdateService.asmx, another program that is not here), which
// 003's client CADLibKernel.ObjectUpdate.ObjectUpdateService calls for Models/ObjectUpdate/Catalog and Uploader.
// It serves only the operations those two call (Operations.cs), as SOAP 1.1 document/literal wrapped over an
// HttpListener, in the client's namespace and SOAP actions (http://zenvalia.com/<operation>). The Authentication header
// (User, Password) must name a login of the service's library made by CADLibraryBase.AddUserToDatabase (SysInetUsers).
// Every operation is answered through the kernel from a library database of the service's own, one request at a time.
// Start: mono ObjectUpdateService.exe <library database> [prefix, by default http://+:8090/CADLibService/]
// (the server and its login from PGHOST, PGPORT, PGUSER, PGPASSWORD, by default localhost, 5432, cadlib, cadlib).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using System.Xml.Serialization;
using CADLibKernel;
using LightweightDataAccess;
using SyleVik;

namespace CADLibService
{
	/// <summary>
	/// The program's library class, with its messages written to the console instead of shown.
	/// </summary>
	public class ServiceLibrary : App.CADLibrary
	{
		public override void ReportError(string msg) => Console.Error.WriteLine(msg);
		public override void ReportUserError(string msg) => Console.Error.WriteLine(msg);
		public new LibOperationResult UploadIcons(List<IconData> icons, List<int> resIds = null) => base.UploadIcons(icons, resIds);
	}

	public class Service : IDisposable
	{
		const string ns = "http://zenvalia.com/";
		static readonly XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/", xns = ns;
		readonly ServiceLibrary mLibrary = new ServiceLibrary();
		readonly HttpListener mListener = new HttpListener();
		readonly Dictionary<string, XmlSerializer> mSerializers = new Dictionary<string, XmlSerializer>();

		/// <summary>
		/// Opens the library database dbcp names and answers on the prefix (e.g. http://+:8090/CADLibService/).
		/// </summary>
		public Service(DbConnectParameters dbcp, string prefix)
		{
			if (!mLibrary.Connect(dbcp))
				throw new Exception("The library does not open: " + dbcp.Database);
			mListener.Prefixes.Add(prefix);
			mListener.Start();
			new Thread(serve) { IsBackground = true }.Start();
		}

		public void Dispose()
		{
			mListener.Close();
			lock (mLibrary)
				mLibrary.Disconnect();
		}

		public static void Main(string[] args)
		{
			string env(string name, string value) => string.IsNullOrEmpty(Environment.GetEnvironmentVariable(name)) ? value : Environment.GetEnvironmentVariable(name);
			if (args.Length == 0)
			{
				Console.Error.WriteLine("mono ObjectUpdateService.exe <library database> [prefix, by default http://+:8090/CADLibService/]");
				return;
			}
			var dbcp = DbConnectParameters.CreateWithDbmsAuth(false, EServerType.PGSQL, env("PGHOST", "localhost"), args[0], env("PGUSER", "cadlib"), env("PGPASSWORD", "cadlib"));
			dbcp.Port = new DbServerPort(int.Parse(env("PGPORT", "5432")));
			var prefix = args.Length > 1 ? args[1] : "http://+:8090/CADLibService/";
			using (new Service(dbcp, prefix))
			{
				Console.WriteLine("ObjectUpdate stand-in on {0} over the library {1}; Ctrl+C stops it.", prefix, args[0]);
				Thread.Sleep(Timeout.Infinite);
			}
		}

		void serve()
		{
			while (true)
			{
				HttpListenerContext ctx;
				try { ctx = mListener.GetContext(); }
				catch (Exception) { return; }
				lock (mLibrary)
					answer(ctx);
			}
		}

		void answer(HttpListenerContext ctx)
		{
			XElement body;
			ctx.Response.StatusCode = 200;
			try
			{
				var request = XDocument.Load(ctx.Request.InputStream).Root;
				var call = request.Element(soap + "Body").Elements().First();
				var op = typeof(Operations).GetMethod(call.Name.LocalName);
				if (op == null || op.DeclaringType != typeof(Operations) || call.Name.Namespace != xns || ctx.Request.Headers["SOAPAction"]?.Trim('"') != ns + op.Name)
					throw new Exception("Unknown operation: " + call.Name);
				var auth = request.Element(soap + "Header")?.Element(xns + "Authentication");
				var operations = new Operations(mLibrary, login((string)auth?.Element(xns + "User"), (string)auth?.Element(xns + "Password")));
				var args = op.GetParameters().Select(p => call.Element(xns + p.Name) is XElement x ? serializer(p.ParameterType, p.Name).Deserialize(new StringReader(x.ToString()))
					: p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray();
				var result = op.Invoke(operations, args);
				body = new XElement(xns + (op.Name + "Response"));
				if (result != null)
				{
					var text = new StringWriter();
					serializer(op.ReturnType, op.Name + "Result").Serialize(text, result);
					body.Add(XElement.Parse(text.ToString()));
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
				ctx.Response.StatusCode = 500;
				body = new XElement(soap + "Fault", new XElement("faultcode", "soap:Server"),
					new XElement("faultstring", (e is TargetInvocationException ? e.InnerException : e).Message));
			}
			var bytes = Encoding.UTF8.GetBytes(new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", soap),
				new XElement(soap + "Body", body)).ToString(SaveOptions.DisableFormatting));
			ctx.Response.ContentType = "text/xml; charset=utf-8";
			ctx.Response.ContentLength64 = bytes.Length;
			ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
			ctx.Response.Close();
		}

		/// <summary>
		/// The library user whose login and password the header gives.
		/// </summary>
		int login(string user, string password)
		{
			var id = "SELECT U.idSysUser FROM SysUsers U INNER JOIN SysInetUsers I ON I.idSysUser = U.idSysUser WHERE lower(U.Name) = lower(?) AND I.PasswordHash = md5(?)"
				.ToEnumerable(new DMakeDbParamCommandInfo(mLibrary.Command), row => row.GetInt32(0), "@name", user ?? "", "@password", password ?? "").FirstOrDefault();
			if (id <= 0)
				throw new UnauthorizedAccessException("Access denied: " + user);
			return id;
		}

		XmlSerializer serializer(Type type, string name)
		{
			if (!mSerializers.TryGetValue(type + " " + name, out var s))
				mSerializers[type + " " + name] = s = new XmlSerializer(type, null, new Type[0], new XmlRootAttribute(name) { Namespace = ns }, ns);
			return s;
		}
	}
}
