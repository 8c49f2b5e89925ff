/*
 * Keeps one process-wide, static registry of view model types and view model instances, and uses
 * it to configure controls. Initialize stores the options, registers the form manager, subscribes
 * to assembly loads and scans every assembly already loaded. Each assembly that passes the path
 * and interop filters has its concrete, non-generic ViewModel subclasses recorded, and then its
 * forms discovered. When a control needs configuring, the registered configurers run first, then
 * the existing view model instances, and then discovered types that are instantiated only when
 * they accept the control. Errors go to OnException when it has a handler and are thrown
 * otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FLib;
using NExtensions;
using System.Drawing;
using NLog;

namespace CymeVia
{
    public static class Main
    {
        /// <summary>
        /// Receives errors passed to RaiseException; with no handler attached, RaiseException
        /// throws the error instead.
        /// </summary>
        public static event Action<Exception> OnException;
        static readonly Logger LOG=LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Empty arrays used in tryConfigureControl to find and invoke a public parameterless
        /// constructor.
        /// </summary>
        static readonly Type[] NoArgs =new Type[]{};
        static readonly object[] NoValues =new object[]{};
        /// <summary>
        /// Concrete, non-generic ViewModel subclasses found by scanning; being a set, rescanning an
        /// assembly adds no duplicates.
        /// </summary>
        static readonly HashSet<Type> discoveredViewModelTypes =new HashSet<Type>();
        /// <summary>
        /// Holds at most one instance per exact runtime type, filled by GetViewModel,
        /// RegisterExternallyCreatedViewModel and the lazy creation in tryConfigureControl.
        /// </summary>
        static readonly Dictionary<Type, ViewModel> createdViewModels =new Dictionary<Type,ViewModel>();
        static readonly HashSet<string> foundDuplicateViewModelElements =new HashSet<string>();
        public readonly static DependencyCollections.IndependentDictionary<string, Image> SharedImages =new DependencyCollections.IndependentDictionary<string,System.Drawing.Image>();
        public static MainOptions Options =new MainOptions();

        internal static void RaiseException(Exception e)
        {
            // Reading the event into a local means the delegate that is checked for null is the
            // same one that gets called.
            var onException =OnException;
            if(onException!=null)
            onException(e);
            else
            throw e;
        }

        public static void Initialize(IFormManager fm, MainOptions options)
        {
            // Null options fall back to defaults, so later code reads Options members without
            // checking Options itself.
            Options=options ?? new MainOptions();

            try
            {
                FormManager.RegisterFormManager(fm);
                // The handler is attached before the list is read, so an assembly loaded mid-scan
                // may pass through discoverRelevantTypes twice; the type set absorbs that, but
                // FormManager.DiscoverForms is called again for it.
                AppDomain.CurrentDomain.AssemblyLoad += assemblyLoad;

                var asms =AppDomain.CurrentDomain.GetAssemblies();
                asms.Iter(discoverRelevantTypes);
            }
            catch(Exception ee)
            {
                // With no handler, the bare throw rethrows the original exception and keeps its
                // stack trace.
                if(OnException!=null)
                    Main.RaiseException(ee);
                else
                throw;
            }
        }

        /// <summary>
        /// Tried in the order they were added, before the view model lookup.
        /// </summary>
        static readonly List<DConfigureControl> configureControl =new List<DConfigureControl>();
        public static void AddControlConfigurer(DConfigureControl configure)
        {
            configureControl.Add(configure);
        }
        
        public static string LocalizeText(Assembly asm, string textId, string defaultText)
        {
            if(Options.LocalizeText!=null)
                return Options.LocalizeText(asm, textId, defaultText);
            else
                return defaultText;
        }

        public static System.Drawing.Image GetSharedImage(string name)
        {
            System.Drawing.Image res =null;
            if(SharedImages.TryGetValue(name, out res))
                return res;
            else
                return null;
        }
        /// <summary>
        /// The first image added under a name wins, and later calls with that name are ignored.
        /// </summary>
        public static void TryAddSharedImage(string name, System.Drawing.Image image)
        {
            if(!SharedImages.ContainsKey(name))
            {
                SharedImages.Add(name, image);
            }
        }

        static void discoverRelevantTypes(Assembly asm)
        {
            // Dynamic assemblies skip the path filter. The location is lowercased but LimitAsmRoot
            // is not, so the root must be given in lowercase: "c:\app" matches "C:\App\x.dll", but
            // "C:\App" matches nothing.
            if(!asm.IsDynamic && Options.LimitAsmRoot!=null && !asm.Location.ToLower().Contains(Options.LimitAsmRoot))
                return;

            // Forms are discovered only when the view model scan returns true.
            if(discoverViewModels(asm))
                FormManager.DiscoverForms(asm);
        }

        /// <summary>
        /// Only looks up and never creates; it returns null unless an instance of exactly
        /// TViewModel is registered.
        /// </summary>
        public static TViewModel GetViewModelInstance<TViewModel>()
            where TViewModel:ViewModel
        {
            ViewModel vm;
            if(createdViewModels.TryGetValue(typeof(TViewModel), out vm))
                return (TViewModel)vm;
            else
                return null;
        }

        public static TViewModel GetViewModel<TViewModel>(bool createIfNotExists=true)
            where TViewModel:ViewModel, new()
        {
            ViewModel vm;
            if(createdViewModels.TryGetValue(typeof(TViewModel), out vm))
                return (TViewModel)vm;

            if(createIfNotExists)
            {
                var t =new TViewModel();
                // Initialize runs before registration, so if it throws, nothing is registered.
                t.Initialize();
                RegisterExternallyCreatedViewModel(t);
                return t;
            }
            else
            {
                return null;
            }
        }

        public static TViewModel ForceViewModelInstance<TViewModel>()
            where TViewModel:ViewModel, new()
        {
            return GetViewModel<TViewModel>(true);
        }

        /// <summary>
        /// The key is the runtime type, so a subclass instance is stored under the subclass and not
        /// under its base. Registering a second instance of the same type throws.
        /// </summary>
        public static void RegisterExternallyCreatedViewModel(ViewModel vm)
        {
            if(createdViewModels.ContainsKey(vm.GetType()))
            {
                throw new InvalidOperationException();
            }
            else
            {
                createdViewModels.Add(vm.GetType(), vm);
            }
        }

        /// <summary>
        /// The configurers stop at the first that returns true, but the view model lookup runs
        /// either way, because the single | evaluates both operands; the result is true if either
        /// part succeeded.
        /// </summary>
        internal static bool TryConfigureControl(IControl c)
        {
            bool success =false;

            foreach(var configure in configureControl)
            {
                success =configure(c);
                if(success)
                    break;
            }

            var res =tryConfigureControl(c);
            return success | res;
        }

        /// <summary>
        /// Existing instances are asked first, and the first that accepts the control ends the
        /// search.
        /// </summary>
        static bool tryConfigureControl(IControl c)
        {
            foreach(var vm in createdViewModels.Values)
            {
                if(vm.TryConfigureControl(c, null))
                    return true;
            }

            // A type without an instance is constructed only when GetConfiguringMethod returns a
            // method for this control, and types without a public parameterless constructor are
            // skipped.
            foreach(var vmType in discoveredViewModelTypes.ToArray())
            {
                if(!createdViewModels.ContainsKey(vmType))
                {
                    var configuringMethod =ViewModel.GetConfiguringMethod(vmType, c);
                    if(configuringMethod!=null)
                    {
                        var ci =vmType.GetConstructor(NoArgs);
                        if(ci!=null)
                        {
                            var vm =(ViewModel)ci.Invoke(NoValues);
                            // The new instance is initialized and kept only if it accepts the
                            // control, otherwise it is dropped; here Initialize runs after
                            // configuration, unlike in GetViewModel.
                            if(vm.TryConfigureControl(c, configuringMethod))
                            {
                                vm.Initialize();
                                createdViewModels.Add(vmType, vm);
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        static void assemblyLoad(object sender, AssemblyLoadEventArgs args)
        {   
            discoverRelevantTypes(args.LoadedAssembly);
        }

        /// <summary>
        /// Builds a single exception whose message lists each loader exception's message, followed
        /// by the fusion log for a FileNotFoundException that has one, with a blank line between
        /// entries.
        /// </summary>
        public static Exception AddLoaderExceptions(ReflectionTypeLoadException ex)
        {
            var sb =new System.Text.StringBuilder();

            foreach(var e in ex.LoaderExceptions)
            {
                sb.AppendLine(e.Message);

                var fnfEx =e as FileNotFoundException;
                if(fnfEx!=null)
                {
                    if(!string.IsNullOrEmpty(fnfEx.FusionLog))
                    {
                        sb.AppendLine("Fusion Log:");
                        sb.AppendLine(fnfEx.FusionLog);
                    }
                }

                sb.AppendLine();
            }

            return new Exception(sb.ToString());
        }

        static bool discoverViewModels(Assembly asm)
        {
            try
            {
                LOG.Debug("CymeVia.Main.discoverViewModels() in assembly: '{0}'", asm.FullName);
                // An assembly whose full name contains "interop", in any case, returns false, so
                // its forms are not discovered.
                if(asm.FullName.ToLower().Contains("interop"))
                {
                    LOG.Debug("skipped Interop assembly");
                    return false;
                }

                // Picks direct and indirect subclasses that are neither abstract nor open generic
                // types, which cannot be instantiated directly.
                asm.GetTypes()
                    .Where(t => t.IsSubclassOf(typeof(ViewModel)) && !t.IsAbstract && !t.ContainsGenericParameters)
                    .ToArray()
                    .IterF(discoveredViewModelTypes.Add);
            }
            catch(ReflectionTypeLoadException ex)
            {
                var e =AddLoaderExceptions(ex);
                  // With SkipLoaderExceptions set, the method returns false and forms are skipped.
                  // Otherwise the combined exception goes to RaiseException, and if a handler
                  // absorbs it, control falls through to return true.
                  if(Options.SkipLoaderExceptions)
                      return false;
                  RaiseException(e);
            }
            catch(Exception e)
            {
                RaiseException(e);
            }
            return true;
        }

        /// <summary>
        /// Calls to this method compile away outside DEBUG builds. Each parameterless void method
        /// name that more than one view model type declares is recorded as "Name::" followed by the
        /// joined type names.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        static void validateViewModelElementNameUniqueness()
        {
            foreach(var g in discoveredViewModelTypes.SelectMany(vmType => getVoidVoidMethods(vmType).Select(mn => new {vmType, method=mn})).GroupBy(m => m.method).Select(g => new {MethodName=g.Key, ViewModels=g}))
            {
                if(g.ViewModels.Count()>1)
                {
                    var vmNames =g.ViewModels.Select(gg => gg.vmType.FullName).JoinWithComma(true);
                    var elementName ="{0}::{1}".With(g.MethodName, vmNames);
                    if(!foundDuplicateViewModelElements.Contains(elementName))
                        foundDuplicateViewModelElements.Add(elementName);
                }
            }
        }

        /// <summary>
        /// Takes public and non-public instance methods declared on the type itself, so inherited
        /// methods are excluded.
        /// </summary>
        static string[] getVoidVoidMethods(Type t)
        {
            return t.GetMethods(BindingFlags.DeclaredOnly|BindingFlags.Instance|BindingFlags.Public |BindingFlags.NonPublic)
                .Where(m => m.GetParameters().Length==0 && m.ReturnType==typeof(void))
                .Select(m => m.Name)
                .ToArray();
        }

    }
}
