/*
 * Finds, creates and shows forms by the names of view-model elements they contain, and passes
 * file, folder and clipboard requests to a registered IFormManager. DiscoverForms does nothing
 * until RegisterFormManager has supplied that manager, and it then collects the types that carry
 * the attribute. FindForm maps each requested name to form types by asking form instances for
 * their control names. It caches that mapping and keeps one instance per type, which later shows
 * reuse. The lowercase form class wraps these calls for callers that use strings, ints and
 * sequences in place of bools and ref arrays.
 */
namespace CymeVia {
using System.Collections.Generic;
using System.Linq;
using FLib;
using NExtensions;

/// <summary>
/// Only types carrying this attribute are added by DiscoverForms.
/// </summary>
public class AutoManagedFormAttribute : System.Attribute {
}

public static class FormManager {
	private static readonly System.Collections.Concurrent.ConcurrentBag<System.Type> sDiscoveredFormTypes = new System.Collections.Concurrent.ConcurrentBag<System.Type>();
	private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, System.Collections.Concurrent.ConcurrentBag<System.Type>> sViewModelElementToFormTypes = new System.Collections.Concurrent.ConcurrentDictionary<string, System.Collections.Concurrent.ConcurrentBag<System.Type>>();
	/// <summary>
	/// One shared instance per form type. Instances made while probing for control names are kept
	/// here and reused when shown.
	/// </summary>
	private static readonly System.Collections.Concurrent.ConcurrentDictionary<System.Type, IForm> sFormInstances = new System.Collections.Concurrent.ConcurrentDictionary<System.Type, IForm>();
	/// <summary>
	/// Every dialog, clipboard and active-form call dereferences this field, so calling them before
	/// RegisterFormManager throws NullReferenceException.
	/// </summary>
	private static IFormManager sFormManager;
	private static string sInitialPath = null;

	public static IForm ShowNonModal(params System.Action[] viewModelElements) {
		var form = FindForm(viewModelElements);
		form.ShowNonModal();
		return form;
	}

	public static IForm ShowNonModal(params string[] viewModelElements) {
		var form = FindForm(viewModelElements);
		form.ShowNonModal();
		return form;
	}

	public static void ShowModal(params System.Action[] viewModelElements) {
		FindForm(viewModelElements).ShowModal();
	}

	public static void ShowModal(params string[] viewModelElements) {
		FindForm(viewModelElements).ShowModal();
	}

	public static void ShowModal(System.Action<IForm> exposeForm, params System.Action[] viewModelElements) {
		var form = FindForm(viewModelElements);
		exposeForm(form);
		form.ShowModal();
	}

	public static void ShowModal(System.Action<IForm> exposeForm, params string[] viewModelElements) {
		var form = FindForm(viewModelElements);
		exposeForm(form);
		form.ShowModal();
	}

	public static bool OkCancel(params System.Action[] viewModelElements) {
		return FindForm(viewModelElements).OkCancel();
	}

	public static bool OkCancel(params string[] viewModelElements) {
		return FindForm(viewModelElements).OkCancel();
	}

	public static bool OpenFileDialog(string filter, bool multiselect, ref string[] fileNames) {
		return sFormManager.OpenFileDialog(filter, multiselect, null, null, ref fileNames);
	}

	public static bool OpenFileDialog(string filter, bool multiselect, string initialPath, string initialDir, ref string[] fileNames) {
		return sFormManager.OpenFileDialog(filter, multiselect, initialPath, initialDir, ref fileNames);
	}

	public static bool SaveFileDialog(string filter, ref string fileName) {
		return sFormManager.SaveFileDialog(filter, null, null, ref fileName);
	}

	public static bool SaveFileDialog(string filter, string initialPath, string initialDir, ref string fileName) {
		return sFormManager.SaveFileDialog(filter, initialPath, initialDir, ref fileName);
	}

	public static bool BrowseForFolder(string prompt, bool allowCreateFolders, ref string selectedFolderPath) {
		// The ref result is stored whether or not the dialog returned true, and the next call of
		// this overload starts from it.
		var r = sFormManager.BrowseForFolder(prompt, allowCreateFolders, sInitialPath, ref selectedFolderPath);
		sInitialPath = selectedFolderPath;
		return r;
	}

	/// <summary>
	/// This overload neither reads nor updates sInitialPath. It starts from the nearest existing
	/// ancestor of initialPath.
	/// </summary>
	public static bool BrowseForFolder(string prompt, bool allowCreateFolders, string initialPath, ref string selectedFolderPath) {
		return sFormManager.BrowseForFolder(prompt, allowCreateFolders, getExistingPath(initialPath), ref selectedFolderPath);
	}

	/// <summary>
	/// Climbs toward the root until a directory exists. Example: for C:\a\b\c where only C:\a
	/// exists, it returns C:\a. Blank input is returned unchanged, and the empty string is returned
	/// when no ancestor exists.
	/// </summary>
	private static string getExistingPath(string path) {
		if (string.IsNullOrWhiteSpace(path))
			return path;

		var pi = new System.IO.DirectoryInfo(path);
		while (!pi.Exists) {
			if (pi.Parent == null)
				return string.Empty;
			pi = pi.Parent;
		}

		return pi.FullName;
	}

	public static IForm GetActiveForm() {
		return sFormManager.GetActiveForm();
	}

	public static void SetClipboardText(string text, bool threadSafe = false) {
		sFormManager.SetClipboardText(text, threadSafe);
	}

	internal static void RegisterFormManager(IFormManager formManager) {
		sFormManager = formManager;
	}

