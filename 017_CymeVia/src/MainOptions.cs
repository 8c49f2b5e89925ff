/*
 * Holds the options handed in as delegates and values: text localization by assembly and two
 * strings, a switch for showing control names, an integer-keyed enabled check, LimitAsmRoot, a
 * flag for skipping loader exceptions, and the pin images.
 */
using System;
using FLib;
using System.Reflection;
using NLog;
using System.Security;
using System.Web.UI.Design;
using NExtensions;
using System.Reflection.Emit;
using System.Dynamic;
using System.Collections.Concurrent;

namespace CymeVia {
using Logger = NLog.Logger;

public class MainOptions {
	public Func<Assembly, string, string, string> LocalizeText;
	public Func<bool> ShowControlNames;
	public Func<int, bool> Enabled;
	public string LimitAsmRoot;
	public bool SkipLoaderExceptions;
	public System.Drawing.Image PinnedImage, UnpinnedImage;
}
}
