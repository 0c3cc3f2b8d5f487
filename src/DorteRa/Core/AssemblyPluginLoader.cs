using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace DorteRa.Core
{
	/// <summary>
	/// Finds and creates plug-ins: non-abstract classes that implement T, carry a [Guid]
	/// attribute and have a public parameterless constructor. "Directory" means the program's
	/// assemblies: the entry assembly, this library, the assembly declaring T and every .exe/.dll
	/// in the program folder that references the assembly declaring T.
	/// </summary>
	public static class AssemblyPluginLoader<T> where T : class
	{
		/// <summary>
		/// One instance of every plug-in, in assembly then declaration order. A GUID found twice
		/// keeps its first class. A plug-in whose constructor throws is left out.
		/// </summary>
		public static T[] CreatePluginInstanceDirectory()
		{
			var list = new List<T>();
			foreach (var type in FindTypes(PluginAssemblies.Get(typeof(T).Assembly)))
			{
				try
				{
					list.Add((T)Activator.CreateInstance(type));
				}
				catch (Exception e)
				{
					Trace.WriteLine("Plugin " + type.FullName + " could not be created: " + Unwrap(e));
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// Creates the plug-in whose class has that GUID.
		/// </summary>
		/// <exception cref="AssemblyPluginLoaderException">no such plug-in, or it failed to start</exception>
		public static T CreatePluginInstanceDirectory(Guid guid)
		{
			var type = FindTypes(PluginAssemblies.Get(typeof(T).Assembly)).FirstOrDefault(x => x.GUID == guid);
			return Create(type, guid);
		}

		/// <summary>
		/// Creates the plug-in with that GUID from the assembly file at path.
		/// </summary>
		/// <exception cref="AssemblyPluginLoaderException">the file, the class or its instance could not be had</exception>
		public static T CreatePluginInstance(string path, Guid guid)
		{
			if (string.IsNullOrEmpty(path)) throw new ArgumentNullException("path");
			Assembly assembly = PluginAssemblies.Load(path);
			if (assembly == null)
			{
				throw new AssemblyPluginLoaderException("アセンブリを読み込めませんでした。 " + path);
			}
			return Create(FindTypes(new[] { assembly }).FirstOrDefault(x => x.GUID == guid), guid);
		}

		private static T Create(Type type, Guid guid)
		{
			if (type == null)
			{
				throw new AssemblyPluginLoaderException("プラグインが見つかりません。 " + typeof(T).Name + " {" + guid + "}");
			}
			try
			{
				return (T)Activator.CreateInstance(type);
			}
			catch (Exception e)
			{
				throw new AssemblyPluginLoaderException("プラグインを生成できませんでした。 " + type.FullName, Unwrap(e));
			}
		}

		private static Exception Unwrap(Exception e)
		{
			return (e is TargetInvocationException && e.InnerException != null) ? e.InnerException : e;
		}

		/// <summary>
		/// A type whose base cannot be loaded (e.g. a WPF page under Mono, which has no WPF) is no plug-in.
		/// </summary>
		private static bool IsPlugin(Type type)
		{
			try
			{
				return type.IsClass && !type.IsAbstract && typeof(T).IsAssignableFrom(type)
					&& type.IsDefined(typeof(GuidAttribute), false)
					&& type.GetConstructor(Type.EmptyTypes) != null;
			}
			catch (TypeLoadException)
			{
				return false;
			}
			catch (FileNotFoundException)
			{
				return false;
			}
		}

		private static IEnumerable<Type> FindTypes(IEnumerable<Assembly> assemblies)
		{
			var guids = new HashSet<Guid>();
			foreach (var assembly in assemblies)
			{
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types.Where(x => x != null).ToArray();
				}
				foreach (var type in types)
				{
					if (IsPlugin(type) && guids.Add(type.GUID))
					{
						yield return type;
					}
				}
			}
		}
	}

	/// <summary>
	/// The assemblies plug-ins are looked for in, read once per process.
	/// </summary>
	internal static class PluginAssemblies
	{
		private static List<Assembly> _directory;

		public static IEnumerable<Assembly> Get(Assembly contract)
		{
			lock (typeof(PluginAssemblies))
			{
				if (_directory == null)
				{
					_directory = new List<Assembly>();
					string dir = AppDomain.CurrentDomain.BaseDirectory;
					var files = Directory.GetFiles(dir, "*.exe").Concat(Directory.GetFiles(dir, "*.dll"))
						.OrderBy(x => x, StringComparer.OrdinalIgnoreCase);
					foreach (var file in files)
					{
						var assembly = Load(file);
						if (assembly != null) _directory.Add(assembly);
					}
				}
				var result = new List<Assembly>();
				var entry = Assembly.GetEntryAssembly();
				if (entry != null) result.Add(entry);
				result.Add(typeof(PluginAssemblies).Assembly);
				result.Add(contract);
				string contractName = contract.GetName().Name;
				foreach (var assembly in _directory)
				{
					if (assembly.GetReferencedAssemblies().Any(x => x.Name == contractName))
					{
						result.Add(assembly);
					}
				}
				return result.Distinct().ToList();
			}
		}

		/// <summary>
		/// The assembly at path (the loaded one if it is already in the process), or null when the
		/// file is not a loadable .NET assembly.
		/// </summary>
		public static Assembly Load(string path)
		{
			try
			{
				string full = Path.GetFullPath(path);
				var name = AssemblyName.GetAssemblyName(full);
				foreach (var loaded in AppDomain.CurrentDomain.GetAssemblies())
				{
					if (loaded.FullName == name.FullName) return loaded;
				}
				return Assembly.LoadFrom(full);
			}
			catch (Exception e)
			{
				if (e is BadImageFormatException || e is IOException || e is UnauthorizedAccessException
					|| e is System.Security.SecurityException || e is ArgumentException)
				{
					return null;
				}
				throw;
			}
		}
	}

	public class AssemblyPluginLoaderException : CheckedException
	{
		public AssemblyPluginLoaderException(string message) : base(message) { }
		public AssemblyPluginLoaderException(string message, Exception innerException) : base(message, innerException) { }
	}
}