	/// <summary>
	/// Load failures are not rethrown. They go to Main.RaiseException, and a type-load failure
	/// first has its loader exceptions attached.
	/// </summary>
	internal static void DiscoverForms(System.Reflection.Assembly asm) {
		try {
			if (sFormManager != null)
				sFormManager.GetFormTypes(asm).Where(ft => ft.GetCustomAttributes(typeof(AutoManagedFormAttribute), false).Any()).Iter(sDiscoveredFormTypes.Add);
		} catch (System.Reflection.ReflectionTypeLoadException x) {
			Main.RaiseException(Main.AddLoaderExceptions(x));
		} catch (System.Exception x) {
			Main.RaiseException(x);
		}
	}

	internal static IForm FindForm(params System.Action[] viewModelElements) {
		return FindForm(viewModelElements.Select(viewModelElementName).ToArray());
	}

	internal static IForm FindForm(params string[] viewModelElements) {
		var form = findForm(viewModelElements);
		if (form == null)
			throw new System.ArgumentException("Form not found.\r\n\r\nForm identification: {0}".With(viewModelElements.JoinWithComma(true)));
		return form;
	}

	/// <summary>
	/// For a parameterless void method, MethodInfo.ToString gives text such as "Void Save()".
	/// Cutting "Void " from the front and "()" from the end leaves "Save".
	/// </summary>
	private static string viewModelElementName(System.Action viewModelElement) {
		var m = viewModelElement.Method.ToString();
		var s = "Void ".Length;
		return m.ToString().Substring(s, m.Length - s - "()".Length);
	}

	/// <summary>
	/// Resolves each name from the cache or by scanning instances, then by creating each discovered
	/// type that has no instance yet. A type is kept only if its instance lists the name. A name
	/// that matches nothing is not cached, so the next lookup of it constructs those types again.
	/// </summary>
	private static IForm findForm(string[] viewModelElements) {
		var possibleTypes = new Dictionary<System.Type, List<string>>();
		foreach (var vme in viewModelElements) {
			System.Collections.Concurrent.ConcurrentBag<System.Type> v;
			if (!sViewModelElementToFormTypes.TryGetValue(vme, out v)) {
				foreach (var fi in sFormInstances)
					if (fi.Value.GetControlNames().Any(cn => cn.Equals(vme))) {
						// GetOrAdd creates the bag for the first match; later matches get the
						// same bag.
						v = sViewModelElementToFormTypes.GetOrAdd(vme, _ => new System.Collections.Concurrent.ConcurrentBag<System.Type>());
						v.Add(fi.Key);
					}

				foreach (var ft in sDiscoveredFormTypes)
					if (!sFormInstances.ContainsKey(ft)) {
						var ci = ft.GetConstructor(Empty<System.Type>.Array);
						if (ci != null) {
							var f = ci.Invoke(Empty<object>.Array) as IForm;
							if (f != null)
								if (f.GetControlNames().ToArray().Any(cn => cn.Equals(vme))) {
									v = sViewModelElementToFormTypes.GetOrAdd(vme, _ => new System.Collections.Concurrent.ConcurrentBag<System.Type>());
									v.Add(ft);
									sFormInstances.TryAdd(ft, f);
								}
						}
					}
			}
			// v is still null here when the name was not cached and no form contains it.
			if (v != null)
				foreach (var t in v) {
					List<string> ft;
					if (!possibleTypes.TryGetValue(t, out ft))
						possibleTypes.Add(t, ft = new List<string>());
					ft.Add(vme);
				}
		}

		// Keeps only types that contain every requested name. For names A and B, a type listing A
		// and B matches, while one listing only A doesn't.
		var matches = possibleTypes.Where(cft => viewModelElements.All(cft.Value.Contains)).ToArray();
		if (!matches.Any())
			return null;

		// With several matching types, the first one Dictionary enumeration yields is used; the
		// matches are not ranked.
		var fType = matches.First().Key;

		IForm form;
		if (sFormInstances.TryGetValue(fType, out form))
			return form;

		var ctor = fType.GetConstructor(Empty<System.Type>.Array);
		if (ctor == null)
			return null;
		form = ctor.Invoke(Empty<object>.Array) as IForm;
		if (form == null)
			return null;
		// If another thread added this type first, TryAdd fails and that thread's instance is
		// returned instead, so one instance per type is shared.
		if (!sFormInstances.TryAdd(fType, form) && !sFormInstances.TryGetValue(fType, out form))
			throw new System.InvalidOperationException();

		return form;
	}
}

public static class form {
	/// <summary>
	/// Maps the dialog result to 1 for OK and 0 otherwise.
	/// </summary>
	public static int ok_cancel(params string[] elements) { return FormManager.OkCancel(elements) ? 1 : 0; }
	public static void show_modal(params string[] elements) { FormManager.ShowModal(elements); }
	public static void show_non_modal(params string[] elements) { FormManager.ShowNonModal(elements); }

	/// <summary>
	/// Multiselect is off. A cancelled dialog yields an empty sequence, and each returned path is
	/// wrapped in a file_info.
	/// </summary>
	public static System.Collections.Generic.IEnumerable<file_info> LOAD__open_file_dialog(string filter,
		string initial_path, string initial_dir) {
		string[] fns = null;
		if (FormManager.OpenFileDialog(filter, false, initial_path, initial_dir, ref fns))
			return fns.Select(path => new file_info {path = path}).ToArray();
		else return Empty<file_info>.Seq;
	}

	/// <summary>
	/// Folder creation is allowed. The result holds at most one file_info.
	/// </summary>
	public static System.Collections.Generic.IEnumerable<file_info> LOAD__browse_for_folder_dialog(string prompt, string initial_path) {
		string fp = null;
		if (FormManager.BrowseForFolder(prompt, true, initial_path, ref fp))
			return new[] {new file_info {path = fp}};
		else
			return Empty<file_info>.Seq;
	}

	public class file_info {
		public string path;

		public file_info() {
		}
	}
}
}
