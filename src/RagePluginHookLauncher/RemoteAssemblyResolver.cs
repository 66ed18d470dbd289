/*
 * Loads one fixed assembly file into the current AppDomain when the runtime cannot bind either of
 * two specific assembly names. The constructor stores the file path and hooks AssemblyResolve, and
 * the finalizer unhooks it. Deriving from MarshalByRefObject lets another AppDomain create this
 * object and call it by reference.
 */
using System;
using System.Reflection;

namespace RagePluginHookLauncher
{
	public class RemoteAssemblyResolver : MarshalByRefObject
	{
		private readonly string assemblyPath;

		public RemoteAssemblyResolver(string path)
		{
			assemblyPath = path;
			SubscribeResolve(GetCurrentDomain(), OnAssemblyResolve);
		}

		~RemoteAssemblyResolver()
		{
			UnsubscribeResolve(GetCurrentDomain(), OnAssemblyResolve);
		}

		private Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
		{
			AssemblyName requested = ParseAssemblyName(GetRequestedName(args));
			if (NamesEqual(GetAssemblyName(requested), Module.dp<string>(2573886041u)) || NamesEqual(GetAssemblyName(requested), Module.dn<string>(2131191564u)))
			{
				return LoadAssemblyFrom(assemblyPath);
			}
			// Returning null lets other handlers, or the normal binding failure, proceed.
			return null;
		}

		internal static AppDomain GetCurrentDomain()
		{
			return AppDomain.CurrentDomain;
		}

		internal static void SubscribeResolve(AppDomain domain, ResolveEventHandler handler)
		{
			domain.AssemblyResolve += handler;
		}

		internal static void UnsubscribeResolve(AppDomain domain, ResolveEventHandler handler)
		{
			domain.AssemblyResolve -= handler;
		}

		internal static string GetRequestedName(ResolveEventArgs args)
		{
			return args.Name;
		}

		internal static AssemblyName ParseAssemblyName(string name)
		{
			return new AssemblyName(name);
		}

		internal static string GetAssemblyName(AssemblyName name)
		{
			return name.Name;
		}

		internal static bool NamesEqual(string first, string second)
		{
			return first == second;
		}

		internal static Assembly LoadAssemblyFrom(string path)
		{
			return Assembly.LoadFrom(path);
		}
	}
}
